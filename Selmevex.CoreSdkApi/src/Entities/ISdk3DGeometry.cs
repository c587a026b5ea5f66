/*
 * Describes 3D geometry made of groups of 3D primitives, with overall height, width and depth.
 */
using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdk3DGeometry : ISdkGeometry<ISdk3DGeometryGroup, ISdk3DGeometryPrimitive, ISdkVertex3D>
    {
        double Height { get; }

        double Width { get; }

        double Depth { get; }
    }
}
