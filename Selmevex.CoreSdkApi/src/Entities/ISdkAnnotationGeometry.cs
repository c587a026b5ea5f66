/*
 * Describes annotation geometry as 2D groups with overall width and height, and produces
 * translated or scaled geometry.
 */
using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdkAnnotationGeometry : ISdkGeometry<ISdk2DGeometryGroup, ISdk2DGeometryPrimitive, ISdkVertex2D>
    {
        double Height { get; }

        double Width { get; }

        ISdkAnnotationGeometry CreateTransformedGeometry(ISdkVector2D translationVector);

        ISdkAnnotationGeometry CreateScaledGeometry(ISdkVector2D scaleVector);

        /// <summary>
        /// The uniform overload takes one factor for both axes.
        /// </summary>
        ISdkAnnotationGeometry CreateScaledGeometry(double scale);
    }
}
