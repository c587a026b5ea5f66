/*
 * Groups a part mesh's triangle strips into planar regions and rebuilds the mesh with one face per
 * region. FaceMesh first merges mesh vertices that share an exact position into Vertex objects and
 * records every directed triangle edge as a VertPair on a shared undirected Edge. It then takes
 * strips in mesh order. Each planar strip not yet claimed seeds a breadth-first growth across
 * shared edges into neighboring strips whose normals agree within the angle tolerance. Each grown
 * group becomes a FaceTriStripSet whose boundary has had shared edges cancelled out. All analysis
 * runs in the constructor, so BuildFaceMesh and the lookups rely on tables that are already
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Utility.Extensions;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    /// <summary>
    /// Static holder for the mesh analysis classes; it keeps no state of its own.
    /// </summary>
    public static class FaceFeature
    {
        /// <summary>
        /// Holds lookup tables built once from one PartMesh. GetVertex and GetEdge only resolve
        /// mesh vertices whose positions were registered during that build.
        /// </summary>
        public class FaceMesh
        {
            /// <summary>
            /// Source mesh; the shown code only reads it, and BuildFaceMesh works on a copy.
            /// </summary>
            private readonly PartMesh mesh;
            /// <summary>
            /// Next face id to hand out. Each BuildFaceMesh call advances it, so repeated calls
            /// never reuse an id.
            /// </summary>
            private int currentFacePid;

            /// <summary>
            /// Edges keyed by a hash of both endpoint positions; collisions move on to the next
            /// free key.
            /// </summary>
            private readonly Dictionary<uint, Edge> allEdges = new Dictionary<uint, Edge>();
            /// <summary>
            /// One Vertex per distinct exact position, keyed by a position hash with the same
            /// collision probing.
            /// </summary>
            private readonly Dictionary<uint, Vertex> allVertices = new Dictionary<uint, Vertex>();
            /// <summary>
            /// Maps each strip to its insertion index so seeds can be visited in mesh order. A
            /// duplicate strip key makes Add throw, which the constructor catches.
            /// </summary>
            private readonly Dictionary<TriStrip, int> allStrips = new Dictionary<TriStrip, int>();
            /// <summary>
            /// Planar groups in the order their seed strips were met.
            /// </summary>
            public List<FaceTriStripSet> AllPlanarFacesets { get; } = new List<FaceTriStripSet>();

            private static DateTime startTimer;
            /// <summary>
            /// Cosine of the largest allowed angle between normals; the constructor replaces this
            /// starting value.
            /// </summary>
            private float angleTol = 0.999962f;

            /// <summary>
            /// Runs the whole analysis. An exception is written to the console and swallowed, so
            /// any sets found before it stay in AllPlanarFacesets.
            /// </summary>
            public FaceMesh(PartMesh inMesh, double planarAngleTolInDegrees)
            {
                mesh = inMesh;

                // If the last face has FacePid 7, new faces start at 8.
                currentFacePid = inMesh.FaceCount == 0 ? 555 : inMesh.TriStripFaceList.Last().FacePid + 1;  // just some arbitrary number if no faces in mesh, to make sure we're not clobbering any existing facepids.
                
                // Must precede AnalyzeMesh, since the planarity tests read angleTol.
                SetAngleToleranceInDegrees(planarAngleTolInDegrees);

                try
                {
                    AnalyzeMesh();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }

            /// <summary>
            /// The order is required: the planar search reads the strips, edges and vertices that
            /// the first step fills.
            /// </summary>
            private void AnalyzeMesh()
            {
                TimerPrint("Start AnalyzeMesh");

                BuildAllEdgesAndVertices();
                TimerPrint("   Done BuildAllEdgesAndVertices");

                FindPlanarFacesSets();
                TimerPrint("   Done FindPlanarFacesSets");

                TimerPrint("End AnalyzeMesh");
            }

            /// <summary>
            /// Returns a copy of the mesh with its faces replaced by one face per planar set.
            /// Strips that ended up in no set are not carried over.
            /// </summary>
            public PartMesh BuildFaceMesh()
            {
                var result = mesh.Copy();
                // Faces are cleared so only the grouped faces remain in the result.
                result.ClearFaces();
                

                foreach (var faceset in AllPlanarFacesets)
                {
                    var face = new TriStripFace();

                    // give it the next available face ID
                    face.FacePid = currentFacePid++;
                    face.HasColorAttribute = true;

                    // just give it the first color in the mesh
                    face.Color = mesh.TriStripFaceList.First().Color;

                    face.StripData.AddRange(faceset.StripData);
                    result.AddFace(face);
                }

                return result;
            }

            /// <summary>
            /// Example: 1 degree is 0.017453 radians, giving a cosine of about 0.99985. A larger
            /// angle lowers the threshold and accepts more bent neighbors.
            /// </summary>
            private void SetAngleToleranceInDegrees(double degrees)
            {
                var radians = (degrees * Math.PI) / 180.0;
                angleTol = (float)Math.Cos(radians);
            }

            public static void InitTimer()
            {
                startTimer = DateTime.Now;
            }

            public static void TimerPrint(string text)
            {
            }

            /// <summary>
            /// Two mesh indices at the same position return the same Vertex. A position never
            /// registered by FindOrMakeVertex makes the indexer throw.
            /// </summary>
            public Vertex GetVertex(int vert)
            {
                var position = mesh.PositionList[mesh.Vertex2PositionMap[vert]];
                var posHashId = GetNonCollidingVertexHash(allVertices, position);
                return allVertices[posHashId];
            }

            // build a list of all originating tristrips with their edges and pull an overall list of vertices
            private void BuildAllEdgesAndVertices()
            {
                foreach (var triStripFace in mesh.TriStripFaceList)
                {
                    foreach (var triStrip in triStripFace.StripData)
                    {
                        // The index fixes the seed order used by FindPlanarFacesSets.
                        allStrips.Add(triStrip, allStrips.Count);

                        // A strip of n vertices gives n-2 triangles; fewer than three vertices
                        // give none.
                        for (var vert = 0; vert < triStrip.vertexList.Count - 2; vert++)
                        {
                            // build correctly directed triangles from the strip data
                            var tri = new List<int>(3);
                            for (var offset = 0; offset < 3; offset++)
                            {
                                // Odd triangles are read backwards to keep one winding. For vert 1
                                // the triangle is vertexList[3], [2], [1].
                                var winOffset = vert % 2 == 0 ? offset : 2 - offset;
                                var vertex = triStrip.vertexList[vert + winOffset];
                                tri.Add(vertex);
                            }

                            // add edges for each pair in the edges
                            AddEdge(tri[0], tri[1], triStrip);
                            // Directed edges are recorded, so an edge shared by two consistently
                            // wound triangles gets two opposite VertPairs on one Edge.
                            AddEdge(tri[1], tri[2], triStrip);
                            AddEdge(tri[2], tri[0], triStrip);
                        }
                    }
                }
            }

            /// <summary>
            /// Visits strips in mesh order. Any strip that becomes a seed, or is absorbed by
            /// growth, is marked -1 so it joins at most one set.
            /// </summary>
            private void FindPlanarFacesSets()
            {
                // Values are insertion indices; the only value tested is -1, meaning the strip is
                // already classified.
                var unclassifiedStrips = new Dictionary<TriStrip, int>();
                foreach (var k in allStrips.Keys)
                {
                    unclassifiedStrips.Add(k, unclassifiedStrips.Count);
                }
                
                // Sorting by the stored index makes the seed order independent of dictionary
                // enumeration order.
                var orderedKeys = allStrips.Keys.OrderBy(k => allStrips[k]);
                foreach (var seedCandidate in orderedKeys)
                {
                    // Already absorbed by an earlier seed's growth.
                    if (unclassifiedStrips[seedCandidate] == -1)
                    {
                        continue;
                    }

                    // remove the strip from the unclassified list
                    unclassifiedStrips[seedCandidate] = -1;

                    // A non-planar seed stays marked, and AreStripsCoplanar would reject it as a
                    // neighbor anyway.
                    if (!IsPlanar(seedCandidate))
                    {
                        continue;
                    }

                    List<VertPair> boundary;
                    List<TriStrip> stripList;
                    // Growth marks each absorbed strip -1 in the shared dictionary.
                    GrowPlanarStrip(seedCandidate, unclassifiedStrips, out stripList, out boundary);

                    AllPlanarFacesets.Add(new FaceTriStripSet(stripList, boundary));
                }
            }

            /// <summary>
            /// Builds the strip's outline as directed pairs: the first triangle's leading edge, the
            /// last triangle's trailing edge, and each triangle's closing edge. For strip a,b,c,d
            /// this gives a→b, c→a, d→c, b→d, a closed loop.
            /// </summary>
            public List<VertPair> GetBoundaryVertPairs(TriStrip triStrip)
            {
                // dictionary lookups for quicker determination of overlap between two lists
                var boundingEdges = new Dictionary<Edge, VertPair>();
                var result = new List<VertPair>();

                AddTriStripBoundaryEdgesViaTriangles(triStrip);
                return result;

                void AddTriStripBoundaryEdgesViaTriangles(TriStrip strip)
                {
                    for (var vert = 0; vert < strip.vertexList.Count - 2; vert++)
                    {

                        // determine winding of strip
                        var needReverse = vert % 2 != 0;

                        var tri = new int[3];
                        for (var offset = 0; offset < 3; offset++)
                        {
                            tri[offset] = strip.vertexList[vert + offset];
                        }

                        // add boundary edges first
                        if (vert == 0)
                        {
                            // Leading edge of the strip; only the first triangle owns it.
                            AddVertPairIfNew(result, boundingEdges, tri[0], tri[1], needReverse, strip);
                        }

                        // Trailing edge; a three-vertex strip meets both conditions at vert 0.
                        if (vert == strip.vertexList.Count - 3)
                        {
                            AddVertPairIfNew(result, boundingEdges, tri[1], tri[2], needReverse, strip);
                        }

                        // add edge which bounds other triangle strip
                        AddVertPairIfNew(result, boundingEdges, tri[2], tri[0], needReverse, strip);
                    }
                }
            }

            /// <summary>
            /// Adds a pair for an edge not seen yet. A repeat of the same Edge removes the earlier
            /// pair instead. A third hit finds the key still stored and only repeats the removal,
            /// so the edge stays out.
            /// </summary>
            private void AddVertPairIfNew(ICollection<VertPair> vertPairs, IDictionary<Edge, VertPair> boundingEdges, int v1, int v2, bool reverse, TriStrip triStrip)
            {
                // skip zero-length edges
                if (GetVertex(v1).id == GetVertex(v2).id)
                {
                    return;
                }

                VertPair pair;
                // Odd triangles flip the pair so its direction follows the corrected winding.
                if (!reverse)
                {
                    pair = new VertPair(v1, v2, triStrip);
                }
                else
                {
                    pair = new VertPair(v2, v1, triStrip);
                }

                var edge = GetEdge(pair);

                // new boundary or remove mirrored edge from boundary?
                if (boundingEdges.TryGetValue(edge, out var existingPair))
                {
                    vertPairs.Remove(existingPair);
                }
                else
                {
                    vertPairs.Add(pair);
                    boundingEdges.Add(edge, pair);
                }
            }

            /// <summary>
            /// Breadth-first growth from a planar strip. Each queued boundary pair's Edge lists
            /// every directed use of that edge, and any unclaimed coplanar strip among them is
            /// absorbed. Its outline is merged into the running boundary and queued in turn.
            /// </summary>
            private void GrowPlanarStrip(TriStrip planarStrip, IDictionary<TriStrip, int> unclassifiedStrips, out List<TriStrip> superStrip, out List<VertPair> boundary)
            {
                superStrip = new List<TriStrip> { planarStrip };
                // Strips already in this set, so the seed's own pairs on a shared edge are
                // skipped.
                var localUnclassified = new HashSet<TriStrip.UnsafeTriStrip> {new TriStrip.UnsafeTriStrip(planarStrip)};

                var neighborCandidates = GetBoundaryVertPairs(planarStrip);

                // make a hashed set i'm going to unite
                var allBoundingEdges = GetHashedPairs(neighborCandidates);

                var neighborQueue = new List<VertPair>();
                neighborQueue.AddRange(neighborCandidates);

                while (neighborQueue.Count != 0)
                {
                    // Taking from the front makes the queue first-in, first-out.
                    var planarPair = neighborQueue[0];
                    neighborQueue.RemoveAt(0);

                    var edge = GetEdge(planarPair);
                    // An edge with a single use lies on the mesh border and has no neighbor strip.
                    if (edge.VertPairs.Count <= 1)
                    {
                        continue;
                    }

                    foreach (var partnerPair in edge.VertPairs)
                    {
                        var neighborStrip = partnerPair.strip;
                        // Skips strips already in this set, strips outside the unclassified table,
                        // and strips claimed elsewhere.
                        if (localUnclassified.Contains(new TriStrip.UnsafeTriStrip(neighborStrip)) ||
                            !unclassifiedStrips.ContainsKey(neighborStrip) ||
                            unclassifiedStrips[neighborStrip] == -1)
                        {
                            continue;
                        }

                        if (!AreStripsCoplanar(planarPair, neighborStrip, partnerPair))
                        {
                            continue;
                        }

                        // Marked before its boundary is queued, so no later pair or seed can claim
                        // it again.
                        unclassifiedStrips[neighborStrip] = -1;

                        superStrip.Add(neighborStrip);
                        localUnclassified.Add(new TriStrip.UnsafeTriStrip(neighborStrip));

                        var neighborBoundary = GetBoundaryVertPairs(neighborStrip);
                        // The edge shared by the two strips appears in both outlines and is
                        // removed, leaving only the outer border.
                        UniteBoundaries(ref allBoundingEdges, neighborBoundary);
                        neighborQueue.AddRange(neighborBoundary);
                    }
                }

                // produce the new border
                boundary = new List<VertPair>();
                // The boundary order follows dictionary enumeration, not a walk around the
                // outline.
                foreach (var bEdge in allBoundingEdges.Values)
                {
                    boundary.Add(bEdge);
                }
            }

            /// <summary>
            /// Symmetric difference keyed by Edge: for stored {e1,e2,e3} and incoming {e3,e4}, the
            /// result is {e1,e2,e4}.
            /// </summary>
            private void UniteBoundaries(ref Dictionary<Edge, VertPair> b1EdgePairs, IEnumerable<VertPair> b2)
            {
                foreach (var vp in b2)
                {
                    var edge = GetEdge(vp.vert1, vp.vert2);

                    if (!b1EdgePairs.ContainsKey(edge))
                    {
                        b1EdgePairs.Add(edge, vp);
                        continue;
                    }

                    // else mark both edges as collapsed
                    b1EdgePairs.Remove(edge);
                }
            }

            /// <summary>
            /// Keys pairs by Edge and keeps the first pair per edge. Unlike UniteBoundaries, later
            /// duplicates are ignored, not cancelled.
            /// </summary>
            private Dictionary<Edge, VertPair> GetHashedPairs(IEnumerable<VertPair> boundary)
            {
                var result = new Dictionary<Edge, VertPair>();
                foreach (var vp in boundary)
                {
                    var edge = GetEdge(vp.vert1, vp.vert2);
                    if (!result.ContainsKey(edge))
                    {
                        result.Add(edge, vp);
                    }
                }

                return result;
            }

            /// <summary>
            /// Averages the vertex normals of the triangle containing this directed pair. The mean
            /// is not renormalized, so for unit normals that differ its length is below one and the
            /// later dot product shrinks.
            /// </summary>
            private Coords3f GetExpensivePartnerNormal(VertPair partnerPair)
            {
                var normal1 = mesh.NormalList[mesh.Vertex2NormalMap[partnerPair.vert1]];
                var normal2 = mesh.NormalList[mesh.Vertex2NormalMap[partnerPair.vert2]];

                var vert3 = GetThirdVert(partnerPair);
                var normal3 = mesh.NormalList[mesh.Vertex2NormalMap[vert3]];

                return new Coords3f((normal1.x + normal2.x + normal3.x) / 3, (normal1.y + normal2.y + normal3.y) / 3, (normal1.z + normal2.z + normal3.z) / 3);
            }

            /// <summary>
            /// Rebuilds the strip's triangles with the same winding rule. It returns the vertex
            /// opposite the triangle edge that matches the pair by mesh index and direction. Pairs
            /// recorded by AddEdge match one such edge; other pairs make it throw.
            /// </summary>
            private static int GetThirdVert(VertPair partnerPair)
            {
                // determine winding of strip
                for (var vert = 0; vert < partnerPair.strip.vertexList.Count - 2; vert++)
                {
                    var tri = new List<int>(3);

                    for (var offset = 0; offset < 3; offset++)
                    {
                        var winOffset = vert % 2 == 0 ? offset : 2 - offset;
                        var vertex = partnerPair.strip.vertexList[vert + winOffset];
                        tri.Add(vertex);
                    }

                    if (tri[0] == partnerPair.vert1 && tri[1] == partnerPair.vert2)
                    {
                        return tri[2];
                    }

                    if (tri[1] == partnerPair.vert1 && tri[2] == partnerPair.vert2)
                    {
                        return tri[0];
                    }

                    if (tri[2] == partnerPair.vert1 && tri[0] == partnerPair.vert2)
                    {
                        return tri[1];
                    }
                }

                throw new Exception("Can't find the third vert");
            }


            /// <summary>
            /// Accepts the neighbor only if it is planar and both its vertex normal and its
            /// averaged triangle normal lie within angleTol of the seed-side normal.
            /// </summary>
            private bool AreStripsCoplanar(VertPair planarPair, TriStrip neighborStrip, VertPair neighborPair)
            {
                // is the neighbor also planar?
                if (!IsPlanar(neighborStrip))
                {
                    // not planar, so can't run with it
                    return false;
                }

                // Only the first vertex of each pair is sampled for these comparisons.
                var planarNormal = mesh.NormalList[mesh.Vertex2NormalMap[planarPair.vert1]];

                var npNormal = mesh.NormalList[mesh.Vertex2NormalMap[neighborPair.vert1]];

                // sharing an edge, the normals should be in the same direction
                if (Vector3f.Dot(planarNormal, npNormal) < angleTol)
                {
                    return false;
                }

                var partnerNormal = GetExpensivePartnerNormal(neighborPair);
                if (Vector3f.Dot(planarNormal, partnerNormal) < angleTol)
                {
                    return false;
                }

                return true;
            }

            private Edge GetEdge(VertPair pair)
            {
                return GetEdge(pair.vert1, pair.vert2);
            }

            /// <summary>
            /// Tests vertex normals against angleTol with a strict comparison.
            /// </summary>
            private bool IsPlanar(TriStrip strip)
            {
                // special case for simple strip with 3 verts
                if (strip.vertexList.Count == 3)
                {
                    // Three vertices: compares normals 0-1 and 1-2, not 0-2 directly.
                    for (int i = 0; i < strip.vertexList.Count - 1; i++)
                    {
                        var vert1 = strip.vertexList[i];
                        var vert2 = strip.vertexList[i + 1];

                        var n1 = mesh.NormalList[mesh.Vertex2NormalMap[vert1]];
                        var n2 = mesh.NormalList[mesh.Vertex2NormalMap[vert2]];

                        if (!(Vector3f.Dot(n1, n2) > angleTol))
                        {
                            return false;
                        }
                    }

                    // all normals within the tolerance: planar.
                    return true;
                }
                
                // Compares each vertex with the one three places on, e.g. pairs (0,3) and (1,4)
                // for five vertices. Strips under three vertices skip both branches and count as
                // planar.
                for (int i = 0; i < strip.vertexList.Count - 3; i++)
                {
                    var vert1 = strip.vertexList[i];
                    var vert2 = strip.vertexList[i + 3];

                    var n1 = mesh.NormalList[mesh.Vertex2NormalMap[vert1]];
                    var n2 = mesh.NormalList[mesh.Vertex2NormalMap[vert2]];

                    if (!(Vector3f.Dot(n1, n2) > angleTol))
                    {
                        return false;
                    }
                }

                return true;
            }


            /// <summary>
            /// Merges both endpoints by position, finds or creates the shared Edge, and records
            /// this directed use with its strip.
            /// </summary>
            private void AddEdge(int v1, int v2, TriStrip strip)
            {
                var vertex1 = FindOrMakeVertex(v1);
                var vertex2 = FindOrMakeVertex(v2);

                var edgeHash = GetNonCollidingEdgeHash(allEdges, vertex1, vertex2);
                var edge = allEdges.GetOrAdd(edgeHash, () => new Edge(vertex1, vertex2));

                edge.AddPair(v1, v2, strip);

                // add edge to vertices (if not already in the list)
                if (!vertex1.Edges.Contains(edge))
                {
                    vertex1.Edges.Add(edge);
                }

                if (!vertex2.Edges.Contains(edge))
                {
                    vertex2.Edges.Add(edge);
                }
            }

            /// <summary>
            /// Searches the edges at both merged vertices for one whose endpoints hold these mesh
            /// indices in either order. It returns null if none matches.
            /// </summary>
            public Edge GetEdge(int v1, int v2)
            {
                var vertex1 = GetVertex(v1);
                var vertex2 = GetVertex(v2);

                foreach (var edge in vertex1.Edges)
                {
                    if (EdgeIsConistentWithVerts(edge, v1, v2))
                    {
                        return edge;
                    }
                }

                foreach (var edge in vertex2.Edges)
                {
                    if (EdgeIsConistentWithVerts(edge, v1, v2))
                    {
                        return edge;
                    }
                }

                return null;
            }

            /// <summary>
            /// Order-insensitive match on mesh indices, so coincident but distinct indices still
            /// find the edge.
            /// </summary>
            private static bool EdgeIsConistentWithVerts(Edge edge, int v1, int v2)
            {
                if (edge.Vertex1.CoincidentMeshVerts.Contains(v1) && edge.Vertex2.CoincidentMeshVerts.Contains(v2) ||
                    edge.Vertex1.CoincidentMeshVerts.Contains(v2) && edge.Vertex2.CoincidentMeshVerts.Contains(v1))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Linear probing: it starts at the symmetric position hash and returns the key of a
            /// matching edge or the first free key. Example: key 100 holds another edge and 101 is
            /// empty, so 101 is returned.
            /// </summary>
            private static uint GetNonCollidingEdgeHash(IDictionary<uint, Edge> allEdges, Vertex vertex1, Vertex vertex2)
            {
                var edgeHash = GetEdgeHash(vertex1.Position, vertex2.Position);
                if (allEdges.ContainsKey(edgeHash))
                {
                    var edge = allEdges[edgeHash];
                    if (EdgeIsConistentWithVertices(edge, vertex1, vertex2))
                    {
                        return edgeHash;
                    }

                    do
                    {
                        edgeHash++;
                        if (allEdges.TryGetValue(edgeHash, out var value))
                        {
                            edge = value;
                        }
                        else
                        {
                            return edgeHash;
                        }
                    } 
                    while (!EdgeIsConistentWithVertices(edge, vertex1, vertex2));
                }

                return edgeHash;
            }

            /// <summary>
            /// Same probing as for edges, but a match needs exactly equal coordinates.
            /// </summary>
            private static uint GetNonCollidingVertexHash(IDictionary<uint, Vertex> allVertices, Coords3f posn)
            {
                var hash = GetHash(posn);
                if (allVertices.ContainsKey(hash))
                {
                    var v = allVertices[hash];
                    if (posn.x == v.Position.x && posn.y == v.Position.y && posn.z == v.Position.z)
                    {
                        return hash;
                    }

                    do
                    {
                        hash++;
                        if (allVertices.TryGetValue(hash, out var value))
                        {
                            v = value;
                        }
                        else
                        {
                            return hash;
                        }
                    } 
                    while (posn.x != v.Position.x || posn.y != v.Position.y || posn.z != v.Position.z);
                }

                return hash;
            }

            /// <summary>
            /// Compares Vertex ids, accepting either endpoint order.
            /// </summary>
            private static bool EdgeIsConistentWithVertices(Edge edge, Vertex vertex1, Vertex vertex2)
            {
                if (edge.Vertex1.id == vertex1.id && edge.Vertex2.id == vertex2.id ||
                    edge.Vertex1.id == vertex2.id && edge.Vertex2.id == vertex1.id)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Returns the shared Vertex for this index's position and records the index among its
            /// coincident mesh vertices.
            /// </summary>
            private Vertex FindOrMakeVertex(int v1)
            {
                var posn = mesh.PositionList[mesh.Vertex2PositionMap[v1]];

                var posHashId = GetNonCollidingVertexHash(allVertices, posn);
                var result = allVertices.GetOrAdd(posHashId, () => new Vertex(posn));

                if (!result.CoincidentMeshVerts.Contains(v1))
                {
                    result.CoincidentMeshVerts.Add(v1);
                }

                return result;
            }

            /// <summary>
            /// Example: (1,0,0) hashes to 179425024. Absolute values make mirrored points such as x
            /// and -x collide, which the probing resolves.
            /// </summary>
            private static uint GetHash(Coords3f p1)
            {
                // (we want the input number, e.g., x, to affect all the bits in the output number)
                return (uint)(Math.Abs(p1.x) * 179425024 + Math.Abs(p1.y) * 373587680 + Math.Abs(p1.z) * 776531456);
            }

            /// <summary>
            /// A sum, so (p1,p2) and (p2,p1) start probing at the same key; uint addition wraps on
            /// overflow.
            /// </summary>
            private static uint GetEdgeHash(Coords3f p1, Coords3f p2)
            {
                return GetHash(p1) + GetHash(p2);
            }
        }

        /// <summary>
        /// One planar group: its strips and its outline pairs, holding the lists it was given.
        /// </summary>
        public class FaceTriStripSet
        {
            public FaceTriStripSet(List<TriStrip> strips, List<VertPair> inBoundary)
            {
                StripData = strips;
                Boundary = inBoundary;
            }

            public List<TriStrip> StripData { get; }
            public List<VertPair> Boundary { get; }
        }


        /// <summary>
        /// One directed use of an edge by mesh vertex indices, tagged with the strip it came from.
        /// </summary>
        public class VertPair
        {
            public int vert1;       //contains the index of the point attribute of the mesh strips
            public int vert2;       //contains the index of the point attribute of the mesh strips
            public TriStrip strip;  //TriStrip of the Face from which to get the NormalAttributes

            public VertPair(int v1, int v2, TriStrip inStrip)
            {
                vert1 = v1;
                vert2 = v2;
                strip = inStrip;
            }

            public override string ToString()
            {
                var text = new System.Text.StringBuilder();
                text.Append(vert1.ToString() + " - ");
                text.Append(vert2);
                return text.ToString();
            }
        }

        /// <summary>
        /// Undirected edge between two merged vertices; VertPairs holds every directed use, one per
        /// triangle side added.
        /// </summary>
        public class Edge
        {
            public Edge(Vertex inV1, Vertex inV2)
            {
                Vertex1 = inV1;
                Vertex2 = inV2;
            }

            public List<VertPair> VertPairs { get; } = new List<VertPair>();

            public override string ToString()
            {
                return "Edge " + Vertex1.id.ToString() + " - " + Vertex2.id.ToString() + " numVertPairs: " + VertPairs.Count.ToString();
            }

            public Vertex Vertex1 { get; }

            public Vertex Vertex2 { get; }

            public int UseCount => VertPairs.Count;

            internal void AddPair(int v1, int v2, TriStrip strip)
            {
                VertPairs.Add(new VertPair(v1, v2, strip));
            }
        }

        /// <summary>
        /// One distinct position with every mesh vertex index found there. Ids are compared to
        /// decide whether two Vertex objects are the same point.
        /// </summary>
        public class Vertex
        {
            public readonly int id;      //just to see it for debug

            public Vertex(Coords3f inPosition)
            {
                id = IdGenerator.NewId();
                Position = inPosition;
            }

            public Coords3f Position { get; }

            public List<int> CoincidentMeshVerts { get; set; } = new List<int>();

            public List<Edge> Edges { get; set; } = new List<Edge>();

            public int Valency => Edges.Count;

            public override string ToString()
            {
                return "Vertex " + id.ToString() + ": " + Position.ToString();
            }
        }
    }
}
