/*
 * 2D box given by its minimum and maximum corners, with size, width and height.
 */
namespace Selmevex.CoreSdkApi.Math
{
    public interface ISdk2DBoundingBox
    {
        ISdkVertex2D Min { get; }

        ISdkVertex2D Max { get; }

        double Size { get; }

        double Width { get; }

        double Height { get; }
    }
}
