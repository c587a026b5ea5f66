/*
 * Describes an axis-aligned 3D box by its min and max corners. It builds a box around all vertices
 * of a set of 3D geometry groups by walking them group by group and primitive by primitive,
 * growing each axis separately.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.CoreSdkApi.Math
{
    public class Sdk3DBoundingBox : ISdk3DBoundingBox
    {
        public Sdk3DBoundingBox(ISdkVertex3D min, ISdkVertex3D max)
        {
            Min = min;
            Max = max;
        }

        public ISdkVertex3D Min { get; }

        public ISdkVertex3D Max { get; }

        public double DiagonalSize
        {
            get
            {
                // The per-axis extents form a vector whose Length is reported. For min (1,2,3) and
                // max (4,6,3), that vector is (3,4,0).
                var xDelta = Max.X - Min.X;
                var yDelta = Max.Y - Min.Y;
                var zDelta = Max.Z - Min.Z;
                var sizeVector = new SdkVector3D(xDelta, yDelta, zDelta);
                return sizeVector.Length;
            }
        }

        public static ISdk3DBoundingBox CreateBoundingBox(IEnumerable<Entities.ISdk3DGeometryGroup> geometryGroups)
        {
            // boundsFound makes the first vertex seed all six limits. With no groups, no
            // primitives or only empty vertex lists, the result is a zero-size box at (0,0,0), the
            // same value the factory returns for an empty framework box.
            var boundsFound = false;
            double minx = 0;
            double maxx = 0;
            double miny = 0;
            double maxy = 0;
            double minz = 0;
            double maxz = 0;

            foreach (var group in geometryGroups)
                foreach (var primitive in group.Primitives)
                    foreach (var vertex in primitive.Vertices)
                    {
                        if (!boundsFound)
                        {
                            minx = vertex.X;
                            maxx = minx;
                            miny = vertex.Y;
                            maxy = miny;
                            minz = vertex.Z;
                            maxz = minz;
                            boundsFound = true;
                        }
                        else
                        {
                            // Min and max are taken per axis, so a corner can mix coordinates from
                            // different vertices: (0,5,1) and (2,1,3) give min (0,1,1) and max
                            // (2,5,3).
                            minx = System.Math.Min(minx, vertex.X);
                            miny = System.Math.Min(miny, vertex.Y);
                            minz = System.Math.Min(minz, vertex.Z);
                            maxx = System.Math.Max(maxx, vertex.X);
                            maxy = System.Math.Max(maxy, vertex.Y);
                            maxz = System.Math.Max(maxz, vertex.Z);
                        }
                    }

            return new Sdk3DBoundingBox(new SdkVertex3D(minx, miny, minz), new SdkVertex3D(maxx, maxy, maxz));
        }
    }
}
