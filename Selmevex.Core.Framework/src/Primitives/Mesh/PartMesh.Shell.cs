using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    public partial class PartMesh
    {
        /// <summary>
        /// A consistently oriented, edge-connected set of triangles of one Triangulation. Edges
        /// of shell triangles that have no neighbour are kept as boundary edge uses, keyed by the
        /// directed position-index edge and naming the triangle and its edge number. A shell with
        /// no boundary edge uses is closed.
        /// </summary>
        public partial class Shell
        {
            private readonly Triangulation _parentTriangulation;
            private readonly HashSet<Triangle> _shellTriangles = new HashSet<Triangle>();
            private readonly Dictionary<EdgeUse, TriangleAndEdgeIdentifier> _boundaryTriangleEdgeUses = new Dictionary<EdgeUse, TriangleAndEdgeIdentifier>();

            public Shell(Triangulation parentTriangulation)
            {
                _parentTriangulation = parentTriangulation;
            }

            public PartMesh PartMesh()
            {
                return _parentTriangulation.PartMesh();
            }

            public HashSet<Triangle> ShellTriangles()
            {
                return _shellTriangles;
            }

            public Dictionary<EdgeUse, TriangleAndEdgeIdentifier> BoundaryTriangleEdgeUses()
            {
                return _boundaryTriangleEdgeUses;
            }

            public bool IsClosed()
            {
                return _boundaryTriangleEdgeUses.Count == 0;
            }

            /// <summary>
            /// Records an open edge. An entry with an equal edge use is replaced, key and value,
            /// so the map holds the caller's edge use object afterwards.
            /// </summary>
            private void AddToBoundary(EdgeUse edgeUse, TriangleAndEdgeIdentifier triangleAndEdge)
            {
                _boundaryTriangleEdgeUses.Remove(edgeUse);
                _boundaryTriangleEdgeUses.Add(edgeUse, triangleAndEdge);
            }

            /// <summary>
            /// Takes the triangle out of this shell and out of the triangulation. Neighbour links
            /// and boundary entries are left to the caller.
            /// </summary>
            private void RemoveTriangleFromTriangulation(Triangle triangle)
            {
                _shellTriangles.Remove(triangle);
                _parentTriangulation.RemoveTriangleFromTriangulation(triangle);
            }

            /// <summary>
            /// Removes the triangle completely: every neighbour is unlinked and gets the shared
            /// edge as a boundary edge of its own (in its own direction), the triangle's own open
            /// edges leave the boundary map, and the triangle leaves the shell and the
            /// triangulation.
            /// </summary>
            private void RemoveFromTriangulation(Triangle triangle)
            {
                for (int k = 0; k < 3; k++)
                {
                    int j0 = PartMesh().Vertex2PositionMap[triangle.VertexId((k + 1) % 3)];
                    int j1 = PartMesh().Vertex2PositionMap[triangle.VertexId((k + 2) % 3)];

                    Triangle otherTriangle = triangle.NeighborAcrossEdge(k);
                    int neighSideIndex = triangle.NeighborCallsEdge(k);

                    if (otherTriangle != null)
                    {
                        otherTriangle.DisconnectNeighborAcrossEdge(neighSideIndex);
                        triangle.DisconnectNeighborAcrossEdge(k);
                        AddToBoundary(new EdgeUse(j1, j0), new TriangleAndEdgeIdentifier(otherTriangle, neighSideIndex));
                    }
                    else
                    {
                        _boundaryTriangleEdgeUses.Remove(new EdgeUse(j0, j1));
                    }
                }

                RemoveTriangleFromTriangulation(triangle);
            }

            /// <summary>
            /// Grows the shell from the seed across shared edges. A triangle that is reached for
            /// the first time is turned, if needed, so that it walks the shared edge against the
            /// direction of the triangle it was reached from; it then joins the shell and leaves
            /// trianglesToOrient. A triangle already in the shell is linked only when its edge is
            /// free and runs the other way. Edges shared by more than one candidate are left open.
            /// Afterwards the boundary map holds every open edge of the shell.
            /// </summary>
            public void ConnectNeighbors(Triangle seedTriangle, HashSet<Triangle> trianglesToOrient)
            {
                seedTriangle.SetIsOriented(true);
                _shellTriangles.Add(seedTriangle);
                trianglesToOrient.Remove(seedTriangle);

                Stack<Triangle> trianglesToVisit = new Stack<Triangle>();
                trianglesToVisit.Push(seedTriangle);

                while (trianglesToVisit.Count > 0)
                {
                    Triangle triangle = trianglesToVisit.Pop();

                    for (int edge = 0; edge < 3; edge++)
                    {
                        if (triangle.NeighborAcrossEdge(edge) != null)
                        {
                            continue;
                        }

                        int a = PartMesh().Vertex2PositionMap[triangle.VertexId((edge + 1) % 3)];
                        int b = PartMesh().Vertex2PositionMap[triangle.VertexId((edge + 2) % 3)];

                        Triangle candidate = null;
                        int candidateCount = 0;
                        foreach (Triangle other in _parentTriangulation.TrianglesSharingEdge(new EdgeUse(a, b)))
                        {
                            if (other == triangle)
                            {
                                continue;
                            }
                            if (trianglesToOrient.Contains(other))
                            {
                                candidate = other;
                                candidateCount++;
                            }
                            else if (_shellTriangles.Contains(other))
                            {
                                int otherEdge = EdgeFromTo(other, b, a);
                                if (otherEdge >= 0 && other.NeighborAcrossEdge(otherEdge) == null)
                                {
                                    candidate = other;
                                    candidateCount++;
                                }
                            }
                        }

                        if (candidateCount != 1)
                        {
                            continue;
                        }

                        if (trianglesToOrient.Contains(candidate))
                        {
                            if (EdgeFromTo(candidate, b, a) < 0)
                            {
                                FlipUnlinkedTriangle(candidate);
                            }
                            if (EdgeFromTo(candidate, b, a) < 0)
                            {
                                continue;
                            }
                            candidate.SetIsOriented(true);
                            _shellTriangles.Add(candidate);
                            trianglesToOrient.Remove(candidate);
                            trianglesToVisit.Push(candidate);
                        }

                        int candidateEdge = EdgeFromTo(candidate, b, a);
                        triangle.AssignNeighborAcrossEdge(edge, candidate, candidateEdge);
                        candidate.AssignNeighborAcrossEdge(candidateEdge, triangle, edge);
                    }
                }

                _boundaryTriangleEdgeUses.Clear();
                foreach (Triangle triangle in _shellTriangles)
                {
                    for (int edge = 0; edge < 3; edge++)
                    {
                        if (triangle.NeighborAcrossEdge(edge) == null)
                        {
                            int j0 = PartMesh().Vertex2PositionMap[triangle.VertexId((edge + 1) % 3)];
                            int j1 = PartMesh().Vertex2PositionMap[triangle.VertexId((edge + 2) % 3)];
                            AddToBoundary(new EdgeUse(j0, j1), new TriangleAndEdgeIdentifier(triangle, edge));
                        }
                    }
                }
            }

            /// <summary>
            /// The number of the triangle's edge that runs from position index p0 to p1, or -1
            /// when the triangle has no such directed edge.
            /// </summary>
            private int EdgeFromTo(Triangle triangle, int p0, int p1)
            {
                for (int edge = 0; edge < 3; edge++)
                {
                    if (PartMesh().Vertex2PositionMap[triangle.VertexId((edge + 1) % 3)] == p0 &&
                        PartMesh().Vertex2PositionMap[triangle.VertexId((edge + 2) % 3)] == p1)
                    {
                        return edge;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Reverses the winding of a triangle that has no neighbour links yet, the same way a
            /// seed is turned: corners 1 and 2 swap and the normal point is mirrored through the
            /// centre.
            /// </summary>
            private static void FlipUnlinkedTriangle(Triangle triangle)
            {
                int vertexId1 = triangle.VertexId(1);
                triangle.SetVertexId(1, triangle.VertexId(2));
                triangle.SetVertexId(2, vertexId1);
                Coords3f center = triangle.BoundingSphere().Center();
                triangle.SetNormalPoint(Vector3f.Plus(center, Vector3f.Minus(center, triangle.NormalPoint())));
            }
        }
    }
}
