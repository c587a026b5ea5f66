/*
 * Option keys for static PDF output, each given as its literal key text.
 */
namespace Selmevex.Core.Framework.Utility
{
    public static class StaticPdfOptions
    {
        public const string CopyWithOverflow = "COPY_WITH_OVERFLOW";
    }
}
