/*
 * Builds and removes section caps for a document's named views. Both public add methods run
 * AddViewCaps, which differs only in whether each cap is also added to the view's owner component.
 * For each view with clipping planes, each plane and each part occurrence under the owner's first
 * occurrence, Section cuts the mesh into segments and JoinSegments chains them into outlines. The
 * outlines are then optionally compressed, filled by Fill and turned into triangle primitives by
 * Triangles. DeleteTemporaryLightWeightViewCaps later tells light-weight caps apart by their
 * absence from the owner component.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Section caps: where a view's clipping plane cuts a part, the cut is closed with a filled
    /// outline. The outline is the plane's intersection with the part's mesh, in the coordinates of
    /// the component that owns the view; each cap is a SectionCap supplemental geometry named
    /// "Selmevex_Cap_...", one for each part occurrence and plane, and faces the side the plane's
    /// normal points away from. Heavy-weight caps belong to the view's component; light-weight
    /// caps are only held by the view, until DeleteTemporaryLightWeightViewCaps.
    /// </summary>
    public class CapTool : ICapTool
    {
        /// <summary>
        /// Read only in AddViewCaps, where it is passed to CapInData.Compress together with this
        /// tool.
        /// </summary>
        private readonly bool fullCompression;
        /// <summary>
        /// Read only in Fill, where each triangle is appended a second time with its corners
        /// reversed.
        /// </summary>
        private readonly bool doubleSided;

        /// <param name="fullCompression">Whether compressing an outline also drops its short edges and slight turns.</param>
        /// <param name="doubleSided">Whether the caps are filled on both sides.</param>
        public CapTool(bool fullCompression, bool doubleSided)
        {
            this.fullCompression = fullCompression;
            this.doubleSided = doubleSided;
        }

        public bool DocumentContainsCaps(ICadDocument document)
        {
            // True when at least one view holds a cap of either weight; a product with no views
            // gives false.
            return document.GetProduct().Views.Any(view => view.SectionCapGeometry.Any());
        }

        public void AddLightWeightViewCaps(ICadDocument document, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps, ProgressTracker createSubtracker)
        {
            // The caps go to the views only, so DeleteTemporaryLightWeightViewCaps can later
            // remove them.
            AddViewCaps(document, capColor, usePartOccurrenceColor, compressClippingPlaneCaps, false);
        }

        public void AddHeavyWeightViewCaps(ICadDocument document, Color capColor, bool usePartOccurrenceColor, bool compressClippingPlaneCaps, ProgressTracker createSubtracker)
        {
            AddViewCaps(document, capColor, usePartOccurrenceColor, compressClippingPlaneCaps, true);
        }

        /// <summary>
        /// Drops the points that repeat the one before them or lie on the straight line between
        /// their neighbours; rings left with fewer than three points are dropped.
        /// </summary>
        public List<List<Vector3d>> CompressPoly(List<List<Vector3d>> polygons)
        {
            var result = new List<List<Vector3d>>();
            foreach (List<Vector3d> polygon in polygons)
            {
                var points = new List<Vector3d>();
                foreach (Vector3d point in polygon)
                {
                    // Only consecutive repeats are removed here; a closing point equal to the
                    // first is removed by the next pass, where its before and after neighbours are
                    // the same two points.
                    if (points.Count == 0 || points[points.Count - 1].DistanceBetween(point) > 1e-12)
                        points.Add(point);
                }

                // The index is not advanced after a removal, so the point that slides into slot i
                // is tested against its new neighbours; the ring wraps cyclically. Example:
                // (0,0,0),(1,0,0),(2,0,0),(2,1,0) loses (1,0,0), then keeps (2,0,0).
                for (int i = 0; i < points.Count && points.Count > 2;)
                {
                    Vector3d before = points[(i + points.Count - 1) % points.Count], after = points[(i + 1) % points.Count];
                    Vector3d toPoint = points[i].Subtract(before), toAfter = after.Subtract(before);
                    // The cross-product tolerance scales with the squared span, so it is relative.
                    // The dot and length tests remove a point only if it lies between its
                    // neighbours, so a spike going back or overshooting is kept.
                    if (toPoint.Cross(toAfter).Length() <= 1e-9 * toAfter.LengthSquared() && toPoint.Dot(toAfter) >= 0 && toPoint.LengthSquared() <= toAfter.LengthSquared())
                        points.RemoveAt(i);
                    else
                        i++;
                }

                if (points.Count > 2)
                    result.Add(points);
            }

            return result;
        }

        /// <summary>
        /// Removes from each view the caps its component does not hold.
        /// </summary>
        public void DeleteTemporaryLightWeightViewCaps(ICadDocument document)
        {
            foreach (INamedView view in document.GetProduct().Views)
            {
                // A view without an owner component keeps none of its caps.
                var kept = view.SectionCapGeometry.Where(cap => view.OwnerComponent != null && view.OwnerComponent.SupplementalGeometry.Contains(cap)).ToList();
                // When nothing would be removed, the view is left untouched.
                if (kept.Count == view.SectionCapGeometry.Count())
                    continue;
                view.ClearSectionCapGeometry();
                // The kept caps are re-added in their original order.
                kept.ForEach(view.AddSectionCapGeometry);
            }
        }

        private void AddViewCaps(ICadDocument document, Color capColor, bool usePartOccurrenceColor, bool compress, bool heavyWeight)
        {
            foreach (INamedView view in document.GetProduct().Views.Where(v => v.ClippingPlaneCount > 0).ToList())
            {
                ICadDagComponent owner = view.OwnerComponent;
                // Only the owner's first occurrence is used; a view with no owner, or an owner
                // with no occurrences, gets no caps.
                ICadComponentOccurrence ownerOccurrence = owner?.Occurrences.FirstOrDefault();
                if (ownerOccurrence == null)
                    continue;

                // The part's full transform is combined with this inverse, so mesh points are
                // expressed relative to the owner. The plane is then tested in that same frame.
                Matrix4x4 worldToOwner = ownerOccurrence.GetFullyResolvedTransform().Inverse();
                int planeIndex = 0;
                foreach (Plane3d plane in view.ClippingPlanes)
                {
                    // Counting starts at 1 because the increment comes before use.
                    planeIndex++;
                    foreach (ICadPartOccurrence occurrence in PartOccurrencesUnder(ownerOccurrence))
                    {
                        PartMesh mesh = occurrence.GetMesh();
                        // Parts without a mesh get no cap.
                        if (mesh == null)
                            continue;

                        var capIn = new CapInData(plane.NormalVector.Normalize()) { polygons = Section(mesh, occurrence.GetFullyResolvedTransform().Multiply(worldToOwner), plane) };
                        if (capIn.polygons.Count == 0)
                            continue;
                        if (compress)
                            capIn.Compress(this, fullCompression);

                        CapOutData capOut = Fill(capIn);
                        // An outline that fills to no triangles creates no cap.
                        if (capOut.triangleCoords.Count == 0)
                            continue;

                        // ?? binds tighter than ?:, so the occurrence override wins over the
                        // part's dominant color, and capColor is used only when
                        // usePartOccurrenceColor is false.
                        Color4f color = usePartOccurrenceColor ? occurrence.OverrideColorToDisplay ?? occurrence.ReferencedPart.DominantColor : new Color4f(capColor);
                        // View "Front", plane 2 and occurrence 17 give "Selmevex_Cap_Front_2_17".
                        // The invariant culture keeps the digits independent of locale.
                        string name = string.Format(CultureInfo.InvariantCulture, "Selmevex_Cap_{0}_{1}_{2}", view.Name, planeIndex, occurrence.Id);
                        ICadSupplementalGeometry cap = owner.CreateCadGeometry(name, SupplementalGeometryType.SectionCap);
                        cap.Name = cap.PublishedName = name;
                        cap.SectionCapPartOccurrenceId = occurrence.Id;
                        cap.VisualRepresentation = Triangles(capOut.triangleCoords, color);
                        // Only heavy-weight caps are added to the owner component.
                        if (heavyWeight)
                            owner.AddGeometry(cap);
                        view.AddSectionCapGeometry(cap);
                    }
                }
            }
        }

        private static IEnumerable<ICadPartOccurrence> PartOccurrencesUnder(ICadComponentOccurrence occurrence)
        {
            if (occurrence is ICadPartOccurrence part)
                return new[] { part };
            // Assemblies are searched recursively through their nodes; any other kind of
            // occurrence yields nothing.
            return (occurrence as ICadAssemblyOccurrence)?.Nodes.SelectMany(PartOccurrencesUnder) ?? Enumerable.Empty<ICadPartOccurrence>();
        }

        /// <summary>
        /// The closed outlines where the plane cuts the mesh, placed by the transform. Each
        /// triangle that has corners on both sides gives one segment; segments are joined where
        /// they end at the same point. A crossing point is worked out from its edge's corners in
        /// one fixed order, so the two triangles sharing the edge give exactly the same point.
        /// </summary>
        private static List<List<Vector3d>> Section(PartMesh mesh, Matrix4x4 transform, Plane3d plane)
        {
            // The normal is normalized, so the dot products below are true signed distances.
            Vector3d normal = plane.NormalVector.Normalize();
            var segments = new List<Vector3d[]>();
            foreach (TriStripFace face in mesh.TriStripFaceList)
            {
                foreach (TriStrip strip in face.StripData)
                {
                    // Strip triangle k uses vertices k, k+1 and k+2. Winding does not matter here
                    // because segments carry no direction.
                    for (int k = 0; k + 2 < strip.vertexList.Count; k++)
                    {
                        Vector3d[] corners = Enumerable.Range(k, 3).Select(i => Position(mesh, transform, strip.vertexList[i])).ToArray();
                        double[] distances = corners.Select(c => c.Subtract(plane.PointOnPlane).Dot(normal)).ToArray();
                        var crossings = new List<Vector3d>();
                        for (int i = 0; i < 3; i++)
                        {
                            int j = (i + 1) % 3;
                            // A corner exactly on the plane counts as the positive side, so a
                            // triangle touching the plane at one corner while lying on the
                            // positive side gives no crossing.
                            if ((distances[i] >= 0) != (distances[j] >= 0))
                                crossings.Add(Crossing(corners[i], distances[i], corners[j], distances[j]));
                        }

                        // Distances 0, -1 and -1 give two crossings at the same corner, and that
                        // zero-length segment is dropped.
                        if (crossings.Count == 2 && crossings[0].DistanceBetween(crossings[1]) > 0)
                            segments.Add(crossings.ToArray());
                    }
                }
            }

            return JoinSegments(segments);
        }

        private static Vector3d Position(PartMesh mesh, Matrix4x4 transform, int vertex)
        {
            Coords3f p = mesh.PositionList[mesh.Vertex2PositionMap[vertex]];
            return transform.TransformPosition(new Vector3d(p.x, p.y, p.z));
        }

        private static Vector3d Crossing(Vector3d a, double da, Vector3d b, double db)
        {
            // The endpoints are swapped into lexicographic X, Y, Z order, so both triangles on an
            // edge compute a bit-identical point, which the exact keys in JoinSegments need.
            if (a.X > b.X || (a.X == b.X && (a.Y > b.Y || (a.Y == b.Y && a.Z > b.Z))))
                return Crossing(b, db, a, da);
            // With a distance of 1 and b distance of -3, the ratio is 1/4, giving the point a
            // quarter of the way from a to b.
            return a.ScaleAndAdd(b.Subtract(a), da / (da - db));
        }

        private static List<List<Vector3d>> JoinSegments(List<Vector3d[]> segments)
        {
            // Each exact endpoint maps to every segment that touches it.
            var ends = new Dictionary<(double, double, double), List<int>>();
            for (int s = 0; s < segments.Count; s++)
            {
                foreach (Vector3d end in segments[s])
                {
                    if (!ends.TryGetValue(Key(end), out List<int> list))
                        ends.Add(Key(end), list = new List<int>());
                    list.Add(s);
                }
            }

            var used = new bool[segments.Count];
            var outlines = new List<List<Vector3d>>();
            for (int first = 0; first < segments.Count; first++)
            {
                if (used[first])
                    continue;
                used[first] = true;
                var outline = new List<Vector3d> { segments[first][0] };
                Vector3d current = segments[first][1];
                // The walk stops on returning to the start, which is not repeated, or when no
                // unused segment continues. An open chain is still kept.
                while (Key(current) != Key(outline[0]))
                {
                    outline.Add(current);
                    // The lowest-index unused segment at the point is taken.
                    int next = ends[Key(current)].Where(s => !used[s]).DefaultIfEmpty(-1).First();
                    if (next < 0)
                        break;
                    used[next] = true;
                    // Moves to the segment's other end.
                    current = Key(segments[next][0]) == Key(current) ? segments[next][1] : segments[next][0];
                }

                // Chains of one or two points enclose no area and are dropped.
                if (outline.Count > 2)
                    outlines.Add(outline);
            }

            return outlines;
        }

        /// <summary>
        /// Exact coordinates are compared with no tolerance.
        /// </summary>
        private static (double, double, double) Key(Vector3d point) => (point.X, point.Y, point.Z);

        /// <summary>
        /// Fills the outlines (nested ones as holes) with triangles facing against the plane's
        /// normal, and also along it when double sided.
        /// </summary>
        private CapOutData Fill(CapInData capIn)
        {
            var capOut = new CapOutData(capIn.planeNormal);
            List<double[]> corners = new TextRendererManaged.TextRendererManaged().FillMesh(capIn.polygons.Select(p => p.Select(v => new[] { v.X, v.Y, v.Z }).ToList()).ToList());
            // Corners come three per triangle, and any trailing partial triangle is ignored.
            for (int i = 0; i + 2 < corners.Count; i += 3)
            {
                var triangle = corners.Skip(i).Take(3).Select(c => new Vector3d(c[0], c[1], c[2])).ToList();
                // A triangle whose normal points along the plane normal is reversed, and a
                // zero-area triangle is left as is.
                if (triangle[1].Subtract(triangle[0]).Cross(triangle[2].Subtract(triangle[0])).Dot(capIn.planeNormal) > 0)
                    triangle.Reverse();
                capOut.triangleCoords.AddRange(triangle);
                if (doubleSided)
                    capOut.triangleCoords.AddRange(Enumerable.Reverse(triangle));
            }

            return capOut;
        }

        private static Primitives Triangles(List<Vector3d> triangleCoords, Color4f color)
        {
            var primitives = new Primitives { ObjectType = ObjectType.SectionCap };
            var group = new PrimitiveGroup(PrimitiveType.Triangles, color);
            primitives.AddPrimitiveGroup(group);
            var indices = new List<int>();
            primitives.AddVertexIndexList(group, indices);
            foreach (Vector3d corner in triangleCoords)
                indices.Add(primitives.AddVertex(corner));
            return primitives;
        }
    }
}
