/*
 * Describes an axis-aligned 2D rectangle by its min and max corners, with width, height and
 * diagonal length derived from them. It can also build such a box from every vertex of every
 * primitive in a set of 2D geometry groups.
 */
using System.Collections.Generic;

namespace Selmevex.CoreSdkApi.Math
{
    public class Sdk2DBoundingBox : ISdk2DBoundingBox
    {
        public Sdk2DBoundingBox(ISdkVertex2D min, ISdkVertex2D max)
        {
            Min = min;
            Max = max;
        }

        public ISdkVertex2D Min { get; }

        public ISdkVertex2D Max { get; }

        public double Size
        {
            get
            {
                // The diagonal length comes from the corner differences: min (0,0) and max (3,4)
                // give sqrt(9 + 16) = 5.
                return System.Math.Sqrt(System.Math.Pow(Max.X - Min.X, 2.0) + System.Math.Pow(Max.Y - Min.Y, 2.0));
            }
        }

        public double Width => Max.X - Min.X;

        public double Height => Max.Y - Min.Y;

        public static ISdk2DBoundingBox CreateBoundingBox(IEnumerable<Entities.ISdk2DGeometryGroup> geometryGroups)
        {
            // The first vertex seeds both corners, so no sentinel start values are needed. If no
            // vertex is seen at all, the zeros remain and the result is a zero-size box at the
            // origin.
            var boundsFound = false;
            double minx = 0;
            double maxx = 0;
            double miny = 0;
            double maxy = 0;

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
                            boundsFound = true;
                        }
                        else
                        {
                            // Each axis is widened on its own, so a corner need not be an input
                            // vertex: (1,5) and (4,2) give min (1,2) and max (4,5).
                            if (minx > vertex.X)
                                minx = vertex.X;
                            if (miny > vertex.Y)
                                miny = vertex.Y;
                            if (maxx < vertex.X)
                                maxx = vertex.X;
                            if (maxy < vertex.Y)
                                maxy = vertex.Y;
                        }
                    }

            return new Sdk2DBoundingBox(new SdkVertex2D(minx, miny), new SdkVertex2D(maxx, maxy));
        }
    }
}
