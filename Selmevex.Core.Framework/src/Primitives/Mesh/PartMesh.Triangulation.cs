/*
 * Provides debugging output and edge operations for a triangulation over a part mesh, where
 * triangles are related through shared position indices rather than vertex ids. Each triangle's
 * vertex ids are mapped to positions through the mesh's Vertex2PositionMap. The
 * _trianglesAtPositionIndex lookup, from position to the triangles touching it, answers membership
 * and edge-sharing queries by intersecting per-position sets. Splitting an edge removes the
 * affected triangles, appends a new vertex and normal to the mesh for each one, and re-adds two
 * halves, so the mesh lists grow with every split. The debug dump writes positions, normals,
 * chosen triangles, the latest shell and its boundary edges as a numbered JSON file, then copies
 * it to jsonFilePath.
 */
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    /// <summary>
    /// Represents a mesh composed of indexed triangles.
    /// </summary>
    public partial class PartMesh
    {

        #region Triangulation (Nested Class)

        /// <summary>
        /// Triangulation is a cluster of combining methods intended for use in Solid Modeling.  
        /// Indexed Face Sets are great but they can't do many a global feature point, a near-by 
        /// feature point or vertex.  
        /// 
        /// The Triangulation object can and can also do topological adjacency that is based upon posistion 
        /// codes.  Use Triangulation when you want and answer to the question, is triangle A adjacent to 
        /// triangle B when neighboring vertices may not be coincident codes.  NOTE: nearness does not equate
        /// to validity... 
        /// </summary>
        public partial class Triangulation
        {
            #region Debugging Triangulation

            /// <summary>
            /// When a file stream is set, dump it to Json.
            ///  
            /// When debugging, this method is called everytime a triangle is added or else might be 
            /// called by the caller to allow a couple of different 
            /// sets of triangles to dumped and viewed in ML Babylon Viwer.
            /// </summary>
            public void DebugDumpToJsonFile(HashSet<Triangle> trianglesToRender, bool renderShell = true)
            {
                // Stays empty unless the debug branch below runs, and it is the source of the copy
                // at the end of the method.
                string filepath = "";
                // A new numbered file is opened only when debugging is on and at least one
                // triangle exists; otherwise the writing below runs only if fileStream is already
                // non-null.
                if (_debugTriangulation && _allTriangles.Count > 0)
                {
                    string debugDirectory = System.IO.Path.GetDirectoryName(jsonFilePath);
                    string fileNameNoXtn = System.IO.Path.GetFileNameWithoutExtension(jsonFilePath);

                    // The previous copy at jsonFilePath is removed first, because File.Copy at the
                    // end of the method does not overwrite an existing file.
                    System.IO.File.Delete(jsonFilePath);

                    fileCounter += 1;
                    // Left-pads the counter to six digits: for 42 the prefix is "0000", giving
                    // "000042"; above 99999 no padding is added.
                    string counterPrefix = (fileCounter > 99999) ? "" : (fileCounter > 9999) ? "0" : (fileCounter > 999) ? "00" : (fileCounter > 99) ? "000" : (fileCounter > 9) ? "0000" : "00000";
                    // Numbered files go into a "NumberedData" subfolder next to jsonFilePath, so
                    // every dump in a session is kept.
                    filepath = System.IO.Path.Combine(debugDirectory, "NumberedData", fileNameNoXtn + counterPrefix + fileCounter + ".json");
                    fileStream = null;
                    // Keeps retrying until File.Open succeeds. A path that can never be opened,
                    // for example because the NumberedData folder is missing, keeps this loop
                    // running.
                    while (fileStream == null)
                    {
                        try
                        {
                            fileStream = System.IO.File.Open(filepath, System.IO.FileMode.Create);
                        } catch(Exception)
                        {
                            fileStream = null;
                            float val = 0f;
                            for (int i = 0; i < 5000; ++i)
                            {
                                DebugPrint("val: " + (val * i));
                            }
                        }
                    }
                }

                // Everything below is emitted through DebugPrint calls, which together form a
                // single JSON object.
                if (fileStream != null)
                {
                    DebugPrint("{");
                    float dataVal;
                    //////////////////////////////////////////////////////////////////////////////////////////////
                    //  VERTICES
                    //////////////////////////////////////////////////////////////////////////////////////////////
                    int count = 0;
                    // The vertices array is PositionList in order, so array index equals position
                    // index, and the triangle vertexIds and the lines below can use position
                    // indices directly.
                    string dataString = "    \"vertices\": [";
                    bool first = true;
                    foreach (Coords3f vertex in partMesh.PositionList)
                    {
                        dataString += (first ? "[" : ",[") + (dataVal = vertex.x).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + (dataVal = vertex.y).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + (dataVal = vertex.z).ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
                        first = false;
                        count++;
                    }
                    // Debug Pts
                    if (_triangleBeingAdded != null)
                    {
                        // Up to four extra points follow the mesh positions: the centre and normal
                        // point of the triangle being added, then those of the triangle being
                        // compared. With 100 positions they take indices 100 to 103.
                        Coords3f vertex;
                        vertex = _triangleBeingAdded.BoundingSphere().Center();
                        dataString += ",[" + vertex.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + vertex.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + vertex.z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
                        vertex = _triangleBeingAdded.NormalPoint();
                        dataString += ",[" + vertex.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + vertex.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + vertex.z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
                        if (_triangleBeingCompared != null)
                        {
                            vertex = _triangleBeingCompared.BoundingSphere().Center();
                            dataString += ",[" + vertex.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + vertex.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + vertex.z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
                            vertex = _triangleBeingCompared.NormalPoint();
                            dataString += ",[" + vertex.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + vertex.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + vertex.z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
                        }
                    }
                    dataString += "], ";
                    DebugPrint(dataString);
                    //////////////////////////////////////////////////////////////////////////////////////////////
                    // NORMALS
                    //////////////////////////////////////////////////////////////////////////////////////////////
                    dataString = "    \"normals\": [";
                    first = true;
                    foreach (Coords3f normal in partMesh.NormalList)
                    {
                        dataString += (first ? "[" : ",[") + (dataVal = normal.x).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + (dataVal = normal.y).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + (dataVal = normal.z).ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
                        first = false;
                    }
                    dataString += "], ";
                    DebugPrint(dataString);
                    //////////////////////////////////////////////////////////////////////////////////////////////
                    // SET TOO BE ADDED 
                    //////////////////////////////////////////////////////////////////////////////////////////////
                    Triangle[] setTobeAdded = _triangleBeingAdded == null ? null : IsTriangleAlreadyInTriangulation(_triangleBeingAdded).ToArray();
                    ////////////////////////////////////////////////////////////////////////////////////////////
                    // SET TOO BE COMPARED 
                    ////////////////////////////////////////////////////////////////////////////////////////////
                    Triangle[] setToBeCompared = _triangleBeingCompared == null ? null : IsTriangleAlreadyInTriangulation(_triangleBeingCompared).ToArray();
                    //////////////////////////////////////////////////////////////////////////////////////////////
                    // Dump the Triangles
                    //////////////////////////////////////////////////////////////////////////////////////////////
                    first = true;
                    dataString = "    \"triangles\": [\n";
                    // Just Working Set
                    if (trianglesToRender != null)
                    {
                        // Every triangle lists its corners as position indices taken from
                        // Vertex2PositionMap, matching the vertices array above.
                        foreach (Triangle triangle in trianglesToRender)
                        {
                            //AddTriangleToTriangulation --> IsTriangleAlreadyInTriangulation
                            if (setToBeCompared != null && setTobeAdded.Contains(triangle))
                            {
                                continue;
                            }
                            //IsTriangleAlreadyInTriangulation
                            if (setToBeCompared != null && setToBeCompared.Contains(triangle) == true)
                            {
                                continue;
                            }
                            dataString += (first ? "        {" : "       ,{");
                            dataString += "\"id\": " + triangle.TriangleId() + ",";
                            int i0 = this.partMesh.Vertex2PositionMap[triangle.VertexId(0)];
                            int i1 = this.partMesh.Vertex2PositionMap[triangle.VertexId(1)];
                            int i2 = this.partMesh.Vertex2PositionMap[triangle.VertexId(2)];
                            dataString += "\"vertexIds\": [" + i0 + ", " + i1 + ", " + i2 + "],";
                            dataString += "\"normalIds\": [],";
                            // Unoriented triangles are drawn mid-grey. The backface takes the RGB
                            // complement and keeps alpha, so (0.2, 0.6, 1, 1) gets a back of (0.8,
                            // 0.4, 0, 1).
                            Color4f color0 = triangle.IsOriented() ? triangle.Color() : new Color4f(0.5f, 0.5f, 0.5f, 1f);
                            Color4f colorX = new Color4f(1.0 - color0.R, 1.0 - color0.G, 1.0 - color0.B, color0.A);
                            dataString += "\"color\": [" + color0.R + ", " + color0.G + ", " + color0.B + ", " + color0.A + "],";
                            dataString += "\"backfaceColor\": [" + colorX.R + ", " + colorX.G + ", " + colorX.B + ", " + colorX.A + "]";
                            dataString += "}\n";
                            first = false;
                        }
                    }
                    // The latest shell is the last one in _shells; -1 means there are no shells,
                    // and then neither shell triangles nor boundary lines are written.
                    int curShellIndex = _shells.Count - 1;
                    // The reference check keeps the triangles from being written twice when the
                    // caller passes _allTriangles itself.
                    if (renderShell && trianglesToRender != _allTriangles && curShellIndex >= 0)
                    {
                        foreach (Triangle triangle in _shells[curShellIndex].ShellTriangles())
                        {
                            //AddTriangleToTriangulation --> IsTriangleAlreadyInTriangulation
                            if (setToBeCompared != null && setTobeAdded.Contains(triangle))
                            {
                                continue;
                            }
                            //IsTriangleAlreadyInTriangulation
                            if (setToBeCompared != null && setToBeCompared.Contains(triangle) == true)
                            {
                                continue;
                            }
                            dataString += (first ? "        {" : "       ,{");
                            dataString += "\"id\": " + triangle.TriangleId() + ",";
                            int i0 = this.partMesh.Vertex2PositionMap[triangle.VertexId(0)];
                            int i1 = this.partMesh.Vertex2PositionMap[triangle.VertexId(1)];
                            int i2 = this.partMesh.Vertex2PositionMap[triangle.VertexId(2)];
                            dataString += "\"vertexIds\": [" + i0 + ", " + i1 + ", " + i2 + "],";
                            dataString += "\"normalIds\": [],";
                            Color4f color0 = triangle.IsOriented() ? triangle.Color() : new Color4f(0.5f, 0.5f, 0.5f, 1f);
                            Color4f colorX = new Color4f(1.0 - color0.R, 1.0 - color0.G, 1.0 - color0.B, color0.A);
                            dataString += "\"color\": [" + color0.R + ", " + color0.G + ", " + color0.B + ", " + color0.A + "],";
                            dataString += "\"backfaceColor\": [" + colorX.R + ", " + colorX.G + ", " + colorX.B + ", " + colorX.A + "]";
                            dataString += "}\n";
                            first = false;
                        }
                    }
                    // The triangle being added is always written last, in yellow on both faces, so
                    // it stands out from the gray and coloured triangles.
                    if (_triangleBeingAdded != null)
                    {
                        // With Debug Pts
                        dataString += (first ? "        {" : "       ,{");
                        dataString += "\"id\": " + _triangleBeingAdded.TriangleId() + ",";
                        int i0 = this.partMesh.Vertex2PositionMap[_triangleBeingAdded.VertexId(0)];
                        int i1 = this.partMesh.Vertex2PositionMap[_triangleBeingAdded.VertexId(1)];
                        int i2 = this.partMesh.Vertex2PositionMap[_triangleBeingAdded.VertexId(2)];
                        dataString += "\"vertexIds\": [" + i0 + ", " + i1 + ", " + i2 + "],";
                        dataString += "\"normalIds\": [],";
                        Color4f color0 = new Color4f(System.Drawing.Color.Yellow);
                        dataString += "\"color\": [" + color0.R + ", " + color0.G + ", " + color0.B + ", " + color0.A + "],";
                        dataString += "\"backfaceColor\": [" + color0.R + ", " + color0.G + ", " + color0.B + ", " + color0.A + "]";
                        dataString += "}\n";
                        first = false;
                        // More Debug Pts
                        if (_triangleBeingCompared != null)
                        {
                            // The leading comma is always needed here because the added triangle
                            // was just written.
                            dataString += "       ,{";
                            dataString += "\"id\": " + _triangleBeingCompared.TriangleId() + ",";
                            i0 = this.partMesh.Vertex2PositionMap[_triangleBeingCompared.VertexId(0)];
                            i1 = this.partMesh.Vertex2PositionMap[_triangleBeingCompared.VertexId(1)];
                            i2 = this.partMesh.Vertex2PositionMap[_triangleBeingCompared.VertexId(2)];
                            dataString += "\"vertexIds\": [" + i0 + ", " + i1 + ", " + i2 + "],";
                            dataString += "\"normalIds\": [],";
                            // The compared triangle uses green-yellow on its front and the RGB
                            // complement of that on its back.
                            color0 = new Color4f(System.Drawing.Color.GreenYellow);
                            dataString += "\"color\": [" + color0.R + ", " + color0.G + ", " + color0.B + ", " + color0.A + "],";
                            dataString += "\"backfaceColor\": [" + ((1.0 - color0.R)) + ", " + (1.0 - color0.G) + ", " + (1.0 - color0.B) + ", " + color0.A + "]";
                            dataString += "}\n";
                        }
                    }
                    dataString += "    ], ";
                    DebugPrint(dataString);
                    //////////////////////////////////////////////////////////////////////////////////////////////
                    //  EDGES
                    //////////////////////////////////////////////////////////////////////////////////////////////
                    dataString = "    \"lines\": [";
                    first = true;
                    // Shell line(s)
                    if (curShellIndex >= 0)
                    {
                        // Each boundary edge of the latest shell becomes a line between two
                        // position indices in the vertices array.
                        foreach (KeyValuePair<EdgeUse, TriangleAndEdgeIdentifier> boundaryEdge in _shells[curShellIndex].BoundaryTriangleEdgeUses())
                        {
                            EdgeUse edgeUse = boundaryEdge.Key;
                            dataString += (first ? "[" : ",[") + edgeUse.i0 + "," + edgeUse.i1 + "]";
                            first = false;
                        }
                    }
                    // Debug Lines
                    if (_triangleBeingAdded != null)
                    {
                        // These indices point at the debug points appended after PositionList:
                        // with 100 positions the lines are [100,101] for the added triangle and
                        // [102,103] for the compared one.
                        int adjIndex = partMesh.PositionList.Count;
                        int neighborIndex = adjIndex+1;
                        dataString += (first ? "[" : ",[") + adjIndex + "," + neighborIndex + "]";
                        first = false;
                        if (_triangleBeingCompared != null)
                        {
                            int adj1Index = adjIndex+2;
                            int neighbor1Index = neighborIndex+2;
                            dataString += ",[" + adj1Index + "," + neighbor1Index + "]";
                        }
                    }
                    dataString += "]";
                    DebugPrint(dataString);
                    DebugPrint("}");
                    // Clearing fileStream stops the next call from writing unless the debug branch
                    // opens a new file.
                    fileStream.Close();
                    fileStream = null;
                    {
                        float val = 0f;
                        for (int i = 0; i < 5000; ++i)
                        {
                            DebugPrint("val: " + (val * i));
                        }
                    }
                    // The finished numbered file is copied to the fixed jsonFilePath, which was
                    // deleted at the start of this call.
                    System.IO.File.Copy(filepath, jsonFilePath);
                }
            }
            #endregion Debugging Triangulation

            #region General Methods


            /// <summary>
            /// Determine whether or not the two positions are sufficiently close enough such that
            /// they should be considered as the same position.  
            /// </summary>
            public bool IsSamePosition(Coords3f positionA, Coords3f positionB, float l1_Tolerance)
            {
                // Each axis difference must be strictly below the tolerance, so this tests an
                // axis-aligned cube, not a sphere. With tolerance 0.01, differences (0.005, 0.009,
                // 0.01) fail on z.
                return (Math.Abs(positionA.x - positionB.x) < l1_Tolerance) && (Math.Abs(positionA.y - positionB.y) < l1_Tolerance) && (Math.Abs(positionA.z - positionB.z) < l1_Tolerance);
            }


            /// <summary>
            /// Checks the three positions of the triangle for dups and slivers.
            /// </summary>
            /// <param name="triangleToValidate"></param>
            /// <returns></returns>
            private bool TriangleIsValid(Triangle triangleToValidate)
            {
                // Corners are compared by position, so two different vertex ids that map to the
                // same position make the triangle invalid.
                int i0 = this.partMesh.Vertex2PositionMap[triangleToValidate.VertexId(0)];
                int i1 = this.partMesh.Vertex2PositionMap[triangleToValidate.VertexId(1)];
                int i2 = this.partMesh.Vertex2PositionMap[triangleToValidate.VertexId(2)];
                if (i0 == i1 || i0 == i2 || i1 == i2)
                {
                    return false;
                }
                // e0, e1 and e2 are not declared in this method, so each call overwrites those
                // shared members. Side k is the one opposite corner k.
                Vector3f.SubtractIntoResult(partMesh.PositionList[i2], partMesh.PositionList[i1], out e0);
                Vector3f.SubtractIntoResult(partMesh.PositionList[i0], partMesh.PositionList[i2], out e1);
                Vector3f.SubtractIntoResult(partMesh.PositionList[i1], partMesh.PositionList[i0], out e2);
                Coords3f[] side = new Coords3f[3] { e0, e1, e2 };
                // The side lengths feed the triangle inequality test below.
                float[] length = new float[3] { Vector3f.Length(side[0]), Vector3f.Length(side[1]), Vector3f.Length(side[2]) }; // Hypotenuse
                int hypotenuseIndex = 0; // initial value...
                float hypotenuseLength = length[0]; // what's at hypotInd
                for (int i = 1; i < 3; i++)
                {
                    if (hypotenuseLength < length[i])
                    {
                        // this is a bigger one...
                        hypotenuseIndex = i;
                        hypotenuseLength = length[i];
                    }
                }
                // A triangle is rejected when the two shorter sides barely exceed the longest one,
                // meaning the corners are nearly collinear. Sides 3, 4, 5 give 7 - 5 = 2, which
                // passes; sides 1, 1, 2 give 0 and fail.
                if ((length[(hypotenuseIndex + 1) % 3] + length[(hypotenuseIndex + 2) % 3] - hypotenuseLength) < 1e-07f * hypotenuseLength)
                {
                    return false;
                }
                return true;
            }


            /// <summary>
            /// Determine whether or not a proposed triangle is already represented in the triangulation.  
            /// </summary>
            /// <param name="triangle"></param>
            /// <returns></returns>
            public HashSet<Triangle> IsTriangleAlreadyInTriangulation(Triangle triangle)
            {
                // Vertex ids are turned into position indices, so the lookup finds triangles that
                // touch the same positions through any vertex ids.
                int[] positionIndices = new int[3] { this.partMesh.Vertex2PositionMap[triangle.VertexId(0)], this.partMesh.Vertex2PositionMap[triangle.VertexId(1)], this.partMesh.Vertex2PositionMap[triangle.VertexId(2)] };
                HashSet<Triangle>[] trianglesContainingVertex = new HashSet<Triangle>[3];
                // A position with no entry gets an empty set added here. This makes the query
                // change _trianglesAtPositionIndex, and it also guarantees that later indexer
                // lookups on these positions find a key.
                if (!this._trianglesAtPositionIndex.TryGetValue(positionIndices[0], out HashSet<Triangle> set0))
                {
                    set0 = new HashSet<Triangle>();
                    _trianglesAtPositionIndex.Add(positionIndices[0], set0);
                }
                if (!this._trianglesAtPositionIndex.TryGetValue(positionIndices[1], out HashSet<Triangle> set1))
                {
                    set1 = new HashSet<Triangle>();
                    _trianglesAtPositionIndex.Add(positionIndices[1], set1);
                }
                if (!this._trianglesAtPositionIndex.TryGetValue(positionIndices[2], out HashSet<Triangle> set2))
                {
                    set2 = new HashSet<Triangle>();
                    _trianglesAtPositionIndex.Add(positionIndices[2], set2);
                }
                trianglesContainingVertex[0] = set0;
                trianglesContainingVertex[1] = set1;
                trianglesContainingVertex[2] = set2;
                // The result holds every triangle whose corners include all three positions, in
                // any order or winding. It is empty when none exists, and it includes the triangle
                // itself if that triangle is already indexed.
                HashSet<Triangle> intersectedValues = new HashSet<Triangle>();
                intersectedValues.UnionWith(trianglesContainingVertex[0]);
                intersectedValues.IntersectWith(trianglesContainingVertex[1]);
                intersectedValues.IntersectWith(trianglesContainingVertex[2]);
                return intersectedValues;
            }

            /// <summary>
            /// Determine whether a potential triangle edge is already claimed by another triangle.
            /// </summary>
            /// <param name="triangle"></param>
            /// <param name="edge"></param>
            /// <returns></returns>
            private HashSet<Triangle> IsTriangleEdgeAlreadyClaimed(Triangle triangle, int edge)
            {
                // Edge k is the side opposite corner k, so edge 0 runs from corner 1 to corner 2.
                int[] positionIndices = new int[3] { this.partMesh.Vertex2PositionMap[triangle.VertexId(0)], this.partMesh.Vertex2PositionMap[triangle.VertexId(1)], this.partMesh.Vertex2PositionMap[triangle.VertexId(2)] };
                // TrianglesSharingEdge intersects unordered sets, so the direction of this EdgeUse
                // does not change the result.
                EdgeUse edgeUse = new EdgeUse(positionIndices[(edge + 1) % 3], positionIndices[(edge + 2) % 3]); // flipping orientation for sharing orientation
                return TrianglesSharingEdge(edgeUse);
            }

            /// <summary>
            /// Finds all the triangles in a triangulation that share an edge.
            /// </summary>
            /// <param name="edgeUse"></param>
            /// <returns></returns>
            public HashSet<Triangle> TrianglesSharingEdge(EdgeUse edgeUse)
            {
                // Unlike IsTriangleAlreadyInTriangulation, no entries are created here, so both
                // edge positions must already be keys.
                HashSet<Triangle> trianglesContainingFirstVertexId = this._trianglesAtPositionIndex[edgeUse.i0];
                HashSet<Triangle> trianglesContainingSecondVertexId = this._trianglesAtPositionIndex[edgeUse.i1];
                // Any triangle that touches both positions is returned; since any two corners of a
                // triangle form one of its sides, such a triangle has this edge.
                HashSet<Triangle> intersectedTriangles = new HashSet<Triangle>();
                intersectedTriangles.UnionWith(trianglesContainingFirstVertexId);
                intersectedTriangles.IntersectWith(trianglesContainingSecondVertexId);
                return intersectedTriangles;
            }


            /// <summary>
            /// Splits every triangle sharing the edge at the given position index.
            /// </summary>
            /// <param name="edgeUse"></param>
            /// <param name="positionIndex"></param>
            public void SplitEdgeUseAtIndex(EdgeUse edgeUse, int positionIndex)
            {
                // The set is copied to a list because the removals and additions below change the
                // index it came from.
                List<Triangle> triangles = (TrianglesSharingEdge(edgeUse)).ToList();
                if (triangles.Count == 0) return;

                // Remove them from the datastructures
                foreach (Triangle tri in triangles)
                {
                    // All affected triangles are removed before any of them is changed, so each
                    // one is removed with its original vertices.
                    RemoveTriangleFromTriangulation(tri);
                }

                // Add new expanded versions of them
                foreach (Triangle tri in triangles)
                {
                    // The new vertex gets the vector from the triangle's centre to its normal
                    // point as its normal.
                    Coords3f normalUnit = Vector3f.Minus(tri.NormalPoint(), tri.BoundingSphere().Center());
                    // These are the corners of tri that sit on the edge's two end positions.
                    int edge0 = TriangleCallsCorrespondingVertex(tri, edgeUse.i0);
                    int edge1 = TriangleCallsCorrespondingVertex(tri, edgeUse.i1);

                    // The new vertex id is the current map length, read before the Add below, so
                    // it indexes the entry appended next.
                    int posNewIndex = partMesh.Vertex2PositionMap.Count;
                    int normalNewIndex = partMesh.NormalList.Count;

                    // Each split triangle gets its own new vertex id and normal, even though all
                    // of them share positionIndex.
                    partMesh.NormalList.Add(normalUnit);
                    partMesh.Vertex2PositionMap.Add(positionIndex);
                    partMesh.Vertex2NormalMap.Add(normalNewIndex);

                    // triangle1 starts as a copy of tri's corners, orientation, colour and face
                    // id.
                    Triangle triangle1 = new Triangle(tri.VertexId(0), tri.VertexId(1), tri.VertexId(2));

                    triangle1.SetIsOriented(tri.IsOriented());
                    triangle1.SetColor(tri.Color());
                    triangle1.SetFacePid(tri.FacePid());

                    // For tri (A, B, C) split on edge A-B at P, tri becomes (A, P, C) and
                    // triangle1 becomes (P, B, C), which keeps the winding of the original.
                    tri.SetVertexId(edge1, posNewIndex);
                    triangle1.SetVertexId(edge0, posNewIndex);

                    AddTriangleToTriangulation(tri, false);
                    AddTriangleToTriangulation(triangle1, false);
                }
            }


            /// <summary>
            /// Splits the edge at each of the given position indices, ordered by distance from the edge start.
            /// </summary>
            /// <param name="edgeUse"></param>
            /// <param name="positionIndices"></param>
            public void SplitEdgeUseAtIndex(EdgeUse edgeUse, HashSet<int> positionIndices)
            {
                // A single point goes straight to the one-point overload. An empty set runs the
                // loop below zero times, so nothing is split.
                if (positionIndices.Count == 1)
                {
                    int index = positionIndices.First();
                    SplitEdgeUseAtIndex(edgeUse, index);
                    return;
                }
                // Points are keyed by squared distance from the edge start; SortedDictionary.Add
                // throws ArgumentException if two points are equally far away.
                SortedDictionary<float, int> lengthSortedDictionary = new SortedDictionary<float, int>();
                Coords3f sPosition = this.PartMesh().PositionList[edgeUse.i0];

                foreach (int pIndex in positionIndices)
                {
                    float lengthSquared = Vector3f.LengthSquared(Vector3f.Minus(this.PartMesh().PositionList[pIndex], sPosition));
                    lengthSortedDictionary.Add(lengthSquared, pIndex);
                }
                int i0 = edgeUse.i0;
                int i1 = edgeUse.i1;

                // Splits go nearest-first, and after each one the start moves to the split point.
                // For A-B with P nearer than Q, A-B is split at P, then P-B is split at Q.
                foreach (int pIndex in lengthSortedDictionary.Values)
                {
                    EdgeUse edgeToSplitAtIndex = new EdgeUse(i0, i1);

                    SplitEdgeUseAtIndex(edgeToSplitAtIndex, pIndex);

                    i0 = pIndex;
                }
            }
            #endregion General Methods

        }

        #endregion Triangulation (Nested Class)

    }

}
