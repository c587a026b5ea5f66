namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// How various objects are utilized throughout Cog.
    /// </summary>
    public enum EntityUsageType
    {
        /// <summary>
        /// Entity is being used within a view.
        /// </summary>
        View,

        /// <summary>
        /// Entity is being used within an animation frame.
        /// </summary>
        AnimationFrame,

        /// <summary>
        /// Entity is being used within a process step.
        /// </summary>
        ProcessStep
    }
}
