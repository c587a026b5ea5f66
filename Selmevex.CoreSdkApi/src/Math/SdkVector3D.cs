/*
 * Holds three double components fixed at construction. Length is the Euclidean norm, so (3, 4, 0)
 * gives 5. Scale returns a new vector with each component multiplied by the float factor widened
 * to double.
 */
namespace Selmevex.CoreSdkApi.Math
{
    /// <summary>
    /// An immutable 3D vector.
    /// </summary>
    public class SdkVector3D : ISdkVector3D
    {
        public SdkVector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double Length => System.Math.Sqrt(X * X + Y * Y + Z * Z);

        public ISdkVector3D Scale(float factor)
        {
            return new SdkVector3D(X * factor, Y * factor, Z * factor);
        }
    }
}
