using System;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Fonts for the text that the PDF commands write and read, for what PDFsharp's own platform
    /// resolving (the Windows fonts under Windows) does not find: every family name resolves to a
    /// DejaVu face (fonts-dejavu-core) of the fonts folders of the system's data folders
    /// (XDG_DATA_DIRS), the monospaced one for mono and Courier families, the serif one for serif
    /// and Times families and the sans one for all others; bold has faces of its own, italic is
    /// slanted by PDFsharp.
    /// </summary>
    public sealed class DejaVuFontResolver : IFontResolver
    {
        private static readonly object RegisterLock = new object();

        /// <summary>
        /// Lets PDFsharp take the Windows fonts under Windows and makes this its fallback font
        /// resolver, unless one is set already.
        /// </summary>
        public static void Register()
        {
            lock (RegisterLock)
            {
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
                if (GlobalFontSettings.FallbackFontResolver == null)
                    GlobalFontSettings.FallbackFontResolver = new DejaVuFontResolver();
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

        /// <summary>
        /// The face's file from the first data folder that has it; the folders default to those
        /// the XDG base directory specification names.
        /// </summary>
        public byte[] GetFont(string faceName)
        {
            string folders = Environment.GetEnvironmentVariable("XDG_DATA_DIRS");
            string file = (string.IsNullOrEmpty(folders) ? "/usr/local/share:/usr/share" : folders).Split(':')
                .Select(folder => Path.Combine(folder, "fonts")).Where(Directory.Exists)
                .SelectMany(fonts => Directory.EnumerateFiles(fonts, faceName + ".ttf", SearchOption.AllDirectories)).FirstOrDefault();
            return file == null ? null : File.ReadAllBytes(file);
        }
    }
}
