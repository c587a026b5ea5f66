/*
 * Works on the open boundary of a triangulated shell, where each boundary edge use (a directed
 * pair of position indices) maps to the triangle and edge slot that own it in
 * _boundaryTriangleEdgeUses. FindLoops chains these uses head to tail into closed loops.
 * LoopIsValid checks a loop against the shell's triangles. The pairing, collapse and clip methods
 * then shrink loops in place, keeping _boundaryTriangleEdgeUses, triangle neighbour links,
 * _shellTriangles, the parent triangulation and the PartMesh vertex maps in step. Throughout, a
 * triangle's edge k joins its vertex slots k+1 and k+2 (mod 3), and the use registered for it runs
 * from slot k+1's position to slot k+2's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
	public partial class PartMesh
	{

		public partial class Shell
		{

			/// <summary>
			/// Clears allLoops, then chains every key of _boundaryTriangleEdgeUses into
			/// head-to-tail lists and adds the closed ones. Each walk starts at the first key of
			/// the start-vertex index. It keeps following an outgoing use from its current end
			/// vertex until it gets back to its first vertex or finds no outgoing use left. When
			/// the walk can jump straight back to a vertex it already passed, that stretch is split
			/// off as a loop of its own and the walk carries on.
			/// </summary>
			private void FindLoops(List<List<EdgeUse>> allLoops)
			{
				allLoops.Clear();

				// Unused edge uses indexed by start vertex. A use is removed when a walk takes it,
				// and a key goes once its list is empty, so the outer loop ends when every use has
				// been taken or discarded.
				Dictionary<int, List<EdgeUse>> knownStartingEdgeUseVertices = new Dictionary<int, List<EdgeUse>>();
				// The same uses indexed by end vertex. The walk tests it to see whether anything
				// reaches its current vertex, and retires each use it takes from it.
				Dictionary<int, List<EdgeUse>> knownEndingEdgeUseVertices = new Dictionary<int, List<EdgeUse>>();

				foreach (EdgeUse edgeUse in _boundaryTriangleEdgeUses.Keys)
				{
					int firstVertex = edgeUse.i0;
					int secondVertex = edgeUse.i1;

					List<EdgeUse> edges;
					if (!knownStartingEdgeUseVertices.TryGetValue(firstVertex, out edges))
					{
						edges = new List<EdgeUse>();
						knownStartingEdgeUseVertices.Add(firstVertex, edges);
					}

					edges.Add(edgeUse);

					if (!knownEndingEdgeUseVertices.TryGetValue(secondVertex, out edges))
					{
						edges = new List<EdgeUse>();
						knownEndingEdgeUseVertices.Add(secondVertex, edges);
					}

					edges.Add(edgeUse);
				}

				// Set after an open walk's uses are put back for another try. A second open walk
				// in a row is discarded instead, and only a closed loop clears the flag, so each
				// pass either consumes uses for good or follows one that did.
				bool firstLoopHasFailed = false;

				while (knownStartingEdgeUseVertices.Count > 0)
				{
					List<EdgeUse> loop = new List<EdgeUse>();

					EdgeUse newEdgeUse;
					List<EdgeUse> edges;
					int firstLoopVertex = knownStartingEdgeUseVertices.First().Key;
					// The start of -1 keeps this from matching a real use until the k == 0 case
					// below overwrites it with the closing edge of a full loop.
					EdgeUse startingEdgeUse = new EdgeUse(-1, firstLoopVertex);
					edges = knownStartingEdgeUseVertices[firstLoopVertex];

				    // Lists are removed as soon as they empty, so the default branch only drops a
				    // leftover empty key.
				    switch (edges.Count)
				    {
				        case > 0:
				        {
				            int firstVertex = firstLoopVertex;

				            int lastEdgeIndex = edges.Count - 1;

				            newEdgeUse = edges[lastEdgeIndex];
				            edges.RemoveAt(lastEdgeIndex);
				            if (edges.Count == 0)
				                knownStartingEdgeUseVertices.Remove(firstVertex);

				            loop.Add(newEdgeUse);
				            int secondVertex = newEdgeUse.i1;

				            // Continues while some use ends at the current vertex. The use just
				            // taken is retired from that vertex's end list before anything else.
				            while (knownEndingEdgeUseVertices.TryGetValue(secondVertex, out edges))
				            {
				                edges.Remove(newEdgeUse);
				                if (edges.Count == 0)
				                    knownEndingEdgeUseVertices.Remove(secondVertex);

				                // Only true after the closing use chosen in the k == 0 case has
				                // been appended, i.e. the walk is back at its first vertex.
				                if (newEdgeUse.Equals(startingEdgeUse))
				                    break; // found a complete loop

				                // Nothing leaves the current vertex, so the walk ends open; the
				                // check after the loop decides what happens to it.
				                if (!knownStartingEdgeUseVertices.TryGetValue(secondVertex, out edges))
				                    break; // failed to find a complete loop

				                //find the best vertex
				                startingEdgeUse.i0 = firstVertex = secondVertex;
				                // Will hold the index in loop of the latest earlier use whose
				                // start vertex the current vertex can reach directly, or -1 if
				                // there is none.
				                int closureVertexIndex = -1;

				                // Scans backwards so the shortest sub-loop wins. Example: with
				                // loop a→b, b→c, c→d, current vertex d and an outgoing d→b, k = 1
				                // (b→c starts at b) matches before k = 0 is tried.
				                if (loop.Count > 1)
				                {
				                    startingEdgeUse.i0 = loop[loop.Count - 1].i1;
				                    for (int k = loop.Count - 2; k >= 0; k--)
				                    {
				                        startingEdgeUse.i1 = loop[k].i0;

				                        if (edges.Contains(startingEdgeUse))
				                        {
				                            closureVertexIndex = k;
				                            break;
				                        }
				                    }
				                }

				                // A match at k > 0 closes an inner loop. Continuing the example,
				                // closedLoop is b→c, c→d, d→b; the walk keeps only a→b and resumes
				                // from b, where the inner loop branched off.
				                if (closureVertexIndex > 0)
				                {
				                    List<EdgeUse> closedLoop = new List<EdgeUse>();

				                    for (int k = closureVertexIndex; k < loop.Count; k++)
				                        closedLoop.Add(loop[k]);

				                    // A new EdgeUse is built because startingEdgeUse's fields are
				                    // reassigned on later steps of the walk.
				                    closedLoop.Add(new EdgeUse(startingEdgeUse.i0, startingEdgeUse.i1));

				                    //throw away current edge use
				                    edges.Remove(startingEdgeUse);

				                    // The closing use was never taken through the normal step, so
				                    // it is retired from the end-vertex index by hand here.
				                    List<EdgeUse> endingEdges = knownEndingEdgeUseVertices[startingEdgeUse.i1];
				                    endingEdges.Remove(startingEdgeUse);
				                    if (endingEdges.Count == 0)
				                        knownEndingEdgeUseVertices.Remove(startingEdgeUse.i1);

				                    allLoops.Add(closedLoop);
				                    firstLoopHasFailed = false;

				                    // Drops the inner loop's uses, then pops the use leading into
				                    // its first vertex. That use is appended again below, so the
				                    // walk resumes from that vertex.
				                    for (int k = loop.Count - 1; k >= closureVertexIndex; k--)
				                        loop.RemoveAt(k);

				                    newEdgeUse = loop.Last();
				                    loop.RemoveAt(loop.Count - 1);
				                }
				                else
				                {
				                    switch (closureVertexIndex)
				                    {
				                        // The current vertex can go straight back to the loop's
				                        // first vertex. The closing use is appended, and on the
				                        // next pass it equals startingEdgeUse and ends the walk.
				                        case 0:
				                            {
				                                newEdgeUse = startingEdgeUse;
				                                break;
				                            }
				                        // With no way back, the outgoing use most in line with the
				                        // incoming one is chosen. Both directions are normalised,
				                        // and the first candidate with |dot| ≥ 0.99999 (parallel
				                        // or opposite) is taken.
				                        default:
				                            {
				                                Coords3f segment1 = Vector3f.Minus(this.PartMesh().PositionList[newEdgeUse.i1], this.PartMesh().PositionList[newEdgeUse.i0]);
				                                float length1 = Vector3f.Length(segment1);
				                                Vector3f.ScaleInPlace(ref segment1, 1.0f / length1);

				                                int index;
				                                // The bound Count - 1 makes the last candidate the
				                                // fallback without testing it: with three outgoing
				                                // uses and none in line, index ends at 2.
				                                for (index = 0; index < edges.Count - 1; index++)
				                                {
				                                    EdgeUse next = edges[index];
				                                    Coords3f segment2 = Vector3f.Minus(this.PartMesh().PositionList[next.i1], this.PartMesh().PositionList[next.i0]);
				                                    float length2 = Vector3f.Length(segment2);
				                                    Vector3f.ScaleInPlace(ref segment2, 1.0f / length2);

				                                    float dotProduct = Vector3f.Dot(segment1, segment2);
				                                    if ((dotProduct <= -0.99999f) || (dotProduct >= 0.99999f))
				                                        break;
				                                }

				                                newEdgeUse = edges[index];
				                                break;
				                            }
				                    }
				                }

				                // Retires the chosen use from the current vertex's start list;
				                // that vertex's key goes once nothing leaves it.
				                edges.Remove(newEdgeUse);

				                if (edges.Count == 0)
				                    knownStartingEdgeUseVertices.Remove(firstVertex);

				                loop.Add(newEdgeUse);
				                secondVertex = newEdgeUse.i1;
				            }

				            // Loops that LoopIsClosed accepts are kept and reset the failure flag.
				            if (LoopIsClosed(loop))
				            {
				                allLoops.Add(loop);
				                firstLoopHasFailed = false;
				            }
				            else
				            {
				                // some loops turn out to be open which we dont want
				                if (!firstLoopHasFailed)
				                {
				                    // Puts the open chain's uses back into both indexes so a later
				                    // pass, starting at whichever vertex comes first, can use them
				                    // again.
				                    foreach (EdgeUse edgeUse in loop)
				                    {
				                        List<EdgeUse> edgesList;
				                        if (!knownStartingEdgeUseVertices.TryGetValue(edgeUse.i0, out edgesList))
				                        {
				                            edgesList = new List<EdgeUse>();
				                            knownStartingEdgeUseVertices.Add(edgeUse.i0, edgesList);
				                        }

				                        edgesList.Add(edgeUse);

				                        if (!knownEndingEdgeUseVertices.TryGetValue(edgeUse.i1, out edgesList))
				                        {
				                            edgesList = new List<EdgeUse>();
				                            knownEndingEdgeUseVertices.Add(edgeUse.i1, edgesList);
				                        }

				                        edgesList.Add(edgeUse);
				                    }
				                    firstLoopHasFailed = true;
				                }
				                else
				                {
				                    // Second open walk in a row: its uses are already out of both
				                    // indexes, so clearing the list discards them for good.
				                    loop.Clear();
				                }
				            }

				            // One walk per pass of the outer while loop.
				            break;
				        }
				        default:
				            knownStartingEdgeUseVertices.Remove(firstLoopVertex);
				            break;
				    }
				}
			}

			/// <summary>
			/// Returns true only if LoopIsClosed accepts the loop and, at every position, the
			/// previous use ends where this one starts, this use is registered in
			/// _boundaryTriangleEdgeUses, its triangle is in _shellTriangles, and that triangle has
			/// no neighbour across the registered edge. The first failed check returns false.
			/// </summary>
			private bool LoopIsValid(IList<EdgeUse> loop)
			{
				if (LoopIsClosed(loop))
				{
					//loop is closed

					for (int i = 0; i < loop.Count; i++)
					{
						// Wraps for i = 0: with 4 uses, position 0 is compared with use 3.
						int prevEdgeUseIndex = (i + loop.Count - 1) % loop.Count;
						int nextEdgeUseIndex = i % loop.Count;

						EdgeUse prevEdgeUse = loop[prevEdgeUseIndex];
						EdgeUse nextEdgeUse = loop[nextEdgeUseIndex];

						if (prevEdgeUse.i1 != nextEdgeUse.i0)
						{
							return false;
						}

						TriangleAndEdgeIdentifier theNextTriangleEdge;
						if (!_boundaryTriangleEdgeUses.TryGetValue(nextEdgeUse, out theNextTriangleEdge))
						{
							return false;
						}

						Triangle nextTriangle = theNextTriangleEdge.triangle;

						if (!_shellTriangles.Contains(nextTriangle))
						{
							return false;
						}

						int nextTriangleCallsEdge = theNextTriangleEdge.triangleCallsEdge;
						if (nextTriangle.NeighborAcrossEdge(nextTriangleCallsEdge) != null)
						{
							return false;
						}
					}

					return true;
				}

				return false;
			}

			/// <summary>
			/// Stitches the triangles that own two loop uses together across those edges, in both
			/// directions, then drops both uses from _boundaryTriangleEdgeUses and from the loop.
			/// Both uses must be registered for the lookups to succeed.
			/// </summary>
			private void removeMatchedEdgeUsePair(int prevEdgeUseIndex, int nextEdgeUseIndex, List<EdgeUse> loop)
			{
				EdgeUse prevEdgeUse = loop[prevEdgeUseIndex];
				EdgeUse nextEdgeUse = loop[nextEdgeUseIndex];

				TriangleAndEdgeIdentifier prevTriangleEdge = _boundaryTriangleEdgeUses[prevEdgeUse];
				TriangleAndEdgeIdentifier nextTriangleEdge = _boundaryTriangleEdgeUses[nextEdgeUse];

				prevTriangleEdge.triangle.AssignNeighborAcrossEdge(prevTriangleEdge.triangleCallsEdge, nextTriangleEdge.triangle, nextTriangleEdge.triangleCallsEdge);
				nextTriangleEdge.triangle.AssignNeighborAcrossEdge(nextTriangleEdge.triangleCallsEdge, prevTriangleEdge.triangle, prevTriangleEdge.triangleCallsEdge);

				_boundaryTriangleEdgeUses.Remove(prevEdgeUse);
				_boundaryTriangleEdgeUses.Remove(nextEdgeUse);

				// The higher index goes first so the lower one still points at its entry: for 7
				// and 2, remove 7, then 2.
				int lowIndex = Math.Min(prevEdgeUseIndex, nextEdgeUseIndex);
				int highIndex = Math.Max(prevEdgeUseIndex, nextEdgeUseIndex);
				loop.RemoveAt(highIndex);
				loop.RemoveAt(lowIndex);
			}

			/// <summary>
			/// Removes from the loop the three uses that outline singletonTriangle: prev, next, and
			/// whichever of the use before prev or the use after next also belongs to it. Only the
			/// loop list changes. If neither neighbouring use belongs to the triangle, it throws.
			/// </summary>
			private void CollapseSingletonInLoop(int prevEdgeUseIndex, int nextEdgeUseIndex, Triangle singletonTriangle, IList<EdgeUse> loop)
			{
				int lastEdgeIndex = (prevEdgeUseIndex + loop.Count - 1) % loop.Count;

				EdgeUse lastEdgeUse = loop[lastEdgeIndex];

				TriangleAndEdgeIdentifier lastTriangleEdge;
				int indexHigh;
				int[] newIndices;

                if (_boundaryTriangleEdgeUses.TryGetValue(lastEdgeUse, out lastTriangleEdge) && lastTriangleEdge.triangle.Equals(singletonTriangle))
				{
					// indexHigh is the smallest of the three indices. The chosen case removes them
					// from highest to lowest so no removal shifts a later one. Example: prev 0,
					// next 1, last Count-1 hits the prevEdgeUseIndex case and removes Count-1,
					// then 1, then 0.
					indexHigh = Math.Min(Math.Min(lastEdgeIndex, prevEdgeUseIndex), nextEdgeUseIndex);
					newIndices = null;
					switch (indexHigh)
					{
						case var @case when @case == lastEdgeIndex:
							{
								newIndices = new int[3] { nextEdgeUseIndex, prevEdgeUseIndex, lastEdgeIndex };
								break;
							}
						case var case1 when case1 == prevEdgeUseIndex:
							{
								newIndices = new int[3] { lastEdgeIndex, nextEdgeUseIndex, prevEdgeUseIndex };
								break;
							}
						default:
							{
								newIndices = new int[3] { prevEdgeUseIndex, lastEdgeIndex, nextEdgeUseIndex };
								break;
							}
					}
					loop.RemoveAt(newIndices[0]);
					loop.RemoveAt(newIndices[1]);
					loop.RemoveAt(newIndices[2]);
				}
				else
                {

                    // Same test with the use after next. With prev Count-2 and next Count-1 this
                    // wraps to 0, and the default order removes Count-1, Count-2, then 0.
                    int nextEdgeIndex = (nextEdgeUseIndex + 1) % loop.Count;

                    EdgeUse nextEdgeUse = loop[nextEdgeIndex];

                    if (_boundaryTriangleEdgeUses.TryGetValue(nextEdgeUse, out var nextTriangleEdge) && nextTriangleEdge.triangle.Equals(singletonTriangle))
                    {
                        indexHigh = Math.Min(Math.Min(nextEdgeIndex, prevEdgeUseIndex), nextEdgeUseIndex);
                        int[] newIndices1 = null;
                        switch (indexHigh)
                        {
                            case var case2 when case2 == prevEdgeUseIndex:
                                {
                                    newIndices1 = new[] { nextEdgeIndex, nextEdgeUseIndex, prevEdgeUseIndex };
                                    break;
                                }
                            case var case3 when case3 == nextEdgeUseIndex:
                                {
                                    newIndices1 = new[] { prevEdgeUseIndex, nextEdgeIndex, nextEdgeUseIndex };
                                    break;
                                }
                            default:
                                {
                                    newIndices1 = new[] { nextEdgeUseIndex, prevEdgeUseIndex, nextEdgeIndex };
                                    break;
                                }
                        }
                        loop.RemoveAt(newIndices1[0]);
                        loop.RemoveAt(newIndices1[1]);
                        loop.RemoveAt(newIndices1[2]);
                    }
                    else
                        throw new Exception("The edgeUses of a singleton triangle are not contiguous . . . ?");
                }
			}

			/// <summary>
			/// Every triangle created by the clip methods goes through here, so this shell's set
			/// and the parent triangulation stay in step.
			/// </summary>
			private void AddTriangleToTriangulation(Triangle triangle)
			{
				_shellTriangles.Add(triangle);
				_parentTriangulation.AddTriangleToTriangulation(triangle, false);
			}

			/// <summary>
			/// Cuts the corner between loop uses prev (a→b) and next (b→c) using the triangle that
			/// owns next. In every branch except the singleton collapse, prev's slot is removed and
			/// the use left in next's place starts at a. Depending on the neighbourhood it
			/// collapses a lone triangle, drops a triangle that owns both prev and next, removes a
			/// triangle whose far vertex is a, or splits next's triangle at a new vertex with a's
			/// position. lengths is indexed like loop.
			/// </summary>
			private void ClipLoopToLeft(int prevEdgeUseIndex, int nextEdgeUseIndex, IList<EdgeUse> loop, IList<float> lengths)
			{
				EdgeUse prevEdgeUse = loop[prevEdgeUseIndex];
				EdgeUse nextEdgeUse = loop[nextEdgeUseIndex];

				//check if the diagonal already exists
				EdgeUse m3d = new EdgeUse(prevEdgeUse.i0, nextEdgeUse.i1);
				// Triangles already using a→c. The clip only goes ahead if there are none, or if
				// they all cancel out as neighbour pairs across that edge. Otherwise it logs and
				// returns with the loop unchanged.
				HashSet<Triangle> abutTriangles = _parentTriangulation.TrianglesSharingEdge(m3d);

				if (abutTriangles.Count > 0)
				{
					if (abutTriangles.Count > 1)
					{
						while (abutTriangles.Count > 1)
						{
							Triangle triangle = abutTriangles.First();
							int indx = _parentTriangulation.TriangleCallsCorrespondingVertex(triangle, m3d.i0);
							int indx2 = _parentTriangulation.TriangleCallsCorrespondingVertex(triangle, m3d.i1);
							// Slot indices sum to 3, so this is the remaining slot, and edge indx3
							// joins the diagonal's endpoints. Example: endpoints in slots 0 and 2
							// give edge 1.
							int indx3 = 3 - indx - indx2;

							Triangle tri3 = triangle.NeighborAcrossEdge(indx3);
							if (tri3 != null)
							{
								// A triangle and its neighbour across the diagonal form an
								// interior pair and leave the set together.
								if (abutTriangles.Contains(triangle) && abutTriangles.Contains(tri3))
								{
									abutTriangles.Remove(triangle);
									abutTriangles.Remove(tri3);
								}
							}
							else
							{
								//there is an EdgeUse on the boundary triangulation that doesnt have a sharedTriangle
								Console.WriteLine($"{nameof(ClipLoopToLeft)}: Unexpected unused EdgeUse already exists");
								return;
							}
						}
					}

					if (abutTriangles.Count > 0)
					{
						Console.WriteLine($"{nameof(ClipLoopToLeft)}: Unexpected unused EdgeUse already exists");
						return;
					}
				}

				// Next's edge e runs from slot e+1 (b) to slot e+2 (c), so slot e is the far
				// vertex whose position posN0 is compared with a below. indx3a and indx4 are the
				// other two edges.
				TriangleAndEdgeIdentifier nextTriangleEdge = _boundaryTriangleEdgeUses[nextEdgeUse];
				Triangle triangle1 = nextTriangleEdge.triangle;
				int triangleCallsEdgeIndex = nextTriangleEdge.triangleCallsEdge;
				int indx3a = (triangleCallsEdgeIndex + 1) % 3;
				int indx4 = (triangleCallsEdgeIndex + 2) % 3;


				//the neighbor triangle might actually be the triangle

				Triangle theLeftOppTriangle = triangle1.NeighborAcrossEdge(indx3a);
				int oppVertexIndex1 = triangle1.NeighborCallsEdge(indx3a);

				Triangle theRightOppTriangle = triangle1.NeighborAcrossEdge(indx4);
				int oppVertexIndex2 = triangle1.NeighborCallsEdge(indx4);

				TriangleAndEdgeIdentifier prevTriangleEdge = _boundaryTriangleEdgeUses[prevEdgeUse];
				Triangle triangle2 = prevTriangleEdge.triangle;
				int prevTriangleCallsEdge = prevTriangleEdge.triangleCallsEdge;
				int j = triangle1.VertexId(triangleCallsEdgeIndex);
				int posN0 = _parentTriangulation.PartMesh().Vertex2PositionMap[j];
				int i0 = prevEdgeUse.i0;

				// prev is on the same triangle and neither other edge has a neighbour, so the
				// triangle's whole outline lies on the loop.
				if (theRightOppTriangle == null && theLeftOppTriangle == null && triangle2.Equals(triangle1))
				{
					CollapseSingletonInLoop(prevEdgeUseIndex, nextEdgeUseIndex, triangle1, loop);
					return;
				}

				// The branch above has already returned when both neighbours were null, so
				// theLeftOppTriangle is set here. triangle1 is removed, and its left edge,
				// reversed, becomes the left neighbour's boundary use (starting at a). That use
				// replaces next, and prev is dropped.
				if (theRightOppTriangle == null && triangle2.Equals(triangle1))
				{
					int vertex0 = PartMesh().Vertex2PositionMap[triangle1.VertexId((indx3a + 1) % 3)];
					int vertex1 = PartMesh().Vertex2PositionMap[triangle1.VertexId((indx3a + 2) % 3)];
					triangle1.DisconnectNeighborAcrossEdge(indx3a);
					EdgeUse newleft = new EdgeUse(vertex1, vertex0);

					theLeftOppTriangle.DisconnectNeighborAcrossEdge(oppVertexIndex1);
					AddToBoundary(newleft, new TriangleAndEdgeIdentifier(theLeftOppTriangle, oppVertexIndex1));

					_boundaryTriangleEdgeUses.Remove(prevEdgeUse);
					_boundaryTriangleEdgeUses.Remove(nextEdgeUse);

					RemoveFromTriangulation(triangle1);

					// Written before RemoveAt; if prev's index is below next's, newleft slides
					// down one place.
					loop[nextEdgeUseIndex] = newleft;
					loop.RemoveAt(prevEdgeUseIndex);
					return;
				}

				// The far vertex is a, so triangle1's edge indx4 runs a→b along prev and edge
				// indx3a runs c→a. Removing triangle1 lets the right neighbour meet triangle2
				// along prev, and the left neighbour's a→c becomes boundary.
				if (posN0 == i0)
				{
					RemoveTriangleFromTriangulation(triangle1);

					_boundaryTriangleEdgeUses.Remove(prevEdgeUse);
					_boundaryTriangleEdgeUses.Remove(nextEdgeUse);

					theRightOppTriangle.AssignNeighborAcrossEdge(oppVertexIndex2, triangle2, prevTriangleCallsEdge);
					triangle2.AssignNeighborAcrossEdge(prevTriangleCallsEdge, theRightOppTriangle, oppVertexIndex2);

					theLeftOppTriangle.AssignNeighborAcrossEdge(oppVertexIndex1, null, -1);
					AddToBoundary(m3d, new TriangleAndEdgeIdentifier(theLeftOppTriangle, oppVertexIndex1));

					// next now reads a→c, matching the m3d just registered. The use before prev is
					// set to end at a before prev is removed.
					loop[nextEdgeUseIndex].i0 = i0;
					nextEdgeUse.i0 = i0;

					int lastEdgeIndex1 = (prevEdgeUseIndex + loop.Count - 1) % loop.Count;
					loop[lastEdgeIndex1].i1 = i0;
					loop.RemoveAt(prevEdgeUseIndex);
				}
				else
				{
					// Otherwise a is treated as a point on next, and triangle1 is split there.
					// With lengths 1 for prev and 4 for next, r1 = 0.25 and r0 = 0.75. The new
					// normal is then 0.75 of b's vertex normal plus 0.25 of c's, renormalised.
					float r1 = lengths[prevEdgeUseIndex] / lengths[nextEdgeUseIndex];
					float r0 = 1.0f - r1;

					//create the new vertex
					int theVertexId = triangle1.VertexId((triangleCallsEdgeIndex + 1) % 3);
					int theVertexId2 = triangle1.VertexId((triangleCallsEdgeIndex + 2) % 3);

					Coords3f pos = PartMesh().NormalList[PartMesh().Vertex2NormalMap[theVertexId]];
					Coords3f pos2 = PartMesh().NormalList[PartMesh().Vertex2NormalMap[theVertexId2]];

					Coords3f normal = Vector3f.LinearInterpolate(r0, pos, r1, pos2);
					float length = Vector3f.Length(normal);
					Vector3f.ScaleInPlace(ref normal, 1.0f / length);
					// Both counts are read before the adds. newPNIndex becomes the new vertex id,
					// so it must index Vertex2PositionMap and Vertex2NormalMap alike, and the two
					// maps have to be the same length here.
					int newNormalIndex = PartMesh().NormalList.Count;
					int newPNIndex = PartMesh().Vertex2NormalMap.Count;
					PartMesh().NormalList.Add(normal);
					PartMesh().Vertex2PositionMap.Add(i0);
					PartMesh().Vertex2NormalMap.Add(newNormalIndex);

					int thePositionId = triangle1.VertexId(triangleCallsEdgeIndex);
					int thePositionId2 = triangle1.VertexId((triangleCallsEdgeIndex + 1) % 3);
					int thePositionId3 = triangle1.VertexId((triangleCallsEdgeIndex + 2) % 3);

					// left = (far, new, c) and right = (far, b, new). Left edge 2 and right edge 1
					// are the split edge. Left edge 1 and right edge 2 take over triangle1's edges
					// indx3a and indx4. Right edge 0 (b→a) is prev reversed and is stitched to
					// triangle2. Left edge 0 (a→c) is the shortened next.
					Triangle leftTriangle = new Triangle(thePositionId, newPNIndex, thePositionId3);
					leftTriangle.SetIsOriented(true);
					Triangle rightTriangle = new Triangle(thePositionId, thePositionId2, newPNIndex);
					rightTriangle.SetIsOriented(true);
					leftTriangle.SetFacePid(triangle1.FacePid());
					leftTriangle.SetColor(triangle1.Color());
					rightTriangle.SetFacePid(triangle1.FacePid());
					rightTriangle.SetColor(triangle1.Color());

					leftTriangle.AssignNeighborAcrossEdge(2, rightTriangle, 1);
					rightTriangle.AssignNeighborAcrossEdge(1, leftTriangle, 2);
					leftTriangle.AssignNeighborAcrossEdge(1, theLeftOppTriangle, oppVertexIndex1);

					// Null-conditional because either outer neighbour may be missing; such an edge
					// is registered as boundary further down.
					theLeftOppTriangle?.AssignNeighborAcrossEdge(oppVertexIndex1, leftTriangle, 1);

					rightTriangle.AssignNeighborAcrossEdge(2, theRightOppTriangle, oppVertexIndex2);
					theRightOppTriangle?.AssignNeighborAcrossEdge(oppVertexIndex2, rightTriangle, 2);

					rightTriangle.AssignNeighborAcrossEdge(0, triangle2, prevTriangleCallsEdge);
					triangle2.AssignNeighborAcrossEdge(prevTriangleCallsEdge, rightTriangle, 0);

					RemoveTriangleFromTriangulation(triangle1);

					AddTriangleToTriangulation(rightTriangle);
					AddTriangleToTriangulation(leftTriangle);

					_boundaryTriangleEdgeUses.Remove(prevEdgeUse);
					_boundaryTriangleEdgeUses.Remove(nextEdgeUse);

					// That open edge was registered for triangle1. Any entry under its key is
					// replaced so it points at the new triangle.
					if (theRightOppTriangle == null)
					{
						int thePositionIndex8 = PartMesh().Vertex2PositionMap[thePositionId];
						int thePositionIndex13 = PartMesh().Vertex2PositionMap[thePositionId2];
						EdgeUse highBasis = new EdgeUse(thePositionIndex8, thePositionIndex13);
						_boundaryTriangleEdgeUses.Remove(highBasis);
						AddToBoundary(highBasis, new TriangleAndEdgeIdentifier(rightTriangle, 2));
					}

					if (theLeftOppTriangle == null)
					{
						int thePositionIndex9 = PartMesh().Vertex2PositionMap[thePositionId3];
						int thePositionIndex10 = PartMesh().Vertex2PositionMap[thePositionId];
						EdgeUse leftBasis = new EdgeUse(thePositionIndex9, thePositionIndex10);
						_boundaryTriangleEdgeUses.Remove(leftBasis);
						AddToBoundary(leftBasis, new TriangleAndEdgeIdentifier(leftTriangle, 1));
					}

					// The old key was removed above before this change, so the shortened next can
					// be registered afresh.
					loop[nextEdgeUseIndex].i0 = i0;
					nextEdgeUse.i0 = i0;

					// If a→c is already registered to another triangle, that triangle is taken out
					// so the key can go to leftTriangle. Each linked neighbour is cut loose and
					// gets its side as a boundary use, and each open side's own entry is dropped.
					// For edge k the triangle's side is j0→j1 (slots k+1, k+2), and the
					// neighbour's side is j1→j0.
					if (_boundaryTriangleEdgeUses.TryGetValue(nextEdgeUse, out var key))
					{
						Triangle nextTriTriangle = key.triangle;

						for (int k = 0; k < 3; k++)
						{
							int j0 = PartMesh().Vertex2PositionMap[nextTriTriangle.VertexId((k + 1) % 3)];
							int j1 = PartMesh().Vertex2PositionMap[nextTriTriangle.VertexId((k + 2) % 3)];

							Triangle otherTriangle = nextTriTriangle.NeighborAcrossEdge(k);
							int neighSideIndex = nextTriTriangle.NeighborCallsEdge(k);

							if (otherTriangle != null)
							{
								EdgeUse flippedEdgeUse = new EdgeUse(j1, j0);
								otherTriangle.DisconnectNeighborAcrossEdge(neighSideIndex);
								AddToBoundary(flippedEdgeUse, new TriangleAndEdgeIdentifier(otherTriangle, neighSideIndex));
							}
							else
							{
								EdgeUse key2 = new EdgeUse(j0, j1);
								_boundaryTriangleEdgeUses.Remove(key2);
							}
						}

						RemoveTriangleFromTriangulation(nextTriTriangle);
					}

					AddToBoundary(nextEdgeUse, new TriangleAndEdgeIdentifier(leftTriangle, 0));

					// Computed before prev is removed; with prev at 0 it wraps to the last use.
					int lastEdgeIndex2 = (prevEdgeUseIndex + loop.Count - 1) % loop.Count;
					loop[lastEdgeIndex2].i1 = i0;
					loop.RemoveAt(prevEdgeUseIndex);
				}
			}

			/// <summary>
			/// Mirror of ClipLoopToLeft, working on the triangle that owns prev (a→b). Except for
			/// the singleton collapse, the use left at prev's place ends at c and next is removed.
			/// Here the far vertex is compared with c, the left edge runs along next, and any new
			/// vertex takes c's position.
			/// </summary>
			private void ClipLoopToRight(int prevEdgeUseIndex, int nextEdgeUseIndex, List<EdgeUse> loop, IList<float> lengths)
			{
				EdgeUse prevEdgeUse = loop[prevEdgeUseIndex];
				EdgeUse nextEdgeUse = loop[nextEdgeUseIndex];

				//check if the diagonal already exists
				EdgeUse m3d = new EdgeUse(prevEdgeUse.i0, nextEdgeUse.i1);
				// Same diagonal check as in ClipLoopToLeft.
				HashSet<Triangle> abutTriangles = _parentTriangulation.TrianglesSharingEdge(m3d);

				if (abutTriangles.Count > 0)
				{
					if (abutTriangles.Count > 1)
					{
						while (abutTriangles.Count > 1)
						{
							Triangle triangle = abutTriangles.First();
							int indx = _parentTriangulation.TriangleCallsCorrespondingVertex(triangle, m3d.i0);
							int indx2 = _parentTriangulation.TriangleCallsCorrespondingVertex(triangle, m3d.i1);
							int indx3 = 3 - indx - indx2;

							Triangle tri3 = triangle.NeighborAcrossEdge(indx3);
							if (tri3 != null)
							{
								if (abutTriangles.Contains(triangle) && abutTriangles.Contains(tri3))
								{
									abutTriangles.Remove(triangle);
									abutTriangles.Remove(tri3);
								}
							}
							else
							{
								//there is an EdgeUse on the boundary triangulation that doesnt have a sharedTriangle
								Console.WriteLine("ClipLoopToRight: Unexpected unused EdgeUse already exists");
								return;
							}
						}
					}

					if (abutTriangles.Count > 0)
					{
						Console.WriteLine("ClipLoopToRight: Unexpected unused EdgeUse already exists");
						return;
					}
				}

				// prev's edge e runs from slot e+1 (a) to slot e+2 (b), so the far vertex at slot
				// e is compared with c.
				TriangleAndEdgeIdentifier prevTriangleEdge = _boundaryTriangleEdgeUses[prevEdgeUse];
				Triangle triangle1 = prevTriangleEdge.triangle;
				int triangleCallsEdgeIndex = prevTriangleEdge.triangleCallsEdge;
				int indx3a = (triangleCallsEdgeIndex + 1) % 3;
				int indx4 = (triangleCallsEdgeIndex + 2) % 3;

				//the neighbor triangle might actually be the triangle

				Triangle tleftOppAbut = triangle1.NeighborAcrossEdge(indx3a);
				int vertalInd1 = triangle1.NeighborCallsEdge(indx3a);

				Triangle trightOppAbut = triangle1.NeighborAcrossEdge(indx4);
				int vertalInd2 = triangle1.NeighborCallsEdge(indx4);

				TriangleAndEdgeIdentifier nextTriangleEdge = _boundaryTriangleEdgeUses[nextEdgeUse];
				Triangle triangle2 = nextTriangleEdge.triangle;
				int nextTriangleIndex = nextTriangleEdge.triangleCallsEdge;
				int j = triangle1.VertexId(triangleCallsEdgeIndex);
				int posN0 = _parentTriangulation.PartMesh().Vertex2PositionMap[j];
				int i1 = nextEdgeUse.i1;

				if (trightOppAbut == null && tleftOppAbut == null && triangle2.Equals(triangle1))
				{
					CollapseSingletonInLoop(prevEdgeUseIndex, nextEdgeUseIndex, triangle1, loop);
					return;
				}

				// Both-null already returned, so trightOppAbut is set. newright runs a→c and takes
				// prev's place.
				if (tleftOppAbut == null && triangle2.Equals(triangle1))
				{
					int vertex0 = PartMesh().Vertex2PositionMap[triangle1.VertexId((indx4 + 1) % 3)];
					int vertex1 = PartMesh().Vertex2PositionMap[triangle1.VertexId((indx4 + 2) % 3)];
					triangle1.DisconnectNeighborAcrossEdge(indx4);
					EdgeUse newright = new EdgeUse(vertex1, vertex0);

					trightOppAbut.DisconnectNeighborAcrossEdge(vertalInd2);
					AddToBoundary(newright, new TriangleAndEdgeIdentifier(trightOppAbut, vertalInd2));

					RemoveFromTriangulation(triangle1);

					loop[prevEdgeUseIndex] = newright;
					loop.RemoveAt(nextEdgeUseIndex);
					return;
				}

				// The far vertex is c. Edge indx3a runs b→c along next, so the left neighbour
				// meets triangle2 there. Edge indx4 runs c→a, so the right neighbour's a→c becomes
				// boundary, and prev is stretched to a→c.
				if (posN0 == i1)
				{
					RemoveTriangleFromTriangulation(triangle1);

					_boundaryTriangleEdgeUses.Remove(prevEdgeUse);
					_boundaryTriangleEdgeUses.Remove(nextEdgeUse);

					tleftOppAbut.AssignNeighborAcrossEdge(vertalInd1, triangle2, nextTriangleIndex);
					triangle2.AssignNeighborAcrossEdge(nextTriangleIndex, tleftOppAbut, vertalInd1);

					trightOppAbut.AssignNeighborAcrossEdge(vertalInd2, null, -1);
					AddToBoundary(m3d, new TriangleAndEdgeIdentifier(trightOppAbut, vertalInd2));

					prevEdgeUse.i1 = i1;
					loop[prevEdgeUseIndex] = prevEdgeUse;

					int lastEdgeIndex1 = (nextEdgeUseIndex + 1) % loop.Count;
					loop[lastEdgeIndex1].i0 = i1;
					loop.RemoveAt(nextEdgeUseIndex);
				}
				else
				{
					// Otherwise c is treated as a point on prev. With lengths 1 for next and 4 for
					// prev, r1 = 0.25 weights a's vertex normal and r0 = 0.75 weights b's.
					float r1 = lengths[nextEdgeUseIndex] / lengths[prevEdgeUseIndex];
					float r0 = 1.0f - r1;

					//create the new vertex
					int theVertexId = triangle1.VertexId((triangleCallsEdgeIndex + 1) % 3);
					int theVertexId2 = triangle1.VertexId((triangleCallsEdgeIndex + 2) % 3);

					Coords3f pos = PartMesh().NormalList[PartMesh().Vertex2NormalMap[theVertexId]];
					Coords3f pos2 = PartMesh().NormalList[PartMesh().Vertex2NormalMap[theVertexId2]];

					Coords3f normal = Vector3f.LinearInterpolate(r1, pos, r0, pos2);
					float length = Vector3f.Length(normal);
					Vector3f.ScaleInPlace(ref normal, 1.0f / length);
					int newNormalIndex = PartMesh().NormalList.Count;
					int newPNIndex = PartMesh().Vertex2NormalMap.Count;
					PartMesh().NormalList.Add(normal);
					PartMesh().Vertex2PositionMap.Add(i1);
					PartMesh().Vertex2NormalMap.Add(newNormalIndex);

					int thePositionId = triangle1.VertexId(triangleCallsEdgeIndex);
					int thePositionId2 = triangle1.VertexId((triangleCallsEdgeIndex + 1) % 3);
					int thePositionId3 = triangle1.VertexId((triangleCallsEdgeIndex + 2) % 3);

					// Same pair of triangles as in ClipLoopToLeft. Here left edge 0 (c→b) is next
					// reversed and is stitched to triangle2, while right edge 0 (a→c) becomes the
					// shortened prev.
					Triangle leftTriangle = new Triangle(thePositionId, newPNIndex, thePositionId3);
					leftTriangle.SetIsOriented(true);
					Triangle rightTriangle = new Triangle(thePositionId, thePositionId2, newPNIndex);
					rightTriangle.SetIsOriented(true);
					leftTriangle.SetFacePid(triangle1.FacePid());
					leftTriangle.SetColor(triangle1.Color());
					rightTriangle.SetFacePid(triangle1.FacePid());
					rightTriangle.SetColor(triangle1.Color());

					leftTriangle.AssignNeighborAcrossEdge(2, rightTriangle, 1);
					rightTriangle.AssignNeighborAcrossEdge(1, leftTriangle, 2);
					leftTriangle.AssignNeighborAcrossEdge(1, tleftOppAbut, vertalInd1);

					tleftOppAbut?.AssignNeighborAcrossEdge(vertalInd1, leftTriangle, 1);

					rightTriangle.AssignNeighborAcrossEdge(2, trightOppAbut, vertalInd2);
					trightOppAbut?.AssignNeighborAcrossEdge(vertalInd2, rightTriangle, 2);

					leftTriangle.AssignNeighborAcrossEdge(0, triangle2, nextTriangleIndex);
					triangle2.AssignNeighborAcrossEdge(nextTriangleIndex, leftTriangle, 0);

					RemoveTriangleFromTriangulation(triangle1);

					AddTriangleToTriangulation(rightTriangle);
					AddTriangleToTriangulation(leftTriangle);

					_boundaryTriangleEdgeUses.Remove(prevEdgeUse);
					_boundaryTriangleEdgeUses.Remove(nextEdgeUse);

					if (trightOppAbut == null)
					{
						int thePositionIndex8 = PartMesh().Vertex2PositionMap[thePositionId];
						int thePositionIndex13 = PartMesh().Vertex2PositionMap[thePositionId2];
						EdgeUse highBasis = new EdgeUse(thePositionIndex8, thePositionIndex13);
						_boundaryTriangleEdgeUses.Remove(highBasis);
						AddToBoundary(highBasis, new TriangleAndEdgeIdentifier(rightTriangle, 2));
					}

					if (tleftOppAbut == null)
					{
						int thePositionIndex9 = PartMesh().Vertex2PositionMap[thePositionId3];
						int thePositionIndex10 = PartMesh().Vertex2PositionMap[thePositionId];
						EdgeUse leftBasis = new EdgeUse(thePositionIndex9, thePositionIndex10);
						_boundaryTriangleEdgeUses.Remove(leftBasis);
						AddToBoundary(leftBasis, new TriangleAndEdgeIdentifier(leftTriangle, 1));
					}

					prevEdgeUse.i1 = i1;
					loop[prevEdgeUseIndex] = prevEdgeUse;

					// Same eviction as in ClipLoopToLeft, so the a→c key can be given to
					// rightTriangle.
					if (_boundaryTriangleEdgeUses.TryGetValue(prevEdgeUse, out var key))
					{
						Triangle prevTriTriangle = key.triangle;

						for (int k = 0; k < 3; k++)
						{
							int j0 = PartMesh().Vertex2PositionMap[prevTriTriangle.VertexId((k + 1) % 3)];
							int j1 = PartMesh().Vertex2PositionMap[prevTriTriangle.VertexId((k + 2) % 3)];

							Triangle otherTriangle = prevTriTriangle.NeighborAcrossEdge(k);
							int neighSideIndex = prevTriTriangle.NeighborCallsEdge(k);

							if (otherTriangle != null)
							{
								EdgeUse flippedEdgeUse = new EdgeUse(j1, j0);
								otherTriangle.DisconnectNeighborAcrossEdge(neighSideIndex);
								AddToBoundary(flippedEdgeUse, new TriangleAndEdgeIdentifier(otherTriangle, neighSideIndex));
							}
							else
							{
								EdgeUse key2 = new EdgeUse(j0, j1);
								_boundaryTriangleEdgeUses.Remove(key2);
							}
						}

						RemoveTriangleFromTriangulation(prevTriTriangle);
					}

					AddToBoundary(prevEdgeUse, new TriangleAndEdgeIdentifier(rightTriangle, 0));

					// Computed before next is removed; with next last it wraps to 0.
					int lastEdgeIndex2 = (nextEdgeUseIndex + 1) % loop.Count;
					loop[lastEdgeIndex2].i0 = i1;
					loop.RemoveAt(nextEdgeUseIndex);
				}
			}

            /// <summary>
            /// Marks boundary entries that can be paired. If the reversed key is also registered,
            /// the two triangles are linked and both keys are marked. Otherwise, if
            /// TrianglesSharingEdgeI finds another triangle on that edge wound the other way with
            /// that side still free, the two are linked and only this key is marked. Marked keys
            /// are removed after the scan. Returns whether any key was marked.
            /// </summary>
            private bool CleanupBoundaryTriangleEdgeUses()
			{
				HashSet<EdgeUse> sharingPairs = new HashSet<EdgeUse>();

				foreach (KeyValuePair<EdgeUse, TriangleAndEdgeIdentifier> pair in _boundaryTriangleEdgeUses)
				{
					EdgeUse edgeUse = pair.Key;

					// Skips the partner of a pair already linked earlier in the scan.
					if (!sharingPairs.Contains(edgeUse))
					{
						TriangleAndEdgeIdentifier triangleEdge1 = pair.Value;

						EdgeUse newEdgeUse = new EdgeUse(edgeUse.i1, edgeUse.i0);
						if (_boundaryTriangleEdgeUses.TryGetValue(newEdgeUse, out var triangleEdge2))
						{
							Triangle triangle = triangleEdge2.triangle;
							int triangleEdgeIndex = triangleEdge2.triangleCallsEdge;

							triangleEdge1.triangle.AssignNeighborAcrossEdge(triangleEdge1.triangleCallsEdge, triangle, triangleEdgeIndex);
							triangle.AssignNeighborAcrossEdge(triangleEdgeIndex, triangleEdge1.triangle, triangleEdge1.triangleCallsEdge);

							sharingPairs.Add(edgeUse);
							sharingPairs.Add(newEdgeUse);
						}
						else
						{
							HashSet<Triangle> abuttingTriangles = TrianglesSharingEdgeI(triangleEdge1.triangle, triangleEdge1.triangleCallsEdge);
							if (abuttingTriangles.Count > 1)
							{
								Triangle triangle = triangleEdge1.triangle;
								int triangleEdgeIndex = triangleEdge1.triangleCallsEdge;

								abuttingTriangles.Remove(triangle);
								Triangle otherTriangle = abuttingTriangles.First();
								int indx = _parentTriangulation.TriangleCallsCorrespondingVertex(otherTriangle, edgeUse.i1);
								int indx2 = _parentTriangulation.TriangleCallsCorrespondingVertex(otherTriangle, edgeUse.i0);

								// True when the other triangle runs i1→i0, opposite to this use.
								// The side between its slots indx and indx2 is edge (indx2 + 1) %
								// 3. Example: indx 1 and indx2 2 give edge 0.
								if (indx2 == (indx + 1) % 3)
								{
									int indx3 = (indx2 + 1) % 3;
									Triangle tri3 = otherTriangle.NeighborAcrossEdge(indx3);
									if (tri3 == null)
									{
										triangle.AssignNeighborAcrossEdge(triangleEdgeIndex, otherTriangle, indx3);
										otherTriangle.AssignNeighborAcrossEdge(indx3, triangle, triangleEdgeIndex);

										sharingPairs.Add(edgeUse);
									}
								}
							}
						}
					}
				}

				// Removal waits until here because changing the dictionary inside the foreach
				// above would break its enumeration.
				bool valueToReturn = sharingPairs.Count > 0;

				foreach (EdgeUse edgeUse in sharingPairs)
				{
					_boundaryTriangleEdgeUses.Remove(edgeUse);
				}

				return valueToReturn;
			}

        }
	}
}
