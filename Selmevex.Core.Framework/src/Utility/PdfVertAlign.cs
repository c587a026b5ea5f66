/*
 * Vertical alignment on a PDF page: top 0, center 1, bottom 2.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum PdfVertAlign
    {
        kPDVertTop = 0,
        kPDVertCenter,
        kPDVertBottom
    }
}
