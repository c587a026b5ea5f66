namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Solid is 0. None is -1, so default(RenderMode) is Solid, not None.
    /// </summary>
    public enum RenderMode
    {
        Solid,
        Illustration,
        // Another name the SDK uses for Solid.
        Shaded = Solid,
        
        None = -1
    }
}
