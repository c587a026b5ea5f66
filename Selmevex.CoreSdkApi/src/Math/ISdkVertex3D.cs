namespace Selmevex.CoreSdkApi.Math
{
    /// <summary>
    /// The minimum required interface to represent a 3D vertex.
    /// </summary>
    public interface ISdkVertex3D : ISdkVertex
    {
        double X { get; }

        double Y { get; }

        double Z { get; }

        /// <summary>
        /// Returns a new vertex that is this + vector.
        /// </summary>
        ISdkVertex3D Add(ISdkVector3D vector);
    }
}
