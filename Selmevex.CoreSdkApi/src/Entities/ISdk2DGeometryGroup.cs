/*
 * Describes a colored, layered group of 2D primitives that returns translated or scaled groups
 * from Transform and Scale.
 */
using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdk2DGeometryGroup : ISdkGeometryGroup<ISdk2DGeometryPrimitive, ISdkVertex2D>
    {
        int Layer { get; }

        ISdk2DGeometryGroup Transform(double translationX, double translationY);

        ISdk2DGeometryGroup Scale(double scaleX, double scaleY);
    }
}
