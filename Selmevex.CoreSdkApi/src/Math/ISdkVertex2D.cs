/*
 * 2D point with X and Y, usable wherever an ISdkVertex is expected.
 */
namespace Selmevex.CoreSdkApi.Math
{
    public interface ISdkVertex2D : ISdkVertex
    {
        double X { get; }

        double Y { get; }
    }
}
