namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Render settings applicable to view windows; not intended to be used for offline life cycle simulation rendering.
    /// </summary>
    public struct RenderSettings
    {
        /// <summary>
        /// True if parts should display lines.
        /// </summary>
        public bool Wireframe;

        /// <summary>
        /// True if parts display in transparent mode.
        /// </summary>
        public bool Transparent;
    }
}
