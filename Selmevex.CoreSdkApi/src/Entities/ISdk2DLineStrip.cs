namespace Selmevex.CoreSdkApi.Entities
{
    /// <summary>
    /// Connected 2D line segments through the vertices in order.
    /// </summary>
    public interface ISdk2DLineStrip : ISdk2DGeometryPrimitive
    {
    }

    /// <summary>
    /// A filled 2D triangle of three vertices.
    /// </summary>
    public interface ISdk2DTriangle : ISdk2DGeometryPrimitive
    {
    }
}
