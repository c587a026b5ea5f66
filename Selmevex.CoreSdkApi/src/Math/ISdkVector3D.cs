/*
 * Read-only 3D vector that exposes its components and length and returns a scaled vector.
 */
namespace Selmevex.CoreSdkApi.Math
{
    public interface ISdkVector3D
    {
        double X { get; }

        double Y { get; }

        double Z { get; }

        double Length { get; }

        ISdkVector3D Scale(float factor);
    }
}
