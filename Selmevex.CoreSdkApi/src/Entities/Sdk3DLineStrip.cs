/*
 * Holds the vertices of a 3D line strip. The input is copied into an array at construction, so
 * later changes to the source sequence do not show through Vertices.
 */
using Selmevex.CoreSdkApi.Math;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.CoreSdkApi.Entities
{
    public class Sdk3DLineStrip : ISdk3DLineStrip
    {
        private readonly ISdkVertex3D[] vertices;

        public Sdk3DLineStrip(IEnumerable<ISdkVertex3D> vertices)
        {
            this.vertices = vertices.ToArray();
        }

        public IEnumerable<ISdkVertex3D> Vertices
        {
            get { return vertices; }
        }
    }
}
