/*
 * Finds the open boundary edges of a face made of triangle strips, alongside simple records for
 * vertices, edges, vertex pairs and loops. The FaceEdges constructor expands each strip into
 * triangles and records each edge once in EdgeLines, flagging it hasNeighbor when it turns up
 * again in either direction. For solid meshes it then chains the unflagged edges into loops
 * (BuildEdgeSegmentDictionary, FindLoop) and cancels seams where the boundary doubles back over
 * coincident vertices (PairUpMatchingSegments). It splits broken loops into chains
 * (CollectFragments) and tries to cancel or join those chains (MergeBadLoops). The flags left on
 * the shared EdgeLineData objects are what NumberOfEdges counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
	/// <summary>
	/// The strip and boundary lists are stored by reference, not copied; Loops starts as an empty
	/// list.
	/// </summary>
	public class FaceSet
	{
		public FaceSet(List<TriStrip> strips, List<VertPair> inBoundary)
		{
			StripData = strips;
            Boundary = inBoundary;
		}
		
		public List<TriStrip> StripData { get; }
        public List<VertPair> Boundary { get; }

		public List<VertLoop> Loops { get; } = new List<VertLoop>();
	}

	/// <summary>
	/// An edge between two mesh vertex indices as it occurs in one strip; the order of vert1 and
	/// vert2 matters to Edge.GetPartner but not to Edge.GetPair.
	/// </summary>
	public class VertPair
	{
		public VertPair(int v1, int v2, TriStrip inStrip)
		{
			vert1 = v1;
			vert2 = v2;
			strip = inStrip;
		}

		public int vert1;
		public int vert2;
		public TriStrip strip;
		public override string ToString()
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			s.Append(vert1.ToString() + " - ");
			s.Append(vert2);
			return s.ToString();
		}
	}

	/// <summary>
	/// An ordered list of vertex indices within one strip; isOuterLoop starts false and both
	/// convexity fields start Unknown until assigned.
	/// </summary>
	public class VertLoop
	{
		public VertLoop(TriStrip inStrip)
		{
			vertList = new List<int>();
			strip = inStrip;
			isOuterLoop = false;
			edgeConvexity = EConvexity.Unknown;
			shapeConvexity = EConvexity.Unknown;
		}

		public List<int> vertList;
		public TriStrip strip;
		public bool isOuterLoop;

		public EConvexity edgeConvexity;
		public EConvexity shapeConvexity;

		/// <summary>
		/// Produces text such as "loop outer: 3 4 5 ", with a trailing space after the last index.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			s.Append("loop ");
			if (isOuterLoop)
			{
				s.Append("outer: ");
			}
			else
			{
				s.Append("inner: ");
			}
			foreach (int v in vertList)
			{
				s.Append(v.ToString() + " ");
			}
			return s.ToString();
		}
	}

	/// <summary>
	/// A geometric edge between two Vertex objects that collects every VertPair lying on it;
	/// UseCount is the number of those pairs, so a value of 2 means exactly two strip edges share
	/// it.
	/// </summary>
	public class Edge
	{
		public Edge(Vertex inV1, Vertex inV2)
		{
			VertPairs = new List<VertPair>();
            PlanarLoops = new List<VertLoop>();

			Vertex1 = inV1;
			Vertex2 = inV2;
		}

		public override string ToString()
		{
			return "Edge " + Vertex1.id.ToString() + " - " + Vertex2.id.ToString() + " numVertPairs: " + VertPairs.Count.ToString();
		}

		public List<VertPair> VertPairs { get; }

        public Vertex Vertex1 { get; }

        public Vertex Vertex2 { get; }

        public int UseCount
		{
			get
			{
				return VertPairs.Count;
			}
		}

        public List<VertLoop> PlanarLoops { get; }
        internal void AddPair(int v1, int v2, TriStrip strip)
		{
			VertPairs.Add(new VertPair(v1, v2, strip));
		}

		/// <summary>
		/// Linear search that ignores direction: GetPair(7, 4) finds a pair stored as 4 - 7.
		/// Returns null when nothing matches.
		/// </summary>
		internal VertPair GetPair(int v1, int v2)
		{
			foreach(VertPair pair in VertPairs)
			{
				if ((pair.vert1 == v1 && pair.vert2 == v2) || (pair.vert1 == v2 && pair.vert2 == v1))
				{
					return pair;
				}
			}
			return null;
		}

		/// <summary>
		/// Defined only for an edge with exactly two pairs (otherwise it returns null) and returns
		/// the pair other than the one given. The match compares vert1 and vert2 in stored order,
		/// so passing a pair that is not one of the two, or one with its ends swapped, throws.
		/// </summary>
		internal VertPair GetPartner(VertPair pair)
		{
			if (VertPairs.Count != 2)
            {
                return null;
            }

            if (VertPairs[0].vert1 == pair.vert1 && VertPairs[0].vert2 == pair.vert2)
            {
                return VertPairs[1];
            }
            else if (VertPairs[1].vert1 == pair.vert1 && VertPairs[1].vert2 == pair.vert2)
            {
                return VertPairs[0];
            }
            else
            {
				throw new Exception("bad edge");
            }
		}
	}

	/// <summary>
	/// id is taken from IdGenerator.NewId() when the vertex is built; Valency is simply the number
	/// of entries in Edges.
	/// </summary>
	public class Vertex
	{
		public Vertex(Coords3f inPosition)
		{
            id = IdGenerator.NewId();
			Position = inPosition;

            CoincidentMeshVerts = new List<int>();
            Edges = new List<Edge>();
		}

		public readonly int id;
		public Coords3f Position { get; }

        public List<int> CoincidentMeshVerts { get; set; }
        public List<Edge> Edges { get; set; }

        public int Valency
		{
			get
			{
				return Edges.Count;
			}
		}

		public override string ToString()
		{
			return "Vertex " + id.ToString() + ": " + Position.ToString();
		}
	}

/// <summary>
/// A directed edge i0 -&gt; i1 between mesh vertex indices. hasNeighbor is set when the edge occurs
/// a second time or when seam pairing cancels it; edges still false are the ones counted as
/// boundary.
/// </summary>
public class EdgeLineData
	{
		public EdgeLineData(int i0, int i1)
		{
			this.i0 = i0;
			this.i1 = i1;
		}

		public int i0;
		public int i1;
		public bool hasNeighbor;
	}

	/// <summary>
	/// Dictionary key for a directed edge. Both hash and equality depend on order, so (3,5) and
	/// (5,3) are different keys (hash 3*397^5 = 1186 versus 5*397^3 = 1986); addEdge looks up both
	/// orders itself.
	/// </summary>
	public struct EdgeLineIndices
	{
		public EdgeLineIndices(int i0, int i1)
		{
			this.i0 = i0;
			this.i1 = i1;
		}
		private readonly int i0;
		private readonly int i1;
		public override int GetHashCode()
		{
			return i0 * 397 ^ i1;
		}

		public override bool Equals(object obj)
		{
			EdgeLineIndices el = (EdgeLineIndices)obj;
			return ((el.i0 == this.i0) && (el.i1 == this.i1));
		}
	}
	public class FaceEdges
	{
        /// <summary>
        /// Caps how many unusable chains are collected: loop discovery and CollectFragments stop
        /// once 10 exist, and MergeBadLoops only runs below that count.
        /// </summary>
        private const int BAD_LOOP_LIMIT = 10;
        /// <summary>
        /// cos(10 degrees) is about 0.985. Two normals count as matching when their dot product
        /// exceeds it, which for unit normals means they differ by under 10 degrees. The constants
        /// it uses may be declared below because they are compile-time constants.
        /// </summary>
        private double COS_ANGULAR_THRESHOLD = Math.Cos(ANGULAR_THRESHOLD * DEGREES_TO_RADIANS);
        private const double DEGREES_TO_RADIANS = (Math.PI / 180.0);
        private const double ANGULAR_THRESHOLD = 10.0;


        /// <summary>
        /// Unit direction from i0 to i1, mapping each mesh vertex index to its position through
        /// vertexToPositions.
        /// </summary>
        private Coords3f GetEdgeDir(EdgeLineData edgeData, List<int> vertexToPositions, List<Coords3f> positions)
        {
            Coords3f v = positions[vertexToPositions[edgeData.i0]];
            return Vector3f.Normalize(Vector3f.Minus(positions[vertexToPositions[edgeData.i1]], v));
        }

        /// <summary>
        /// Groups the unflagged edges by their start vertex i0, so a vertex where several boundary
        /// edges leave gets a list with more than one entry. Segments already paired up are left
        /// out because their flag is set.
        /// </summary>
        public Dictionary<int, List<EdgeLineData>> BuildEdgeSegmentDictionary()
		{
			Dictionary<int, List<EdgeLineData>> edgeCurveSegments = new Dictionary<int, List<EdgeLineData>>();
			foreach (KeyValuePair<EdgeLineIndices, EdgeLineData> edgeData in EdgeLines)
			{
                EdgeLineData data = edgeData.Value;
                if (!data.hasNeighbor)
                {
                    int key = edgeData.Value.i0;
                    List<EdgeLineData> edgeCurveSegment;
                    if (!edgeCurveSegments.TryGetValue(key, out edgeCurveSegment))
                    {
                        edgeCurveSegment = new List<EdgeLineData>();
                        edgeCurveSegments.Add(key, edgeCurveSegment);
                    }
                    edgeCurveSegment.Add(data);
                }
            }
			return edgeCurveSegments;
		}


		/// <summary>
		/// Removes one chain of boundary segments from edgeCurveSegments and returns it. The chain
		/// starts with the first segment under the first key and follows each segment's i1 to the
		/// list keyed by that vertex. It ends closed when the last i1 equals the first i0, or open
		/// when no segment starts at the next vertex. The dictionary must not be empty, since
		/// FirstOrDefault on an empty one yields a null list.
		/// </summary>
		public List<EdgeLineData> FindLoop(ref Dictionary<int, List<EdgeLineData>> edgeCurveSegments, List<int> vertexToPositions, List<Coords3f> positions)
		{
			List<EdgeLineData> faceLoop = new List<EdgeLineData>();
			List<EdgeLineData> edgeCurveSegment = edgeCurveSegments.FirstOrDefault().Value;
			EdgeLineData nextSegment = edgeCurveSegment[0];
			faceLoop.Add(nextSegment);
			int nextKey = nextSegment.i0;
			int startKey = nextSegment.i1;
			{
				// Consumes the starting segment and drops its key once the list is empty, so later
				// lookups and the caller's Count test see only unused segments.
				edgeCurveSegment.Remove(nextSegment);
				if (edgeCurveSegment.Count == 0)
				{
					edgeCurveSegments.Remove(nextKey);
				}
			}
			nextKey = startKey;

			// Example: with segments 1->2, 2->3 and 3->1, the chain starts with 1->2, takes 2->3,
			// then takes 3->1 and stops because 1 equals faceLoop[0].i0.
			while (edgeCurveSegments.TryGetValue(nextKey, out edgeCurveSegment))
			{
                if (edgeCurveSegment.Count == 1)
                {
                    nextSegment = edgeCurveSegment[0];
                }
                else
                {
                    // Several segments leave this vertex, so the one whose direction is closest to
                    // the previous segment's (the largest dot product) is chosen, keeping the
                    // chain as straight as possible where the boundary touches itself.
                    Coords3f currentSegDir = GetEdgeDir(nextSegment, vertexToPositions, positions);
                    EdgeLineData newNextSegment = edgeCurveSegment[0];
                    Coords3f newNextSegDir = GetEdgeDir(newNextSegment, vertexToPositions, positions);
                    float maxDot = Vector3f.Dot(currentSegDir, newNextSegDir);

                    for (int n = 1; n < edgeCurveSegment.Count; n++)
                    {
                        EdgeLineData n2ndSegment = edgeCurveSegment[n];
                        Coords3f n2ndSegDir = GetEdgeDir(n2ndSegment, vertexToPositions, positions);
                        float dotx = Vector3f.Dot(currentSegDir, n2ndSegDir);
                        if (dotx > maxDot)
                        {
                            maxDot = dotx;
                            newNextSegment = n2ndSegment;
                            newNextSegDir = n2ndSegDir;
                        }

                        // This runs on every iteration, and with two or more candidates the loop
                        // runs at least once, so nextSegment always ends as the best candidate.
                        nextSegment = newNextSegment;
                    }
                }

                faceLoop.Add(nextSegment);
				edgeCurveSegment.Remove(nextSegment);
				if (edgeCurveSegment.Count == 0)
				{
					edgeCurveSegments.Remove(nextKey);
				}

				// found loop?
				if (faceLoop.Count > 1 && faceLoop[0].i0 == faceLoop.Last().i1)
				{
					break;
				}
				nextKey = nextSegment.i1;
			}
			return faceLoop;
		}

		/// <summary>
		/// Cancels seams in a closed loop. A seam is two consecutive segments where the path goes
		/// out along n and comes back along nextn to a vertex index that differs from n's start but
		/// shares its position. If the normals at those two coincident ends agree within the
		/// threshold, both segments are flagged hasNeighbor and removed. Returns true if anything
		/// was removed, after which the remaining segments may no longer chain end to end.
		/// </summary>
		private bool PairUpMatchingSegments(ref List<EdgeLineData> faceLoop, List<int> vertexToPositions, List<int> vertexToNormals, List<Coords3f> normals)
		{																							
			bool foundLopsided = false;
			int n = 0;
			do
			{
				bool leapOutToBegin = false;
				int nextn = (n + 1) % faceLoop.Count;
				// The first branch handles a normal adjacent pair; the branch below handles the
				// wrap-around case where the last segment and the first meet.
				if (faceLoop[n].i0 != faceLoop[nextn].i1 && vertexToPositions[faceLoop[n].i0] == vertexToPositions[faceLoop[nextn].i1])
				{
                    // check ang threshold
                    Coords3f faceNormal0 = normals[vertexToNormals[faceLoop[n].i0]];
                    Coords3f faceNormal1 = normals[vertexToNormals[faceLoop[nextn].i1]];
                    if (Vector3f.Dot(faceNormal0, faceNormal1) > COS_ANGULAR_THRESHOLD)
                    {
                        leapOutToBegin = true;
                        foundLopsided = true;
                        faceLoop[n].hasNeighbor = true;
                        faceLoop[nextn].hasNeighbor = true;
                        // Removes the higher index first so the lower index still points at the
                        // intended segment; when nextn has wrapped to 0, removing n first leaves
                        // index 0 intact.
                        if (nextn > n)
                        {
                            faceLoop.Remove(faceLoop[nextn]);
                            faceLoop.Remove(faceLoop[n]);
                        }
                        else
                        {
                            faceLoop.Remove(faceLoop[n]);
                            faceLoop.Remove(faceLoop[nextn]);
                        }
                    }
				}
				else if (faceLoop.Count > 0 && nextn == 0 && faceLoop[n].i0 == faceLoop[nextn].i1 && vertexToPositions[faceLoop[n].i1] == vertexToPositions[faceLoop[nextn].i0])
                {
                    // check ang threshold
                    Coords3f faceNormal0 = normals[vertexToNormals[faceLoop[n].i1]];
                    Coords3f faceNormal1 = normals[vertexToNormals[faceLoop[nextn].i0]];
                    if (Vector3f.Dot(faceNormal0, faceNormal1) > COS_ANGULAR_THRESHOLD)
                    {
                        leapOutToBegin = true;
                        foundLopsided = true;
                        faceLoop[n].hasNeighbor = true;
                        faceLoop[nextn].hasNeighbor = true;
                        // Here nextn is always 0 and n is the last index, so removing n first
                        // keeps index 0 valid.
                        faceLoop.Remove(faceLoop[n]);
                        faceLoop.Remove(faceLoop[nextn]);
                    }
                }

                // After a removal the scan restarts at 0 because the indices have shifted; the
                // loop condition stops it once one or no segments remain.
                if (leapOutToBegin)
				{
					leapOutToBegin = false;
					n = 0;
				}
				else
				{
					n++;
				}
			} while (n < faceLoop.Count && faceLoop.Count > 1);
			return foundLopsided;
		}

		/// <summary>
		/// Splits a loop broken by PairUpMatchingSegments into pieces: closed sub-loops (first i0
		/// equals last i1) go to faceLoops and each leftover open chain goes to badLoops. faceLoop
		/// must not be empty, because the modulo divides by its Count. The outer loop repeats until
		/// at most one segment remains or BAD_LOOP_LIMIT chains have been collected.
		/// </summary>
		public void CollectFragments(ref List<EdgeLineData> faceLoop, ref List<List<EdgeLineData>> faceLoops, ref List<List<EdgeLineData>> badLoops)
		{
            do
            {
                int n = 0;
                int prev = (n - 1 + faceLoop.Count) % faceLoop.Count;
                // Steps back from index 0 while the previous segment ends where the current one
                // starts, finding the head of a chain that may wrap past the end of the list. The
                // n == 0 check stops a fully chained list from cycling forever.
                while (faceLoop[prev].i1 == faceLoop[n].i0)
                {
                    n = prev;
                    prev = (n - 1 + faceLoop.Count) % faceLoop.Count;
                    if (n == 0)
                    {
                        break;
                    }
                }

                List<EdgeLineData> newFaceLoop = new List<EdgeLineData>();
                EdgeLineData toMove = null;
                // Moves segments from index n to the end of the list in order; each removal shifts
                // the next segment into index n.
                while (faceLoop.Count > 0 && n < faceLoop.Count)
                {
                    toMove = faceLoop[n];
                    if (!faceLoop.Remove(toMove))
                    {
                        break;
                    }
                    newFaceLoop.Add(toMove);
                    // A closed sub-loop is stored, and a new chain is seeded with the segment now
                    // at n, wrapping to index 0 if n has run past the end.
                    if (newFaceLoop[0].i0 == toMove.i1)
                    {
                        faceLoops.Add(newFaceLoop);
                        newFaceLoop = new List<EdgeLineData>();
                        if (faceLoop.Count <= 0)
                        {
                            break;
                        }

                        if (n >= faceLoop.Count)
                        {
                            n = 0;
                        }

                        toMove = faceLoop[n];
                        faceLoop.Remove(toMove);
                        newFaceLoop.Add(toMove);
                    }
                }

                n = 0;
                // If nothing was moved above, the chain is seeded with the first remaining
                // segment.
                if (toMove == null)
                {
                    toMove = faceLoop[n];
                    if (faceLoop.Remove(toMove))
                    {
                        newFaceLoop.Add(toMove);
                    }
                }

                // Continues the chain from the front of the list while segments connect to its
                // end, picking up the part of the chain that wrapped past the list's end.
                while (faceLoop.Count > 0 && toMove.i1 == faceLoop[n].i0)
                {
                    toMove = faceLoop[n];
                    if (!faceLoop.Remove(toMove))
                    {
                        break;
                    }
                    newFaceLoop.Add(toMove);
                    if (newFaceLoop[0].i0 == toMove.i1)
                    {
                        faceLoops.Add(newFaceLoop);
                        newFaceLoop = new List<EdgeLineData>();
                        if (faceLoop.Count <= 0)
                        {
                            break;
                        }

                        toMove = faceLoop[n];
                        faceLoop.Remove(toMove);
                        newFaceLoop.Add(toMove);
                    }
                }

                // The open remainder becomes a bad loop. It can be an empty list when a sub-loop
                // closed just as faceLoop ran out; MergeBadLoops skips empty entries.
                badLoops.Add(newFaceLoop);
            } while (faceLoop.Count > 1 && badLoops.Count < BAD_LOOP_LIMIT);
        }

        /// <summary>
        /// Tries to reconnect the open chains in badLoops, but only when there are between 2 and
        /// BAD_LOOP_LIMIT - 1 of them. The first pass cancels reversed coincident end segments
        /// between chains whose normals agree, as PairUpMatchingSegments does within one loop. The
        /// second pass joins chains whose ends meet at the same vertex index and moves any chain
        /// that closes into faceLoops.
        /// </summary>
        public void MergeBadLoops(ref List<List<EdgeLineData>> faceLoops, ref List<List<EdgeLineData>> badLoops, List<int> vertexToPositions, List<int> vertexToNormals, List<Coords3f> normals)
        {
            if (badLoops.Count > 1 && badLoops.Count < BAD_LOOP_LIMIT)
            {
                int n = 0;
                while (n < badLoops.Count - 1)
                {
                    List<EdgeLineData> curLoop = badLoops[n];
                    if (curLoop.Count == 0)
                    {
                        n++;
                        continue;
                    }
                    // outerloopdone means cancellations emptied curLoop. advance[m] and
                    // advance3[p] mean that end was replaced by the next segment and must be
                    // tested again before moving on to the other end.
                    bool outerloopdone = false;
                    bool[] advance = new bool[2] { false, false };
                    EdgeLineData l0 = curLoop[0];
                    EdgeLineData lE = curLoop[curLoop.Count - 1];
                    int m = 0;
                    while (m < 2)
                    {
                        EdgeLineData curToMove = (m == 0) ? l0 : lE;
                        advance[m] = false;
                        int k = n + 1;
                        while (k < badLoops.Count)
                        {
                            bool advance2 = false;
                            bool[] advance3 = new bool[2] { false, false };
                            List<EdgeLineData> innerLoop = badLoops[k];
                            if (innerLoop.Count == 0)
                            {
                                k++;
                                continue;
                            }
                            EdgeLineData i0 = innerLoop[0];
                            EdgeLineData iE = innerLoop[innerLoop.Count - 1];
                            int p = 0;
                            while (p < 2)
                            {
                                EdgeLineData curLineInQuestion = (p == 0) ? i0 : iE;
                                advance3[p] = false;
                                // Matches a reversed coincident pair: one vertex index is shared
                                // and the other ends map to the same position. Example: curToMove
                                // 8->9 and curLineInQuestion 9->12 match when vertices 8 and 12
                                // have the same position.
                                if ((curToMove.i1 == curLineInQuestion.i0 && vertexToPositions[curToMove.i0] == vertexToPositions[curLineInQuestion.i1])
                                    || (curToMove.i0 == curLineInQuestion.i1 && vertexToPositions[curToMove.i1] == vertexToPositions[curLineInQuestion.i0]))
                                {
                                    Coords3f aNormal;
                                    Coords3f bNormal;
                                    // Normals are compared at the two coincident ends, not at the
                                    // shared vertex.
                                    if (curToMove.i0 != curLineInQuestion.i1)
                                    {
                                        aNormal = normals[vertexToNormals[curToMove.i0]];
                                        bNormal = normals[vertexToNormals[curLineInQuestion.i1]];
                                    }
                                    else
                                    {
                                        aNormal = normals[vertexToNormals[curLineInQuestion.i0]];
                                        bNormal = normals[vertexToNormals[curToMove.i1]];
                                    }

                                    if (Vector3f.Dot(aNormal, bNormal) > COS_ANGULAR_THRESHOLD)
                                    {
                                        curToMove.hasNeighbor = true;
                                        curLineInQuestion.hasNeighbor = true;
                                        
                                        // Segments are removed by reference; the same end (first
                                        // or last) of each chain is then refreshed so it is tested
                                        // again.
                                        curLoop.Remove(curToMove);
                                        innerLoop.Remove(curLineInQuestion);

                                        if (curLoop.Count == 0)
                                        {
                                            outerloopdone = true;
                                        }
                                        else
                                        {
                                            advance[m] = true;
                                            if (m == 0)
                                            {
                                                l0 = curLoop[0];
                                                curToMove = l0;
                                            }
                                            else
                                            {
                                                lE = curLoop[curLoop.Count - 1];
                                                curToMove = lE;
                                            }
                                        }

                                        if (innerLoop.Count == 0)
                                        {
                                            advance2 = true;
                                        }
                                        else
                                        {
                                            advance3[p] = true;
                                            if (p == 0)
                                            {
                                                i0 = innerLoop[0];
                                                curLineInQuestion = i0;
                                            }
                                            else
                                            {
                                                iE = innerLoop[innerLoop.Count - 1];
                                                curLineInQuestion = iE;
                                            }
                                        }
                                    }
                                }

                                // Leaves this inner chain once it is emptied, once the outer chain
                                // is gone, or when it has a single segment, whose first and last
                                // ends are then the same segment.
                                if (advance2 || outerloopdone || innerLoop.Count == 1)
                                {
                                    break;
                                }

                                if (!advance3[p])
                                {
                                    p++;
                                }
                            }

                            if (outerloopdone || advance[m])
                            {
                                break;
                            }
                            k++;
                        }
                        // A one-segment chain has identical first and last segments, so testing
                        // the other end would repeat the work.
                        if (outerloopdone || curLoop.Count == 1)
                        {
                            break;
                        }
                        if (!advance[m])
                        {
                            m++;
                        }
                    }
                    n++;
                }

                // Joining pass. For curLoop's first segment (m == 0) only the inner chain's last
                // segment is tested, since p starts at 1; for its last segment only the inner
                // chain's first segment can match. Example: curLoop 5->6 6->7 and innerLoop 2->4
                // 4->5 meet at vertex 5, so curLoop is appended to give 2->4 4->5 5->6 6->7.
                n = 0;
                while (n < badLoops.Count - 1)
                {
                    List<EdgeLineData> curLoop = badLoops[n];
                    if (curLoop.Count == 0)
                    {
                        n++;
                        continue;
                    }
                    bool removedLine = false;
                    bool flag = false;
                    bool[] advance = new bool[2] { false, false };
                    EdgeLineData l0 = curLoop[0];
                    EdgeLineData lE = curLoop[curLoop.Count - 1];
                    int m = 0;
                    while (m < 2)
                    {
                        EdgeLineData curToMove = (m == 0) ? l0 : lE;
                        advance[m] = false;
                        int k = n + 1;
                        while (k < badLoops.Count)
                        {
                            bool advance2 = false;
                            bool[] advance3 = new bool[2] { false, false };
                            List<EdgeLineData> innerLoop = badLoops[k];
                            if (innerLoop.Count == 0)
                            {
                                k++;
                                continue;
                            }
                            EdgeLineData i0 = innerLoop[0];
                            EdgeLineData iE = innerLoop[innerLoop.Count - 1];
                            int p = (m + 1) % 2;
                            while (p < 2)
                            {
                                EdgeLineData curLineInQuestion = (p == 0) ? i0 : iE;
                                advance3[p] = false;
                                if (m == 0)
                                {
                                    int refVertPosIndex0 = curToMove.i0;
                                    if (p != 0 && refVertPosIndex0 == curLineInQuestion.i1)
                                    {
                                        while (curLoop.Count > 0)
                                        {
                                            EdgeLineData entery = curLoop[0];
                                            curLoop.Remove(entery);
                                            innerLoop.Add(entery);
                                        }
                                        // badLoops shrinks here, so the outer scan restarts at n =
                                        // 0; a merged chain that now closes is moved to faceLoops.
                                        badLoops.Remove(curLoop);
                                        removedLine = true;
                                        if (innerLoop[0].i0 == innerLoop[innerLoop.Count - 1].i1)
                                        {
                                            badLoops.Remove(innerLoop);
                                            faceLoops.Add(innerLoop);
                                        }
                                    }
                                }
                                else if (m == 1)
                                {
                                    int refVertPosIndex1 = curToMove.i1;
                                    if (p == 0 && refVertPosIndex1 == curLineInQuestion.i0)
                                    {
                                        while (innerLoop.Count > 0)
                                        {
                                            EdgeLineData entery = innerLoop[0];
                                            innerLoop.Remove(entery);
                                            curLoop.Add(entery);
                                        }
                                        badLoops.Remove(innerLoop);
                                        removedLine = true;
                                        if (curLoop[0].i0 == curLoop[curLoop.Count - 1].i1)
                                        {
                                            badLoops.Remove(curLoop);
                                            faceLoops.Add(curLoop);
                                        }
                                    }
                                }
                                if (removedLine || flag || advance2 || innerLoop.Count == 1)
                                {
                                    break;
                                }

                                if (!advance3[p])
                                {
                                    p++;
                                }
                            }

                            if (flag || removedLine || advance[m])
                            {
                                break;
                            }
                            k++;
                        }
                        if (removedLine || flag || curLoop.Count == 1)
                        {
                            break;
                        }
                        if (!advance[m])
                        {
                            m++;
                        }
                    }
                    // Restarts after any join because removals have shifted the indices of the
                    // remaining chains.
                    if (removedLine)
                    {
                        n = 0;
                    }
                    else
                    {
                        n++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds EdgeLines from the face's strips and, for solid meshes, also flags coincident
        /// seam edges so they stop counting as boundary.
        /// </summary>
        public FaceEdges(TriStripFace face, PartMeshType meshType, List<int> vertexToPositions, List<int> vertexToNormals, List<Coords3f> positions, List<Coords3f> normals)
		{
			EdgeLines = new Dictionary<EdgeLineIndices, EdgeLineData>();

			// Edges are built only if some strip with more than two vertices does not number its
			// vertices consecutively; for example, 10,11,12,13 is consecutive. When every strip is
			// consecutive, EdgeLines stays empty.
			bool sharedVertices = false;
			foreach (TriStrip strip in face.StripData)
			{
				int vCount = strip.vertexList.Count;
				// Strips with fewer than three vertices form no triangle and are skipped both here
				// and in triangulation.
				if (vCount > 2)
				{
					int expectedV = strip.vertexList[0] + 1;
					for (int vi = 1; vi < vCount; vi++)
					{
						if (strip.vertexList[vi] != expectedV)
						{
							sharedVertices = true;
							break;
						}
						expectedV++;
					}
				}
				if (sharedVertices)
					break;
			}

			if (sharedVertices)
			{
				int[] tri = new int[3];
				foreach (TriStrip strip in face.StripData)
				{
					List<int> v = strip.vertexList;
					int vCount = v.Count;
					if (vCount > 2)
					{
						// ix, iy and iz rotate over the three slots of tri so each new vertex
						// overwrites the oldest, and triParity alternates the winding. Example:
						// strip 10,11,12,13 gives 10->11, 11->12 and 12->10, then 12->11, 11->13
						// and 13->12, so the shared edge appears in both directions and gets
						// hasNeighbor.
						int ix = 0, iy = 1, iz = 2;
						tri[ix] = v[0];
						tri[iy] = v[1];
						bool triParity = true;
						for (int vt = 2; vt < vCount; vt++)
						{
							tri[iz] = v[vt];

							int a, b;
							if (triParity)
							{
								a = ix;
								b = iy;
								triParity = false;
							}
							else
							{
								a = iy;
								b = ix;
								triParity = true;
							}

							int i0 = tri[a];
							int i1 = tri[b];
							int i2 = tri[iz];
							this.addEdge(i0, i1);
							this.addEdge(i1, i2);
							this.addEdge(i2, i0);

							ix = ix == 2 ? 0 : ix + 1;
							iy = iy == 2 ? 0 : iy + 1;
							iz = iz == 2 ? 0 : iz + 1;
						}
					}
				}

				// Only solid meshes get loop processing; other mesh types keep just the flags set
				// by addEdge.
				if (meshType == PartMeshType.Solid)
				{
					Dictionary<int, List<EdgeLineData>> edgeCurveSegments = BuildEdgeSegmentDictionary();

					List<List<EdgeLineData>> faceLoops = new List<List<EdgeLineData>>();
					List<List<EdgeLineData>> badLoops = new List<List<EdgeLineData>>();
					// Each FindLoop call consumes segments, so the loop ends when all boundary
					// segments are used or too many bad loops have piled up.
					while (edgeCurveSegments.Count > 0 && badLoops.Count < BAD_LOOP_LIMIT)
					{
						List<EdgeLineData> faceLoop = this.FindLoop(ref edgeCurveSegments, vertexToPositions, positions);
						// For a closed loop, seams are cancelled first. An intact loop goes to
						// faceLoops, a broken one is split by CollectFragments, a single leftover
						// segment becomes a bad loop, and a loop reduced to nothing is dropped.
						if (faceLoop.Count > 1 && faceLoop[0].i0 == faceLoop.Last().i1)
						{
							bool foundLopsided = PairUpMatchingSegments(ref faceLoop, vertexToPositions, vertexToNormals, normals);
							if (faceLoop.Count > 1)
							{
								if (foundLopsided)
								{
									CollectFragments(ref faceLoop, ref faceLoops, ref badLoops);
								}
								else
								{
									faceLoops.Add(faceLoop);
								}
							}
							else if (faceLoop.Count == 1)
							{
								badLoops.Add(faceLoop);
							}
						}
						else
						{
							// An open chain is kept for MergeBadLoops to try to join.
							badLoops.Add(faceLoop);
						}
					}

					// faceLoops and badLoops are local; what persists is the hasNeighbor flags set
					// on the EdgeLineData objects shared with EdgeLines.
					MergeBadLoops(ref faceLoops, ref badLoops, vertexToPositions, vertexToNormals, normals);
				}
			}
		}

		public Dictionary<EdgeLineIndices, EdgeLineData> EdgeLines { get; }

        /// <summary>
        /// Records an edge once. If it already exists in either direction, the existing entry is
        /// flagged hasNeighbor; otherwise it is added under the direction given. Later occurrences
        /// only set the flag again.
        /// </summary>
        private void addEdge(int i0, int i1)
        {
            EdgeLineIndices v0 = new EdgeLineIndices(i0, i1);
            EdgeLineData data;
            EdgeLines.TryGetValue(v0, out data);
            if (data != null)
            {
                data.hasNeighbor = true;
            }
            else
            {
                EdgeLineIndices v1 = new EdgeLineIndices(i1, i0);
                EdgeLines.TryGetValue(v1, out data);
                if (data != null)
                {
                    data.hasNeighbor = true;
                }
                else
                {
                    EdgeLines.Add(v0, new EdgeLineData(i0, i1));
                }
            }
        }

        /// <summary>
        /// Counts the edges still unflagged after the constructor's processing, which are the
        /// boundary edges.
        /// </summary>
        public int NumberOfEdges()
        {
            int numEdges = 0;
            foreach (KeyValuePair<EdgeLineIndices, EdgeLineData> edge in EdgeLines)
            {
                if (!edge.Value.hasNeighbor)
                {
                    ++numEdges;
                }
            }

            return numEdges;
        }
    }
}
