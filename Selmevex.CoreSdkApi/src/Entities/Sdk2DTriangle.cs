/*
 * Holds exactly three vertices and, like the line strip, derives translated or scaled triangles by
 * mapping each vertex to a new SdkVertex2D.
 */
using System.Linq;
using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    public class Sdk2DTriangle : ISdk2DTriangle
    {
        private readonly ISdkVertex2D[] vertices;

        public Sdk2DTriangle(ISdkVertex2D v1, ISdkVertex2D v2, ISdkVertex2D v3)
        {
            // The order v1, v2, v3 is kept through Transform and Scale, which read the results
            // back from indexes 0 to 2.
            vertices = new[] {v1, v2, v3};
        }

        public System.Collections.Generic.IEnumerable<ISdkVertex2D> Vertices => vertices;

        public ISdk2DGeometryPrimitive Transform(double translationX, double translationY)
        {
            // ToArray materializes the three mapped vertices so they can be passed back to the
            // constructor by index.
            var transformedVertices = Vertices
                                      .Select(vertex => new SdkVertex2D(vertex.X + translationX, vertex.Y + translationY))
                                      .ToArray();

            return new Sdk2DTriangle(transformedVertices[0], transformedVertices[1], transformedVertices[2]);
        }

        public ISdk2DGeometryPrimitive Scale(double scaleX, double scaleY)
        {
            // Example: scaling by (-1, 1) mirrors each vertex across the Y axis, so (4, 2) becomes
            // (-4, 2); the vertex order stays the same, so the triangle's winding flips.
            var transformedVertices = Vertices
                                      .Select(vertex => new SdkVertex2D(vertex.X * scaleX, vertex.Y * scaleY))
                                      .ToArray();

            return new Sdk2DTriangle(transformedVertices[0], transformedVertices[1], transformedVertices[2]);
        }
    }
}
