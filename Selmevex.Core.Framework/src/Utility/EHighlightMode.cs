/*
 * Highlight modes are numbered 100 to 102, apart from EHideShowMode's 200 range.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum EHighlightMode
    {
        On = 100,
        Off = 101,
        OnTransformWidgetOnly = 102,
    }
}
