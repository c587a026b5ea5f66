/*
 * Read-only 2D vector with X and Y components as doubles.
 */
namespace Selmevex.CoreSdkApi.Math
{
    public interface ISdkVector2D
    {
        double X { get; }

        double Y { get; }
    }
}
