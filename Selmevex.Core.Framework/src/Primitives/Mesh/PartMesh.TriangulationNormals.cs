/*
 * Splits the vertices of a triangle mesh so that each position gets one vertex per face and per
 * run of adjoining triangles around it, each vertex with its own averaged normal. It then rebuilds
 * the position list, the normal list and the vertex maps from scratch with zero-based indices. The
 * main method reads _allTriangles and the mesh's PositionList, NormalList, Vertex2PositionMap and
 * Vertex2NormalMap. While it works it appends new vertices after the old ones, then drops the old
 * entries by shifting every vertex id down by the old vertex count.
 * TriangleCallsCorrespondingVertex ties triangle corners to position indices throughout that pass.
 * The remaining methods check or tidy the triangulation: closedness and boundary checks over
 * _shells, duplicate detection between edge curves, and reduction of straight edge curves to their
 * end points.
 */
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.UI;

namespace Selmevex.Core.Framework.Primitives.Mesh {
    public partial class PartMesh
    {
        public partial class Triangulation 
        {
            /// <summary>
            /// Rebuilds the position and normal lists: vertices at a shared position are split per face and per face-breaking angle,
            /// each group getting its own averaged normal, and the triangles are remapped to the new vertices.
            /// </summary>
            /// <param name="faceBreakingAngleInDegrees"></param>
            public void CompressPositions_ComputeNormals_And_RemapTriangleVertices(float faceBreakingAngleInDegrees)
            {
                // Index every triangle by the original position index of each of its corners, so
                // the split pass can find all triangles meeting at a position. This must happen
                // before any corner is remapped, because remapping changes which position a corner
                // resolves to.
                _trianglesAtPositionIndex.Clear();

                foreach (Triangle triangle in _allTriangles)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        int vertexId = triangle.VertexId(i);
                        // The range checks in this loop only write to the console; they report
                        // vertex ids, position indices or normal indices that fall outside the
                        // current maps and lists.
                        if((vertexId < 0) || (vertexId >= partMesh.Vertex2PositionMap.Count))
                        {
                            Console.WriteLine($"{triangle}" + " has a bad vertexId " + vertexId + " on corner " + i);
                        }
                        // A corner reaches its position through two lookups: its vertex id indexes
                        // Vertex2PositionMap, and that entry indexes PositionList. Normals are
                        // reached the same way through Vertex2NormalMap.
                        int positionIndex = partMesh.Vertex2PositionMap[vertexId];
                        if ((positionIndex < 0) || (positionIndex > partMesh.PositionList.Count))
                        {
                            Console.WriteLine($"{triangle}" + " has a bad positionIndex at corner "+ i+": " + positionIndex + " vs " + partMesh.PositionList.Count);
                        }
                        int normalIndex = partMesh.Vertex2NormalMap[vertexId];
                        if ((normalIndex < 0) || (normalIndex > partMesh.NormalList.Count))
                        {
                            Console.WriteLine($"{triangle}" + " has a bad normalIndex at corner " + i + ": " + normalIndex + " vs " + partMesh.NormalList.Count);
                        }
                        HashSet<Triangle> trianglesAtThisPositionIndex;
                        // A triangle touching one position at more than one corner is stored once,
                        // since each bucket is a hash set.
                        if (!_trianglesAtPositionIndex.TryGetValue(positionIndex, out trianglesAtThisPositionIndex))
                        {
                            trianglesAtThisPositionIndex = new HashSet<Triangle>();
                            _trianglesAtPositionIndex.Add(positionIndex, trianglesAtThisPositionIndex);
                        }
                        trianglesAtThisPositionIndex.Add(triangle);
                    }
                }

                // The threshold is handed to normalsAreInTheSameFace as a cosine; for example 30
                // degrees gives about 0.866 and 90 degrees gives 0.
                double cosFaceBreakingAngle = Math.Cos(Math.PI * faceBreakingAngleInDegrees / 180d);

                // These counts are captured before anything is appended. New entries go after them
                // during the pass, so any old index lies below its count, and the final remap
                // subtracts vertexToPositionMapCount to make the new vertex ids start at zero.
                int positionListCount = partMesh.PositionList.Count;
                int normalListCount = partMesh.NormalList.Count;
                int vertexToPositionMapCount = partMesh.Vertex2PositionMap.Count;

                // These hold the coordinates that survive the rebuild. AddCoord returns the index
                // a coordinate has in its list, and that index becomes its final index in
                // PositionList or NormalList once the old lists are cleared.
                var additionalPositionCoordList = new CompressedCoordList();
                var additionalNormalCoordList = new CompressedCoordList();

                // These become the final Vertex2PositionMap and Vertex2NormalMap and hold indices
                // into the two lists above. Every step below that appends a vertex to
                // partMesh.Vertex2PositionMap also appends one entry to each of them, so vertex id
                // vertexToPositionMapCount + k in the extended map corresponds to entry k here.
                var vertexToPositionMapAdditions = new List<int>();
                var vertexToNormalMapAdditions = new List<int>();
               
                // Positions are visited in index order. A position that no triangle touches is
                // skipped and its coordinate is not added here, so it is absent from the rebuilt
                // PositionList unless an edge curve refers to it.
                for (int positionIndex = 0; positionIndex < positionListCount; positionIndex++)
                {
                    HashSet<Triangle> allTrianglesAtPositionIndex = TrianglesAtPositionIndex(positionIndex);
                    if (TrianglesAtPositionIndex(positionIndex).Count == 0)
                        continue;
                 
                    Coords3f originalPositionCoord = partMesh.PositionList[positionIndex];

                    // Every vertex created for this position shares this one position entry; the
                    // split vertices differ only in their normal.
                    int newPositionIndex = additionalPositionCoordList.AddCoord(originalPositionCoord);

                    // The working copy is emptied as triangles are handled, which leaves
                    // allTrianglesAtPositionIndex complete for the repair pass after the loop.
                    var trianglesLeftToCheck = new HashSet<Triangle>(allTrianglesAtPositionIndex);

                    //partitioned!
                    var trianglesByFaceId = new Dictionary<int, HashSet<Triangle>>();
                    // Group the triangles at this position by FacePid. The walk below joins a
                    // triangle only to triangles of the same group, so a position on a face
                    // boundary gets separate vertices for each face.
                    foreach (Triangle triangle in trianglesLeftToCheck)
                    {
                        int faceId = triangle.FacePid();
                        if (!trianglesByFaceId.TryGetValue(faceId, out HashSet<Triangle> trianglesWithTheFaceID))
                        {
                            trianglesWithTheFaceID = new HashSet<Triangle>();
                            trianglesByFaceId.Add(faceId, trianglesWithTheFaceID);
                        }
                        trianglesWithTheFaceID.Add(triangle); 
                    }

                    // Each pass takes the face of whichever triangle the set enumerates first and
                    // empties that face's group. Both sets lose the same triangles, so this loop
                    // ends once every group is empty.
                    while (trianglesLeftToCheck.Count > 0 )
                    {//iterate querying Highest Area Triangle
                        int faceId = trianglesLeftToCheck.First().FacePid();
                        HashSet<Triangle> trianglesWithThisFaceId = trianglesByFaceId[faceId];
                      
                        while (trianglesWithThisFaceId.Count > 0)//iterate querying Highest Area Triangle
                        { 
                            // Seed the run with the largest-area triangle left in this face group;
                            // because the comparison is strict, the first one enumerated wins a
                            // tie. A triangle's normal vector is taken as its NormalPoint minus
                            // the center of its bounding sphere.
                            double highestArea = trianglesWithThisFaceId.First().Area();
                            Triangle triangleUsed = trianglesWithThisFaceId.First();
                            Coords3f normalPointDisplacement = Vector3f.Minus(triangleUsed.NormalPoint(), triangleUsed.BoundingSphere().Center());
                            foreach (var tri in trianglesWithThisFaceId)
                            {
                                double areaOfTriangle = tri.Area();
                                if (highestArea < areaOfTriangle)
                                {
                                    highestArea = areaOfTriangle;
                                    triangleUsed = tri;
                                    normalPointDisplacement = Vector3f.Minus(triangleUsed.NormalPoint(), triangleUsed.BoundingSphere().Center());
                                }
                            }

                            // The chosen triangle is kept in the _triangleBeingAdded field, and
                            // TriangleIsValid is asked about that field's value.
                            _triangleBeingAdded = triangleUsed;

                            // An invalid seed is only dropped from the working sets. Its corner
                            // still points at the old vertex, so the repair pass after the loop
                            // finds no remapped corner for it and gives it a vertex there.
                            if (!TriangleIsValid(_triangleBeingAdded))
                            {//clear out the bad trianles from our work set attempting to determine what new normal and position index we can use for shared vertices.
                                trianglesWithThisFaceId.Remove(_triangleBeingAdded);
                                trianglesLeftToCheck.Remove(_triangleBeingAdded);
                                continue;
                            }
                            
                            // These are the triangles that will share the vertex built in this
                            // block; each of them has its corner at this position moved to that
                            // vertex.
                            var foundTriangles = new HashSet<Triangle>();
                            Triangle currentTri = triangleUsed;
                            Coords3f currentPoint = normalPointDisplacement;
                            // Corner 0 to 2 of the seed that lies at this position, found by
                            // comparing Vertex2PositionMap entries rather than vertex ids.
                            int cornerOfCurrentTriangleWithPositionIndex = TriangleCallsCorrespondingVertex(currentTri, positionIndex);

                            //we're going to walk the most direct route (if we take intersecting corners we will get better blended normals for congruent surfaces divided up into triangles vertices will have more consistent normals).
                            {
                                foundTriangles.Add(currentTri);
                                Coords3f sumOfDisplacementNormals = currentPoint;

                                // Edge e joins corners (e+1)%3 and (e+2)%3, as CheckTriangulation
                                // reads them. Edge (c+2)%3 therefore joins corner c to corner
                                // (c+1)%3, so its neighbor also touches this position, and
                                // stepping across it repeatedly walks around the vertex in one
                                // direction.
                                Triangle tri = currentTri.NeighborAcrossEdge((cornerOfCurrentTriangleWithPositionIndex + 2) % 3);//WE WANT TO TRAVERSE THE SHARP EDGE TRIANGLES FIRST, IT GIVES US NICE SHARP FACED MESHES
                                // normalAveragePoint holds the candidate neighbor's normal vector.
                                // It keeps its earlier value when there is no neighbor, and the
                                // null test in the loop condition then ends the walk.
                                Coords3f normalAveragePoint = currentPoint;
                                if (tri != null)
                                {//compute this to see if we can continue traversing the mesh
                                    normalAveragePoint = Vector3f.Minus(tri.NormalPoint(), tri.BoundingSphere().Center());
                                }

                                // The walk stops at a mesh boundary, at a triangle of another face
                                // or one no longer in this face's working group, on returning to a
                                // triangle already found, or when normalsAreInTheSameFace rejects
                                // the pair. Each step compares the next triangle with the current
                                // one, not with the seed.
                                while ((tri != null && trianglesWithThisFaceId.Contains(tri) && tri.FacePid() == faceId && !foundTriangles.Contains(tri) && normalsAreInTheSameFace(currentPoint, normalAveragePoint, cosFaceBreakingAngle)))
                                {
                                    // The normals are summed as they come and normalized only
                                    // once, after both walk directions have finished.
                                    sumOfDisplacementNormals.x += normalAveragePoint.x;
                                    sumOfDisplacementNormals.y += normalAveragePoint.y;
                                    sumOfDisplacementNormals.z += normalAveragePoint.z;

                                    foundTriangles.Add(tri);

                                    currentTri = tri;

                                    currentPoint = normalAveragePoint;

                                    // Recompute the corner at this position for the triangle just
                                    // entered, since its corner numbering is independent of the
                                    // previous triangle's.
                                    cornerOfCurrentTriangleWithPositionIndex = TriangleCallsCorrespondingVertex(currentTri, positionIndex);

                                    tri = currentTri.NeighborAcrossEdge((cornerOfCurrentTriangleWithPositionIndex + 2) % 3);
                                    if (tri != null)
                                    {
                                        normalAveragePoint = Vector3f.Minus(tri.NormalPoint(), tri.BoundingSphere().Center());
                                    }
                                }

                                // If the first walk stopped on a triangle it had already found, it
                                // has come back round to the seed and the whole fan is covered.
                                // Otherwise, including a null neighbor, which a HashSet reports as
                                // absent, walk the other way from the seed across edge (c+1)%3,
                                // the other edge meeting corner c.
                                if (!foundTriangles.Contains(tri))
                                {
                                    //this way we'll actually have discontinuities in surface normals, which works too.
                                    currentTri = triangleUsed;
                                    // Restart from the seed's own normal, so the first angle test
                                    // on this side compares against the seed rather than the
                                    // triangle where the first walk ended.
                                    currentPoint = Vector3f.Minus(currentTri.NormalPoint(), currentTri.BoundingSphere().Center());

                                    cornerOfCurrentTriangleWithPositionIndex = TriangleCallsCorrespondingVertex(currentTri, positionIndex);
                                    tri = currentTri.NeighborAcrossEdge((cornerOfCurrentTriangleWithPositionIndex +1) % 3);
                                    if (tri != null)
                                    {//compute this to see if we can continue traversing the mesh
                                        normalAveragePoint = Vector3f.Minus(tri.NormalPoint(), tri.BoundingSphere().Center());
                                    }

                                    // The stop rules match the first walk. Triangles found by the
                                    // first walk are refused here, so the two runs never overlap.
                                    while ((tri != null && trianglesWithThisFaceId.Contains(tri) && tri.FacePid() == faceId && !foundTriangles.Contains(tri) && normalsAreInTheSameFace(currentPoint, normalAveragePoint, cosFaceBreakingAngle)))
                                    {
                                        sumOfDisplacementNormals.x += normalAveragePoint.x;
                                        sumOfDisplacementNormals.y += normalAveragePoint.y;
                                        sumOfDisplacementNormals.z += normalAveragePoint.z;

                                        foundTriangles.Add(tri);

                                        currentTri = tri;

                                        currentPoint = normalAveragePoint;

                                        cornerOfCurrentTriangleWithPositionIndex = TriangleCallsCorrespondingVertex(currentTri, positionIndex);

                                        tri = currentTri.NeighborAcrossEdge((cornerOfCurrentTriangleWithPositionIndex + 1) % 3);
                                        if (tri != null)
                                        {
                                            normalAveragePoint = Vector3f.Minus(tri.NormalPoint(), tri.BoundingSphere().Center());
                                        }
                                    }
                                }
                                // Scale the summed vector to unit length. For example, a seed
                                // normal (0,0,1) joined by a neighbor (0,1,0) sums to (0,1,1), of
                                // length about 1.414, and becomes about (0,0.707,0.707).
                                Vector3f.ScaleInPlace(ref sumOfDisplacementNormals, 1f/Vector3f.Length(sumOfDisplacementNormals));
                                int normalListAddition = additionalNormalCoordList.AddCoord(sumOfDisplacementNormals);
        
                                // While the old lists are still in place, new entries sit past
                                // them, so each temporary index is the old count plus the index in
                                // the additional list. With 100 old positions and newPositionIndex
                                // 7, the temporary position index is 107.
                                int newMeshOriginalPositionIndex = positionListCount + newPositionIndex;
                                int newMeshOriginalNormalIndex = normalListCount + normalListAddition;

                                // Despite its name, this is the new vertex id: the index the
                                // vertex gets in the extended Vertex2PositionMap. Both maps grow
                                // together, so the same id indexes each.
                                int newMeshPositionIndex = partMesh.Vertex2PositionMap.Count;
                                partMesh.Vertex2PositionMap.Add(newMeshOriginalPositionIndex);
                                partMesh.Vertex2NormalMap.Add(newMeshOriginalNormalIndex);

                                // The coordinate is appended only when its temporary index is past
                                // the end of the list, so that index refers to it in PositionList.
                                // With 100 old positions, the first new one at 100 is appended; a
                                // later split vertex at the same position gets 100 again and
                                // appends nothing. NormalList is extended the same way.
                                if (newMeshOriginalPositionIndex >= partMesh.PositionList.Count)
                                {
                                    partMesh.PositionList.Add(originalPositionCoord);
                                }

                                if (newMeshOriginalNormalIndex >= partMesh.NormalList.Count)
                                {
                                    partMesh.NormalList.Add(sumOfDisplacementNormals);
                                }

                                // The final maps store the un-offset indices, which are the ones
                                // valid after the old lists are cleared.
                                vertexToPositionMapAdditions.Add(newPositionIndex);
                                vertexToNormalMapAdditions.Add(normalListAddition);
             
                                foreach (Triangle triangle in foundTriangles)
                                {
                                    // Each found triangle's corner at this position is pointed at
                                    // the new vertex. Corners are matched through
                                    // Vertex2PositionMap, so a corner already moved to a new
                                    // vertex for this position has to be matched through its
                                    // temporary index instead.
                                    int vertexIndexOffset = TriangleCallsCorrespondingVertex(triangle, positionIndex);
                                    if (vertexIndexOffset < 0)
                                    {
                                        vertexIndexOffset = TriangleCallsCorrespondingVertex(triangle, newMeshOriginalPositionIndex);//could possibly be already repaired
                                    }

                                    if(vertexIndexOffset >= 0)
                                    {
                                        //NOTE:  A triangle could have been connected to others by vertex index, that won't do anymore the connection is invalid, update it.
                                        triangle.SetVertexId(vertexIndexOffset, newMeshPositionIndex);
                                    }

                                    //remove them from our working list of triangles with which we determine how to create these split vertices.
                                    trianglesWithThisFaceId.Remove(triangle);
                                    // Removing the run from both sets lets the inner loop seed the
                                    // next run from whatever remains of this face.
                                    trianglesLeftToCheck.Remove(triangle);
                                }
                            }
                        }
                    }
                   
                    // Repair pass over every triangle at this position. A corner that resolves to
                    // this position's temporary index has been remapped and is only checked; a
                    // console message is written when its vertex id or map entries still fall in
                    // the old ranges. A corner still at the old position index is given a vertex
                    // further down.
                    foreach (Triangle triangle in allTrianglesAtPositionIndex)
                    {
                        int vertexIndexOffset = TriangleCallsCorrespondingVertex(triangle, newPositionIndex + positionListCount);
                        if (vertexIndexOffset >= 0)
                        {
                            int vertexIndex = triangle.VertexId(vertexIndexOffset);
                            // A remapped vertex id is at least vertexToPositionMapCount, and its
                            // map entries are at least the old list counts, so any lower value
                            // shows an entry that was not remapped.
                            if (vertexIndex < vertexToPositionMapCount)
                            {
                                //for some reason, many vertices in our final mesh were pointed to by vertices that also existed in the "unused" vertex buffer (verticesWithoutPositionIndex
                                //the more efficient of reusing the vertex data for better file size and rendering performance is NOT what we want here.  We need the rendering software to
                                //interpret individual triangles
                                Console.WriteLine(triangle.ToString() + " at corner " + vertexIndexOffset + " has VertexId " + vertexIndex + " which appears to be incorrect, vertexOffset: " + vertexToPositionMapCount); ;
                            }
                            if (partMesh.Vertex2PositionMap[vertexIndex] < positionListCount)
                            {
                                Console.WriteLine(triangle.ToString() + " at corner " + vertexIndexOffset + " has positionIndex " + partMesh.Vertex2PositionMap[vertexIndex] + " which appears to be incorrect, positionOffset: " + positionListCount); ;
                            }
                            if (partMesh.Vertex2NormalMap[vertexIndex] < normalListCount)
                            {
                                Console.WriteLine(triangle.ToString() + " at corner " + vertexIndexOffset + " has normalIndex " + partMesh.Vertex2NormalMap[vertexIndex] + " which appears to be incorrect, positionOffset: " + normalListCount); ;
                            }
                        }
                        else
                        {
                            Console.WriteLine("Failed to find corresponding corner for " + triangle);
                            // The corner still resolves to the old position index, as happens for
                            // a triangle dropped by TriangleIsValid. The first option is any
                            // triangle of the same face at this position whose corner has already
                            // been remapped; that triangle's vertex id is then shared.
                            int vertexIndexOffset1 = TriangleCallsCorrespondingVertex(triangle, positionIndex);
                            if (vertexIndexOffset1 >= 0)
                            {
                                int faceId = triangle.FacePid();
                                Triangle neighborTriangle = null;
                                int neighborVertexIndex = -1;
                                foreach (var neighborCandidate in allTrianglesAtPositionIndex)
                                {
                                    // vertexIndexOffset is reused here; after the break it holds
                                    // the neighbor's corner at this position, which is read just
                                    // below.
                                    vertexIndexOffset = TriangleCallsCorrespondingVertex(neighborCandidate, newPositionIndex + positionListCount);
                                    if ((neighborCandidate.FacePid() == faceId) && (vertexIndexOffset >= 0))
                                    {
                                        neighborTriangle = neighborCandidate;
                                        break;// found it.
                                    }
                                }
                                if (neighborTriangle != null)
                                {
                                    neighborVertexIndex = neighborTriangle.VertexId(vertexIndexOffset);
                                    triangle.SetVertexId(vertexIndexOffset1, neighborVertexIndex);
                                    Console.WriteLine("    found " + neighborTriangle + " to share vertexId with " + triangle);
                                }
                                else
                                {
                                    // Failing that, look at the neighbors across the two edges
                                    // that meet this corner. A same-face neighbor still at the old
                                    // position index means both triangles need a vertex, so one is
                                    // created and shared. A same-face neighbor already remapped
                                    // lends its vertex id, and any other same-face neighbor is
                                    // logged and passed over.
                                    bool needNewVertex = false;
                                    for (int verticesAway = 1; verticesAway < 3; verticesAway++)
                                    {
                                        //search for a neighbor that shares the vertexId at position index
                                        Triangle neighbor = triangle.NeighborAcrossEdge((vertexIndexOffset1 + verticesAway) % 3);
                                        if (neighbor != null && neighbor.FacePid() == faceId)
                                        {
                                            neighborTriangle = neighbor;

                                            vertexIndexOffset = TriangleCallsCorrespondingVertex(neighbor, positionIndex);
                                            if (vertexIndexOffset >= 0)
                                            {
                                                needNewVertex = true;
                                                break;
                                            }
                                            else
                                            {
                                                // This neighbor no longer resolves to the old
                                                // position, so check whether it resolves to this
                                                // position's temporary index, which means it has
                                                // already been remapped.
                                                vertexIndexOffset = TriangleCallsCorrespondingVertex(neighborTriangle, newPositionIndex + positionListCount);
                                                if (vertexIndexOffset < 0)
                                                {
                                                    Console.WriteLine("UNEXPECTED: Topological neighbor #" + verticesAway + ": " + neighborTriangle + " doesn't share a known vertex position index with " + triangle);
                                                    neighborTriangle = null;
                                                }
                                                else
                                                {
                                                    needNewVertex = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (neighborTriangle != null)
                                    {
                                        if (needNewVertex)
                                        {
                                            // The shared vertex gets the mean of the two
                                            // triangles' normal vectors, scaled by 0.5 rather than
                                            // normalized; for example (0,0,1) and (0,1,0) give
                                            // (0,0.5,0.5).
                                            Coords3f nej = Vector3f.Minus(neighborTriangle.NormalPoint(), neighborTriangle.BoundingSphere().Center());
                                            Coords3f triOrig = Vector3f.Minus(triangle.NormalPoint(), triangle.BoundingSphere().Center());
                                            Coords3f blend = Vector3f.Scale(Vector3f.Plus(triOrig, nej), 0.5f);

                                            int normalListAddition1 = additionalNormalCoordList.AddCoord(blend);

                                            // The new vertex uses this position's shared entry and
                                            // is appended to both extended maps and both final map
                                            // lists together, which keeps their indices aligned.
                                            int newMeshOriginalPositionIndex1 = positionListCount + newPositionIndex;
                                            int newMeshOriginalNormalIndex1 = normalListCount + normalListAddition1;

                                            int newMeshPositionIndex1 = partMesh.Vertex2PositionMap.Count;
                                            partMesh.Vertex2PositionMap.Add(newMeshOriginalPositionIndex1);
                                            partMesh.Vertex2NormalMap.Add(newMeshOriginalNormalIndex1);

                                            // Both corners now point at the same new vertex;
                                            // vertexIndexOffset still holds the neighbor's corner
                                            // found at this position.
                                            neighborTriangle.SetVertexId(vertexIndexOffset, newMeshPositionIndex1);
                                            triangle.SetVertexId(vertexIndexOffset1, newMeshPositionIndex1);

                                            vertexToPositionMapAdditions.Add(newPositionIndex);
                                            vertexToNormalMapAdditions.Add(normalListAddition1);
                                            Console.WriteLine("Found neighbor triangle which also needed updating, creating a new vertex to share");
                                        }
                                        else
                                        {
                                            // Sharing the neighbor's remapped vertex id keeps the
                                            // two triangles joined at this corner.
                                            neighborVertexIndex = neighborTriangle.VertexId(vertexIndexOffset);
                                            triangle.SetVertexId(vertexIndexOffset1, neighborVertexIndex);
                                            Console.WriteLine("Found NeighborTriangle which had an updated vertexId to share");
                                        }
                                    }
                                    else
                                    {
                                        // No same-face neighbor was usable, so the triangle gets a
                                        // vertex of its own that carries its own unscaled normal
                                        // vector.
                                        Coords3f triOrig = Vector3f.Minus(triangle.NormalPoint(), triangle.BoundingSphere().Center());
                               
                                        int normalListAddition1 = additionalNormalCoordList.AddCoord(triOrig);

                                        int newMeshOriginalPositionIndex1 = positionListCount + newPositionIndex;
                                        int newMeshOriginalNormalIndex1 = normalListCount + normalListAddition1;

                                        int newMeshPositionIndex1 = partMesh.Vertex2PositionMap.Count;
                                        partMesh.Vertex2PositionMap.Add(newMeshOriginalPositionIndex1);
                                        partMesh.Vertex2NormalMap.Add(newMeshOriginalNormalIndex1);

                                        triangle.SetVertexId(vertexIndexOffset1, newMeshPositionIndex1);

                                        vertexToPositionMapAdditions.Add(newPositionIndex);
                                        vertexToNormalMapAdditions.Add(normalListAddition1);
                                        Console.WriteLine("No neighbors for triangle having the same faceId, creating new vertex.");
                                    }
                                }
                            }
                        }
                    }
                }


                // Edge curves refer to positions by index, so each index is replaced by the index
                // of the same coordinate in the new position list. These coordinates are kept even
                // when no triangle touched them.
                foreach (EdgeCurve edgeCurve in partMesh.EdgeList)
                {//update this edgeCurve with the newly appended PositionIndex
                    var newPositionIndicesList = new List<int>();
                    foreach (int oldEdgePositionIndex in edgeCurve.EdgePositionIndices)
                    {
                        Coords3f edgeCoords = partMesh.PositionList[oldEdgePositionIndex];
                        int newEdgePositionIndex = additionalPositionCoordList.AddCoord(edgeCoords);
                        newPositionIndicesList.Add(newEdgePositionIndex);
                    }
                    edgeCurve.EdgePositionIndices.Clear();
                    edgeCurve.EdgePositionIndices.AddRange(newPositionIndicesList);
                }

                // Final remap of every corner: new vertex ids are shifted down by the old vertex
                // count so they index the rebuilt maps. For example, with 500 old vertices, id 512
                // becomes 12, which is entry 12 of vertexToPositionMapAdditions.
                foreach (Triangle triangle in _allTriangles)
                {
                    for(int tIndex = 0; tIndex < 3; tIndex++)
                    {
                        int vertexIndex = triangle.VertexId(tIndex);
                        // A corner that still has an old vertex id gets a fresh vertex copying its
                        // old position and normal, so no corner is left pointing into entries that
                        // are about to be cleared.
                        if (vertexIndex < vertexToPositionMapCount)
                        {
                            int oldPositionIndex = partMesh.Vertex2PositionMap[vertexIndex];
                            int oldNormalIndex = partMesh.Vertex2NormalMap[vertexIndex];

                            Coords3f triCoords = partMesh.PositionList[oldPositionIndex];
                            Coords3f tricoordNormal = partMesh.NormalList[oldNormalIndex];

                            // The copied position and normal are appended to the additional lists.
                            // The returned indices go un-offset into the final map lists and
                            // offset into the extended maps.
                            int newCoordPositionMap = additionalPositionCoordList.AddCoord(triCoords);
                            int newCoordNormalMap = additionalNormalCoordList.AddCoord(tricoordNormal);

                            int updatedPositionIndex1 = positionListCount + newCoordPositionMap;
                            int updatedNormalIndex1 = normalListCount + newCoordNormalMap;

                            int newMeshPositionIndex1 = partMesh.Vertex2PositionMap.Count;
                          
                            partMesh.Vertex2PositionMap.Add(updatedPositionIndex1);
                            partMesh.Vertex2NormalMap.Add(updatedNormalIndex1);

                            triangle.SetVertexId(tIndex, newMeshPositionIndex1);
                          
                            vertexToPositionMapAdditions.Add(newCoordPositionMap);
                            vertexToNormalMapAdditions.Add(newCoordNormalMap);

                            Console.WriteLine($"{triangle}" + " needed to correct out-of-date VertexId from " + vertexIndex  + " to " + newMeshPositionIndex1);
                            // Carry on with the new id so the shift below applies to it as it does
                            // to every other new vertex.
                            vertexIndex = newMeshPositionIndex1;
                        }

                        triangle.SetVertexId(tIndex, vertexIndex - vertexToPositionMapCount);
                    }

                  
                }

                //clear out the old position and normal lists
                partMesh.PositionList.Clear();
                partMesh.NormalList.Clear();
                partMesh.Vertex2PositionMap.Clear();
                partMesh.Vertex2NormalMap.Clear();
                //now we have to create the master position and normal lists again from scratch, in this way we can ensure a regular mesh
                foreach (ImmutablePrimitiveCoord coord in additionalPositionCoordList.CoordList)
                {
                    // The rebuilt lists hold only what was added to the additional lists, in the
                    // order it was added, which is the index order that every remapped id and edge
                    // curve index already assumes.
                    partMesh.PositionList.Add(coord);
                }
                foreach (ImmutablePrimitiveCoord coord in additionalNormalCoordList.CoordList)
                {
                    partMesh.NormalList.Add(coord);
                }
                // These lists were appended in step with every new vertex, so the shifted vertex
                // ids on the triangles index them directly.
                partMesh.Vertex2PositionMap.AddRange(vertexToPositionMapAdditions);
                partMesh.Vertex2NormalMap.AddRange(vertexToNormalMapAdditions);

                int new_vertexToPositionMapCount = partMesh.Vertex2PositionMap.Count;
                int new_vertexToNormalMapCount = partMesh.Vertex2NormalMap.Count;
                // Every append in this method adds to both maps together, so this check only
                // writes to the console if that pairing no longer holds.
                if (new_vertexToPositionMapCount != new_vertexToNormalMapCount)
                {
                    Console.WriteLine("VertexToPositionMap and VertexToNormal map have different lengths " + new_vertexToPositionMapCount + " vs " + new_vertexToNormalMapCount);
                }

                //test - assert that all positions are being represented by the _trianglesAtPositionIndex
                _trianglesAtPositionIndex.Clear();
                // Rebuild the position index against the new lists, with the same checks as at the
                // start, so later lookups by position index see the remapped mesh.
                foreach (Triangle triangle in _allTriangles)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        int vertexId = triangle.VertexId(i);
                        if ((vertexId < 0) || (vertexId >= partMesh.Vertex2PositionMap.Count))
                        {
                            Console.WriteLine($"{triangle}" + " has a bad vertexId " + vertexId + " on corner " + i);
                        }
                        int positionIndex = partMesh.Vertex2PositionMap[vertexId];
                        if ((positionIndex < 0) || (positionIndex > partMesh.PositionList.Count))
                        {
                            Console.WriteLine($"{triangle}" + " has a bad positionIndex at corner " + i + ": " + positionIndex + " vs " + partMesh.PositionList.Count);
                        }
                        int normalIndex = partMesh.Vertex2NormalMap[vertexId];
                        if ((normalIndex < 0) || (normalIndex > partMesh.NormalList.Count))
                        {
                            Console.WriteLine($"{triangle}" + " has a bad normalIndex at corner " + i + ": " + normalIndex + " vs " + partMesh.NormalList.Count);
                        }
                        HashSet<Triangle> trianglesAtThisPositionIndex;
                        if (!_trianglesAtPositionIndex.TryGetValue(positionIndex, out trianglesAtThisPositionIndex))
                        {
                            trianglesAtThisPositionIndex = new HashSet<Triangle>();
                            _trianglesAtPositionIndex.Add(positionIndex, trianglesAtThisPositionIndex);
                        }
                        trianglesAtThisPositionIndex.Add(triangle);
                    }
                }
            }

            /// <summary>
            /// Returns true only when every shell in _shells reports closed, and also when there
            /// are no shells. Because &amp;= is used, IsClosed is called on every shell even after
            /// one has failed.
            /// </summary>
            public bool TriangulationIsClosedSolid() 
            {
                bool allClosed = true;
                foreach (Shell shell in _shells) 
                {//each face region can have it's own complete shell independent of any other shell
                    allClosed &= shell.IsClosed();
                }
                return allClosed;
            }

            /// <summary>
            /// Returns the lowest corner, 0 to 2, whose vertex maps through Vertex2PositionMap to
            /// the given position index, or -1 when no corner does. The split pass relies on it to
            /// find a corner after the corner's vertex id has changed, since it compares positions
            /// rather than vertex ids.
            /// </summary>
            public int TriangleCallsCorrespondingVertex(Triangle triangle, int positionIndexToConsider)
            {
                for(int i = 0; i < 3; i++)
                {
                    int positionIndex = partMesh.Vertex2PositionMap[triangle.VertexId(i)];
                    if(positionIndex == positionIndexToConsider)
                    {
                        return i;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Passes the same two flags to every shell's own boundary-loop processing, then writes
            /// all triangles out through DebugDumpToJsonFile.
            /// </summary>
            public void FindAndProcessClosedBoundaryLoops(bool fillRemainingLoops, bool GenerateFaceColors)
            {
                foreach (Shell shell in _shells)
                {//each face region can have it's own complete shell independent of any other shell
                    shell.FindAndProcessClosedBoundaryLoops(fillRemainingLoops, GenerateFaceColors);
                }

                DebugDumpToJsonFile(_allTriangles, true);
            }

            /// <summary>
            /// The checks run only when _debugTriangulation is set; otherwise the result is true.
            /// Shell results are combined with &amp;=, and the optional edge check returns false at
            /// the first edge that has no neighbor and is not a boundary edge use of any shell.
            /// </summary>
            public bool CheckTriangulation(bool verifyTrianglesAndEdgeUses = false)
            {
                bool pass = true;

                if (_debugTriangulation)
                {
                    foreach (Shell shell in _shells)
                    {//each face region can have it's own complete shell independent of any other shell
                        pass &= shell.CheckTriangulation();
                    }

                    if (verifyTrianglesAndEdgeUses)
                    {
                        foreach (Triangle triangle in _allTriangles)
                        {
                            for (int edgeIndex = 0; edgeIndex < 3; edgeIndex++)
                            {
                                // Edge e joins the two corners other than e, from (e+1)%3 to
                                // (e+2)%3; for edge 0 that is corner 1 to corner 2, expressed here
                                // as position indices.
                                int startPositionIndex = partMesh.Vertex2PositionMap[triangle.VertexId((edgeIndex + 1) % 3)];
                                int endPositionIndex = partMesh.Vertex2PositionMap[triangle.VertexId((edgeIndex + 2) % 3)];
                                var edgeUse = new EdgeUse(startPositionIndex, endPositionIndex);
                                // An edge that has a neighbor is taken as interior and is not
                                // looked up.
                                if (triangle.NeighborAcrossEdge(edgeIndex) == null)
                                {//an edge without a neighbor has to be a known boundary edge of some shell
                                    bool foundBoundaryEdgeUse = false;
                                    foreach (Shell shell in _shells)
                                    {
                                        // The search stops at the first shell whose boundary edge
                                        // uses contain this start and end pair.
                                        foundBoundaryEdgeUse = shell.BoundaryTriangleEdgeUses().TryGetValue(edgeUse, out TriangleAndEdgeIdentifier triangleAndEdge);
                                        if (foundBoundaryEdgeUse)
                                        {
                                            break;
                                        }
                                    }
                                    if (!foundBoundaryEdgeUse)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                return pass;
            }

            /// <summary>
            /// Adds the edge curve unless a curve already in the list has the same point count, the
            /// same closedness and the same indices read in the opposite direction. isDuplicate is
            /// reset for each existing curve, so it is still true after the loop only when a break
            /// has left it so.
            /// </summary>
            private void checkForDuplicateEdgeCurveAndAddToListIfNot(EdgeCurve edgeCurve, List<EdgeCurve> edgeCurvesBetweenFaces)
            {
                bool isDuplicate = false;
                if (edgeCurvesBetweenFaces.Count > 0)
                {
                    int positionCount = edgeCurve.EdgePositionIndices.Count;
                    // A curve counts as closed when its last index repeats its first.
                    bool isClosed = edgeCurve.EdgePositionIndices[0] == edgeCurve.EdgePositionIndices[positionCount - 1];
                    foreach (EdgeCurve existingEdgeCurve in edgeCurvesBetweenFaces)
                    {
                        int existingPositionCount = existingEdgeCurve.EdgePositionIndices.Count;
                        bool existingIsClosed = existingEdgeCurve.EdgePositionIndices[0] == existingEdgeCurve.EdgePositionIndices[existingPositionCount - 1];
                        isDuplicate = positionCount == existingPositionCount && isClosed == existingIsClosed;
                        if (isClosed & existingIsClosed)
                        {
                            if (isDuplicate)
                            {//closed loops may start anywhere, find the start of the existing loop in this one and compare in reverse
                                // The repeated closing index is left out, so a closed curve with 4
                                // entries has 3 distinct points.
                                int loopCount = positionCount - 1;
                                int startOffset = 0;
                                // startOffset ends at the point of this curve that equals the
                                // existing curve's first point, or at loopCount when no point
                                // matches, which rules out a duplicate.
                                for (; startOffset < loopCount; startOffset++)
                                {
                                    if (existingEdgeCurve.EdgePositionIndices[0] == edgeCurve.EdgePositionIndices[(loopCount + startOffset) % loopCount])
                                    {
                                        break;
                                    }
                                }
                                isDuplicate = startOffset < loopCount;
                                if (isDuplicate)
                                {
                                    for (int i = 0; i < loopCount && isDuplicate; i++)
                                    {
                                        // This curve is read backwards from startOffset while the
                                        // existing curve is read forwards. For example, existing
                                        // [1,2,3,1] and new [3,2,1,3] give startOffset 2; the code
                                        // then compares 1 with new[2], 2 with new[1] and 3 with
                                        // new[0], so the curves are duplicates.
                                        isDuplicate = existingEdgeCurve.EdgePositionIndices[i] == edgeCurve.EdgePositionIndices[(loopCount + startOffset - i) % loopCount];
                                    }
                                }
                                if (isDuplicate)
                                {
                                    break;
                                }
                            }
                        }
                        else if (!isClosed && !existingIsClosed)
                        {
                            if (isDuplicate)
                            {//an open edge shared by two faces runs in the opposite direction
                                for (int i = 0; i < positionCount && isDuplicate; i++)
                                {
                                    // Open curves must match end to end in reverse, so [4,5,6]
                                    // duplicates [6,5,4]. The same indices in the same order only
                                    // count as a duplicate when they read the same both ways.
                                    isDuplicate = edgeCurve.EdgePositionIndices[positionCount - 1 - i] == existingEdgeCurve.EdgePositionIndices[i];
                                }
                                if (isDuplicate)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!isDuplicate)
                {
                    edgeCurvesBetweenFaces.Add(edgeCurve);
                }
            }

            /// <summary>
            /// Removes the interior points of an open edge curve when all of them lie on the line
            /// through its two end points. Closed curves and curves with two or fewer points are
            /// left unchanged.
            /// </summary>
            public void CleanupEdgeCurvePositions(EdgeCurve edgeCurve)
            {
                int positionCount = edgeCurve.EdgePositionIndices.Count;
                if (positionCount > 2 && edgeCurve.EdgePositionIndices[0] != edgeCurve.EdgePositionIndices[positionCount - 1])
                {
                    var startPoint = partMesh.PositionList[edgeCurve.EdgePositionIndices[0]].ToVector3D();
                    var direction = partMesh.PositionList[edgeCurve.EdgePositionIndices[positionCount - 1]].ToVector3D().Subtract(startPoint).NormalizeInPlace();
                    bool allOnLine = true;
                    for (int i = 1; i < positionCount - 1 && allOnLine; i++)
                    {
                        var point = partMesh.PositionList[edgeCurve.EdgePositionIndices[i]].ToVector3D();
                        // Project the point onto the line: its distance along the unit direction
                        // gives the nearest point on the line, and the gap to that point is
                        // compared with 1e-5. For example, on a curve from (0,0,0) to (2,0,0), the
                        // point (1,0,0) projects onto itself with a gap of 0 and passes.
                        double distanceAlongLine = point.Subtract(startPoint).Dot(direction);
                        var pointOnLine = startPoint.Add(direction.Scale(distanceAlongLine));
                        // The loop condition also tests allOnLine, so checking stops at the first
                        // point found off the line.
                        allOnLine = point.DistanceBetween(pointOnLine) < 1e-5f;
                    }
                    if (allOnLine)
                    {//a straight edge only needs its end points
                        // Removing from the back keeps the indices still to be removed valid; with
                        // 5 entries, indices 3, 2 and 1 are removed, leaving the first and last.
                        for (int i = positionCount - 2; i > 0; i--)
                        {
                            edgeCurve.EdgePositionIndices.RemoveAt(i);
                        }
                    }
                }
            }
        }
    }
}
