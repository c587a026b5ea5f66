/*
 * Visibility state: visible, hidden, or partial; Visible is 0.
 */
namespace Selmevex.Core.Framework.Documents
{
    public enum EHideFlag
    {
        Visible,
        Hidden,
        Partial
    }
}
