namespace Selmevex.CoreSdkApi.Math
{
    /// <summary>
    /// An immutable 3D vertex.
    /// </summary>
    public class SdkVertex3D : ISdkVertex3D
    {
        public SdkVertex3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        /// <summary>
        /// The vertex moved by the vector, as a new vertex.
        /// </summary>
        public ISdkVertex3D Add(ISdkVector3D vector)
        {
            return new SdkVertex3D(X + vector.X, Y + vector.Y, Z + vector.Z);
        }
    }
}
