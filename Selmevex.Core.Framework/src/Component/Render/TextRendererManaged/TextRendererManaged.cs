using System;
using System.Collections.Generic;

namespace Selmevex.Core.Component.Render.TextRendererManaged
{
    /// <summary>
    /// Fills closed planar outlines with triangles. The outlines are the figures of a flattened
    /// GraphicsPath (glyph contours) or any set of planar 3D polylines: outer contours and the
    /// holes inside them, in any winding, each given as a list of points {x, y, z} that may or may
    /// not repeat its first point at the end. Whether an outline is an outer contour or a hole
    /// is decided by how deep it is nested in the others (even depth fills, odd depth is a hole),
    /// so nested outlines fill as with an alternate (even-odd) fill; outlines that overlap
    /// without one holding the other are each filled, which shows their union. Holes are bridged
    /// into their outer contour and the resulting polygon is cut into triangles by ear clipping.
    /// </summary>
    public class TextRendererManaged
    {
        /// <summary>
        /// Returns the triangles as a flat list of points, three per triangle. Every point is a
        /// new array holding the coordinates of one of the outline points, so the caller can move
        /// the result without touching the outlines. The triangles wind counter-clockwise about
        /// the normal of the outlines' plane. Outlines with fewer than three distinct points or
        /// no area add nothing; an empty list comes back when nothing can be filled.
        /// </summary>
        public List<double[]> FillMesh(List<List<double[]>> outlines)
        {
            List<double[]> triangles = new List<double[]>();
            if (outlines == null || outlines.Count == 0)
            {
                return triangles;
            }

            PlaneFrame frame;
            if (!PlaneFrame.TryCreate(outlines, out frame))
            {
                return triangles;
            }

            List<Ring> rings = new List<Ring>();
            foreach (List<double[]> outline in outlines)
            {
                Ring ring = Ring.Create(outline, frame);
                if (ring != null)
                {
                    rings.Add(ring);
                }
            }
            if (rings.Count == 0)
            {
                return triangles;
            }

            AssignNesting(rings, frame);

            foreach (Ring outer in rings)
            {
                if (outer.Depth % 2 != 0)
                {
                    continue;
                }
                List<Ring> holes = new List<Ring>();
                foreach (Ring hole in rings)
                {
                    if (hole.Depth % 2 != 0 && hole.Parent == outer)
                    {
                        holes.Add(hole);
                    }
                }
                Polygon polygon = new Polygon(outer, holes, frame);
                polygon.Triangulate(triangles);
            }

            return triangles;
        }

        /// <summary>
        /// Depth of a ring = number of rings containing it; the parent is the smallest of them.
        /// </summary>
        private static void AssignNesting(List<Ring> rings, PlaneFrame frame)
        {
            for (int i = 0; i < rings.Count; i++)
            {
                Ring inner = rings[i];
                for (int j = 0; j < rings.Count; j++)
                {
                    Ring container = rings[j];
                    if (i == j || container.AbsArea <= inner.AbsArea || !container.BoxContains(inner))
                    {
                        continue;
                    }
                    if (container.Contains(inner, frame.EpsilonArea))
                    {
                        inner.Depth++;
                        if (inner.Parent == null || container.AbsArea < inner.Parent.AbsArea)
                        {
                            inner.Parent = container;
                        }
                    }
                }
            }
        }

        private static double Cross(double ox, double oy, double ax, double ay, double bx, double by)
        {
            return (ax - ox) * (by - oy) - (ay - oy) * (bx - ox);
        }

        /// <summary>
        /// Orthonormal 2D frame in the plane of the outlines, so that counter-clockwise in the
        /// frame is counter-clockwise about the plane normal.
        /// </summary>
        private class PlaneFrame
        {
            private double ox, oy, oz;
            private double ux, uy, uz;
            private double vx, vy, vz;

            public double EpsilonLength;
            public double EpsilonArea;

            public static bool TryCreate(List<List<double[]>> outlines, out PlaneFrame frame)
            {
                frame = null;
                // Newell's method over every outline gives the plane normal, whatever the
                // direction each outline runs in.
                double nx = 0, ny = 0, nz = 0;
                double[] origin = null;
                double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
                double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
                foreach (List<double[]> outline in outlines)
                {
                    if (outline == null || outline.Count == 0)
                    {
                        continue;
                    }
                    for (int i = 0; i < outline.Count; i++)
                    {
                        double[] p = outline[i];
                        double[] q = outline[(i + 1) % outline.Count];
                        double pz = p.Length > 2 ? p[2] : 0, qz = q.Length > 2 ? q[2] : 0;
                        nx += (p[1] - q[1]) * (pz + qz);
                        ny += (pz - qz) * (p[0] + q[0]);
                        nz += (p[0] - q[0]) * (p[1] + q[1]);
                        minX = Math.Min(minX, p[0]); maxX = Math.Max(maxX, p[0]);
                        minY = Math.Min(minY, p[1]); maxY = Math.Max(maxY, p[1]);
                        minZ = Math.Min(minZ, pz); maxZ = Math.Max(maxZ, pz);
                    }
                    if (origin == null)
                    {
                        origin = outline[0];
                    }
                }
                if (origin == null)
                {
                    return false;
                }
                double extent = Math.Max(maxX - minX, Math.Max(maxY - minY, maxZ - minZ));
                double length = Math.Sqrt(nx * nx + ny * ny + nz * nz);
                if (extent <= 0 || length <= extent * extent * 1e-12)
                {
                    return false;
                }
                nx /= length; ny /= length; nz /= length;

                // u is the world axis least aligned with the normal, made perpendicular to it;
                // v = n x u completes a right-handed frame.
                double ax = 0, ay = 0, az = 0;
                if (Math.Abs(nx) <= Math.Abs(ny) && Math.Abs(nx) <= Math.Abs(nz)) ax = 1;
                else if (Math.Abs(ny) <= Math.Abs(nz)) ay = 1;
                else az = 1;
                double d = ax * nx + ay * ny + az * nz;
                double ux = ax - d * nx, uy = ay - d * ny, uz = az - d * nz;
                double ul = Math.Sqrt(ux * ux + uy * uy + uz * uz);
                ux /= ul; uy /= ul; uz /= ul;

                frame = new PlaneFrame
                {
                    ox = origin[0], oy = origin[1], oz = origin.Length > 2 ? origin[2] : 0,
                    ux = ux, uy = uy, uz = uz,
                    vx = ny * uz - nz * uy, vy = nz * ux - nx * uz, vz = nx * uy - ny * ux,
                    EpsilonLength = extent * 1e-9,
                    EpsilonArea = extent * extent * 1e-14,
                };
                return true;
            }

            public void Project(double[] p, out double x, out double y)
            {
                double dx = p[0] - ox, dy = p[1] - oy, dz = (p.Length > 2 ? p[2] : 0) - oz;
                x = dx * ux + dy * uy + dz * uz;
                y = dx * vx + dy * vy + dz * vz;
            }
        }

        /// <summary>
        /// One outline projected into the frame, without repeated points, with its signed area
        /// and box, and its place in the nesting.
        /// </summary>
        private class Ring
        {
            public readonly List<double> X = new List<double>();
            public readonly List<double> Y = new List<double>();
            public readonly List<double[]> Source = new List<double[]>();
            public double SignedArea;
            public double AbsArea;
            public double MinX, MinY, MaxX, MaxY;
            public int Depth;
            public Ring Parent;

            public static Ring Create(List<double[]> outline, PlaneFrame frame)
            {
                if (outline == null)
                {
                    return null;
                }
                Ring ring = new Ring();
                foreach (double[] point in outline)
                {
                    double x, y;
                    frame.Project(point, out x, out y);
                    int last = ring.X.Count - 1;
                    if (last >= 0 && Math.Abs(ring.X[last] - x) <= frame.EpsilonLength && Math.Abs(ring.Y[last] - y) <= frame.EpsilonLength)
                    {
                        continue;
                    }
                    ring.X.Add(x);
                    ring.Y.Add(y);
                    ring.Source.Add(point);
                }
                // The closing point (a repeat of the first) is dropped.
                while (ring.X.Count > 1 && Math.Abs(ring.X[0] - ring.X[ring.X.Count - 1]) <= frame.EpsilonLength && Math.Abs(ring.Y[0] - ring.Y[ring.Y.Count - 1]) <= frame.EpsilonLength)
                {
                    ring.X.RemoveAt(ring.X.Count - 1);
                    ring.Y.RemoveAt(ring.Y.Count - 1);
                    ring.Source.RemoveAt(ring.Source.Count - 1);
                }
                if (ring.X.Count < 3)
                {
                    return null;
                }
                double area = 0;
                ring.MinX = ring.MinY = double.MaxValue;
                ring.MaxX = ring.MaxY = double.MinValue;
                for (int i = 0; i < ring.X.Count; i++)
                {
                    int j = (i + 1) % ring.X.Count;
                    area += ring.X[i] * ring.Y[j] - ring.X[j] * ring.Y[i];
                    ring.MinX = Math.Min(ring.MinX, ring.X[i]);
                    ring.MaxX = Math.Max(ring.MaxX, ring.X[i]);
                    ring.MinY = Math.Min(ring.MinY, ring.Y[i]);
                    ring.MaxY = Math.Max(ring.MaxY, ring.Y[i]);
                }
                ring.SignedArea = area * 0.5;
                ring.AbsArea = Math.Abs(ring.SignedArea);
                if (ring.AbsArea <= frame.EpsilonArea)
                {
                    return null;
                }
                return ring;
            }

            public bool BoxContains(Ring other)
            {
                return MinX <= other.MinX && MinY <= other.MinY && MaxX >= other.MaxX && MaxY >= other.MaxY;
            }

            /// <summary>
            /// True when none of the other ring's points lies outside this ring and at least one
            /// lies inside; points on this ring's edges are not counted, so touching contours still
            /// nest, while contours that cross each other do not.
            /// </summary>
            public bool Contains(Ring other, double epsilonArea)
            {
                int inside = 0;
                for (int i = 0; i < other.X.Count; i++)
                {
                    int where = Locate(other.X[i], other.Y[i], epsilonArea);
                    if (where < 0)
                    {
                        return false;
                    }
                    if (where > 0)
                    {
                        inside++;
                    }
                }
                return inside > 0;
            }

            /// <summary>
            /// 1 inside, -1 outside, 0 on an edge (crossing-number test).
            /// </summary>
            private int Locate(double px, double py, double epsilonArea)
            {
                bool inside = false;
                int count = X.Count;
                for (int i = 0, j = count - 1; i < count; j = i++)
                {
                    double xi = X[i], yi = Y[i], xj = X[j], yj = Y[j];
                    double cross = Cross(xj, yj, xi, yi, px, py);
                    double segmentLengthSquared = (xi - xj) * (xi - xj) + (yi - yj) * (yi - yj);
                    if (Math.Abs(cross) <= epsilonArea + 1e-12 * segmentLengthSquared &&
                        px >= Math.Min(xi, xj) - 1e-12 && px <= Math.Max(xi, xj) + 1e-12 &&
                        py >= Math.Min(yi, yj) - 1e-12 && py <= Math.Max(yi, yj) + 1e-12)
                    {
                        return 0;
                    }
                    if ((yi > py) != (yj > py) && px < (xj - xi) * (py - yi) / (yj - yi) + xi)
                    {
                        inside = !inside;
                    }
                }
                return inside ? 1 : -1;
            }
        }

        /// <summary>
        /// An outer ring with its holes bridged in, held as a circular list of point numbers.
        /// </summary>
        private class Polygon
        {
            private readonly List<double> x = new List<double>();
            private readonly List<double> y = new List<double>();
            private readonly List<double[]> source = new List<double[]>();
            private List<int> order = new List<int>();
            private readonly PlaneFrame frame;

            public Polygon(Ring outer, List<Ring> holes, PlaneFrame frame)
            {
                this.frame = frame;
                List<int> outerPoints = AddRing(outer, true);
                order.AddRange(outerPoints);

                // Holes are bridged from the one reaching furthest in +x to the least, so each
                // bridge is drawn to a boundary that already includes the holes to its right.
                List<List<int>> holePoints = new List<List<int>>();
                foreach (Ring hole in holes)
                {
                    holePoints.Add(AddRing(hole, false));
                }
                holePoints.Sort((a, b) => MaxX(b).CompareTo(MaxX(a)));
                foreach (List<int> hole in holePoints)
                {
                    BridgeHole(hole);
                }
            }

            private double MaxX(List<int> points)
            {
                double max = double.MinValue;
                foreach (int p in points)
                {
                    max = Math.Max(max, x[p]);
                }
                return max;
            }

            /// <summary>
            /// Adds the ring's points, counter-clockwise for the outer ring and clockwise for a
            /// hole, and returns their numbers in that order.
            /// </summary>
            private List<int> AddRing(Ring ring, bool counterClockwise)
            {
                List<int> points = new List<int>();
                int count = ring.X.Count;
                bool reverse = (ring.SignedArea > 0) != counterClockwise;
                for (int k = 0; k < count; k++)
                {
                    int i = reverse ? count - 1 - k : k;
                    points.Add(x.Count);
                    x.Add(ring.X[i]);
                    y.Add(ring.Y[i]);
                    source.Add(ring.Source[i]);
                }
                return points;
            }

            private bool SamePoint(int a, int b)
            {
                return Math.Abs(x[a] - x[b]) <= frame.EpsilonLength && Math.Abs(y[a] - y[b]) <= frame.EpsilonLength;
            }

            private double Cross(int o, int a, int b)
            {
                return TextRendererManaged.Cross(x[o], y[o], x[a], y[a], x[b], y[b]);
            }

            /// <summary>
            /// Joins the hole to the boundary by a two-way cut from the hole's rightmost point M
            /// to a boundary point P that M can see (Eberly's construction): the ray from M in +x
            /// meets the boundary at I; P is the end of the hit edge further in +x, unless a
            /// reflex point lies in triangle M I P, in which case the one at the smallest angle
            /// to the ray is taken.
            /// </summary>
            private void BridgeHole(List<int> hole)
            {
                int mAt = 0;
                for (int k = 1; k < hole.Count; k++)
                {
                    int p = hole[k], m = hole[mAt];
                    if (x[p] > x[m] || (x[p] == x[m] && y[p] < y[m]))
                    {
                        mAt = k;
                    }
                }
                int mPoint = hole[mAt];
                double mx = x[mPoint], my = y[mPoint];

                int count = order.Count;
                double bestX = double.MaxValue;
                int bestEdge = -1;
                int hitPointAt = -1;
                for (int k = 0; k < count; k++)
                {
                    int a = order[k], b = order[(k + 1) % count];
                    double ay = y[a], by = y[b];
                    if ((ay > my && by > my) || (ay < my && by < my))
                    {
                        continue;
                    }
                    double ix;
                    int endPointAt = -1;
                    if (ay == my && by == my)
                    {
                        ix = Math.Min(x[a], x[b]);
                        endPointAt = x[a] <= x[b] ? k : (k + 1) % count;
                    }
                    else if (ay == my)
                    {
                        ix = x[a];
                        endPointAt = k;
                    }
                    else if (by == my)
                    {
                        ix = x[b];
                        endPointAt = (k + 1) % count;
                    }
                    else
                    {
                        ix = x[a] + (my - ay) * (x[b] - x[a]) / (by - ay);
                    }
                    if (ix < mx - frame.EpsilonLength || ix >= bestX)
                    {
                        continue;
                    }
                    bestX = ix;
                    bestEdge = k;
                    hitPointAt = endPointAt;
                }

                int pAt;
                if (bestEdge < 0)
                {
                    pAt = NearestAt(mPoint);
                }
                else if (hitPointAt >= 0)
                {
                    pAt = hitPointAt;
                }
                else
                {
                    int a = bestEdge, b = (bestEdge + 1) % count;
                    pAt = x[order[a]] >= x[order[b]] ? a : b;
                    int pPoint = order[pAt];
                    double ix = bestX, iy = my;
                    double bestCos = -2;
                    double bestDistance = double.MaxValue;
                    int reflexAt = -1;
                    for (int k = 0; k < count; k++)
                    {
                        int r = order[k];
                        if (k == pAt || SamePoint(r, pPoint))
                        {
                            continue;
                        }
                        int prev = order[(k + count - 1) % count], next = order[(k + 1) % count];
                        if (Cross(prev, r, next) > frame.EpsilonArea)
                        {
                            continue;
                        }
                        if (!InTriangle(mx, my, ix, iy, x[pPoint], y[pPoint], x[r], y[r]))
                        {
                            continue;
                        }
                        double dx = x[r] - mx, dy = y[r] - my;
                        double distance = Math.Sqrt(dx * dx + dy * dy);
                        if (distance <= frame.EpsilonLength)
                        {
                            continue;
                        }
                        double cos = dx / distance;
                        if (cos > bestCos + 1e-12 || (Math.Abs(cos - bestCos) <= 1e-12 && distance < bestDistance))
                        {
                            bestCos = cos;
                            bestDistance = distance;
                            reflexAt = k;
                        }
                    }
                    if (reflexAt >= 0)
                    {
                        pAt = reflexAt;
                    }
                }

                // Where earlier bridges left several copies of P, the cut must leave from the copy
                // whose corner opens towards M.
                for (int k = 0; k < count; k++)
                {
                    if (SamePoint(order[k], order[pAt]) && OpensTowards(k, mPoint))
                    {
                        pAt = k;
                        break;
                    }
                }

                List<int> spliced = new List<int>(count + hole.Count + 2);
                for (int k = 0; k <= pAt; k++)
                {
                    spliced.Add(order[k]);
                }
                for (int k = 0; k <= hole.Count; k++)
                {
                    spliced.Add(hole[(mAt + k) % hole.Count]);
                }
                spliced.Add(order[pAt]);
                for (int k = pAt + 1; k < count; k++)
                {
                    spliced.Add(order[k]);
                }
                order = spliced;
            }

            private int NearestAt(int point)
            {
                int nearestAt = 0;
                double nearest = double.MaxValue;
                for (int k = 0; k < order.Count; k++)
                {
                    double dx = x[order[k]] - x[point], dy = y[order[k]] - y[point];
                    double distance = dx * dx + dy * dy;
                    if (distance < nearest)
                    {
                        nearest = distance;
                        nearestAt = k;
                    }
                }
                return nearestAt;
            }

            /// <summary>
            /// True when the direction from the corner at order position k towards the point lies
            /// inside the polygon's angle at that corner.
            /// </summary>
            private bool OpensTowards(int k, int point)
            {
                int count = order.Count;
                int prev = order[(k + count - 1) % count], corner = order[k], next = order[(k + 1) % count];
                bool leftOfIncoming = Cross(prev, corner, point) > 0;
                bool leftOfOutgoing = Cross(corner, next, point) > 0;
                if (Cross(prev, corner, next) >= 0)
                {
                    return leftOfIncoming && leftOfOutgoing;
                }
                return leftOfIncoming || leftOfOutgoing;
            }

            private bool InTriangle(double ax, double ay, double bx, double by, double cx, double cy, double px, double py)
            {
                double e = frame.EpsilonArea;
                double d1 = TextRendererManaged.Cross(ax, ay, bx, by, px, py);
                double d2 = TextRendererManaged.Cross(bx, by, cx, cy, px, py);
                double d3 = TextRendererManaged.Cross(cx, cy, ax, ay, px, py);
                bool hasNegative = d1 < -e || d2 < -e || d3 < -e;
                bool hasPositive = d1 > e || d2 > e || d3 > e;
                return !(hasNegative && hasPositive);
            }

            /// <summary>
            /// Ear clipping over the circular list. A corner is an ear when it turns left and no
            /// reflex point (other than copies of the ear's own corners) lies in or on its
            /// triangle. Flat corners enclose nothing and are dropped without a triangle. When no
            /// ear is left because of rounding, the flattest convex corner is cut anyway, so the
            /// loop always ends.
            /// </summary>
            public void Triangulate(List<double[]> triangles)
            {
                int count = order.Count;
                int[] prev = new int[count];
                int[] next = new int[count];
                for (int k = 0; k < count; k++)
                {
                    prev[k] = (k + count - 1) % count;
                    next[k] = (k + 1) % count;
                }
                int remaining = count;
                int current = 0;
                int sinceLastCut = 0;
                while (remaining > 3)
                {
                    int a = prev[current], b = next[current];
                    double turn = Cross(order[a], order[current], order[b]);
                    bool cut = false;
                    if (Math.Abs(turn) <= frame.EpsilonArea)
                    {
                        cut = true;
                    }
                    else if (turn > frame.EpsilonArea && IsEar(a, current, b, prev, next, remaining))
                    {
                        Emit(triangles, order[a], order[current], order[b]);
                        cut = true;
                    }
                    else if (sinceLastCut > remaining)
                    {
                        current = FlattestConvex(current, next, prev, remaining);
                        a = prev[current];
                        b = next[current];
                        if (Cross(order[a], order[current], order[b]) > frame.EpsilonArea)
                        {
                            Emit(triangles, order[a], order[current], order[b]);
                        }
                        cut = true;
                    }

                    if (cut)
                    {
                        next[a] = b;
                        prev[b] = a;
                        remaining--;
                        current = a;
                        sinceLastCut = 0;
                    }
                    else
                    {
                        current = b;
                        sinceLastCut++;
                    }
                }
                if (remaining == 3)
                {
                    int a = prev[current], b = next[current];
                    if (Cross(order[a], order[current], order[b]) > frame.EpsilonArea)
                    {
                        Emit(triangles, order[a], order[current], order[b]);
                    }
                }
            }

            private bool IsEar(int a, int corner, int b, int[] prev, int[] next, int remaining)
            {
                int pa = order[a], pc = order[corner], pb = order[b];
                int k = next[b];
                for (int visited = 0; visited < remaining - 3; visited++, k = next[k])
                {
                    int p = order[k];
                    if (SamePoint(p, pa) || SamePoint(p, pc) || SamePoint(p, pb))
                    {
                        continue;
                    }
                    if (Cross(order[prev[k]], p, order[next[k]]) > frame.EpsilonArea)
                    {
                        continue;
                    }
                    if (InTriangle(x[pa], y[pa], x[pc], y[pc], x[pb], y[pb], x[p], y[p]))
                    {
                        return false;
                    }
                }
                return true;
            }

            private int FlattestConvex(int start, int[] next, int[] prev, int remaining)
            {
                int best = start;
                double bestTurn = double.MaxValue;
                int k = start;
                for (int visited = 0; visited < remaining; visited++, k = next[k])
                {
                    double turn = Cross(order[prev[k]], order[k], order[next[k]]);
                    if (turn > 0 && turn < bestTurn)
                    {
                        bestTurn = turn;
                        best = k;
                    }
                }
                return best;
            }

            private void Emit(List<double[]> triangles, int a, int b, int c)
            {
                triangles.Add((double[])source[a].Clone());
                triangles.Add((double[])source[b].Clone());
                triangles.Add((double[])source[c].Clone());
            }
        }
    }
}
