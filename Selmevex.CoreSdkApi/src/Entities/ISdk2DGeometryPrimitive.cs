/*
 * Describes a 2D primitive whose Transform and Scale return a translated or scaled primitive.
 */
using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdk2DGeometryPrimitive : ISdkGeometryPrimitive<ISdkVertex2D>
    {
        ISdk2DGeometryPrimitive Transform(double translationX, double translationY);

        ISdk2DGeometryPrimitive Scale(double scaleX, double scaleY);
    }
}
