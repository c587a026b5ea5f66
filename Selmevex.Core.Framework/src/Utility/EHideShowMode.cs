namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Values start at 200 so they stay distinct from EHighlightMode, which starts at 100.
    /// </summary>
    public enum EHideShowMode
    {
        Hide = 200,
        Show = 201,
        PartialShow = 202,
        VS_ALL_OFF_ALL_ON_ALL_APPLY = 203,
        /// <summary>
        /// The ids given are the items to hide.
        /// </summary>
        ItemsToHide = 204,
        /// <summary>
        /// The ids given are the only ones shown.
        /// </summary>
        ShowOnly = 205,
        // Other names the SDK uses for the modes above.
        Hidden = Hide,
        Show_Flat = Show
    }
}
