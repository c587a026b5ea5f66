namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Camera projection used by ICameraSettings.Projection.
    /// </summary>
    public enum EViewProjectionMode
    {
        Perspective,
        Parallel,
        // Other names the SDK uses for the parallel projection.
        Ortho = Parallel,
        Orthogonal = Parallel
    }

}
