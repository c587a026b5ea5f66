/*
 * Length units for PDF settings, numbered from Millimeter at 0 to Mile at 6.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum PdfLengthUnit
    {
        Millimeter = 0,
        Centimeter,
        Meter,
        Kilometer,
        Inch,
        Foot,
        Mile
    }
}
