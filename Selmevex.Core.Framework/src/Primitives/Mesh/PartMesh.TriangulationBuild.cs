/*
 * Builds a mesh part's triangulation from triangle strips, orients its triangles into
 * outward-facing shells and groups them into faces. GenerateTriangulation clears the shared state.
 * It decodes each strip into triangles that AddTriangleToTriangulation registers in _allTriangles,
 * the per-position index _trianglesAtPositionIndex and _boundingBox, and then runs
 * OrientTriangles. OrientTriangles casts rays along triangle normals through
 * LineIntersectsTriangle to choose outward seeds, grows shells from them and then drops shells
 * enclosed by closed shells. AssignFaces runs separately and flood-fills face ids across neighbor
 * links, splitting faces where vertex normals differ by more than a given angle.
 */
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json;

using DoubleVector = System.Collections.Generic.List<double>;
using FloatVector = System.Collections.Generic.List<float>;
using IntVector = System.Collections.Generic.List<int>;

using CoordList = System.Collections.Generic.List<System.Collections.Generic.List<double>>;


using System.Runtime;
using System.Security.Policy;
using static Selmevex.Core.Framework.Primitives.Mesh.PartMesh.Triangulation;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    public partial class PartMesh
    {
        public partial class Triangulation
        {
            /// <summary>
            /// Registers one triangle and caches its geometry: a bounding sphere around the vertex
            /// centroid, a point one unit along its normal, and its cross-product magnitude. With
            /// checkForUnequalEdges set, it also finds vertices of nearby triangles that lie on
            /// this triangle's edges, or this triangle's vertices that lie on their edges, and
            /// splits those edges at the end.
            /// </summary>
            public void AddTriangleToTriangulation(Triangle triangleToAdd,
                bool checkForUnequalEdges = false)
            {
                {
                    var center = new Coords3f(0, 0, 0);
                    // Vertex ids are mapped to position indices, so vertices that share a position
                    // share an index, and every lookup below is by position rather than by vertex
                    // id.
                    int[] triangleCoordIndex = new int[]
                    {
                partMesh.Vertex2PositionMap[triangleToAdd.VertexId(0)],
                partMesh.Vertex2PositionMap[triangleToAdd.VertexId(1)],
                partMesh.Vertex2PositionMap[triangleToAdd.VertexId(2)]
                    };

                    List<Coords3f> vertex = new List<Coords3f>();
                    for (int j = 0; j < 3; j++)
                    {
                        Coords3f position = partMesh.PositionList[triangleCoordIndex[j]];
                        vertex.Add(position);
                        center.x += position.x;
                        center.y += position.y;
                        center.z += position.z;

                        // Each of the three positions gets this triangle in its set, and a set is
                        // created on first use; the edge checks further down depend on this index
                        // already including the new triangle.
                        if (!_trianglesAtPositionIndex.TryGetValue(triangleCoordIndex[j],
                            out var trianglesAtThisPosition))
                        {
                            trianglesAtThisPosition = new HashSet<Triangle>();
                            _trianglesAtPositionIndex.Add(triangleCoordIndex[j], trianglesAtThisPosition);
                        }
                        trianglesAtThisPosition.Add(triangleToAdd);
                        // The bounding box only grows here; FindExteriorShellCandidate later
                        // derives its distance tolerance from the box's center and radius.
                        _boundingBox.Add(position);

                    }

                    // The coordinate sum is scaled by roughly one third to give the centroid, e.g.
                    // vertices (0,0,0), (3,0,0) and (0,3,0) sum to (3,3,0) and give about (1,1,0).
                    Vector3f.ScaleInPlace(ref center, 0.33333333f);
                    // The radius is the largest centroid-to-vertex distance, so the sphere holds
                    // all three vertices; for the example above it is the distance from (1,1,0) to
                    // (3,0,0), about 2.236.
                    var radius = 0.0f;
                    for (int j = 0; j < 3; j++)
                    {
                        var distMinusRadius =
                            Vector3f.Length(Vector3f.Minus(vertex[j], center));
                        radius = Math.Max(radius, distMinusRadius);
                    }

                    triangleToAdd.SetBoundingSphere(new BoundingSphere(center, radius));

                    Coords3f v1 = Vector3f.Minus(vertex[1], vertex[0]);
                    Coords3f v2 = Vector3f.Minus(vertex[2], vertex[0]);

                    // The cross product of the two edges from vertex 0 is perpendicular to the
                    // triangle and follows its winding: counter-clockwise order seen from a side
                    // gives a normal toward that side.
                    Coords3f normal = Vector3f.Cross(v1, v2);
                    float length = Vector3f.Length(normal);
                    // The value stored is the cross-product magnitude, which equals the
                    // parallelogram area and so twice the triangle's area; e.g. the right triangle
                    // above gives 9.
                    triangleToAdd.setArea(length);
                    // Normalizing divides by the cross length, so a triangle whose vertices are
                    // collinear gets a non-finite normal.
                    Vector3f.ScaleInPlace(ref normal, 1f / length);

                    // Only the point center plus unit normal is stored, and other methods recover
                    // the normal as NormalPoint minus the bounding-sphere center; flipping a
                    // triangle therefore has to move this point too.
                    Coords3f normalPoint = Vector3f.Plus(center, normal);

                    triangleToAdd.SetNormalPoint(normalPoint);

                    _allTriangles.Add(triangleToAdd);

                    // Edge checking runs only when the caller asks for it; AddToTriangulation asks
                    // only when the mesh has exactly one TriStripFace.
                    if (checkForUnequalEdges)
                    {
                        // Each key is an edge given by two position indices, and each value is the
                        // set of position indices to insert on that edge; using a set collapses
                        // repeated findings of the same split point.
                        Dictionary<EdgeUse, HashSet<int>> equalEdges = new Dictionary<EdgeUse, HashSet<int>>();

                        // Edge i is the edge opposite vertex i, running from position A at slot
                        // (i+1)%3 to position B at slot (i+2)%3, so the three passes cover the
                        // three edges in winding order.
                        for (int i = 0; i < 3; i++)
                        {
                            var indexA = partMesh.Vertex2PositionMap[triangleToAdd.VertexId((i + 1) % 3)];
                            var indexB = partMesh.Vertex2PositionMap[triangleToAdd.VertexId((i + 2) % 3)];
                            // These lists copy the triangles at each end, and the copies already
                            // include the new triangle because it was registered above.
                            var trianglesA = TrianglesAtPositionIndex(indexA).ToList();
                            var trianglesB = TrianglesAtPositionIndex(indexB).ToList();
                            var triangleVertexA = partMesh.PositionList[indexA];
                            var triangleVertexB = partMesh.PositionList[indexB];

                            // ab becomes the unit direction from A to B, and LengthAB keeps the
                            // original length for the ratio tests below.
                            var ab = Vector3f.Minus(partMesh.PositionList[indexB], partMesh.PositionList[indexA]);
                            var LengthAB = Vector3f.Length(ab);
                            Vector3f.ScaleInPlace(ref ab, 1.0f / LengthAB);

                            // Check for unequal edges of neighboring triangles
                            foreach (var trianglePossibleNeighborA in trianglesA)
                            {
                                // The slot at which this neighbor holds position A lets the code
                                // step to the neighbor's next vertex (+1) and previous vertex (+2)
                                // in its own winding.
                                var indexInNeighborTriangleA =
                                    TriangleCallsCorrespondingVertex(trianglePossibleNeighborA, indexA);

                                // Only triangles that touch A but not B are examined; the new
                                // triangle and any triangle already sharing the whole edge hold
                                // both ends and are skipped.
                                if (TriangleCallsCorrespondingVertex(trianglePossibleNeighborA, indexB) == -1)
                                {
                                    // P is the neighbor's vertex after A, one end of a neighbor
                                    // edge that starts at A.
                                    var indexANeighborInNeighborTriangle = partMesh.Vertex2PositionMap[
                                        trianglePossibleNeighborA.VertexId((indexInNeighborTriangleA + 1) % 3)];
                                    var possibleSplitPointAfromNeighborTriangle =
                                        partMesh.PositionList[indexANeighborInNeighborTriangle];

                                    // The unit direction from A to P is compared with ab;
                                    // IsSamePosition on two unit vectors holds when the neighbor
                                    // edge leaves A along the same line and in the same direction
                                    // as AB.
                                    var vectorA =
                                        Vector3f.Minus(possibleSplitPointAfromNeighborTriangle, triangleVertexA);
                                    var LengthA = Vector3f.Length(vectorA);
                                    Vector3f.ScaleInPlace(ref vectorA, 1.0f / LengthA);

                                    if (IsSamePosition(ab, vectorA, _SAME_POINT_TOLERANCE))
                                    {
                                        // When AB is the longer edge, P may lie on AB; otherwise B
                                        // may lie on A–P. Equal lengths take the second branch,
                                        // where the test reduces to P coinciding with B.
                                        if (LengthAB > LengthA)
                                        {
                                            // Consider an edge split if the lengths are distinct (non-degenerate)
                                            var tA = LengthA / LengthAB;
                                            var tB = 1.0f - tA;

                                            // This blends A and B with weights tB and tA to get
                                            // the point at distance LengthA from A along AB. With
                                            // LengthAB = 4 and LengthA = 1, tA = 0.25 and tB =
                                            // 0.75, giving the point one unit from A.
                                            var pointOnAB =
                                                Vector3f.LinearInterpolate(tB, triangleVertexA, tA, triangleVertexB);

                                            if (IsSamePosition(pointOnAB, possibleSplitPointAfromNeighborTriangle,
                                                    _SAME_POINT_TOLERANCE))
                                            {
                                                // P is confirmed on AB, so the new triangle's edge
                                                // A–B is marked for a split at P.
                                                var edgeUse = new EdgeUse(indexA, indexB);
                                                if (!equalEdges.TryGetValue(edgeUse, out var neighborVertices))
                                                {
                                                    neighborVertices = new HashSet<int>();
                                                    equalEdges.Add(edgeUse, neighborVertices);
                                                }

                                                neighborVertices.Add(indexANeighborInNeighborTriangle);
                                                // After a match the neighbor's other vertex is not
                                                // tested, so each neighbor adds at most one split
                                                // point in this loop.
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // The possible split point A from the triangle being added is
                                            // actually significantly closer to the vertex A of the neighbor triangle
                                            var tB = LengthAB / LengthA;
                                            // Here the neighbor edge A–P is at least as long as
                                            // AB; the blend gives the point LengthAB along A–P,
                                            // e.g. LengthA = 5 and LengthAB = 2 give tB = 0.4 and
                                            // tA = 0.6.
                                            var tA = 1.0f - tB;
                                            var possibleVertexAOfNeighborTriangle =
                                                Vector3f.LinearInterpolate(tA, triangleVertexA, tB,
                                                    possibleSplitPointAfromNeighborTriangle);

                                            // we actually found a possible split point A, so record it as needing a split point.
                                            if (IsSamePosition(possibleVertexAOfNeighborTriangle, triangleVertexB,
                                                    _SAME_POINT_TOLERANCE))
                                            {
                                                // B lies on the neighbor's edge, so the key is the
                                                // neighbor edge A–P and the point inserted is B.
                                                var edgeUse = new EdgeUse(indexA, indexANeighborInNeighborTriangle);
                                                if (!equalEdges.TryGetValue(edgeUse, out var neighborVertices))
                                                {
                                                    neighborVertices = new HashSet<int>();
                                                    equalEdges.Add(edgeUse, neighborVertices);
                                                }

                                                neighborVertices.Add(indexB);
                                                continue;
                                            }
                                        }
                                    }

                                    // With no match from the next vertex, the neighbor's previous
                                    // vertex is tried the same way; despite its name, this
                                    // variable holds a position index.
                                    int indexInNeighborTriangleB = partMesh.Vertex2PositionMap[
                                        trianglePossibleNeighborA.VertexId((indexInNeighborTriangleA + 2) % 3)];
                                    var possibleVertexinNeighborTriangleB = partMesh.PositionList[indexInNeighborTriangleB];

                                    var possibleVertexBFromNeighborTriangle =
                                        Vector3f.Minus(possibleVertexinNeighborTriangleB, triangleVertexA);
                                    var vertexBfromNeighborLength = Vector3f.Length(possibleVertexBFromNeighborTriangle);
                                    Vector3f.ScaleInPlace(ref possibleVertexBFromNeighborTriangle,
                                        1.0f / vertexBfromNeighborLength);

                                    if (IsSamePosition(ab, possibleVertexBFromNeighborTriangle, _SAME_POINT_TOLERANCE))
                                    {
                                        // Same two cases as above: the shorter neighbor edge may
                                        // end on AB, or the longer one may pass through B.
                                        if (LengthAB > vertexBfromNeighborLength)
                                        {
                                            // consider an edge split if the lengths are distinct (non-degenerate)
                                            var tA = vertexBfromNeighborLength / LengthAB;
                                            var tB = 1.0f - tA;

                                            // we actually found a possible split point B, so record it as needing a split point.
                                            var pointOnAB =
                                                Vector3f.LinearInterpolate(tB, triangleVertexA, tA, triangleVertexB);
                                            if (IsSamePosition(pointOnAB, possibleVertexinNeighborTriangleB,
                                                    _SAME_POINT_TOLERANCE))
                                            {
                                                // The candidate vertex lies on AB, so edge A–B
                                                // records it as a split point.
                                                var edgeUse = new EdgeUse(indexA, indexB);
                                                if (!equalEdges.TryGetValue(edgeUse, out var neighborVertices))
                                                {
                                                    neighborVertices = new HashSet<int>();
                                                    equalEdges.Add(edgeUse, neighborVertices);
                                                }

                                                neighborVertices.Add(indexInNeighborTriangleB);
                                            }
                                        }
                                        else
                                        {
                                            // The possible split point B from the triangle being added is
                                            // actually significantly closer to the vertex A of the neighbor triangle
                                            var tB = LengthAB / vertexBfromNeighborLength;
                                            var tA = 1.0f - tB;
                                            var possibleVertexAOfNeighborTriangle =
                                                Vector3f.LinearInterpolate(tA, triangleVertexA, tB,
                                                    possibleVertexinNeighborTriangleB);

                                            if (IsSamePosition(possibleVertexAOfNeighborTriangle, triangleVertexB,
                                                    _SAME_POINT_TOLERANCE))
                                            {
                                                // B lies on the neighbor edge from A to this vertex,
                                                // so that edge is keyed and B is the inserted point.
                                                var edgeUse = new EdgeUse(indexA, indexInNeighborTriangleB);
                                                if (!equalEdges.TryGetValue(edgeUse, out var neighborVertices))
                                                {
                                                    neighborVertices = new HashSet<int>();
                                                    equalEdges.Add(edgeUse, neighborVertices);
                                                }

                                                neighborVertices.Add(indexB);
                                            }
                                        }
                                    }
                                }
                            }

                            // Check for unequal edges of neighboring triangles
                            foreach (var trianglePossibleNeighborB in trianglesB)
                            {
                                // This loop mirrors the one above from the B end: it takes
                                // triangles that touch B but not A and looks for their vertices on
                                // AB, or for A on their edges.
                                var indexInNeighborTriangleB =
                                    TriangleCallsCorrespondingVertex(trianglePossibleNeighborB, indexB);

                                if (TriangleCallsCorrespondingVertex(trianglePossibleNeighborB, indexA) == -1)
                                {
                                    // P is the neighbor vertex after B in the neighbor's winding.
                                    var indexBNeighborInNeighborTriangle = partMesh.Vertex2PositionMap[
                                        trianglePossibleNeighborB.VertexId((indexInNeighborTriangleB + 1) % 3)];
                                    var possibleSplitPointBfromNeighborTriangle =
                                        partMesh.PositionList[indexBNeighborInNeighborTriangle];

                                    // The direction is taken from P to B, so it equals ab only
                                    // when P lies on the A side of B on the same line.
                                    var vectorB =
                                        Vector3f.Minus(triangleVertexB, possibleSplitPointBfromNeighborTriangle);
                                    var LengthB = Vector3f.Length(vectorB);
                                    Vector3f.ScaleInPlace(ref vectorB, 1.0f / LengthB);

                                    if (IsSamePosition(ab, vectorB, _SAME_POINT_TOLERANCE))
                                    {
                                        if (LengthAB > LengthB)
                                        {
                                            // consider an edge split if the lengths are distinct (non-degenerate)
                                            var tB = LengthB / LengthAB;
                                            var tA = 1.0f - tB;
                                            var pointOnAB =
                                                Vector3f.LinearInterpolate(tB, triangleVertexA, tA, triangleVertexB);

                                            if (IsSamePosition(pointOnAB, possibleSplitPointBfromNeighborTriangle,
                                                    _SAME_POINT_TOLERANCE))
                                            {
                                                // P lies on AB between the two ends, so edge A–B
                                                // gets P as a split point.
                                                var edgeUse = new EdgeUse(indexA, indexB);
                                                if (!equalEdges.TryGetValue(edgeUse, out var neighborVertices))
                                                {
                                                    neighborVertices = new HashSet<int>();
                                                    equalEdges.Add(edgeUse, neighborVertices);
                                                }

                                                neighborVertices.Add(indexBNeighborInNeighborTriangle);
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // The possible split point B from the triangle being added is
                                            // actually significantly closer to the vertex B of the neighbor triangle
                                            var tA = LengthAB / LengthB;
                                            var tB = 1.0f - tA;
                                            var possibleVertexAOfNeighborTriangle =
                                                Vector3f.LinearInterpolate(tA, possibleSplitPointBfromNeighborTriangle,
                                                    tB, triangleVertexB);

                                            if (IsSamePosition(possibleVertexAOfNeighborTriangle, triangleVertexA,
                                                    _SAME_POINT_TOLERANCE))
                                            {
                                                // A lies on the neighbor edge from P to B, so that
                                                // edge is keyed and A is the inserted point.
                                                var edgeUse = new EdgeUse(indexBNeighborInNeighborTriangle, indexB);
                                                if (!equalEdges.TryGetValue(edgeUse, out var neighborVertices))
                                                {
                                                    neighborVertices = new HashSet<int>();
                                                    equalEdges.Add(edgeUse, neighborVertices);
                                                }

                                                neighborVertices.Add(indexA);
                                                continue;
                                            }
                                        }
                                    }

                                    // Without a match, the neighbor's previous vertex around B is
                                    // tried with the same direction and length tests.
                                    int indexInNeighborTriangleA = partMesh.Vertex2PositionMap[
                                        trianglePossibleNeighborB.VertexId((indexInNeighborTriangleB + 2) % 3)];
                                    var possibleVertexInNeighborTriangleA = partMesh.PositionList[indexInNeighborTriangleA];
                                    var possibleVertexAFromNeighborTriangle =
                                        Vector3f.Minus(triangleVertexB, possibleVertexInNeighborTriangleA);
                                    var vertexAfromNeighborLength = Vector3f.Length(possibleVertexAFromNeighborTriangle);
                                    Vector3f.ScaleInPlace(ref possibleVertexAFromNeighborTriangle,
                                        1.0f / vertexAfromNeighborLength);

                                    if (IsSamePosition(ab, possibleVertexAFromNeighborTriangle, _SAME_POINT_TOLERANCE))
                                    {
                                        if (LengthAB > vertexAfromNeighborLength)
                                        {
                                            // consider an edge split if the lengths are distinct (non-degenerate)
                                            var tA = vertexAfromNeighborLength / LengthAB;
                                            var tB = 1.0f - tA;

                                            // we actually found a possible split point B, so record it as needing a split point.
                                            var pointOnAB =
                                                Vector3f.LinearInterpolate(tA, triangleVertexA, tB, triangleVertexB);
                                            if (IsSamePosition(pointOnAB, possibleVertexInNeighborTriangleA,
                                                    _SAME_POINT_TOLERANCE))
                                            {
                                                var edgeUse = new EdgeUse(indexA, indexB);
                                                if (!equalEdges.TryGetValue(edgeUse, out var neighborVertices))
                                                {
                                                    neighborVertices = new HashSet<int>();
                                                    equalEdges.Add(edgeUse, neighborVertices);
                                                }

                                                // The candidate vertex is on AB, so edge A–B records
                                                // it.
                                                neighborVertices.Add(indexInNeighborTriangleA);
                                            }
                                        }
                                        else
                                        {
                                            // The possible split point A from the triangle being added is
                                            // actually significantly closer to the vertex A of the neighbor triangle
                                            var tA = LengthAB / vertexAfromNeighborLength;
                                            var tB = 1.0f - tA;
                                            var possibleVertexAOfNeighborTriangle =
                                                Vector3f.LinearInterpolate(tA, possibleVertexInNeighborTriangleA, tB,
                                                    triangleVertexB);

                                            // we actually found a possible split point A, so record it as needing a split point.
                                            if (IsSamePosition(possibleVertexAOfNeighborTriangle, triangleVertexA,
                                                    _SAME_POINT_TOLERANCE))
                                            {
                                                // A lies on the neighbor's edge ending at B, so that
                                                // edge is keyed and A is inserted into it.
                                                var edgeUse = new EdgeUse(indexInNeighborTriangleA, indexB);
                                                if (!equalEdges.TryGetValue(edgeUse, out var neighborVertices))
                                                {
                                                    neighborVertices = new HashSet<int>();
                                                    equalEdges.Add(edgeUse, neighborVertices);
                                                }

                                                neighborVertices.Add(indexA);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Splits are applied only after all three edges are scanned, so every scan
                        // runs against the triangulation as it stood right after this triangle was
                        // registered.
                        if (equalEdges.Count > 0)
                        {
                            foreach (var equalEdge in equalEdges)
                            {
                                SplitEdgeUseAtIndex(equalEdge.Key, equalEdge.Value);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Removes the triangle from the per-position sets and from _allTriangles; the bounding
            /// box keeps whatever extent the triangle added, and empty per-position sets stay in
            /// the map.
            /// </summary>
            public void RemoveTriangleFromTriangulation(Triangle triangle)
            {
                // Position indices are looked up again from the vertex ids, so the triangle's
                // vertex ids must map to the positions it was registered under.
                int[] triangleCoordIndex = new int[]
                {
                partMesh.Vertex2PositionMap[triangle.VertexId(0)],
                partMesh.Vertex2PositionMap[triangle.VertexId(1)],
                partMesh.Vertex2PositionMap[triangle.VertexId(2)]
                };

                for (int i = 0; i < 3; i++)
                {
                    _trianglesAtPositionIndex[triangleCoordIndex[i]].Remove(triangle);
                }
                _allTriangles.Remove(triangle);
            }

            /// <summary>
            /// Edge e of a triangle runs from slot (e+1)%3 to slot (e+2)%3. Two triangles with
            /// consistent winding cross a shared edge in opposite directions, so the result is
            /// false only for that case.
            /// </summary>
            public bool TrianglesHaveOppositeNormals(Triangle triangle, int triangleCallsEdge, Triangle neighborTriangle, int neighborCallsEdge)
            {
                var p0 = this.PartMesh().Vertex2PositionMap[triangle.VertexId((triangleCallsEdge + 1) % 3)];
                var p1 = this.PartMesh().Vertex2PositionMap[triangle.VertexId((triangleCallsEdge + 2) % 3)];
                var n0 = this.PartMesh().Vertex2PositionMap[neighborTriangle.VertexId((neighborCallsEdge + 1) % 3)];
                var n1 = this.PartMesh().Vertex2PositionMap[neighborTriangle.VertexId((neighborCallsEdge + 2) % 3)];
                // E.g. the triangle's edge goes from position 5 to 9: a neighbor going 9 to 5
                // returns false, and a neighbor going 5 to 9, or using other positions, returns
                // true.
                if (n0 != p1 || n1 != p0)
                    return true;
                return false;
            }

            /// <summary>
            /// Filters triangles decoded from strips before registering them.
            /// </summary>
            private void AddToTriangulation(Triangle triangleToAdd)
            {
                if (!TriangleIsValid(triangleToAdd)) return;
                // The triangle is dropped only when the lookup returns more than one match; a
                // single match does not stop it from being added.
                if (IsTriangleAlreadyInTriangulation(triangleToAdd).Count > 1) return;

                // Edge splitting is requested only when the mesh has exactly one TriStripFace,
                // counted on partMesh rather than on the list passed to GenerateTriangulation.
                AddTriangleToTriangulation(triangleToAdd, partMesh.TriStripFaceList.Count == 1);
            }

            /// <summary>
            /// Tests a ray against a triangle with barycentric coordinates. signedDist is the ray
            /// parameter in units of rayDirection, and is negative when the hit lies behind the
            /// origin. backSideIntersection reports whether the origin is on the side the normal
            /// points away from.
            /// </summary>
            private bool LineIntersectsTriangle(Coords3f rayOrigin, Coords3f rayDirection, Triangle triangle,
                out float signedDist, out bool backSideIntersection)
            {
                backSideIntersection = false;
                // The cached bounding sphere rejects rays that miss the triangle's neighborhood
                // before any per-vertex math runs; signedDist is 0 on every false return.
                if (!triangle.BoundingSphere().Intersects(rayOrigin, rayDirection))
                {
                    signedDist = 0.0f;
                    return false;
                }

                signedDist = 0.0f;
                // Compute the offset origin, edges, and normal.
                Coords3f[] triangleVertex = new Coords3f[]
                    {
                partMesh.PositionList[partMesh.Vertex2PositionMap[triangle.VertexId(0)]],
                partMesh.PositionList[partMesh.Vertex2PositionMap[triangle.VertexId(1)]],
                partMesh.PositionList[partMesh.Vertex2PositionMap[triangle.VertexId(2)]]
                    };

                // v01, v02, triangleNormal, p, s and q are class members rather than locals, so
                // every call on the same Triangulation overwrites them.
                v01.x = triangleVertex[1].x - triangleVertex[0].x;
                v01.y = triangleVertex[1].y - triangleVertex[0].y;
                v01.z = triangleVertex[1].z - triangleVertex[0].z;
                v02.x = triangleVertex[2].x - triangleVertex[0].x;
                v02.y = triangleVertex[2].y - triangleVertex[0].y;
                v02.z = triangleVertex[2].z - triangleVertex[0].z;
                // This is the unnormalized cross product v01 × v02, the same winding-based normal
                // that AddTriangleToTriangulation computes, kept at full length for the magnitude
                // test.
                triangleNormal.x = v01.y * v02.z - v01.z * v02.y;
                triangleNormal.y = v01.z * v02.x - v01.x * v02.z;
                triangleNormal.z = v01.x * v02.y - v01.y * v02.x;
                var triangleNormalMag = Math.Sqrt(triangleNormal.x * triangleNormal.x +
                                               triangleNormal.y * triangleNormal.y + triangleNormal.z * triangleNormal.z);

                // p = direction × v02. Its dot product with v01 equals minus the dot product of
                // the direction with the normal, so the determinant's sign and size show how the
                // ray meets the plane.
                p.x = rayDirection.y * v02.z - rayDirection.z * v02.y;
                p.y = rayDirection.z * v02.x - rayDirection.x * v02.z;
                p.z = rayDirection.x * v02.y - rayDirection.y * v02.x;
                // Begin calculating determinant - also used to calculate U parameter.
                var signedTriangleArea = v01.x * p.x + v01.y * p.y + v01.z * p.z;

                // For a unit-length direction, |det| / |normal| is the absolute cosine between the
                // ray and the normal, so rays that run nearly parallel to the plane are rejected
                // along with triangles whose normal length is near zero.
                if (triangleNormalMag < 0.0000000000000001 || Math.Abs(signedTriangleArea) < 0.017452405765652657 * triangleNormalMag)
                {
                    // If the determinant is near zero, ray lies in plane of triangle.
                    return false;
                }

                //  The inverse determinant used in the intersection computations.
                var fInvDet = 1.0f / signedTriangleArea;
                // Calculate distance from vert0 to ray origin.
                s.x = rayOrigin.x - triangleVertex[0].x;
                s.y = rayOrigin.y - triangleVertex[0].y;
                s.z = rayOrigin.z - triangleVertex[0].z;
                // Calculate barycentric 
                var barycentricSum = fInvDet * (s.x * p.x + s.y * p.y + s.z * p.z);
                // coordinates.
                if (barycentricSum < 0.0f || barycentricSum > 1.0f)
                {
                    // barycentricSum is the weight of vertex 1; a value outside 0..1 puts the
                    // plane hit outside the triangle.
                    return false;
                }
                // q = s × v01 gives both the weight of vertex 2 and the ray parameter, without
                // forming the hit point.
                q.x = s.y * v01.z - s.z * v01.y;
                q.y = s.z * v01.x - s.x * v01.z;
                q.z = s.x * v01.y - s.y * v01.x;
                // calculate barycentric coordinates.
                var fLocalV = fInvDet * (rayDirection.x * q.x + rayDirection.y * q.y + rayDirection.z * q.z);

                // The weight of vertex 0 is what remains; the hit is inside only when all three
                // weights are non-negative, so hits exactly on an edge are kept.
                var fLocalW = 1.0 - barycentricSum - fLocalV;
                if (fLocalV < 0.0f || fLocalW < 0.0)
                {
                    return false;
                }



                // compute t
                signedDist = fInvDet * (v02.x * q.x + v02.y * q.y + v02.z * q.z);

                // With hit H = origin + t·dir, (origin − H)·normal = −t·(dir·normal), so this flag
                // is true when the origin is on or behind the plane relative to the normal.
                backSideIntersection = signedDist * (rayDirection.x * triangleNormal.x +
                                                            rayDirection.y * triangleNormal.y + rayDirection.z * triangleNormal.z) >= 0;
                return true;
            }

            /// <summary>
            /// Picks a triangle whose normal points outward by casting a ray from its centroid
            /// along its normal. A triangle hit only ahead is flipped and returned, one hit nowhere
            /// ahead is returned as it is, and one hit on both sides is skipped. Returns null if
            /// none qualifies; invalid triangles are reported for deletion either way.
            /// </summary>
            private Triangle FindExteriorShellCandidate(HashSet<Triangle> unorientedTriangles, Shell currentShell, out HashSet<Triangle> degenerateTrianglesToDelete)
            {
                degenerateTrianglesToDelete = null;
                // maxDist is the largest absolute coordinate of the box center plus the box
                // radius, e.g. center (10,−30,5) and radius 20 give 50.
                float maxDist = Math.Max(Math.Abs(_boundingBox.Center().x), Math.Max(Math.Abs(_boundingBox.Center().y), Math.Abs(_boundingBox.Center().z))) + _boundingBox.Radius();
                // Hits with |t| inside this band are ignored, so hits at or right next to the ray
                // origin, such as on triangles sharing the candidate's vertices, count neither
                // way; e.g. a tolerance of 1e-6 and maxDist 50 give a band of 5e-5.
                float cosTolerance = CompressedCoordList.Tolerance() * maxDist;
                bool debugCheckNormals = false;

                Triangle firstValid = null;
                HashSet<Triangle> triangles = new HashSet<Triangle>(currentShell.ShellTriangles());

                // First we iterate through all possible shell triangles to consider.
                foreach (Triangle triangle in unorientedTriangles)
                {
                    // Invalid triangles are collected and skipped rather than removed here,
                    // because unorientedTriangles is being enumerated.
                    if (!TriangleIsValid(triangle))
                    {
                        if (degenerateTrianglesToDelete == null)
                        {
                            degenerateTrianglesToDelete = new HashSet<Triangle>();
                        }
                        degenerateTrianglesToDelete.Add(triangle);
                        continue;
                    }


                    var candidateCenter = triangle.BoundingSphere().Center();
                    // The ray starts at the candidate's centroid and runs along its unit normal,
                    // so t equals distance.
                    var toCandidateNormalPoint = Vector3f.Minus(triangle.NormalPoint(), candidateCenter);

                    {
                        _triangleBeingAdded = triangle;
                        _triangleBeingCompared = null;
                        if (debugCheckNormals)
                        {
                            DebugDumpToJsonFile(unorientedTriangles, true);
                        }
                    }

                    // hitsFromFront means some other triangle lies ahead along the normal, and
                    // hitsFromBack means one lies behind it.
                    bool hitsFromFront = false;
                    bool hitsFromBack = false;
                    bool backSideIntersection = false;
                    // First we check for any intersections in the current shell.
                    foreach (var closerTriangle in currentShell.ShellTriangles())
                    {
                        _triangleBeingCompared = closerTriangle;
                        // We don't want to check against the triangle that we are actually
                        // performing the intersection test for.
                        if (closerTriangle == triangle) continue;

                        if (debugCheckNormals)
                        {
                            DebugDumpToJsonFile(null, false);
                        }
                        // Check the line that is going through
                        if (LineIntersectsTriangle(candidateCenter, toCandidateNormalPoint, closerTriangle, out var signedDist, out backSideIntersection))
                        {
                            // We can break out of this loop early once we've found both a front and a back face intersection.
                            if (signedDist > cosTolerance)
                            {
                                if (debugCheckNormals)
                                {
                                    DebugDumpToJsonFile(triangles, true);
                                }
                                // A positive t beyond the band puts the hit triangle ahead of the
                                // candidate, on the side its normal points to.
                                hitsFromFront = true;
                            }
                            else if (signedDist < -cosTolerance)
                            {
                                if (debugCheckNormals)
                                {
                                    DebugDumpToJsonFile(triangles, true);
                                }
                                hitsFromBack = true;
                            }
                        }

                        // Once both sides are hit, the candidate cannot be decided either way, and
                        // further tests cannot change that.
                        if (hitsFromBack && hitsFromFront)
                        {
                            break;
                        }
                    }

                    // If the current shell gives no intersection, we check the remaining unoriented triangles.
                    if (!hitsFromFront && !hitsFromBack)
                    {
                        // Remaining unoriented triangles are tested only when the current shell
                        // gave no hit at all; a shell hit on one side alone skips this pass.
                        foreach (var closerTriangle in unorientedTriangles)
                        {
                            _triangleBeingCompared = closerTriangle;
                            if (closerTriangle == triangle) continue;
                            if (debugCheckNormals)
                            {
                                DebugDumpToJsonFile(null, false);
                            }
                            if (LineIntersectsTriangle(candidateCenter, toCandidateNormalPoint, closerTriangle,
                                out var signedDist, out backSideIntersection))
                            {
                                // We can break out of this loop early once we've found both a front and a back face intersection.
                                if (signedDist > cosTolerance)
                                {
                                    if (debugCheckNormals)
                                    {
                                        DebugDumpToJsonFile(null, false);
                                    }
                                    hitsFromFront = true;
                                }
                                else if (signedDist < -cosTolerance)
                                {
                                    if (debugCheckNormals)
                                    {
                                        DebugDumpToJsonFile(null, false);
                                    }
                                    hitsFromBack = true;
                                }
                            }

                            if (hitsFromBack && hitsFromFront)
                            {
                                if (debugCheckNormals)
                                {
                                    DebugDumpToJsonFile(unorientedTriangles, true);
                                }
                                break;
                            }
                        }
                    }

                    // Nothing lies ahead along the normal, so the normal already faces outward and
                    // the triangle is used as the seed as it is.
                    if (!hitsFromFront)
                    {
                        // We can return the selected triangle since it does not intersect the existing shell.
                        firstValid = triangle;
                        break;
                    }

                    // Something lies ahead and nothing behind, so the normal faces inward;
                    // swapping slots 1 and 2 reverses the winding.
                    if (!hitsFromBack)
                    {
                        // This triangle points inwards, so we can just swap its vertices to flip its normal
                        int tempId = triangle.VertexId(1);
                        int currentVertexIdTwo = triangle.VertexId(2);
                        triangle.SetVertexId(1, currentVertexIdTwo);
                        triangle.SetVertexId(2, tempId);
                        // The normal point is reflected through the centroid (center + (center −
                        // normalPoint)), matching the reversed winding without recomputing the
                        // cross product; the area and bounding sphere do not change.
                        Coords3f toSelectedNormalPoint =
                            Vector3f.Minus(triangle.BoundingSphere().Center(),
                                triangle.NormalPoint());
                        triangle.SetNormalPoint(Vector3f.Plus(triangle.BoundingSphere().Center(),
                            toSelectedNormalPoint));
                        firstValid = triangle;
                        break;
                    }


                }
                if (_debugTriangulation && debugCheckNormals == true)
                {
                    {
                        _triangleBeingCompared = null;
                        _triangleBeingAdded = firstValid;
                        DebugDumpToJsonFile(unorientedTriangles, true);
                    }
                }
                // The first qualifying triangle in the set's enumeration order is returned, so the
                // seed depends on HashSet order when several qualify.
                return firstValid;
            } // FindExteriorShellCandidate

            /// <summary>
            /// Casts a ray from one triangle of otherShell along its normal and finds the nearest
            /// triangle of shell ahead of it; otherShell counts as enclosed when the ray origin
            /// lies behind that nearest triangle.
            /// </summary>
            public bool ShellEnclosesOtherShell(Shell shell, Shell otherShell)
            {
                // If the shell is not closed it can neither fully enclose another shell nor be enclosed.
                if (!shell.IsClosed()) return false;

                // Identify intersection of LineOfSight targeting the side of an existing shell which points TO the other shell being checked
                var selectedIntersectsBackSide = false;

                var minimumDist = float.MaxValue;
                var otherShellTriangles = otherShell.ShellTriangles();
                // The triangle at the middle index is used as the sample; ElementAt throws on an
                // empty shell, which RemoveInteriorShellsIfNecessary avoids by testing Count
                // first.
                var otherShellRayTriangle = otherShellTriangles.ElementAt(otherShellTriangles.Count / 2);
                var candidateCenter = otherShellRayTriangle.BoundingSphere().Center();
                var toCandidateNormalPoint =
                    Vector3f.Minus(otherShellRayTriangle.NormalPoint(), candidateCenter);

                foreach (var triangle in shell.ShellTriangles())
                {
                    // Only hits strictly ahead of the origin (t > 0) count, and the nearest one
                    // decides the back-side flag.
                    if (LineIntersectsTriangle(candidateCenter, toCandidateNormalPoint, triangle, out var signedDist,
                        out var intersectsBackSide))
                    {
                        //We store the triangle of an existing shell which is closest to the candidate being checked
                        if (signedDist > 0.0f && signedDist < minimumDist)
                        {
                            minimumDist = signedDist;
                            selectedIntersectsBackSide = intersectsBackSide;
                        }
                    }
                }

                // We know for sure the candidate shell is an interior shell if there has been an intersection closer
                // than infinity and we have intersected the back side of the closest shell
                return minimumDist < float.MaxValue && selectedIntersectsBackSide;
            }

            /// <summary>
            /// Unregisters every triangle of the shell from the triangulation, then drops the shell
            /// from _shells; the shell's own triangle collection is left as it is.
            /// </summary>
            private void RemoveShellFromTriangulation(Shell shellToRemove)
            {
                foreach (var triangle in shellToRemove.ShellTriangles())
                {
                    RemoveTriangleFromTriangulation(triangle);
                }

                _shells.Remove(shellToRemove);
            }

            /// <summary>
            /// Each closed shell removes every other shell that is empty or that it encloses; open
            /// shells never remove anything.
            /// </summary>
            public void RemoveInteriorShellsIfNecessary()
            {
                int i = 0;
                // The do-while reads _shells[0] before checking the count, so at least one shell
                // must exist when this is called.
                do
                {
                    var shell = _shells[i];

                    if (shell.IsClosed())
                    {
                        // j runs downward, so removing _shells[j] shifts only entries this inner
                        // pass has already visited.
                        for (int j = _shells.Count - 1; j >= 0; j--)
                        {
                            if (i != j)
                            {
                                var otherShell = _shells[j];

                                // Because || short-circuits, empty shells are removed before
                                // ShellEnclosesOtherShell would sample one of their triangles.
                                if ((otherShell.ShellTriangles().Count == 0) ||
      ShellEnclosesOtherShell(shell, otherShell))
                                {
                                    RemoveShellFromTriangulation(otherShell);
                                }
                            }
                        }
                    }

                    i++;
                } while (i < _shells.Count);
            }

            /// <summary>
            /// Repeatedly finds an outward-facing seed and grows a shell from it through
            /// ConnectNeighbors, then removes interior shells after all triangles are handled.
            /// </summary>
            public void OrientTriangles()
            {
                var debugTriangulation = DebugTriangulation();

                // The working set is a copy, so removing oriented or invalid triangles from it
                // leaves _allTriangles untouched.
                HashSet<Triangle> trianglesToOrient = new HashSet<Triangle>(_allTriangles);
                Shell currentShell = null;
                while (trianglesToOrient.Count > 0)
                {
                    // A new shell starts when there is none yet or the current one has closed, so
                    // open shells keep absorbing seeds.
                    if (currentShell == null || currentShell.IsClosed())
                    {
                        currentShell = new Shell(this);
                        _shells.Add(currentShell);
                    }

                    {
                        Triangle seedTriangle = FindExteriorShellCandidate(trianglesToOrient, currentShell, out var degenerateTrianglesToDelete);

                        // Invalid triangles leave both the working set and the triangulation, so
                        // they are never offered again.
                        if (degenerateTrianglesToDelete != null && degenerateTrianglesToDelete.Count > 0)
                        {
                            foreach (var triangle in degenerateTrianglesToDelete)
                            {
                                trianglesToOrient.Remove(triangle);
                                RemoveTriangleFromTriangulation(triangle);
                            }

                        }

                        if (debugTriangulation)
                        {
                            DebugDumpToJsonFile(trianglesToOrient, false);
                        }

                        if (seedTriangle != null)
                        {
                            // The working set is passed in so ConnectNeighbors can draw the seed's
                            // neighbors from it.
                            currentShell.ConnectNeighbors(seedTriangle, trianglesToOrient);
                        }
                        else
                        {
                            // We were unable to identify a new seed candidate
                            if (currentShell.ShellTriangles().Count == 0)
                            {
                                // A shell that got no triangles is dropped; resetting currentShell
                                // makes the next pass start a fresh, empty shell, so candidates
                                // are then tested only against unoriented triangles.
                                RemoveShellFromTriangulation(currentShell);
                            }
                            currentShell = null;
                        }

                        if (debugTriangulation)
                        {
                            _triangleBeingAdded = null;
                            _triangleBeingCompared = null;
                            if (currentShell != null)
                            {
                                DebugDumpToJsonFile(currentShell.ShellTriangles(), false);
                            }
                            else
                            {
                                DebugDumpToJsonFile(trianglesToOrient, false);
                            }
                        }
                    }
                }

                if (debugTriangulation)
                {
                    DebugDumpToJsonFile(_allTriangles, true);
                    if (!CheckTriangulation(true)) throw new Exception("The triangulation has become invalid"); ;
                }

                // Interior shells are removed only once every triangle has been placed, so each
                // closed shell can be compared with all the others.
                RemoveInteriorShellsIfNecessary();

                if (debugTriangulation)
                {
                    DebugDumpToJsonFile(_allTriangles, true);
                    if (!CheckTriangulation(true)) throw new Exception("The triangulation has become invalid"); ;
                }
            }

                       /// <summary>
            /// This method generates a triangulation from the supplied triStripStruct.
            /// Should there be a partial triangle generated because of missing or repeated points
            /// the faulty triangle will be culled/discarded.
            /// </summary>
            /// <param name="TriStripFaceList"></param>
            public void GenerateTriangulation(IEnumerable<TriStripFace> TriStripFaceList)
            {
                // All three collections are cleared so a rebuild does not keep triangles or shells
                // from an earlier call.
                _allTriangles.Clear();
                _shells.Clear();
                _trianglesAtPositionIndex.Clear();

                // Positions and normals are compressed before any lookup through
                // Vertex2PositionMap below.
                partMesh.compressPositionsAndNormals();

                foreach (var face in TriStripFaceList)
                {
                    Color4f faceColor = face.Color;
                    if (DebugTriangulation())
                    {
                        // With triangulation debugging on, white faces get a palette color picked
                        // by FacePid modulo the palette size, e.g. FacePid 7 with 5 colors uses
                        // entry 2.
                        if (faceColor.Equals(Color4f.White))
                        {
                            var colorId = face.FacePid % colors.Count;
                            faceColor = (Color4f)colors[colorId];
                        }
                    }
                    foreach (var strip in face.StripData)
                    {
                        // Each strip is read from its first two entries, so a strip needs at least
                        // two; with exactly two, the loop below does not run.
                        int p0 = strip.vertexList[0];
                        int p1 = strip.vertexList[1];
                        int p2 = -1;
                        // A strip of n entries yields n − 2 triangles, and the increment step
                        // shifts the window by one vertex: [10,11,12,13] gives windows (10,11,12)
                        // and (11,12,13).
                        for (int i = 0; i < strip.vertexList.Count - 2; i++, p0 = p1, p1 = p2)
                        {
                            p2 = strip.vertexList[i + 2];
                            int c0 = partMesh.Vertex2PositionMap[p0];
                            int c1 = partMesh.Vertex2PositionMap[p1];
                            int c2 = partMesh.Vertex2PositionMap[p2];
                            // Windows in which two vertices map to the same position are skipped,
                            // which drops degenerate connecting triangles.
                            if (c0 != c1 && c0 != c2 && c1 != c2)
                            {
                                // Every odd window swaps its first two vertices to keep the
                                // strip's winding consistent: the second window above becomes
                                // (12,11,13).
                                var newTriangle = (i % 2) == 0 ? new Triangle(p0, p1, p2) : new Triangle(p1, p0, p2);
                                newTriangle.SetColor(faceColor);
                                newTriangle.SetFacePid(face.FacePid);
                                AddToTriangulation(newTriangle);
                            }
                        }
                    }
                }

                // A strip set that produced no usable triangle is an error, because the
                // orientation that follows needs at least one triangle.
                if (_allTriangles.Count == 0)
                {
                    throw new Exception("Empty triangulation encountered");
                }

                if (_debugTriangulation)
                {
                    DebugDumpToJsonFile(_allTriangles, true);
                    if (!CheckTriangulation(false)) throw new Exception("The triangulation has become invalid");
                }

                // Orientation runs only after every strip has been added, since the ray tests look
                // at the whole triangulation.
                OrientTriangles();

                if (_debugTriangulation)
                {
                    _triangleBeingAdded = null;
                    _triangleBeingCompared = null;
                    DebugDumpToJsonFile(_allTriangles, true);
                    if (!CheckTriangulation(true)) throw new Exception("The triangulation has become invalid");
                }
            }


            /// <summary>
            /// Decides whether the plane through the two edge vectors matches currentNormal within
            /// 0.125 degrees; the cross product follows the winding given by isCounterClockwise, so
            /// a plane facing the other way is not coplanar.
            /// </summary>
            public bool TrianglesAreCoplanar(Coords3f currentNormal, Coords3f currentEdgeVector, Coords3f otherEdgeVector, bool isCounterClockwise)
            {
                var sqrTolerance = 1e-8;
                // 0.125 degrees is about 0.00218 radians, giving a sine of about 0.00218 and a
                // cosine of about 0.9999976.
                var angToleranceInRadians = 0.125 * Math.PI / 180.0;
                var sinTolerance = Math.Sin(angToleranceInRadians);

                var lengthCross = 0.0f;
                var cosTolerance = Math.Cos(angToleranceInRadians);

                // Reversing the operand order for clockwise input flips the cross product, so both
                // windings produce a normal that can be compared with currentNormal.
                var cross = isCounterClockwise ?
                        Vector3f.Cross(currentEdgeVector, otherEdgeVector) :
                        Vector3f.Cross(otherEdgeVector, currentEdgeVector);

                lengthCross = Vector3f.Length(cross);

                var lengtha = Vector3f.Length(currentEdgeVector);
                var lengthb = Vector3f.Length(otherEdgeVector);


                bool coplanar;

                // Nearly parallel edges give no reliable plane normal, so the other edge must
                // instead be almost perpendicular to currentNormal; that 1e-8 limit is absolute
                // and does not scale with edge length.
                if (lengthCross < lengtha * lengthb * sinTolerance)
                {
                    coplanar = Math.Abs(Vector3f.Dot(currentNormal, otherEdgeVector)) < sqrTolerance;
                }
                else
                {
                    // The unit cross product is compared with currentNormal by dot product, which
                    // is a cosine only if currentNormal has unit length.
                    var ra = new Coords3f(cross.x / lengthCross, cross.y / lengthCross, cross.z / lengthCross);
                    coplanar = Vector3f.Dot(currentNormal, ra) > cosTolerance;

                }

                return coplanar;
            }

            /// <summary>
            /// Flood-fills FaceIdToAssign from the seed across neighbor links, stopping at
            /// triangles already assigned and at edges whose vertex normals differ beyond the
            /// threshold.
            /// </summary>
            private void AssignFaceIdToTriangleAndNeighbors(int FaceIdToAssign,
    double faceBreakingCosThreshold,
    Triangle seedTriangle)
            {
                // A HashSet is the work list, so a neighbor reached from several triangles before
                // it is processed is queued only once.
                HashSet<Triangle> stackTriangle = new HashSet<Triangle>();
                stackTriangle.Add(seedTriangle);
                while (stackTriangle.Count > 0)
                {
                    // The triangle is labeled as soon as it is taken, so neighbors checking
                    // FacePid == −1 will not queue it again.
                    var currentTriangle = stackTriangle.First();
                    _unassignedTriangles.Remove(currentTriangle);
                    stackTriangle.Remove(currentTriangle);
                    currentTriangle.SetFacePid(FaceIdToAssign);
                    for (int j = 0; j < 3; j++)
                    {
                        var triangleCallingEdge = currentTriangle.NeighborAcrossEdge(j);
                        if (triangleCallingEdge != null)
                        {
                            // Only unassigned neighbors (FacePid −1) are followed; triangles
                            // already in a face or marked −999 stop the fill.
                            if (triangleCallingEdge.FacePid() == -1)
                            {
                                // With consistent winding, the current triangle's vertex at slot
                                // j+1 meets the neighbor's vertex at slot nce+2, and slot j+2
                                // meets slot nce+1; these pairs are the two ends of the shared
                                // edge.
                                int currentAttachedEdgeIndex = currentTriangle.VertexId((j + 1) % 3);
                                int currentOppositeVertexIndex = currentTriangle.VertexId((j + 2) % 3);

                                int neighborCallsEdge = currentTriangle.NeighborCallsEdge(j);
                                int neighborAdjacent = triangleCallingEdge.VertexId((neighborCallsEdge + 1) % 3);
                                int neighborOpposite = triangleCallingEdge.VertexId((neighborCallsEdge + 2) % 3);

                                // Per-vertex normals come from NormalList through
                                // Vertex2NormalMap; the dot products below act as cosines only if
                                // those normals have unit length.
                                Coords3f currentPoint1 = partMesh.NormalList[partMesh.Vertex2NormalMap[currentAttachedEdgeIndex]];
                                Coords3f neighborPoint2 = partMesh.NormalList[partMesh.Vertex2NormalMap[neighborOpposite]];
                                Coords3f currentPoint0 = partMesh.NormalList[partMesh.Vertex2NormalMap[currentOppositeVertexIndex]];
                                Coords3f neighborPoint0 = partMesh.NormalList[partMesh.Vertex2NormalMap[neighborAdjacent]];

                                // We test if the normals are aligned
                                if (currentAttachedEdgeIndex == neighborOpposite ||
                                    (currentPoint1.x * neighborPoint2.x + currentPoint1.y * neighborPoint2.y + currentPoint1.z * neighborPoint2.z >= faceBreakingCosThreshold))
                                {
                                    // Both ends of the shared edge must pass, each either through
                                    // the same vertex id or through a normal dot product at least
                                    // the threshold, before the neighbor joins the face.
                                    if (currentOppositeVertexIndex == neighborAdjacent ||
                                        (currentPoint0.x * neighborPoint0.x + currentPoint0.y * neighborPoint0.y + currentPoint0.z * neighborPoint0.z >=
                             faceBreakingCosThreshold))
                                    {
                                        stackTriangle.Add(triangleCallingEdge);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Assigns face ids starting at 1 to every triangle not marked −999, breaking faces
            /// where vertex normals differ by more than the given angle; a non-positive angle
            /// leaves all face ids unchanged.
            /// </summary>
            public void AssignFaces(float faceBreakingAngleInDegrees)
            {
                if (faceBreakingAngleInDegrees <= 0.0f)
                {
                    return;
                }
                // The angle becomes a cosine threshold, e.g. 30 degrees gives about 0.866, so
                // normals 20 degrees apart (dot about 0.94) end up in the same face.
                double faceBreakingCosThreshold = Math.Cos((Math.PI * faceBreakingAngleInDegrees) / 180.0f);

                // Triangles are appended to whatever _unassignedTriangles already holds; the list
                // is not cleared here.
                _unassignedTriangles.AddRange(_allTriangles);

                List<Triangle> degenerateTriangles = new List<Triangle>();
                foreach (var triangle in _unassignedTriangles)
                {
                    // Triangles marked −999 keep that mark and are left out; all others are reset
                    // to −1, the unassigned marker the flood fill looks for.
                    if (triangle.FacePid() == -999)
                    {
                        degenerateTriangles.Add(triangle);
                        continue;
                    }
                    triangle.SetFacePid(-1);
                }

                // Removal waits until the loop ends, because the list cannot be changed while it
                // is being enumerated.
                if (degenerateTriangles.Count > 0)
                {
                    foreach (var triangle in degenerateTriangles)
                    {
                        _unassignedTriangles.Remove(triangle);
                    }
                }

                int FaceId = 0;

                while (_unassignedTriangles.Count > 0)
                {
                    FaceId++;
                    // Each pass seeds from the first remaining triangle, and the fill always
                    // removes at least that seed, so the loop ends.
                    Triangle seedTriangle = _unassignedTriangles[0];
                    AssignFaceIdToTriangleAndNeighbors(FaceId, faceBreakingCosThreshold, seedTriangle);
                }
            }

            /// <summary>
            /// For unit normals, a dot product at least the threshold means the angle between them
            /// is at most the face-breaking angle.
            /// </summary>
            private bool normalsAreInTheSameFace(Coords3f normalA, Coords3f normalB, double faceBreakingCosThreshold)
            {
                return Vector3f.Dot(normalA, normalB) >= faceBreakingCosThreshold;
            }
            /// <summary>
            /// Accepts a normal id if the face has no normals yet, already contains the id, or
            /// holds any one normal within the threshold; matching a single member is enough, not
            /// all of them.
            /// </summary>
            private bool normalsAreInTheSameFace(CompressedCoordList normalList, HashSet<int> normalsAlreadyInFace, int normalIdToCompare, double faceBreakingCosThreshold)
            {
                if (normalsAlreadyInFace.Contains(normalIdToCompare) || normalsAlreadyInFace.Count == 0)
                {
                    return true;
                }
                else
                {
                    Coords3f comparingNormal = new Coords3f(normalList.CoordList[normalIdToCompare].X,
                                                        normalList.CoordList[normalIdToCompare].Y,
                                                        normalList.CoordList[normalIdToCompare].Z);
                    foreach (int normalAlreadyInFaceId in normalsAlreadyInFace)
                    {
                        // Each stored normal is copied from its X, Y and Z components into a
                        // Coords3f, so the comparison uses the vector overload above.
                        Coords3f normalAlreadyInFace = new Coords3f(normalList.CoordList[normalAlreadyInFaceId].X,
                                                            normalList.CoordList[normalAlreadyInFaceId].Y,
                                                            normalList.CoordList[normalAlreadyInFaceId].Z);
                        if (normalsAreInTheSameFace(comparingNormal, normalAlreadyInFace, faceBreakingCosThreshold))
                        {
                            return true;
                        }
                    }
                    return false;

                }

            }
        }

    }
}
