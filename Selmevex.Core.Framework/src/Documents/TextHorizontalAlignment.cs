/*
 * Horizontal text alignment used by ITextNote: left, center, right or justify.
 */
namespace Selmevex.Core.Framework.Documents
{
    public enum TextHorizontalAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }
}
