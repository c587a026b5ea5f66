/*
 * Holds a 3D point set. The vertices are copied into an array once at construction and are
 * returned through Vertices in input order.
 */
using Selmevex.CoreSdkApi.Math;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.CoreSdkApi.Entities
{
    public class Sdk3DPoints : ISdk3DPoints
    {
        private readonly ISdkVertex3D[] vertices;

        public Sdk3DPoints(IEnumerable<ISdkVertex3D> vertices)
        {
            this.vertices = vertices.ToArray();
        }

        public IEnumerable<ISdkVertex3D> Vertices
        {
            get { return vertices; }
        }
    }
}
