using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    /// <summary>
    /// A primitive of 3D geometry: points, a line strip or a triangle strip.
    /// </summary>
    public interface ISdk3DGeometryPrimitive : ISdkGeometryPrimitive<ISdkVertex3D>
    {
    }

    public interface ISdk3DPoints : ISdk3DGeometryPrimitive
    {
    }

    public interface ISdk3DLineStrip : ISdk3DGeometryPrimitive
    {
    }

    public interface ISdk3DTriangleStrip : ISdk3DGeometryPrimitive
    {
    }

    /// <summary>
    /// 3D primitives of one colour.
    /// </summary>
    public interface ISdk3DGeometryGroup : ISdkGeometryGroup<ISdk3DGeometryPrimitive, ISdkVertex3D>
    {
    }
}
