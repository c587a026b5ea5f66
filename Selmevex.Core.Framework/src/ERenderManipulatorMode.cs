namespace Selmevex.Core.Framework
{
    /// <summary>
    /// Mouse manipulator of the 3D view; the wand is the one it starts in.
    /// </summary>
    public enum ERenderManipulatorMode
    {
        RENDER_MANIPULATOR_WAND
    }
}
