/*
 * Whether a PDF watermark comes from text or from a file.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum PdfWatermarkType
    {
        Text,
        File
    }
}
