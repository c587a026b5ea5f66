/*
 * Distinguishes three highlight styles: selection, association and query.
 */
namespace Selmevex.Core.Framework
{
    public enum EHighlightStyle
    {
        Selection,
        Association,
        Query
    }
}
