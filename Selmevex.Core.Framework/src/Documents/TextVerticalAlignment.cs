/*
 * Vertical text alignment used by ITextNote: top, center or bottom.
 */
namespace Selmevex.Core.Framework.Documents
{
    public enum TextVerticalAlignment
    {
        Top,
        Center,
        Bottom
    }
}
