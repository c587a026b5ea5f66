/*
 * Stores a polyline as a vertex array and derives translated or scaled strips by mapping every
 * vertex to a new SdkVertex2D.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    public class Sdk2DLineStrip : ISdk2DLineStrip
    {
        private readonly ISdkVertex2D[] vertices;

        /// <summary>
        /// ToArray snapshots the input, so later changes to the source sequence do not reach the
        /// strip, and a deferred query passed in is run only once, here.
        /// </summary>
        public Sdk2DLineStrip(IEnumerable<ISdkVertex2D> vertices)
        {
            this.vertices = vertices.ToArray();
        }

        public IEnumerable<ISdkVertex2D> Vertices => vertices;

        public ISdk2DGeometryPrimitive Transform(double translationX, double translationY)
        {
            // Example: vertex (2, 3) translated by (1, -1) becomes (3, 2).
            var transformedVertices = Vertices
                                      .Select(vertex => new SdkVertex2D(vertex.X + translationX, vertex.Y + translationY));

            return new Sdk2DLineStrip(transformedVertices);
        }

        public ISdk2DGeometryPrimitive Scale(double scaleX, double scaleY)
        {
            // Each axis scales on its own: vertex (2, 3) scaled by (2, 0.5) becomes (4, 1.5).
            var transformedVertices = Vertices
                                      .Select(vertex => new SdkVertex2D(vertex.X * scaleX, vertex.Y * scaleY));

            return new Sdk2DLineStrip(transformedVertices);
        }
    }
}
