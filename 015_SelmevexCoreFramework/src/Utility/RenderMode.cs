namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Solid is 0. None is -1, so default(RenderMode) is Solid, not None.
    /// </summary>
    public enum RenderMode
    {
        Solid,
        Illustration,
        
        None = -1
    }
}
