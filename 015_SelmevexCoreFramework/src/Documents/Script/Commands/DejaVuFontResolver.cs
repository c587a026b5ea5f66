using System.IO;
using PdfSharp.Fonts;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Fonts for the text that the PDF commands write and read: every family name resolves to a
    /// DejaVu face of the system's font folder (fonts-dejavu-core), the monospaced one for mono
    /// and Courier families, the serif one for serif and Times families and the sans one for all
    /// others; bold has faces of its own, italic is slanted by PDFsharp.
    /// </summary>
    public sealed class DejaVuFontResolver : IFontResolver
    {
        public const string FontFolder = "/usr/share/fonts/truetype/dejavu";

        private static readonly object RegisterLock = new object();

        /// <summary>
        /// Makes this the font resolver of PDFsharp, unless one is set already.
        /// </summary>
        public static void Register()
        {
            lock (RegisterLock)
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string family = familyName.ToLowerInvariant();
            string face = family.Contains("mono") || family.Contains("courier") ? "DejaVuSansMono"
                : (family.Contains("serif") && !family.Contains("sans")) || family.Contains("times") ? "DejaVuSerif"
                : "DejaVuSans";
            return new FontResolverInfo(bold ? face + "-Bold" : face, false, italic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(FontFolder, faceName + ".ttf"));
        }
    }
}
