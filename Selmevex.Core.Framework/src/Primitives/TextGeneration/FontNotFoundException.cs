/*
 * Reports a missing font as a file-not-found error whose message names the font it was given.
 */
namespace Selmevex.Core.Framework.Primitives.TextGeneration
{
    public class FontNotFoundException : System.IO.FileNotFoundException
    {
        public string FontName { get; private set; }

        public FontNotFoundException(string fontName)
        {
            FontName = fontName;
        }
        
        public override string Message => "Font Not Found: " + FontName;
    }
}
