/*
 * Closes holes and slits in a shell's triangle boundary: it finds loops of boundary edge uses,
 * then shrinks each loop by clipping spikes, zipping three-edge loops shut by splitting a triangle
 * at a new vertex, or removing triangles that lie back to back. The Shell methods share
 * `_boundaryTriangleEdgeUses`, which maps each boundary edge use to its owning triangle and that
 * triangle's local edge index, and every step must keep this map in step with the triangles'
 * neighbour links. FindAndProcessClosedBoundaryLoops drives the work by alternating FindLoops and
 * ProcessBoundaryLoops until nothing changes. It then removes isolated solo triangles and turns
 * whatever boundary remains into edge curves with negative ids. The Triangulation part holds
 * per-mesh state and the optional debug output folder.
 */
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Selmevex.Core.Framework.Utility.Extensions;
using System.Text.Json;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    public partial class PartMesh
    {
        #region Helper classes

        public partial class Shell
        {
            /// <summary>
            /// Closes a loop of exactly three boundary edge uses, each of which must be a key in
            /// `_boundaryTriangleEdgeUses` or the indexer throws. Local edge e of a triangle runs
            /// from corner (e+1)%3 to corner (e+2)%3 and lies opposite corner e, which is the
            /// convention CheckTriangulation verifies. In the comments below the loop is a→b, b→c,
            /// c→a, with a→b the longest edge, and the longest edge's triangle has corners v0, v1,
            /// v2 at local indices e, e+1 and e+2.
            /// </summary>
            private void CollapseLoop(int longestEdgeIndex, List<EdgeUse> loop, IList<float> lengths)
            {
                var longestEdgeUse = loop[longestEdgeIndex];
                // With the longest edge a→b, adjacent01 is b→c and adjacent02 is c→a, because the
                // loop is walked in order.
                var adjacentEdgeUse01 = loop[(longestEdgeIndex + 1) % 3];
                var adjacentEdgeUse02 = loop[(longestEdgeIndex + 2) % 3];

                // This is the position index of corner c, the loop corner opposite the longest
                // edge, not a vertex id.
                var otherVertIndex = loop[(longestEdgeIndex + 2) % 3].i0;

                // Used to turn the two adjacent edge lengths into normal weights that sum to one.
                var adjacentLengthSum = lengths[(longestEdgeIndex + 1) % 3] + lengths[(longestEdgeIndex + 2) % 3];

                var boundaryInfoPair = _boundaryTriangleEdgeUses[longestEdgeUse];
                var longestTriangle = boundaryInfoPair.triangle;
                var longestTriangleEdgeIndex = boundaryInfoPair.triangleCallsEdge;

                var boundarInfo01 = _boundaryTriangleEdgeUses[adjacentEdgeUse01];
                var adjacentTriangle01 = boundarInfo01.triangle;
                var adjacentTriangle01EdgeIndex = boundarInfo01.triangleCallsEdge;

                var boundarInfo02 = _boundaryTriangleEdgeUses[adjacentEdgeUse02];
                var adjacentTriangle02 = boundarInfo02.triangle;
                var adjacentTriangle02EdgeIndex = boundarInfo02.triangleCallsEdge;

                // Local edge e+1 of the longest triangle joins v2 and v0, and local edge e+2 joins
                // v0 and v1. The neighbours across these edges are the triangles that the split
                // triangles inherit, and either may be null.
                var vertexBetween01And02Local = (longestTriangleEdgeIndex + 1) % 3;
                var nextTriangle01 = longestTriangle.NeighborAcrossEdge(vertexBetween01And02Local);
                var nextTriangle01EdgeIndex = longestTriangle.NeighborCallsEdge(vertexBetween01And02Local);

                var vertexBetween02And01Local = (longestTriangleEdgeIndex + 2) % 3;
                var nextTriangle02 = longestTriangle.NeighborAcrossEdge(vertexBetween02And01Local);
                var nextTriangle02EdgeIndex = longestTriangle.NeighborCallsEdge(vertexBetween02And01Local);

                // v0 is the corner opposite the longest boundary edge, so v1 sits at position a
                // and v2 at position b.
                var vertex0Id = longestTriangle.VertexId(longestTriangleEdgeIndex);
                var vertex0PositionIndex = _parentTriangulation.PartMesh().Vertex2PositionMap[vertex0Id];

                // In this case the longest triangle also owns one of the other two loop edges, so
                // no split is made; an edge is opened up instead.
                if (longestTriangle.Equals(adjacentTriangle02) || longestTriangle.Equals(adjacentTriangle01))
                {
                    if (longestTriangle.Equals(adjacentTriangle02) && longestTriangle.Equals(adjacentTriangle01)) // Is a solo triangle
                    {
                        // Makes no sense for it to be on the boundary so ignore it
                        return;
                    }

                    // When the longest triangle also owns c→a, it is unlinked from its neighbour
                    // across local edge e+1. Both sides of that edge are then recorded as
                    // boundary, with the neighbour's side stored under the reversed edge use. The
                    // early return leaves the mesh unchanged whenever b→c is already a key.
                    if (longestTriangle.Equals(adjacentTriangle02)) // Is the vert2 triangle
                    {
                        if (_boundaryTriangleEdgeUses.TryGetValue(adjacentEdgeUse01, out TriangleAndEdgeIdentifier result))
                        {
                            // Map already contains edge use
                            return;
                        }

                        longestTriangle.DisconnectNeighborAcrossEdge(vertexBetween01And02Local);
                        AddToBoundary(adjacentEdgeUse01, new TriangleAndEdgeIdentifier(longestTriangle, vertexBetween01And02Local));

                        var edgeUse0108Reversed = new EdgeUse(adjacentEdgeUse01.i1, adjacentEdgeUse01.i0);
                        nextTriangle01.DisconnectNeighborAcrossEdge(nextTriangle01EdgeIndex);
                        AddToBoundary(edgeUse0108Reversed, new TriangleAndEdgeIdentifier(nextTriangle01, nextTriangle01EdgeIndex));
                    }
                    else // Is the vert1 triangle
                    {
                        if (_boundaryTriangleEdgeUses.TryGetValue(adjacentEdgeUse02, out TriangleAndEdgeIdentifier result))
                        {
                            // Map already contains edge use
                            return;
                        }

                        longestTriangle.DisconnectNeighborAcrossEdge(vertexBetween02And01Local);
                        AddToBoundary(adjacentEdgeUse02, new TriangleAndEdgeIdentifier(longestTriangle, vertexBetween02And01Local));

                        var edgeUse0101Reversed = new EdgeUse(adjacentEdgeUse02.i1, adjacentEdgeUse02.i0);
                        nextTriangle02.DisconnectNeighborAcrossEdge(nextTriangle02EdgeIndex);

                        AddToBoundary(edgeUse0101Reversed, new TriangleAndEdgeIdentifier(nextTriangle02, nextTriangle02EdgeIndex));
                    }

                    // CheckTriangulation returns true unless debugging is on, so this throw can
                    // only fire in debug mode.
                    if (!CheckTriangulation())
                    {
                        throw new Exception("The triangulation has become invalid");
                    }

                    return;
                }

                // If a triangle on the far side of the longest triangle is also the owner of the
                // matching loop edge, the loop is left as it is.
                if (adjacentTriangle02.Equals(nextTriangle02) || adjacentTriangle01.Equals(nextTriangle01))
                {
                    return;
                }

                // Here v0 already sits at position c, so the longest triangle's other two sides
                // cover the same positions as b→c and c→a. It is removed, and the triangles beyond
                // it are linked directly to the owners of those loop edges, which leaves no
                // boundary at all.
                if (vertex0PositionIndex == adjacentEdgeUse01.i1)
                {
                    // we have collapsed the shared edge between nextTriangle01 and nextTriangle02
                    // if nextTriangle01 or nextTriangle02 are back to back, we can clean those up also

                    RemoveTriangleFromTriangulation(longestTriangle);

                    // now update adjacency
                    nextTriangle02.AssignNeighborAcrossEdge(nextTriangle02EdgeIndex, adjacentTriangle02, adjacentTriangle02EdgeIndex);
                    adjacentTriangle02.AssignNeighborAcrossEdge(adjacentTriangle02EdgeIndex, nextTriangle02, nextTriangle02EdgeIndex);

                    nextTriangle01.AssignNeighborAcrossEdge(nextTriangle01EdgeIndex, adjacentTriangle01, adjacentTriangle01EdgeIndex);
                    adjacentTriangle01.AssignNeighborAcrossEdge(adjacentTriangle01EdgeIndex, nextTriangle01, nextTriangle01EdgeIndex);

                    _boundaryTriangleEdgeUses.Remove(longestEdgeUse);
                    _boundaryTriangleEdgeUses.Remove(adjacentEdgeUse02);
                    _boundaryTriangleEdgeUses.Remove(adjacentEdgeUse01);

                    loop.Clear();
                    return;
                }

                // In the general case the longest triangle is split at a new vertex placed at
                // position c, which zips the three-edge loop shut.
                var vertexLocalIndex01 = (longestTriangleEdgeIndex + 1) % 3;
                var vertexLocalIndex02 = (longestTriangleEdgeIndex + 2) % 3;
                var vertexId01 = longestTriangle.VertexId(vertexLocalIndex01);
                var vertexId02 = longestTriangle.VertexId(vertexLocalIndex02);

                // New normal created weighing the two triangles
                var normal01 = this.PartMesh().NormalList[this.PartMesh().Vertex2NormalMap[vertexId01]];
                var normal02 = this.PartMesh().NormalList[this.PartMesh().Vertex2NormalMap[vertexId02]];

                // Each corner's normal is weighted by the length of one adjacent loop edge. For
                // example, lengths 3 and 1 give weights 0.75 and 0.25, and the blend is then
                // rescaled to unit length.
                var normalWeight01 = lengths[(longestEdgeIndex + 1) % 3];
                var normalWeight02 = lengths[(longestEdgeIndex + 2) % 3];

                var normalWeight01Final = normalWeight01 / adjacentLengthSum;
                var normalWeight02Final = normalWeight02 / adjacentLengthSum;

                var newNormal = Vector3f.LinearInterpolate(normalWeight01Final, normal01, normalWeight02Final, normal02);
                var length = Vector3f.Length(newNormal);

                Vector3f.ScaleInPlace(ref newNormal, (1.0f / length));

                // The new vertex id is the current count of Vertex2NormalMap. After one entry is
                // appended to both Vertex2PositionMap and Vertex2NormalMap, this id indexes
                // position c and the new normal, provided the two maps had equal lengths
                // beforehand.
                int position0Index = otherVertIndex;
                int normalIndex = PartMesh().NormalList.Count;
                int orientationFlagIndex = PartMesh().Vertex2NormalMap.Count;

                // Overwrites the vertex2positionMap for the longest edge vertex
                PartMesh().NormalList.Add(newNormal);
                PartMesh().Vertex2PositionMap.Add(position0Index);
                PartMesh().Vertex2NormalMap.Add(normalIndex);

                // Find old triangle indices
                int vertexId0 = longestTriangle.VertexId(longestTriangleEdgeIndex);
                int vertexId1 = longestTriangle.VertexId((longestTriangleEdgeIndex + 1) % 3);
                int vertexId2 = longestTriangle.VertexId((longestTriangleEdgeIndex + 2) % 3);

                // Stitch the shortest adjacent triangle in, by creating a new one in place of the old one
                Triangle triangle01 = new Triangle(vertexId0, orientationFlagIndex, vertexId2);
                Triangle triangle02 = new Triangle(vertexId0, vertexId1, orientationFlagIndex);

                triangle01.SetIsOriented(true);
                triangle02.SetIsOriented(true);

                triangle01.SetFacePid(longestTriangle.FacePid());
                triangle01.SetColor(longestTriangle.Color());

                triangle02.SetFacePid(longestTriangle.FacePid());
                triangle02.SetColor(longestTriangle.Color());

                // Create links within these new triangles
                triangle01.AssignNeighborAcrossEdge(2, triangle02, 1);
                triangle02.AssignNeighborAcrossEdge(1, triangle01, 2);

                // Assign the inherited neighbours to the new triangles
                triangle01.AssignNeighborAcrossEdge(1, nextTriangle01, nextTriangle01EdgeIndex);
                nextTriangle01?.AssignNeighborAcrossEdge(nextTriangle01EdgeIndex, triangle01, 1);

                triangle02.AssignNeighborAcrossEdge(2, nextTriangle02, nextTriangle02EdgeIndex);
                nextTriangle02?.AssignNeighborAcrossEdge(nextTriangle02EdgeIndex, triangle02, 2);

                // triangle01's edge 0 runs c→b, the reverse of b→c, and triangle02's edge 0 runs
                // a→c, the reverse of c→a. This glues each new triangle to the triangle that owned
                // that loop edge.
                triangle01.AssignNeighborAcrossEdge(0, adjacentTriangle01, adjacentTriangle01EdgeIndex);
                adjacentTriangle01.AssignNeighborAcrossEdge(adjacentTriangle01EdgeIndex, triangle01, 0);

                triangle02.AssignNeighborAcrossEdge(0, adjacentTriangle02, adjacentTriangle02EdgeIndex);
                adjacentTriangle02.AssignNeighborAcrossEdge(adjacentTriangle02EdgeIndex, triangle02, 0);

                // The old triangle is removed before the replacements are added.
                RemoveTriangleFromTriangulation(longestTriangle);

                AddTriangleToTriangulation(triangle02);
                AddTriangleToTriangulation(triangle01);

                // All three loop edges are now interior, so their boundary entries are dropped.
                _boundaryTriangleEdgeUses.Remove(longestEdgeUse);
                _boundaryTriangleEdgeUses.Remove(adjacentEdgeUse02);
                _boundaryTriangleEdgeUses.Remove(adjacentEdgeUse01);

                // With no neighbour across v0–v1, that side is still boundary, but its entry
                // points at the removed triangle. It is re-keyed to triangle02's edge 2, which
                // runs from v0 to v1.
                if (nextTriangle02 == null)
                {
                    var vertexIndex1 = PartMesh().Vertex2PositionMap[vertexId0];
                    var vertexIndex2 = PartMesh().Vertex2PositionMap[vertexId1];

                    var edgeUse01112 = new EdgeUse(vertexIndex1, vertexIndex2);
                    _boundaryTriangleEdgeUses.Remove(edgeUse01112); // remove twin
                    AddToBoundary(edgeUse01112, new TriangleAndEdgeIdentifier(triangle02, 2));
                }

                // The same re-keying for the side v2→v0, which now belongs to triangle01 as its
                // edge 1.
                if (nextTriangle01 == null)
                {
                    var vertexIndex1 = PartMesh().Vertex2PositionMap[vertexId2];
                    var vertexIndex2 = PartMesh().Vertex2PositionMap[vertexId0];

                    var edgeUse0112 = new EdgeUse(vertexIndex1, vertexIndex2);

                    _boundaryTriangleEdgeUses.Remove(edgeUse0112); // remove twin
                    AddToBoundary(edgeUse0112, new TriangleAndEdgeIdentifier(triangle01, 1));
                }

                // The emptied loop is removed at the end of ProcessBoundaryLoops.
                loop.Clear();

                // A true result from the cleanup ends the method without the debug validation.
                if (CleanupBoundaryTriangleEdgeUses())
                {
                    return;
                }

                if (!CheckTriangulation())
                {
                    throw new Exception("The triangulation has become invalid");
                }
            }

            /// <summary>
            /// Shrinks each closed loop in place. Two-edge loops are matched as a pair, three-edge
            /// loops go to CollapseLoop, and longer loops have a spike clipped repeatedly until the
            /// loop stops shrinking or reaches two or three edges.
            /// </summary>
            private void ProcessBoundaryLoops(List<List<PartMesh.EdgeUse>> allLoops)
            {
                var loopsAreClosed = true;

                for (int j = 0; j < allLoops.Count; ++j)
                {
                    var loop = allLoops[j];

                    if (loop.Count == 0)
                    {
                        continue;
                    }

                    // Open loops are skipped here and can be picked up on a later FindLoops pass.
                    if (!LoopIsClosed(loop))
                    {
                        continue;
                    }

                    // The first loop that LoopIsValid rejects stops the outer for loop, so any
                    // later loops are left untouched in this pass.
                    loopsAreClosed = LoopIsValid(loop);

                    if (!loopsAreClosed)
                    {
                        break;
                    }

                    while (loopsAreClosed && loop.Count >= 2)
                    {
                        if (loop.Count == 2)
                        {
                            // Two edge uses that close a loop run between the same positions in
                            // opposite directions, so they are resolved as a matched pair.
                            removeMatchedEdgeUsePair(prevEdgeUseIndex: 0, nextEdgeUseIndex: 1, loop);
                            break;
                        }
                        else
                        {
                            // build some temporary structs for needed information
                            // eg: vector of each edge, length of each edge

                            var unitVectorList = new Coords3f[loop.Count];
                            var unitVectorList_d = new Selmevex.Core.Framework.Utility.Math.Vector3d[loop.Count];

                            var lengths = new float[loop.Count];

                            for (int i = 0; i < loop.Count; ++i)
                            {
                                var edgeUse = loop[i];
                                var parentMesh = this.PartMesh();

                                // The edge vector runs from position i0 to position i1. Its
                                // normalised double-precision copy feeds the dot-product test
                                // below.
                                var newVector = Vector3f.Minus(parentMesh.PositionList[edgeUse.i1], parentMesh.PositionList[edgeUse.i0]);
                                var newVectorLength = Vector3f.Length(newVector);

                                unitVectorList[i] = newVector;
                                lengths[i] = newVectorLength;
                                unitVectorList_d[i] = newVector.ToVector3D().Scale(1.0f / newVectorLength);
                            }

                            // find the longest edge of the loop
                            int longestEdgeIndex = 0;
                            float longestEdgeLength = lengths[0];

                            for (int i = 1; i < loop.Count; ++i)
                            {
                                // Because the comparison is strict, the first of several equally
                                // long edges is chosen.
                                if (lengths[i] > longestEdgeLength)
                                {
                                    longestEdgeIndex = i;
                                    longestEdgeLength = lengths[i];
                                }
                            }

                            var longestEdgeUse = longestEdgeIndex;

                            if (loop.Count == 3)
                            {
                                // The loop is finished after the collapse, so the while loop is
                                // left.
                                CollapseLoop(longestEdgeIndex, loop, lengths);
                                break;
                            }

                            // Searches outward from the longest edge L for two consecutive edges
                            // that double back on each other, testing (L-1-i, L-i) on the left and
                            // (L+i, L+i+1) on the right. For example, with 6 edges and L = 4, it
                            // tests (3,4) and (4,5) first, then (2,3) and (5,0), giving (6-1)/2 =
                            // 2 rounds.
                            int numberOfVertsToIter = (loop.Count - 1) / 2;

                            int secondLeftmostEdgeIndex = -1;
                            int secondRightmostEdgeIndex = -1;

                            for (int i = 0; i < numberOfVertsToIter; ++i)
                            {
                                int nextLeftIndex = (longestEdgeUse - i + loop.Count - 1) % loop.Count;
                                int nextRightIndex = (nextLeftIndex + loop.Count + 1) % loop.Count;

                                int nextLeftIndex2 = (longestEdgeUse + i) % loop.Count;
                                int nextRightIndex2 = (longestEdgeUse + i + loop.Count + 1) % loop.Count;

                                var leftVector01 = unitVectorList_d[nextLeftIndex];
                                var leftVector02 = unitVectorList_d[nextRightIndex];

                                var rightVector01 = unitVectorList_d[nextRightIndex2];
                                var rightVector02 = unitVectorList_d[nextLeftIndex2];

                                var leftDot = leftVector01.Dot(leftVector02);
                                var rightDot = rightVector01.Dot(rightVector02);
                                // should be -1 for antiparallel

                                if (Math.Abs(leftDot + 1) < 1e-6)
                                {
                                    secondLeftmostEdgeIndex = nextLeftIndex;
                                    secondRightmostEdgeIndex = nextRightIndex;
                                    break;
                                }

                                if (Math.Abs(rightDot + 1) < 1e-6)
                                {
                                    secondLeftmostEdgeIndex = nextLeftIndex2;
                                    secondRightmostEdgeIndex = nextRightIndex2;
                                    break;
                                }
                            }

                            if (secondLeftmostEdgeIndex >= 0)
                            {
                                var loopCountBeforeChange = loop.Count;

                                // The side whose first edge is shorter is clipped.
                                if (lengths[secondLeftmostEdgeIndex] < lengths[secondRightmostEdgeIndex])
                                {
                                    ClipLoopToLeft(secondLeftmostEdgeIndex, secondRightmostEdgeIndex, loop, lengths);
                                }
                                else
                                {
                                    ClipLoopToRight(secondLeftmostEdgeIndex, secondRightmostEdgeIndex, loop, lengths);
                                }

                                // If a clip removes no edges, the same spike would be found again
                                // forever, so processing of this loop stops.
                                var loopChanged = loopCountBeforeChange != loop.Count;

                                if (!loopChanged)
                                {
                                    // Failed to find more edges to collapse.
                                    // Escape the loop and any floating triangles remaining are removed later
                                    Console.WriteLine("Found a loop which cannot be collapsed -- skipping");
                                    break;
                                }

                                if (!loopsAreClosed)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // Without an antiparallel pair this loop cannot be shrunk further,
                                // and it is left as it is.
                                Console.WriteLine("Found a loop which cannot be collapsed -- skipping");
                                break;
                            }
                        }
                    }
                }

                // remove the zero length loops
                for (int i = allLoops.Count - 1; i >= 0; --i)
                {
                    // The list is walked backwards so that RemoveAt does not shift loops not yet
                    // visited.
                    if (allLoops[i].Count == 0)
                    {
                        allLoops.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Compares only the start of the first edge with the end of the last edge; the edges
            /// in between are not checked for continuity. An empty loop counts as closed.
            /// </summary>
            private static bool LoopIsClosed(IList<EdgeUse> loop)
            {
                if (loop.Count == 0)
                {
                    // consider zero length loops closed.
                    return true;
                }

                int first = loop[0].i0;
                int last = loop[loop.Count - 1].i1;
                return (first == last);
            }

            /// <summary>
            /// Entry point. If FindLoops finds no loops, nothing is changed and no edge curves are
            /// added.
            /// </summary>
            public void FindAndProcessClosedBoundaryLoops(bool fillRemainingLoops, bool generateFaceColors)
            {
                List<List<EdgeUse>> allLoops = new List<List<EdgeUse>>();

                FindLoops(allLoops);

                if (allLoops.Count == 0)
                {
                    // No loops found. We're done
                    return;
                }
                else
                {
                    int numberOfShellTriangles;
                    int numberOfBoundingTriangles;
                    int previousLoopCount;

                    // The passes repeat while loops remain and the previous pass changed the
                    // triangle count, the boundary entry count or the loop count. This stops once
                    // a pass makes no progress.
                    do
                    {
                        numberOfShellTriangles = _shellTriangles.Count;
                        numberOfBoundingTriangles = _boundaryTriangleEdgeUses.Count;
                        previousLoopCount = allLoops.Count;

                        ProcessBoundaryLoops(allLoops);
                        allLoops.Clear();
                        FindLoops(allLoops);
                    }
                    while (allLoops.Count != 0 && ((numberOfShellTriangles != _shellTriangles.Count) || (numberOfBoundingTriangles != _boundaryTriangleEdgeUses.Count) || (previousLoopCount != allLoops.Count)));

                    // check for solo triangles floating around
                    for (int i = allLoops.Count - 1; i >= 0; --i)
                    {
                        // Any remaining three-edge loop may be a lone triangle with no neighbours
                        // at all.
                        var loop = allLoops[i];

                        if (loop.Count == 3)
                        {
                            var boundaryInfo0 = _boundaryTriangleEdgeUses[loop[0]];
                            var boundaryInfo1 = _boundaryTriangleEdgeUses[loop[1]];
                            var boundaryInfo2 = _boundaryTriangleEdgeUses[loop[2]];

                            var solo = boundaryInfo0.triangle;

                            // A solo triangle owns all three loop edges and has no neighbour
                            // across any of its edges.
                            if (solo.Equals(boundaryInfo1.triangle) && solo.Equals(boundaryInfo2.triangle) && solo.NeighborAcrossEdge(0) == null && solo.NeighborAcrossEdge(1) == null && solo.NeighborAcrossEdge(2) == null)
                            {
                                bool cannotRemove = false;

                                // check the three adjacent triangles setup as expected
                                for (int v = 0; v < 3 && !cannotRemove; ++v)
                                {
                                    // For each corner, every other triangle that touches that
                                    // position must have the corner and must be fully linked on
                                    // both edges meeting there; any failure keeps the solo
                                    // triangle.
                                    int positionId = PartMesh().Vertex2PositionMap[solo.VertexId(v)];

                                    // TrianglesAtPositionIndex can return the live set stored in
                                    // the index, so the solo triangle is removed from a copy to
                                    // leave the index intact.
                                    var set = new HashSet<Triangle>(); // copy
                                    set.UnionWith(_parentTriangulation.TrianglesAtPositionIndex(positionId));
                                    set.Remove(solo); // remove self

                                    foreach (var tri in set)
                                    {
                                        // A negative result means the triangle has no corner at
                                        // this position.
                                        int calledVertexIndex = _parentTriangulation.TriangleCallsCorrespondingVertex(tri, positionId);

                                        if (calledVertexIndex < 0)
                                        {
                                            cannotRemove = true;
                                            break;
                                        }

                                        // The edges opposite the other two corners are the two
                                        // edges that meet at the called corner.
                                        int nextIndex = (calledVertexIndex + 1) % 3;
                                        int nextIndex2 = (calledVertexIndex + 2) % 3;

                                        var adjacentNeighbour = tri.NeighborAcrossEdge(nextIndex);
                                        var adjacentNeighbour2 = tri.NeighborAcrossEdge(nextIndex2);

                                        if (adjacentNeighbour2 == null || adjacentNeighbour == null)
                                        {
                                            cannotRemove = true;
                                            break;
                                        }

                                        int nextIndexCallsEdge = tri.NeighborCallsEdge(nextIndex);
                                        int nextIndexCallsEdge2 = tri.NeighborCallsEdge(nextIndex2);

                                        // Each neighbour must point back at this triangle across
                                        // the edge it reports.
                                        var mutuallyAgree = adjacentNeighbour.NeighborAcrossEdge(nextIndexCallsEdge).Equals(tri);
                                        var mutuallyAgree2 = mutuallyAgree && adjacentNeighbour2.NeighborAcrossEdge(nextIndexCallsEdge2).Equals(tri);

                                        if (!(mutuallyAgree && mutuallyAgree2))
                                        {
                                            cannotRemove = true;
                                            break;
                                        }
                                    }
                                }

                                if (!cannotRemove)
                                {
                                    // The loop is dropped together with the triangle.
                                    RemoveFromTriangulation(solo);

                                    // remove loop from allLoops
                                    loop.Clear();
                                    allLoops.RemoveAt(i);
                                }
                            }
                        }
                    }

                    if (fillRemainingLoops)
                    {
                        int loopsRemaining = allLoops.Count;
                        // Nothing is filled here; Debug.Assert only reports unresolved loops in
                        // builds where DEBUG is defined.
                        Debug.Assert(loopsRemaining == 0, "cannot fill unresolved loops");
                    }

                    // Each remaining boundary edge becomes a two-point edge curve with ids -1, -2,
                    // … in dictionary enumeration order.
                    int c = 1;

                    foreach (var entry in _boundaryTriangleEdgeUses)
                    {
                        var edgeCurve = new EdgeCurve { EdgePid = -c };
                        edgeCurve.EdgePositionIndices.Add(entry.Key.i0);
                        edgeCurve.EdgePositionIndices.Add(entry.Key.i1);
                        this.PartMesh().AddEdge(edgeCurve);

                        if (generateFaceColors)
                        {
                            // The owning triangle of each boundary edge gets face pid -999 as a
                            // marker.
                            entry.Value.triangle.SetFacePid(-999);
                        }

                        c++;
                    }
                }
            }

            /// <summary>
            /// Returns the shell triangles that touch both endpoint positions of local edge
            /// edgeIndex. The result is the intersection of the two per-position sets, filtered to
            /// `_shellTriangles`, and it is a new set, so callers may change it freely.
            /// </summary>
            private HashSet<Triangle> TrianglesSharingEdgeI(Triangle triangle, int edgeIndex)
            {
                var triangles = new HashSet<Triangle>();

                // get index of position
                int nextIndex = (edgeIndex + 1) % 3;
                int nextIndex2 = (edgeIndex + 2) % 3;

                int positionId = PartMesh().Vertex2PositionMap[triangle.VertexId(nextIndex)];
                int positionId2 = PartMesh().Vertex2PositionMap[triangle.VertexId(nextIndex2)];

                var set = _parentTriangulation.TrianglesAtPositionIndex(positionId);
                var set2 = _parentTriangulation.TrianglesAtPositionIndex(positionId2);

                triangles.UnionWith(set);
                triangles.IntersectWith(set2);

                // Removals are collected first because changing a HashSet while enumerating it
                // throws InvalidOperationException.
                List<Triangle> toRemove = new List<Triangle>();

                // filter triangles which are in _shellTriangles
                foreach (var t in triangles)
                {
                    if (!_shellTriangles.Contains(t))
                    {
                        toRemove.Add(t);
                    }
                }

                if (toRemove.Count > 0)
                {
                    foreach (var t in toRemove)
                    {
                        triangles.Remove(t);
                    }
                }
                return triangles;
            }

            /// <summary>
            /// Checks that neighbour links and boundary entries are consistent. It returns true
            /// without checking unless the parent triangulation's debug flag is set.
            /// </summary>
            public bool CheckTriangulation()
            {
                if (!_parentTriangulation.DebugTriangulation())
                {
                    return true;
                }

                foreach (var triangle in _shellTriangles)
                {
                    int[] positions = new int[3];

                    for (int i = 0; i < 3; i++)
                    {
                        positions[i] = PartMesh().Vertex2PositionMap[triangle.VertexId(i)];
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        int nextIndex = (i + 1) % 3;
                        int nextIndex2 = (i + 2) % 3;

                        // The position-level edge use for local edge i, running from corner i+1 to
                        // corner i+2.
                        var positionEdgeUse = new EdgeUse(positions[nextIndex], positions[nextIndex2]);
                        var neighbour = triangle.NeighborAcrossEdge(i);

                        if (neighbour != null)
                        {
                            // A neighbour must belong to the same shell and must not face the
                            // opposite way across the shared edge.
                            if (!_shellTriangles.Contains(neighbour))
                            {
                                return false;
                            }

                            int edgeIndex = triangle.NeighborCallsEdge(i);
                            if (_parentTriangulation.TrianglesHaveOppositeNormals(triangle, i, neighbour, edgeIndex))
                            {
                                return false;
                            }

                            // should point back at triangle
                            int neighbourVert1Index = PartMesh().Vertex2PositionMap[neighbour.VertexId((edgeIndex + 1) % 3)];
                            int neighbourVert2Index = PartMesh().Vertex2PositionMap[neighbour.VertexId((edgeIndex + 2) % 3)];

                            // The neighbour's edge, reversed, must match this triangle's edge, so
                            // that linked triangles traverse the shared edge in opposite
                            // directions.
                            var reciprocalEdgeUse = new EdgeUse(neighbourVert2Index, neighbourVert1Index);

                            if (!reciprocalEdgeUse.Equals(positionEdgeUse))
                            {
                                return false;
                            }
                        }
                    }
                }

                // Every boundary entry must name a shell triangle with no neighbour across the
                // recorded edge, and its key must equal that edge's positions in corner order.
                foreach (KeyValuePair<EdgeUse, TriangleAndEdgeIdentifier> edge in _boundaryTriangleEdgeUses)
                {
                    var info = edge.Value;
                    Triangle triangle = info.triangle;

                    if (!_shellTriangles.Contains(triangle))
                    {
                        return false;
                    }

                    int edgeIndex = info.triangleCallsEdge;
                    var neighbour = triangle.NeighborAcrossEdge(edgeIndex);

                    if (neighbour != null)
                    {
                        return false;
                    }

                    int vertex1Index = PartMesh().Vertex2PositionMap[triangle.VertexId((edgeIndex + 1) % 3)];
                    int vertex2Index = PartMesh().Vertex2PositionMap[triangle.VertexId((edgeIndex + 2) % 3)];

                    if (vertex1Index != edge.Key.i0 || vertex2Index != edge.Key.i1)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public partial class Triangulation
        {
            /// <summary>
            /// DebugPrint writes only when this stream is set.
            /// </summary>
            FileStream fileStream;

            bool _debugTriangulation;

            private readonly HashSet<Triangle> _allTriangles = new HashSet<Triangle>();
            private List<Shell> _shells = new List<Shell>();
            /// <summary>
            /// Maps a position index to the triangles with a corner at that position;
            /// TrianglesAtPositionIndex reads it.
            /// </summary>
            private readonly Dictionary<int, HashSet<Triangle>> _trianglesAtPositionIndex = new Dictionary<int, HashSet<Triangle>>();
            private readonly List<Triangle> _unassignedTriangles = new List<Triangle>();
            private readonly BoundingBox _boundingBox = new BoundingBox();

            private readonly PartMesh partMesh;

            public Triangle _triangleBeingAdded;
            public Triangle _triangleBeingCompared;

            private const float _SAME_POINT_TOLERANCE = 1e-5f;

            private readonly List<Color> colors = new List<Color>
            {
                Color.Aqua,
                Color.DarkCyan,
                Color.BlueViolet,
                Color.Chartreuse,
                Color.AntiqueWhite,
                Color.CornflowerBlue,
                Color.DarkGreen,
                Color.DarkGoldenrod,
                Color.Coral,
                Color.DeepPink,
                Color.DarkBlue,
                Color.DarkGray,
                Color.DarkRed,
                Color.DarkSlateGray,
                Color.OliveDrab,
                Color.LightSeaGreen,
                Color.LimeGreen,
                Color.MidnightBlue,
                Color.OrangeRed,
                Color.Plum,
            };

            /// <summary>
            /// When debug mode is on and the JSON file's directory exists, the NumberedData
            /// subfolder is emptied of files, deleted and recreated. When that directory is
            /// missing, debug mode is switched off.
            /// </summary>
            public Triangulation(PartMesh partMesh)
            {
                _debugTriangulation = false; // Set to true to print diagnostic info for mesh triangulation

                if (_debugTriangulation)
                {
                    var entryDir = Path.GetDirectoryName(jsonFilePath);

                    if (Directory.Exists(entryDir))
                    {
                        var numberedFolder = Path.Combine(entryDir, "NumberedData");

                        // Clear the folder
                        if (Directory.Exists(numberedFolder))
                        {
                            var files = Directory.GetFiles(numberedFolder);

                            foreach (var file in files)
                            {
                                File.Delete(file);
                            }

                            Directory.Delete(numberedFolder);
                        }

                        // Create the folder
                        Directory.CreateDirectory(numberedFolder);
                    }
                    else
                    {
                        _debugTriangulation = false;
                    }
                }

                // The null check runs after the debug folder setup.
                this.partMesh = partMesh ?? throw new Exception("Cannot construct a Triangulation with a null PartMesh");
            }

            public PartMesh PartMesh()
            {
                return partMesh;
            }

            private BoundingBox BoundingBox()
            {
                return _boundingBox;
            }

            public bool DebugTriangulation()
            {
                return _debugTriangulation;
            }

            /// <summary>
            /// Appends the line as UTF-8 followed by "\n".
            /// </summary>
            private void DebugPrint(string line)
            {
                if (fileStream != null)
                {
                    byte[] val = Encoding.UTF8.GetBytes(line + "\n");
                    fileStream.Write(val, 0, val.Length);
                }
            }

            /// <summary>
            /// Returns the stored set itself when present, so callers that change it change the
            /// index. For an unknown position it returns a new empty set that is not stored.
            /// </summary>
            public HashSet<Triangle> TrianglesAtPositionIndex(int positionIndex)
            {
                if (!_trianglesAtPositionIndex.TryGetValue(positionIndex, out HashSet<Triangle> trianglesAtIndex))
                {
                    trianglesAtIndex = new HashSet<Triangle>();
                }

                return trianglesAtIndex;
            }
        }

        #endregion
    }
}
