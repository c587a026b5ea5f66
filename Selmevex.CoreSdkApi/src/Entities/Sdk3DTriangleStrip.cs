/*
 * Holds the vertices of a 3D triangle strip, copied into an array at construction. The sequence
 * constructor requires at least three vertices.
 */
using Selmevex.CoreSdkApi.Math;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.CoreSdkApi.Entities
{
    public class Sdk3DTriangleStrip : ISdk3DTriangleStrip
    {
        private readonly ISdkVertex3D[] vertices;

        public Sdk3DTriangleStrip(IEnumerable<ISdkVertex3D> vertices)
        {
            this.vertices = vertices.ToArray();
            // The count is taken from the copied array, so a lazy sequence is enumerated only
            // once, and a two-vertex input, which forms no triangle, is rejected.
            if (this.vertices.Length < 3)
            {
                throw new ArgumentException("Too few vertices provided to Triangle Strip", nameof(vertices));
            }
        }

        /// <summary>
        /// Builds exactly one triangle. The array always has three entries here, so no count check
        /// is needed.
        /// </summary>
        public Sdk3DTriangleStrip(ISdkVertex3D v1, ISdkVertex3D v2, ISdkVertex3D v3)
        {
            vertices = new ISdkVertex3D[] { v1, v2, v3 };
        }

        public IEnumerable<ISdkVertex3D> Vertices
        {
            get { return vertices; }
        }
    }
}
