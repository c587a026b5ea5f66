/*
 * Wraps 3D geometry groups together with the axis-aligned box around all their vertices. Height,
 * width and depth are the box's extents along Y, X and Z, and are zero when there are no vertices.
 */
using Selmevex.CoreSdkApi.Math;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.CoreSdkApi.Entities
{
    public class Sdk3DGeometry : ISdk3DGeometry
    {
        public Sdk3DGeometry(IEnumerable<ISdk3DGeometryGroup> geometry)
        {
            // The input is materialized once, so Geometry and the bounding box both come from the
            // same snapshot even when the source sequence is lazy.
            var geometryGroups = geometry.ToArray();
            Geometry = geometryGroups;
            BoundingBox = Sdk3DBoundingBox.CreateBoundingBox(geometryGroups);
        }

        public IEnumerable<ISdk3DGeometryGroup> Geometry { get; }

        public ISdk3DBoundingBox BoundingBox { get; }

        public double Height => BoundingBox.Max.Y - BoundingBox.Min.Y;

        public double Width => BoundingBox.Max.X - BoundingBox.Min.X;

        public double Depth => BoundingBox.Max.Z - BoundingBox.Min.Z;
    }
}
