using System;
using System.Drawing;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System.Diagnostics;
using System.Xml.Schema;
using System.Runtime.Serialization.Formatters;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    public partial class PartMesh
    {
        
        /// <summary>
        /// This class is used in an algorithm in the GenerateFaceEdgeCurves() function below,
        /// in order to attach edge curves to all the faces on the mesh, using a complex set of algorithms.
        /// It is used internally by these algorithms in the GenerateFaceEdgeCurves() function.
        /// </summary>

        public partial class Triangulation
        {
            private static string debugFilePath = @"C:\\Temp\debug_triangulation.txt";
            private static string jsonFilePath = @"..\..\Tools\GraphicScript\Run\TriangulationViewer\data.json";
            private static int fileCounter = 0;

            static Coords3f v01;
            static Coords3f v02;
            static Coords3f triangleNormal;
            static Coords3f p;
            static Coords3f q;
            static Coords3f s;
            static Coords3f e0;
            static Coords3f e1;
            static Coords3f e2;

            /// <summary>
            /// This function takes an existing PartMesh and attaches edge curves to all the faces on the mesh.
            /// Many connected faces can share the same edge (like the edges of a polygonal cube for example),
            /// so adding an edge curve for each pair of connected faces would create redundant edge curves:
            ///  for a square cube with 6 faces and 12 edges, each edge would share 2 neighboring faces and
            ///  24 edge curves could be created where only 12 distinct edge curves exist.
            ///  
            ///  This function by contrast aims to create only the distinct edge curves.
            ///  It does this by first collecting the triangles of the mesh in a dictionary keyed by the face id,
            ///  then collecting, for each face, the boundary edge-index-pairs and connecting them into loops.
            ///  Each loop is split where the neighboring face changes, and the resulting edge curves are grouped
            ///  by the pair of face ids so that only unique edge curves are added to the mesh.
            /// </summary>
            public void GenerateFaceEdgeCurves()
            {

                // clear the current edge list.
                partMesh.EdgeList.Clear();

                Dictionary<IntPair,List<EdgeCurve>> pidPairToEdgeListDictionary = new Dictionary<IntPair, List<EdgeCurve>>();

                Dictionary<int,List<Triangle>> faceIdToListOfTriangles = new Dictionary<int, List<Triangle>>();
                foreach (Triangle tri in _allTriangles)
                {
                    List<Triangle> tris;
                    if (!faceIdToListOfTriangles.TryGetValue(tri.FacePid(),out tris))
                    {
                        tris = new List<Triangle>();
                        faceIdToListOfTriangles.Add(tri.FacePid(),tris);
                    }

                    tris.Add(tri);
                }

                Dictionary<EdgeUse, TriangleAndEdgeIdentifier> edgeUseToEdgeIdentifierMap =
                    new Dictionary<EdgeUse,TriangleAndEdgeIdentifier>();

                //for each faceId in the HashMap of facePid-values and trilists
                foreach (int facePid in faceIdToListOfTriangles.Keys)
                {
                    // the boundary edge uses of the current face; at the start, this is empty.
                    List<EdgeUse> edgeUsesOnFacePid = new List<EdgeUse>();

                    //for each triangle on the current face ...
                    foreach (Triangle triangle in faceIdToListOfTriangles[facePid])
                    {//for each of the 3 edges of the triangle....
                        for (var triIndex = 0; triIndex < 3; ++triIndex)
                        {
                            Triangle neighborTriangle = triangle.NeighborAcrossEdge(triIndex);

                            // Only edges with no neighbour or a neighbour on another face are
                            // boundary edges of this face.
                            if (neighborTriangle == null || neighborTriangle.FacePid() != facePid)
                            {//if the edge across an edge from a triangle has no neighbor, or its neighbor is not on this face (on an-other face...)
                                //create a new edge use out of the edge's position indices and 
                                //push that onto the list of edgeUsesOnFacePid
                                int neighbor1 =
                                    partMesh.Vertex2PositionMap[triangle.VertexId((triIndex + 1) % 3)];
                                int neighbor2 =
                                    partMesh.Vertex2PositionMap[triangle.VertexId((triIndex + 2) % 3)];
                                EdgeUse edgeUse = new EdgeUse(neighbor1,neighbor2);
                                edgeUsesOnFacePid.Add(edgeUse);
                                // Dictionary.Add throws if an equal EdgeUse was already recorded,
                                // for example when the same directed edge appears twice in the
                                // mesh.
                                edgeUseToEdgeIdentifierMap.Add(edgeUse,new TriangleAndEdgeIdentifier(triangle, triIndex));
                            }
                        }

                    }

                    //now the edgeUsesOnFacePid contains the complete list of all
                    //boundary edge-index-pairs on the current face
                    
                    List<List<EdgeUse>> loopsOnFace = new List<List<EdgeUse>>();
                    //group the edge uses into connected loops:
                    
                    int loop_index = 0;
                    List<EdgeUse> loopList = null;
                    bool getNextLoop = true;
                    while (edgeUsesOnFacePid.Count > 0)
                    {
                        if (getNextLoop)
                        {//if getNextLoop
                            loopList = new List<EdgeUse>();
                            loopsOnFace.Add(loopList);
                            getNextLoop = false;
                        }//end if getNextLoop

                        EdgeUse currLv = edgeUsesOnFacePid[0];
                        int loopStart = currLv.i0;
                        edgeUsesOnFacePid.Remove(currLv);
                        loopList.Add(currLv);

                        bool isLoopCompleted = false;
                        
                        while (!isLoopCompleted)
                        {
                            bool hasFoundNext = false;
                            foreach (var e in edgeUsesOnFacePid)
                            {
                                if (e.i0 == currLv.i1)
                                {
                                    hasFoundNext = true;
                                    edgeUsesOnFacePid.Remove(e);
                                    currLv = e;
                                    loopList.Add(currLv);
                                    break;//break out of if found
                                }
                            }//next EdgeUse

                            // The loop closes when the chain returns to the start position index;
                            // edge uses are directed i0 to i1, so chaining depends on consistent
                            // winding across the face's triangles.
                            if (currLv.i1 == loopStart)
                            { //loop done
                                // Start a new loop on same face, or go to next face.
                                loop_index++;
                                isLoopCompleted = true;
                                getNextLoop = true;
                            }

                            // A dead end with no successor and no closure: the last edge is
                            // dropped and the search resumes from the previous one, so a chain
                            // that never closes is eventually emptied.
                            if (!hasFoundNext && !isLoopCompleted )
                            {
                                Console.WriteLine($"loopsOnFace[{loop_index}] has {loopList.Count} entries, and appears to be an orphan.");
                                loopList.Remove(currLv);
                                
                                int lastindex = loopList.Count - 1;
                                // Every edge of this chain was discarded; breaking here leaves an
                                // empty list in loopsOnFace and the next pass of the outer while
                                // starts from the next remaining edge use.
                                if (lastindex < 0)
                                { // start new loop
                                    // getNextLoop stays false, so the next chain reuses this empty
                                    // list rather than adding another.
                                    break;
                                }
                                currLv = loopList[lastindex];
                            }
                            

                        }//end loop while !isLoopCompleted
                    }//end loop while edgeUsesOnFacePid.Count > 0
                    
                    // at this point there are a list of loops on the face id.
                    // create edge curves for each section of each loop that borders the same neighboring face.

                    Console.WriteLine($"{loopsOnFace.Count} loops have been discovered for facePid {facePid}");

                    int edgeCounter = 0;
                    foreach( var loop in loopsOnFace )
                    {
                        int endIndex = loop.Count - 1;
                        if (endIndex < 0)
                        {
                            continue;
                        }
                        
                        EdgeUse lastEdgeUsedInLoop = loop[endIndex];
                        TriangleAndEdgeIdentifier tae = edgeUseToEdgeIdentifierMap[lastEdgeUsedInLoop];
                        int lastEdgeTouchingFace = tae.triangle.NeighborAcrossEdge(tae.triangleCallsEdge) != null ?
                            tae.triangle.NeighborAcrossEdge(tae.triangleCallsEdge).FacePid() : -1;
                        int sharedEdgeFacePidStartIndex = -1;
                        
                        // Finds the first index where the neighbouring face id changes relative to
                        // the previous edge, starting from the last edge so a change at index 0 is
                        // also found.
                        for( int i = 0; i < loop.Count; i++ )
                        {
                            int tempLastEdgeSharedByFace = lastEdgeTouchingFace;

                            EdgeUse tempThisEdgeUsedInLoop = loop[i];
                            tae = edgeUseToEdgeIdentifierMap[tempThisEdgeUsedInLoop];

                            lastEdgeTouchingFace = tae.triangle.NeighborAcrossEdge(tae.triangleCallsEdge) != null ?
                                tae.triangle.NeighborAcrossEdge(tae.triangleCallsEdge).FacePid() : -1;
                            
                            if ( tempLastEdgeSharedByFace != lastEdgeTouchingFace )
                            {
                                sharedEdgeFacePidStartIndex = i;
                                break;
                            }
                        }//next i

                        // In some models the portion of the loop could be entirely shared, such as in the case of circular disk mesh:
                        if ( sharedEdgeFacePidStartIndex < 0 )
                        {
                            edgeCounter++;
                            
                            EdgeUse edgeUse = loop[0];//edgeUse being the first entry of the loop entire list of edges...
                            TriangleAndEdgeIdentifier facePidAndTriEdgeId = edgeUseToEdgeIdentifierMap[edgeUse];
                            
                            Triangle neighborTri = facePidAndTriEdgeId.triangle.NeighborAcrossEdge(facePidAndTriEdgeId.triangleCallsEdge);
                            
                            int facePid2 = neighborTri != null ? neighborTri.FacePid() : -1;
                            // The pair is ordered larger id first so both faces sharing a boundary
                            // map to the same key; -1 stands for "no neighbour".
                            IntPair pid2List = facePid > facePid2 ? 
                                new IntPair(facePid, facePid2): 
                                new IntPair(facePid2, facePid);

                            List<EdgeCurve> pidPairEdgeCurveList;
                            if (!pidPairToEdgeListDictionary.TryGetValue(pid2List, out pidPairEdgeCurveList))
                            {
                                pidPairEdgeCurveList = new List<EdgeCurve>();
                                pidPairToEdgeListDictionary.Add(pid2List, pidPairEdgeCurveList);
                            }
                            
                            EdgeCurve edgeCurve = new EdgeCurve();

                            //create edge curve w/ entire list of edges/EdgeUse as edge curve:
                            edgeCurve.EdgePositionIndices.Add(loop[0].i0);
                            for( int i = 0; i < loop.Count; ++i )
                            {
                                edgeCurve.EdgePositionIndices.Add(loop[i].i1);
                            }
                            
                            
                            checkForDuplicateEdgeCurveAndAddToListIfNot(edgeCurve, pidPairEdgeCurveList);
                        }
                        else
                        {
                            int iPos = 0;

                            EdgeUse edgeUse = loop[sharedEdgeFacePidStartIndex];
                            TriangleAndEdgeIdentifier facePidAndTriEdgeId = edgeUseToEdgeIdentifierMap[edgeUse];
                            
                            var tempTri = facePidAndTriEdgeId.triangle.NeighborAcrossEdge(facePidAndTriEdgeId.triangleCallsEdge);
                            int tempFacePid2 = tempTri != null ? tempTri.FacePid() : -1;

                            // Walking one step past the end revisits the start edge, whose
                            // neighbour differs from the last run's, which forces the last curve
                            // to be emitted.
                            for(int i = 0; i <= loop.Count; ++i )
                            {
                            
                            
                                int tempLastFacePid = tempFacePid2;

                                // The offset walk starts at the first edge whose neighbour face
                                // differs from its predecessor's, so every run between two
                                // neighbour changes is contiguous; i runs to loop.Count inclusive
                                // so the wrap back to the start closes the final run.
                                int index = ( i + sharedEdgeFacePidStartIndex ) % (loop.Count);

                                edgeUse = loop[index];
                                facePidAndTriEdgeId = edgeUseToEdgeIdentifierMap[edgeUse];
                                var tri = facePidAndTriEdgeId.triangle.NeighborAcrossEdge(facePidAndTriEdgeId.triangleCallsEdge);
                                tempFacePid2 = tri != null ? tri.FacePid() : -1;
                                
                                
                                if( tempLastFacePid != tempFacePid2 )
                                {
                                    edgeCounter++;
                                    
                                    IntPair pid2List = 
                                        (facePid > tempLastFacePid )?new IntPair(facePid, tempLastFacePid):new IntPair( tempLastFacePid, facePid);
                                    
                                    List<EdgeCurve> pidPairEdgeCurveList;
                                    if (!pidPairToEdgeListDictionary.TryGetValue(pid2List, out pidPairEdgeCurveList))
                                    {
                                        pidPairEdgeCurveList = new List<EdgeCurve>();
                                        pidPairToEdgeListDictionary.Add(pid2List,pidPairEdgeCurveList);
                                    }

                                    EdgeCurve edgeCurve = new EdgeCurve();


                                    //create edge curve from input index loop list
                                    EdgeUse currentEdgeUse = loop[(iPos + sharedEdgeFacePidStartIndex) % (loop.Count)];
                                    EdgeUse enumeratedEdgeUse;
                                    edgeCurve.EdgePositionIndices.Add(currentEdgeUse.i0);

                                    //indices wrap around the end of the loop, so there is no
                                    //need to shift everything in the index array
                                    for( int cv_i = iPos; cv_i < i; ++cv_i )
                                    {

                                        int index2 = ( cv_i + sharedEdgeFacePidStartIndex ) % (loop.Count);
                                        
                                        enumeratedEdgeUse = loop[index2];
                                        edgeCurve.EdgePositionIndices.Add(enumeratedEdgeUse.i1);
                                    }//next cv_i

                                    CleanupEdgeCurvePositions(edgeCurve);
                                    
                                    checkForDuplicateEdgeCurveAndAddToListIfNot(edgeCurve, pidPairEdgeCurveList);
                                    
                                    //the next edge curve starts where this one ended
                                    iPos = i;
                                
                                }//end if neighboring face pid changed
                            }//next i
                        }//end else: loop is shared by more than one neighboring face
                    }//next loop
                }//next faceID

                // Edge ids are derived from the ordered face pair plus the curve's position in its
                // list, e.g. faces 5 and 3 give 5 * 397 ^ 3 = 1986, so the second curve gets
                // 1986 ^ 1 = 1987.
                foreach (var pidPair in pidPairToEdgeListDictionary.Keys)
                {
                    var edgeList = pidPairToEdgeListDictionary[pidPair];

                    IntPair ipair = pidPair;
                    int epid_base = ipair . First() * 397 ^ ipair . Second();
                    
                    int i = 0;
                    foreach( var edgeCurve in edgeList )
                    {
                        
                        int epid_index = epid_base ^ i;

                        edgeCurve.EdgePid = epid_index;
                        partMesh.EdgeList.Add(edgeCurve);
                        ++i;
                    }
                }

            }

            /// <summary>
            /// This function collects all of the faces on the mesh and creates a bunch of triangle strips
            /// and then attaches color information for each of those faces to the TriStrips on that face.
            ///
            /// This function also pulls out all of the coordinates, allowing for the mesh to re-use any of its
            /// existing coordinates that are already on the mesh. These coordinates are then stored as
            /// positions and normals of the mesh.
            /// </summary>
            /// <param name="generateFaceColors"></param>
            public void GenerateNewTriStripFaces(bool generateFaceColors = true)
            {
                
                CompressedCoordList cCoordsList = new CompressedCoordList();
                CompressedCoordList nCoordsList = new CompressedCoordList();

                Dictionary<int,int> meshPositionIndex2CoordListIndex = new Dictionary<int,int>();
                Dictionary<int, int> meshNormalIndex2CoordListIndex = new Dictionary<int,int>();
                
                /////////////// GET POSITIONS AND NORMALS USED BY MESH, SO YOU CAN RE-USE NORMALS IF EXISTING ON THE MESH:

                int baseMeshIndex = int.MaxValue;
                foreach (var tri in _allTriangles)
                {
                    for (var i = 0; i < 3; ++i)
                    {
                        int meshIndex = tri.VertexId(i);

                        baseMeshIndex = Math.Min(meshIndex, baseMeshIndex);
                        
                        int meshPosIndex = partMesh.Vertex2PositionMap[meshIndex];
                        int meshNormalIndex = partMesh.Vertex2NormalMap[meshIndex];

                        Coords3f position = partMesh.PositionList[meshPosIndex];
                        Coords3f normal = partMesh.NormalList[meshNormalIndex];
                        
                        // Positions and normals are added per triangle corner, so the compressed
                        // lists only hold coordinates that triangles actually reference.
                        int addedCoordPosIndex = cCoordsList.AddCoord(position);
                        int addedCoordNormalIndex = nCoordsList.AddCoord(normal);
                        
                        int ccPos;
                        if ( !meshPositionIndex2CoordListIndex.TryGetValue(meshPosIndex, out ccPos) )
                        {
                            meshPositionIndex2CoordListIndex.Add(meshPosIndex, addedCoordPosIndex);
                        }
                        else if ( ccPos != addedCoordPosIndex )
                        {
                            Console.WriteLine( $@"Existing Position index: {ccPos} != expectedValue: {addedCoordPosIndex}" );
                        }
                        
                        int ccNormal;
                        if ( !meshNormalIndex2CoordListIndex.TryGetValue(meshNormalIndex, out ccNormal))
                        {
                            meshNormalIndex2CoordListIndex.Add(meshNormalIndex, addedCoordNormalIndex);
                        }
                        else if (ccNormal != addedCoordNormalIndex )
                        {
                            Console.WriteLine( $@"Existing Normal index: {ccNormal} != expectedValue: {addedCoordNormalIndex}" );
                        }


                    }//next i ( 3 positions/normals per triangle )
                }//next tri

                // Generate new edge curves w/ edge curve coord lists pointing to the cCoordsList, so that new edge curve coord list
                // indices for each edge curve are correct:
                foreach (EdgeCurve curve in partMesh.EdgeList)
                {
                    var newIndexList = new List<int>();
                    foreach (int index in curve.EdgePositionIndices)
                    {
                        Coords3f coordToBeAdded = partMesh.PositionList[index];
                        int newIndex = cCoordsList.AddCoord(coordToBeAdded);

                        newIndexList.Add(newIndex);
                    }
                    curve.EdgePositionIndices.Clear();
                    curve.EdgePositionIndices.AddRange(newIndexList);
                }
                
                // Every vertex id from baseMeshIndex up must be used by some triangle; an unused
                // one throws KeyNotFoundException in the lookups below.
                int expectedLength = partMesh.Vertex2PositionMap.Count - baseMeshIndex;

                List<int> vertexToPositions = new List<int>(expectedLength);
                List<int> vertexToNormals = new List<int>(expectedLength);

                for (int index = 0; index < expectedLength; ++index)
                {
                    vertexToPositions.Add(-1);
                    vertexToNormals.Add(-1);
                }
                
                for (int i = baseMeshIndex; i < partMesh.Vertex2PositionMap.Count; ++i)
                {
                    int arrIndex = i - baseMeshIndex;
                    
                    // old Coord list indices:
                    int oldCoordListIndex = partMesh.Vertex2PositionMap[i];
                    int oldNormalIndex = partMesh.Vertex2NormalMap[i];
                    
                    int newPositionCoordsIndex = meshPositionIndex2CoordListIndex[oldCoordListIndex];
                    int newNormalCoordsIndex = meshNormalIndex2CoordListIndex[oldNormalIndex];
                    
                    // Position and Normal element per vertexId index w/ index into new CoordLists:
                    vertexToPositions[arrIndex] = newPositionCoordsIndex;
                    vertexToNormals[arrIndex] = newNormalCoordsIndex;
                }
                
                /////////////// FIX/UPDATE TRIANGLES VERTEX INDICES TO USE THE NEW LISTS ///////:
                
                foreach (var tri in _allTriangles)
                {
                    for (var i = 0; i < 3; ++i)
                    {
                        int vertexId = tri.VertexId(i) - baseMeshIndex;
                        
                        tri.SetVertexId(i, vertexId);
                    }//next i
                }
                
                /////////         UPDATE PARTMESH COORD AND INDEX LISTS:         /////////
                //Must clear these old values first.
                partMesh.PositionList.Clear();
                foreach (var position in cCoordsList . CoordList )
                {
                    Coords3f pos = new Coords3f(position.X, position.Y, position.Z);

                    partMesh.PositionList.Add(pos);
                }
                partMesh.NormalList.Clear();
                foreach (var normal in nCoordsList . CoordList )
                {
                    Coords3f n = new Coords3f(normal.X, normal.Y, normal.Z);
                    partMesh.NormalList.Add(n);
                }
                
                /////////
                //Re-mapping of vertices to positions/normals:
                //Must clear these old values first.
                partMesh.Vertex2PositionMap.Clear();
                partMesh.Vertex2PositionMap.AddRange(vertexToPositions);
                partMesh.Vertex2NormalMap.Clear();
                partMesh.Vertex2NormalMap.AddRange(vertexToNormals);
                
                /////////         BUILD FACES HERE:         /////////
                
                Dictionary<int, TriStripFace> faceIDTable = new Dictionary<int, TriStripFace>();

                foreach (var tri in _allTriangles)
                {
                    var triFacePid = tri.FacePid();
                    // Face colors cycle through the palette by face id; a negative id gives a
                    // negative remainder and would index outside the list.
                    var colorIndex = triFacePid % colors.Count;

                    Color4f color = tri.Color();

                    if (generateFaceColors)
                    {
                        // Face id -999 is always shown red.
                        color = new Color4f( triFacePid == -999 ? Color.Red : colors[colorIndex] );
                    }
                    
                    TriStripFace triStripFace;

                    if (!faceIDTable.TryGetValue(triFacePid, out triStripFace))
                    {
                        triStripFace = new TriStripFace {Color = color, HasColorAttribute = true, FacePid = triFacePid};
                        faceIDTable.Add(triFacePid, triStripFace);
                    }

                    TriStrip stripData = new TriStrip();

                    stripData.vertexList.Add(tri.VertexId(0));
                    stripData.vertexList.Add(tri.VertexId(1));
                    stripData.vertexList.Add(tri.VertexId(2));
                    
                    triStripFace.StripData.Add(stripData);
                }

                partMesh.ClearFaces();
            
                foreach (var triStripFace in faceIDTable.Values)
                {
                    partMesh.AddFace(triStripFace);
                }
                
                // Edge curve generation runs last, after positions, maps and faces are replaced;
                // its failure is logged and the rebuilt mesh is kept.
                try{GenerateFaceEdgeCurves();}catch(Exception e){Console.WriteLine($"Exception: {e.Message}\ncall stack:\n{e.StackTrace}");}
            }
            
        }//end class Triangulation

        
    }

    internal class EdgeIndexPair
    {
        public int i0;
        public int i1;

        public EdgeIndexPair(int i0, int i1)
        {
            this.i0 = i0;
            this.i1 = i1;
        }
    }

    /// <summary>
    /// Position key that treats coordinates within the tolerance on every axis as equal.
    /// </summary>
    public struct VertexKey
    {
        private const float tolerance = 0.000002f;
        private readonly float x;
        private readonly float y;
        private readonly float z;

        public static float Tolerance()
        {
            return tolerance;
        }

        public VertexKey(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override bool Equals(object obj)
        {
            VertexKey other = (VertexKey)obj;
            return !(Math.Abs(other.x - x) > tolerance) && !(Math.Abs(other.y - y) > tolerance) && !(Math.Abs(other.z - z) > tolerance);
        }

        public override int GetHashCode()
        {
            // The hash rounds to 4 decimals, so two keys that are equal within the tolerance but
            // round differently get different hashes and may not be matched in a dictionary.
            return (int)(Math.Round(x, 4) * 500000) ^ (int)(Math.Round(y, 4) * 500000) ^ (int)(Math.Round(z, 4) * 500000);
        }
    }

    internal class VertexIndexMap
    {
        private readonly Dictionary<VertexKey, int> vertexIndexMap = new Dictionary<VertexKey, int>();

        /// <summary>
        /// Returns the index first stored for a matching position, so vertices that coincide in
        /// space collapse onto one index.
        /// </summary>
        public int GetIndex(float x, float y, float z, int indexForNewVertexToAddToDictionary)
        {
            var vertexKey = new VertexKey(x, y, z);
            if (!vertexIndexMap.TryGetValue(vertexKey, out int indexForExistingVertex))
            {
                // vertex not found in map, need to add it.
                vertexIndexMap.Add(vertexKey, indexForNewVertexToAddToDictionary);

                return indexForNewVertexToAddToDictionary;
            }
            else
            {
                // vertex already found in map, can return
                // existing index for this vertex.
                return indexForExistingVertex;
            }
        }
    }

    /// <summary>
    /// Undirected adjacency between merged vertex indices; each pair is stored under both of its
    /// end indices.
    /// </summary>
    internal class IndexConnections
    {
        private readonly Dictionary<int, List<EdgeIndexPair>> indexConnectionMap = new Dictionary<int, List<EdgeIndexPair>>();

        public void AddConnection(int index, EdgeIndexPair edgeIndexPair)
        {
            if (!indexConnectionMap.TryGetValue(index, out List<EdgeIndexPair> edgeIndexPairList))
            {
                // index not found in map, need to add it.
                edgeIndexPairList = new List<EdgeIndexPair>();
                indexConnectionMap.Add(index, edgeIndexPairList);
            }

            // check if it already exists in the list.
            bool foundEdgeIndexPair = false;
            foreach (EdgeIndexPair edgeIndexPair2 in edgeIndexPairList)
            {
                // A pair counts as a duplicate in either direction.
                if ((edgeIndexPair2.i0 == edgeIndexPair.i0 && edgeIndexPair2.i1 == edgeIndexPair.i1)
                    || (edgeIndexPair2.i0 == edgeIndexPair.i1 && edgeIndexPair2.i1 == edgeIndexPair.i0))
                {
                    // edge index pair already exists  in the list, so just mark as found.
                    foundEdgeIndexPair = true;
                    break;
                }
            }
            if (!foundEdgeIndexPair)
            {
                // edge index pair not found in list, so add it.
                edgeIndexPairList.Add(edgeIndexPair);
            }
        }

        /// <summary>
        /// returns the first remaining EdgeIndexPair and removes it from the map.
        /// </summary>
        /// <returns></returns>
        public EdgeIndexPair GetStartConnection()
        {
            if (indexConnectionMap.Count > 0)
            {
                var firstKeyPair = indexConnectionMap.First();
                List<EdgeIndexPair> edgeIndexPairList = firstKeyPair.Value;
                foreach (EdgeIndexPair edgeIndexPair in edgeIndexPairList)
                {
                    // remove the item from the map before returning it
                    RemoveConnection(edgeIndexPair);
                    return edgeIndexPair;
                }
            }
            return null;
        }

        /// <summary>
        /// This function takes a vertex index and returns (and removes) a connection from that index
        /// that does not touch excludeFaceIndexPairWithIndex, oriented to start at the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="excludeFaceIndexPairWithIndex"></param>
        /// <returns></returns>
        public EdgeIndexPair GetConnection(int index, int excludeFaceIndexPairWithIndex)
        {
            //if there are any indexConnections in this class
            if (indexConnectionMap.Count > 0)
            {//if there are existing connections.....
                //if the map has a list of connections for the current index
                if (indexConnectionMap.TryGetValue(index, out List<EdgeIndexPair> edgeIndexPairList))
                {
                    //iterate through all of the list of EdgeIndexPairs,
                    foreach (EdgeIndexPair edgeIndexPair in edgeIndexPairList)
                    {
                        //skip the connection that contains the excluded index
                        if (edgeIndexPair.i0 != excludeFaceIndexPairWithIndex &&
                            edgeIndexPair.i1 != excludeFaceIndexPairWithIndex)
                        {
                            RemoveConnection(edgeIndexPair);

                            // The returned pair is oriented to start at index so the caller can
                            // keep walking from its second end.
                            return new EdgeIndexPair(index, edgeIndexPair.i0 == index ? edgeIndexPair.i1 : edgeIndexPair.i0);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The same pair object sits in both end lists; an entry is removed only when it matches in
        /// the stored direction, and an emptied list drops its key.
        /// </summary>
        private void RemoveConnection(EdgeIndexPair edgeIndexPair)
        {
            int i0 = edgeIndexPair.i0;
            int i1 = edgeIndexPair.i1;

            List<EdgeIndexPair> edgeIndexPairList0 = indexConnectionMap[i0];
            List<EdgeIndexPair> edgeIndexPairList1 = indexConnectionMap[i1];

            foreach (EdgeIndexPair edgeIndexPair2 in edgeIndexPairList0)
            {
                if (edgeIndexPair2.i0 == i0 && edgeIndexPair2.i1 == i1)
                {
                    edgeIndexPairList0.Remove(edgeIndexPair2);
                    if (edgeIndexPairList0.Count == 0)
                    {
                        indexConnectionMap.Remove(i0);
                    }
                    break;
                }
            }
            foreach (EdgeIndexPair edgeIndexPair2 in edgeIndexPairList1)
            {
                if (edgeIndexPair2.i0 == i0 && edgeIndexPair2.i1 == i1)
                {
                    edgeIndexPairList1.Remove(edgeIndexPair2);
                    if (edgeIndexPairList1.Count == 0)
                    {
                        indexConnectionMap.Remove(i1);
                    }
                    break;
                }
            }
        }
    }

    public class PartMeshEdges
    {
        private ListMapping<int, int> faceEdgeIndexToFaceIdDictionary;

        private OneToManyMapping<int, int> edgeIndexToFaceIdDictionary;

        private List<int> allConnectedEdgeLines = new List<int>();

        private VertexIndexMap vertexIndexMap = new VertexIndexMap();

        private IndexConnections indexConnections = new IndexConnections();

        public PartMeshEdges(List<int> faceEdgesIndicesList, List<int> vertexToPositions, List<Coords3f> positions, ListMapping<int, int> faceEdgeIndexToFaceIdDictionary = null)
        {
            if (faceEdgeIndexToFaceIdDictionary != null)
            {
                this.faceEdgeIndexToFaceIdDictionary = faceEdgeIndexToFaceIdDictionary;
                edgeIndexToFaceIdDictionary = new OneToManyMapping<int, int>();
            }

            AddConnections(faceEdgesIndicesList, vertexToPositions, positions);
            ConnectIndices();
        }

        private void AddConnections(List<int> faceEdgesIndicesList, List<int> vertexToPositions, List<Coords3f> positions)
        {
            int count = faceEdgesIndicesList.Count;

            // the list holds pairs of face edge indices.
            for (int i = 0; i < count; i += 2)
            {
                var faceEdgeIndex0 = faceEdgesIndicesList[i];
                var faceEdgeIndex1 = faceEdgesIndicesList[i + 1];

                // grab the position that the faceEdgeIndices reference
                // from the position map.
                var pos0 = positions[vertexToPositions[faceEdgeIndex0]];
                var pos1 = positions[vertexToPositions[faceEdgeIndex1]];

                int currentIndex0 = vertexIndexMap.GetIndex(pos0.x, pos0.y, pos0.z, faceEdgeIndex0);
                int currentIndex1 = vertexIndexMap.GetIndex(pos1.x, pos1.y, pos1.z, faceEdgeIndex1);

                // Edges whose two ends merge into one position are degenerate and are skipped.
                if (currentIndex0 != currentIndex1)
                {
                    EdgeIndexPair edgeIndexPair = new EdgeIndexPair(currentIndex0, currentIndex1);
                    indexConnections.AddConnection(currentIndex0, edgeIndexPair);
                    indexConnections.AddConnection(currentIndex1, edgeIndexPair);

                    if (faceEdgeIndexToFaceIdDictionary != null)
                    {
                        edgeIndexToFaceIdDictionary.Add(currentIndex0, faceEdgeIndexToFaceIdDictionary[faceEdgeIndex0]);
                        edgeIndexToFaceIdDictionary.Add(currentIndex1, faceEdgeIndexToFaceIdDictionary[faceEdgeIndex1]);
                    }
                }
            }
        }

        private void ConnectIndices()
        {
            while (ConnectSegment())
            {
                // while there are segments to connect.
            }
        }

        /// <summary>
        /// Follows one chain from an arbitrary seed until no continuation remains, appending each
        /// segment as an index pair; the seed's other direction is not walked, so one open chain
        /// can come out as several pieces.
        /// </summary>
        private bool ConnectSegment()
        {
            EdgeIndexPair seed = indexConnections.GetStartConnection();
            if (seed != null)
            {
                int index = seed.i0;
                int index1 = seed.i1;

                while (true)
                {
                    // collect the 2 edge connections.
                    allConnectedEdgeLines.Add(index);
                    allConnectedEdgeLines.Add(index1);
                    // find next edgeConnection
                    EdgeIndexPair connection = indexConnections.GetConnection(index1, index);
                    if (connection == null)
                    {
                        // the edge connection does not link with another connection on the other end.
                        return true;
                    }
                    index = connection.i0;
                    index1 = connection.i1;
                }
            }
            return false;
        }

        /// <summary>
        /// This method returns the list of all the edges found by the algorithms above.
        /// </summary>
        /// <returns></returns>
        public List<int> GetConnectedFaceEdgeIndices()
        {
            return allConnectedEdgeLines;
        }

        public OneToManyMapping<int, int> GetEdgeIndexToFaceIdDictionary()
        {
            return edgeIndexToFaceIdDictionary;
        }
    }

    public static class PolygonIntersection
    {
        static float Epsilon = 0.00001f;

        public static Coords3f PolygonNormal(Coords3f inA, Coords3f inB, Coords3f inC)
        {
            Coords3f edge0 = Vector3f.Minus(inB, inA);
            Coords3f edge1 = Vector3f.Minus(inC, inA);

            return Vector3f.Cross(edge0, edge1);
        }

        public static bool IntersectRayWithPolygon(Coords3f inRay1, Coords3f inRay2, Coords3f inA, Coords3f inB, Coords3f inC, ref Coords3f outIntersection)
        {
            Coords3f edge0 = Vector3f.Minus(inB, inA);
            Coords3f edge1 = Vector3f.Minus(inC, inA);
            Coords3f normal = Vector3f.Cross(edge0, edge1);

            Coords3f localPos0 = Vector3f.Minus(inRay1, inA);
            Coords3f localPos1 = Vector3f.Minus(inRay2, inA);

            Coords3f pos0 = new Coords3f(
                Vector3f.Dot(edge0, localPos0),
                Vector3f.Dot(edge1, localPos0),
                Vector3f.Dot(normal, localPos0));

            Coords3f pos1 = new Coords3f(
                Vector3f.Dot(edge0, localPos1),
                Vector3f.Dot(edge1, localPos1),
                Vector3f.Dot(normal, localPos1));

            // Both ray points are at the same height relative to the triangle plane, so the
            // segment is treated as parallel.
            if (Math.Abs(pos0.z - pos1.z) < Epsilon)
            {
                return false; // parallel
            }

            // Parameter along the segment from inRay1 in the plane-height coordinate; the
            // intersection is written as inRay1 minus that fraction of the segment, hence the sign
            // of k decides the result.
            float k = pos0.z / (pos1.z - pos0.z);

            outIntersection.x = inRay1.x + (inRay1.x - inRay2.x) * k;
            outIntersection.y = inRay1.y + (inRay1.y - inRay2.y) * k;
            outIntersection.z = inRay1.z + (inRay1.z - inRay2.z) * k;

            if (k > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Point-in-triangle test: the point must lie on the same side of all three edge planes; a
        /// point within Epsilon of an edge counts for neither side.
        /// </summary>
        public static bool IsPointInsidePolygon(Coords3f inA, Coords3f inB, Coords3f inC, Coords3f inPoint)
        {
            int insideCount = 0;
            int outsideCount = 0;

            Coords3f[] coordinates3F = new Coords3f[] { inA, inB, inC };
            Coords3f polyNormal = PolygonNormal(inA, inB, inC);

            uint j = 2; // The last vertex is the 'previous' one to the first
            for (uint i = 0; i < 3; ++i)
            {
                Coords3f vc = coordinates3F[j];
                Coords3f vp = Vector3f.Cross((Vector3f.Minus(coordinates3F[i], vc)), polyNormal);
                float dist = Vector3f.Dot(inPoint, vp) - Vector3f.Dot(vc, vp);
                if (dist > Epsilon)
                {
                    insideCount += 1;
                }
                else if (dist < -Epsilon)
                {
                    outsideCount += 1;
                }
                j = i;  // j is previous vertex to i
                if ((insideCount > 0) && (outsideCount > 0))
                {
                    return false;
                }
            }
            if (((insideCount > 0) && (outsideCount == 0)) || ((outsideCount > 0) && (insideCount == 0)))
            {
                return true;
            }
            return false;
        }
    }

    [Serializable]
    public class TriStripFace
    {
        public TriStripFace()
        {
            Color = Selmevex.Core.Framework.Utility.Math.Color4f.DefaultColor;
            StripData = new List<TriStrip>();
        }

        public TriStripFace(Color4f color)
        {
            Color = color;
            StripData = new List<TriStrip>();
        }

        public int FacePid { get; set; }
        public List<TriStrip> StripData { get; }
        public bool HasColorAttribute { get; set; }

        public Color4f Color { get; set; }

        public TriStripFace Copy()
        {
            TriStripFace newMeshFace = new TriStripFace(Color);
            newMeshFace.FacePid = FacePid;
            newMeshFace.HasColorAttribute = HasColorAttribute;
            foreach (var tri in StripData)
            {
                newMeshFace.StripData.Add(tri.Copy());
            }
            return newMeshFace;
        }

        public TriStripFace CopyWithFlippedNormals()
        {
            TriStripFace newMeshFace = new TriStripFace(Color);
            newMeshFace.FacePid = FacePid;
            newMeshFace.HasColorAttribute = HasColorAttribute;
            foreach (var tri in StripData)
            {
                newMeshFace.StripData.Add(tri.CopyWithFlippedNormals());
            }
            return newMeshFace;
        }

        public bool IsAdjacentTo(TriStripFace triStripFace, PartMesh mesh)
        {
            var otherVertexMap = new Dictionary<ImmutableCoords<float>, ImmutableCoords<float>>(100);

            foreach (TriStrip triStrip in triStripFace.StripData)
            {
                foreach (int meshIndex in triStrip.vertexList)
                {
                    // Positions are rounded to 6 decimals so coincident vertices stored with tiny
                    // float differences still match.
                    ImmutableCoords<float> p1 = GetRoundedCoordsFromMesh(mesh, meshIndex);

                    otherVertexMap[p1] = p1;
                }
            }

            return StripData.Any(triStrip => triStrip.vertexList.Any(meshIndex =>
            {
                ImmutableCoords<float> p1 = GetRoundedCoordsFromMesh(mesh, meshIndex);
                
                return otherVertexMap.ContainsKey(p1);

            }));
        }

        static private ImmutableCoords<float> GetRoundedCoordsFromMesh(PartMesh mesh, int meshIndex)
        {
            int meshPosIndex = mesh.Vertex2PositionMap[meshIndex];
            Coords3f meshPos = mesh.PositionList[meshPosIndex];

            var p1 = new ImmutableCoords<float>((float)Math.Round(meshPos.x, 6),
                (float)Math.Round(meshPos.y, 6),
                (float)Math.Round(meshPos.z, 6));

            return p1;
        }

        public void ReadXml(XmlReader inXmlReader)
        {
            int stripIndex = 0;
            // Only consecutive attributes strip0, strip1, ... are read; any other attribute is
            // skipped, and a gap in the numbering stops further strips from being read.
            if (inXmlReader.MoveToAttribute("strip0"))
            {
                do
                {
                    if (inXmlReader.Name == "strip" + stripIndex.ToString())
                    {
                        int[] intValues = (int[])inXmlReader.ReadContentAs(typeof(int[]), null);
                        TriStrip triStrip = new TriStrip();
                        triStrip.vertexList.AddRange(intValues);
                        StripData.Add(triStrip);
                        stripIndex++;
                    }
                } while (inXmlReader.MoveToNextAttribute());
            }
        }

        public void WriteXml(XmlWriter inXmlWriter)
        {
            for (int i = 0; i < StripData.Count; ++i)
            {
                string str = "strip" + i.ToString();
                inXmlWriter.WriteStartAttribute(str);

                foreach (var index in StripData[i].vertexList)
                {
                    inXmlWriter.WriteValue(index);
                    inXmlWriter.WriteWhitespace(" ");
                }

                inXmlWriter.WriteEndAttribute();
            }
        }

        /// <summary>
        /// Format: indices separated by single spaces, strips separated by '|'; two spaces in a row
        /// give an empty substring and Int32.Parse throws.
        /// </summary>
        public void SetXmlValue(string value)
        {
            //value contains strips of coordinates separated by '|'
            if (value == "")
            {
                return;
            }
            int start = 0;
            List<int> indexList = new List<int>();
            TriStrip triStrip;
            int index;
            int valueLength = value.Length;
            for (int i = 0; i < valueLength; ++i)
            {
                // A space directly before '|' or at the end would also leave an empty substring to
                // parse, so WriteXmlElementValue writes no trailing space.
                if (value[i] == ' ')
                {
                    index = Int32.Parse(value.Substring(start, i - start), System.Globalization.CultureInfo.InvariantCulture);
                    indexList.Add(index);
                    start = i + 1;
                    continue;
                }
                if (value[i] == '|')
                {
                    index = Int32.Parse(value.Substring(start, i - start), System.Globalization.CultureInfo.InvariantCulture);
                    indexList.Add(index);
                    triStrip = new TriStrip(indexList);
                    StripData.Add(triStrip);
                    indexList = new List<int>();
                    start = i + 1;
                    continue;
                }
            }
            if (start < valueLength)
            {
                // There is one element left.
                index = Int32.Parse(value.Substring(start, valueLength - start), System.Globalization.CultureInfo.InvariantCulture);
                indexList.Add(index);
                triStrip = new TriStrip(indexList);
                StripData.Add(triStrip);
            }
        }

        public void WriteXmlElementValue(XmlWriter writer)
        {
            var stripCount = StripData.Count;
            var stripDataList = StripData;
            for (int stripIndex = 0; stripIndex < stripCount; ++stripIndex)
            {
                var vertexList = stripDataList[stripIndex].vertexList;
                var vertexCount = vertexList.Count;
                for (int vertexIndex = 0; vertexIndex < vertexCount; ++vertexIndex)
                {
                    var vertex = vertexList[vertexIndex];
                    writer.WriteString(vertex.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (vertexIndex < (vertexCount - 1))
                    {
                        writer.WriteString(" ");
                    }
                }
                if (stripIndex < (stripCount - 1))
                {
                    // Not last strip
                    writer.WriteString("|");
                }
            }
        }
    }
}
