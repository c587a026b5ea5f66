/*
 * Horizontal alignment on a PDF page: left 0, center 1, right 2.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum PdfHorizAlign
    {
        kPDHorizLeft = 0,
        kPDHorizCenter,
        kPDHorizRight
    }
}
