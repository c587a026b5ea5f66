/*
 * Page sets given as negative codes: all pages -3, odd only -4, even only -5.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum PdfPageSpec
    {
        kPDAllPages = -3,
        kPDOddPagesOnly = -4,
        kPDEvenPagesOnly = -5
    }
}
