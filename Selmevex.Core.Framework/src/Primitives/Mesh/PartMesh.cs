/*
 * Holds a triangle-strip mesh. Each face holds strips of vertex numbers, and each vertex number
 * indexes two parallel maps: Vertex2PositionMap into PositionList and Vertex2NormalMap into
 * NormalList. Edge curves index PositionList directly. A mesh is built empty, from four corner
 * points, or from a Primitives set, and ToPrimitives turns each strip vertex back into a normal
 * index and a position index. Copy, append and merge methods shift or renumber indices so the maps
 * stay in step with the lists. Removing faces or strips rebuilds every list through
 * CopyByFacelist, and CompressMeshLists then renumbers the edge indices to match.
 */
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Utility.Extensions;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    [Serializable]
    public partial class PartMesh
    {
        /// <summary>
        /// Creates all six lists empty. The list properties have only getters, so these are the
        /// only list objects an instance ever holds, and later methods clear and refill them rather
        /// than replacing them.
        /// </summary>
        public PartMesh()
        {
            TriStripFaceList = new List<TriStripFace>();
            EdgeList = new List<EdgeCurve>();
            PositionList = new List<Coords3f>();
            NormalList = new List<Coords3f>();
            Vertex2PositionMap = new List<int>();
            Vertex2NormalMap = new List<int>();
        }

        /// <summary>
        /// Passed to every FaceEdges and carried over by ScaleMeshCopy, CopyPartMesh and
        /// CopyWithFlippedNormals.
        /// </summary>
        public PartMeshType PartMeshType { get; set; }

        /// <summary>
        /// Faces in insertion order. Each strip vertex number indexes Vertex2PositionMap and
        /// Vertex2NormalMap at the same slot.
        /// </summary>
        public List<TriStripFace> TriStripFaceList { get; }

        /// <summary>
        /// The query is lazy, so it reads the lists as they are when enumerated, not when this
        /// method is called. Each face gets a FaceEdges built over this mesh's maps and lists, and
        /// faces reporting zero edges are dropped.
        /// </summary>
        public IEnumerable<FaceEdges> FaceEdges()
        {
            return TriStripFaceList
                .Select(face => new FaceEdges(face, PartMeshType, Vertex2PositionMap, Vertex2NormalMap, PositionList, NormalList))
                .Where(faceEdges => faceEdges.NumberOfEdges() > 0)
                .Cast<FaceEdges>();
        }

        /// <summary>
        /// Edge curves store PositionList indices directly, not vertex numbers, so they bypass both
        /// maps and need their own renumbering whenever positions move.
        /// </summary>
        public List<EdgeCurve> EdgeList { get; }

        public int FaceCount => TriStripFaceList.Count;

        /// <summary>
        /// Throws from the list indexer when index is outside 0 to FaceCount minus one.
        /// </summary>
        public TriStripFace GetFace(int index) => TriStripFaceList[index];

        /// <summary>
        /// Enumerable.Max over an int selector throws InvalidOperationException when the mesh has
        /// no faces.
        /// </summary>
        public int GetHighestFacePid()
        {
            return TriStripFaceList.Max(e => e.FacePid);
        }

        /// <summary>
        /// Every existing face shifts up one slot, so indices obtained earlier from GetFace no
        /// longer point at the same face.
        /// </summary>
        public void InsertFaceAtBeginning(TriStripFace face)
        {
            TriStripFaceList.Insert(0, face);
        }

        /// <summary>
        /// Shifts every pid by the offset, for example pids 1 and 2 with offset 10 become 11 and
        /// 12. The faces are changed in place, so a mesh from ScaleMeshCopy that shares these face
        /// objects sees the new pids too.
        /// </summary>
        public void RenumberFacePids(int facePidOffset)
        {
            foreach (TriStripFace face in TriStripFaceList)
            {
                face.FacePid += facePidOffset;
            }
        }

        public void AddEdge(EdgeCurve edge) => EdgeList.Add(edge);

        public void ClearEdges() => EdgeList.Clear();

        public EdgeCurve GetEdge(int index) => EdgeList[index];

        public EdgeCurve FindEdgeByPid(int edgePid) => EdgeList.FirstOrDefault(edgeCurve => edgeCurve.EdgePid == edgePid);

        /// <summary>
        /// Only positions are rebuilt, each through Vector3f.Scale. Normals, maps and edges are
        /// added unchanged, so indices stay valid because the list lengths do not change.
        /// </summary>
        public PartMesh ScaleMeshCopy(float multiplicationFactor)
        {
            PartMesh scaledMesh = new PartMesh();

            foreach (Coords3f position in PositionList)
            {
                Coords3f newPosition = Vector3f.Scale(position, multiplicationFactor);
                scaledMesh.PositionList.Add(newPosition);
            }

            scaledMesh.NormalList.AddRange(NormalList);
            // These are the same face objects, not copies, so changing a face's strips, colour or
            // pid in either mesh shows in both.
            scaledMesh.TriStripFaceList.AddRange(TriStripFaceList);
            scaledMesh.EdgeList.AddRange(EdgeList);

            scaledMesh.Vertex2PositionMap.AddRange(Vertex2PositionMap);
            scaledMesh.Vertex2NormalMap.AddRange(Vertex2NormalMap);

            scaledMesh.PartMeshType = PartMeshType;

            return scaledMesh;
        }

        /// <summary>
        /// Moves all strips of the face with pid faceIdToBeMerged into the face with pid
        /// faceIdToPersist and drops the emptied face. Vertex, position and normal data are not
        /// touched, since the moved strips keep their vertex numbers.
        /// </summary>
        public void MergeFaces(int faceIdToPersist, int faceIdToBeMerged)
        {
            TriStripFace persistFace = FindFace(faceIdToPersist);
            TriStripFace mergeFace = FindFace(faceIdToBeMerged);

            // When only the second pid exists, that face takes the first pid, which amounts to a
            // rename. It then equals persistFace, so the check below returns at once.
            if (persistFace == null && mergeFace != null)
            {
                persistFace = mergeFace;
                persistFace.FacePid = faceIdToPersist;
            }

            // Also returns when both pids are equal, because FindFace yields the same face twice,
            // or when neither pid is found.
            if (mergeFace == null || mergeFace == persistFace)
            {
                return;
            }

            // Merge list backwards so that triStrips end up in the correct order
            for (int i = mergeFace.StripData.Count - 1; i >= 0; i--)
            {
                // Walking from the end lets Remove take strips out of mergeFace.StripData without
                // shifting the ones still to be visited. Null entries are skipped and vanish with
                // the face.
                TriStrip triStrip = mergeFace.StripData[i];

                if (triStrip != null)
                {
                    persistFace.StripData.Add(triStrip);
                    mergeFace.StripData.Remove(triStrip);
                }
            }
            // No compression follows, because every vertex the moved strips use is still
            // referenced.
            TriStripFaceList.Remove(mergeFace);
        }

        /// <summary>
        /// Indexed both by Vertex2PositionMap entries and by edge position indices, so removing or
        /// reordering entries means renumbering both.
        /// </summary>
        public List<Coords3f> PositionList { get; }

        public List<Coords3f> NormalList { get; }

        /// <summary>
        /// One entry per strip vertex number. Append and AppendStrips take its Count as the number
        /// of vertices when offsetting incoming strips.
        /// </summary>
        public List<int> Vertex2PositionMap { get; }

        /// <summary>
        /// The methods here add to this map exactly when they add to Vertex2PositionMap, so both
        /// have one entry per vertex number.
        /// </summary>
        public List<int> Vertex2NormalMap { get; }

        /// <summary>
        /// Faces that already carry a colour keep it. Afterwards every face has HasColorAttribute
        /// set, which changes how AppendStrips groups strips into faces.
        /// </summary>
        public void BurnDefaultColorIntoMesh(Color4f defaultPartColor)
        {
            foreach (var triStripFace in TriStripFaceList)
            {
                if (triStripFace.HasColorAttribute == false)
                {
                    triStripFace.HasColorAttribute = true;
                    triStripFace.Color = defaultPartColor;
                }
            }
        }

        public void AddFace(TriStripFace face) => TriStripFaceList.Add(face);

        public void ClearFaces() =>
            TriStripFaceList.Clear();

        /// <summary>
        /// A rough byte estimate: 12 per position or normal, 4 per map entry or strip index, 8 per
        /// face or edge, 4 per edge index, and 20 per list or object. For the four-point mesh this
        /// is 68 + 32 + 36 + 36 + 28 + 36 + 20 = 256.
        /// </summary>
        public int MeshMemoryUsage
        {
            get
            {
                int bytes = 0;

                bytes += PositionList.Count * 4 * 3;        // Float is 4 bytes
                bytes += 20;                                // Overhead of this is a managed object
                bytes += NormalList.Count * 4 * 3;          // Float is 4 bytes
                bytes += 20;                                // Overhead of this is a managed object
                bytes += Vertex2PositionMap.Count * 4;      // Int is 4 bytes
                bytes += 20;                                // Overhead of this is a managed object
                bytes += Vertex2NormalMap.Count * 4;        // Int is 4 bytes
                bytes += 20;                                // Overhead of this is a managed object
                bytes += TriStripFaceList.Count * 8;        // Est just a few ints per trip face
                bytes += 20;                                // Overhead of this is a managed object

                foreach (TriStripFace face in TriStripFaceList)
                {
                    foreach (TriStrip strip in face.StripData)
                    {
                        bytes += strip.vertexList.Count * 4;    // Int is 4 bytes
                        bytes += 20;                            // Overhead of this is a managed object
                    }
                }

                bytes += EdgeList.Count * 8;    // Estimate
                bytes += 20;                    // Overhead of this is a managed object

                foreach (EdgeCurve edgeCurve in EdgeList)
                {
                    bytes += 20;    // Overhead of this is a managed object
                    bytes += edgeCurve.EdgePositionIndices.Count * 4;
                }

                return bytes;
            }
        }

        // Copies trisrip faces, position indices, position, normals, and edges
        public PartMesh CopyPartMesh()
        {
            PartMesh copyMesh = new PartMesh();
            foreach (TriStripFace face in TriStripFaceList)
            {
                copyMesh.TriStripFaceList.Add(face.Copy());
            }

            foreach (EdgeCurve edgeCurve in EdgeList)
            {
                copyMesh.EdgeList.Add(edgeCurve.Copy());
            }

            foreach (Coords3f position in PositionList)
            {
                copyMesh.PositionList.Add(new Coords3f(position.x, position.y, position.z));
            }

            foreach (Coords3f normal in NormalList)
            {
                copyMesh.NormalList.Add(new Coords3f(normal.x, normal.y, normal.z));
            }

            copyMesh.Vertex2PositionMap.AddRange(Vertex2PositionMap);
            copyMesh.Vertex2NormalMap.AddRange(Vertex2NormalMap);

            copyMesh.PartMeshType = PartMeshType;

            return copyMesh;
        }

        /// <summary>
        /// Same result as CopyPartMesh.
        /// </summary>
        public PartMesh Copy()
        {
            return CopyPartMesh();
        }

        // Copies trisrip faces, position indices, position, normals, and edges
        public PartMesh CopyWithFlippedNormals()
        {
            PartMesh copyMesh = new PartMesh();

            foreach (TriStripFace face in TriStripFaceList)
            {
                copyMesh.TriStripFaceList.Add(face.CopyWithFlippedNormals());
            }

            foreach (EdgeCurve edgeCurve in EdgeList)
            {
                copyMesh.EdgeList.Add(edgeCurve.Copy());
            }

            foreach (Coords3f position in PositionList)
            {
                copyMesh.PositionList.Add(new Coords3f(position.x, position.y, position.z));
            }

            foreach (Coords3f normal in NormalList)
            {
                copyMesh.NormalList.Add(new Coords3f(-normal.x, -normal.y, -normal.z));
            }

            copyMesh.Vertex2PositionMap.AddRange(Vertex2PositionMap);
            copyMesh.Vertex2NormalMap.AddRange(Vertex2NormalMap);

            copyMesh.PartMeshType = PartMeshType;

            return copyMesh;
        }

        /// <summary>
        /// Builds one face holding one four-vertex strip. Reading points4[2] needs at least three
        /// points, and map entry 3 needs a fourth for the mesh to be usable. Points after the
        /// fourth are stored but never referenced.
        /// </summary>
        public PartMesh(Vector3d[] points4)
        {
            TriStripFaceList = new List<TriStripFace>();
            EdgeList = new List<EdgeCurve>();
            PositionList = new List<Coords3f>();
            NormalList = new List<Coords3f>();
            Vertex2PositionMap = new List<int>();
            Vertex2NormalMap = new List<int>();

            TriStrip triStrip = new TriStrip();
            triStrip.vertexList.Add(0);
            triStrip.vertexList.Add(1);
            triStrip.vertexList.Add(2);
            triStrip.vertexList.Add(3);
            TriStripFace inputFace = new TriStripFace();
            inputFace.FacePid = 54321;
            inputFace.StripData.Add(triStrip);
            TriStripFaceList.Add(inputFace);

            PositionList.Clear();
            foreach (Vector3d position in points4)
            {
                PositionList.Add(new Coords3f(position));
            }

            Vertex2PositionMap.Clear();
            // The map 0, 1, 3, 2 makes the strip visit p0, p1, p3, p2, giving triangles (p0, p1,
            // p3) and (p1, p3, p2). Corners listed in loop order are therefore split along the
            // p1–p3 diagonal.
            Vertex2PositionMap.Add(0);
            Vertex2PositionMap.Add(1);
            Vertex2PositionMap.Add(3);
            Vertex2PositionMap.Add(2);

            NormalList.Clear();
            // The one normal is the cross product of the vectors Vector3d builds from p0 toward p1
            // and from p0 toward p2. No normalizing step is applied here.
            Vector3d v1 = new Vector3d(points4[0], points4[1]);
            Vector3d v2 = new Vector3d(points4[0], points4[2]);
            Vector3d n = v1.Cross(v2);
            NormalList.Add(new Coords3f((float)n.X, (float)n.Y, (float)n.Z));

            Vertex2NormalMap.Clear();
            // All four vertices share normal 0.
            Vertex2NormalMap.Add(0);
            Vertex2NormalMap.Add(0);
            Vertex2NormalMap.Add(0);
            Vertex2NormalMap.Add(0);

        }

        /// <summary>
        /// Gathers every supported group into one face and one edge. Positions and normals are
        /// copied in index order first, so group index data can go into the maps and edge
        /// unchanged.
        /// </summary>
        public PartMesh(Primitives primitives)
        {

            TriStripFaceList = new List<TriStripFace>();
            EdgeList = new List<EdgeCurve>();
            PositionList = new List<Coords3f>();
            NormalList = new List<Coords3f>();
            Vertex2PositionMap = new List<int>();
            Vertex2NormalMap = new List<int>();

            TriStripFace face = new TriStripFace();
            face.FacePid = 54321; // This is a magic number.  Arbitrary, but must match what is in the dispatch table where faces can highlight
            int triStripIndex = 0;
            EdgeCurve edgeCurve = new EdgeCurve();
            edgeCurve.EdgePid = 54322;

            Dictionary<PrimitiveType, Action<IList<IList<int>>>> primitiveTypeToProcessFunc =
                new Dictionary<PrimitiveType, Action<IList<IList<int>>>>
                {
                    {
                        PrimitiveType.TRIANGLE_STRIP_NV, (indexData) =>
                        {
                            // Each index list is read in groups of six: normal, vertex, normal,
                            // vertex, normal, vertex. Each group becomes its own three-vertex
                            // strip. A list whose length is not a multiple of six throws on the
                            // last partial group.
                            foreach (var indexList in indexData)
                            {
                                for (int i = 0; i < indexList.Count; i += 6)
                                {
                                    int normal0 = indexList[i];
                                    int vertex0 = indexList[i + 1];
                                    int normal1 = indexList[i + 2];
                                    int vertex1 = indexList[i + 3];
                                    int normal2 = indexList[i + 4];
                                    int vertex2 = indexList[i + 5];

                                    TriStrip triStrip = new TriStrip();
                                    // triStripIndex is captured by every handler and keeps
                                    // counting across all groups. The first triangle gets vertex
                                    // numbers 0, 1, 2 and the next 3, 4, 5, which matches the
                                    // slots the three map entries below occupy.
                                    triStrip.vertexList.Add(triStripIndex++);
                                    triStrip.vertexList.Add(triStripIndex++);
                                    triStrip.vertexList.Add(triStripIndex++);
                                    face.StripData.Add(triStrip);

                                    Vertex2PositionMap.Add(vertex0);
                                    Vertex2PositionMap.Add(vertex1);
                                    Vertex2PositionMap.Add(vertex2);

                                    Vertex2NormalMap.Add(normal0);
                                    Vertex2NormalMap.Add(normal1);
                                    Vertex2NormalMap.Add(normal2);
                                }
                            }
                        }
                    },
                    {
                        PrimitiveType.TRIMESH2_NV, (indexData) =>
                        {
                            // TriMesh2 does not have any normals.  We'll add a placeholder for it
                            //  for consistency.
                            NormalList.Add(new Coords3f(1f, 0f, 0f));

                            // A placeholder normal is appended once per TRIMESH2 group. Each group
                            // of three vertex indices becomes a separate three-vertex strip, and a
                            // partial final group throws.
                            foreach (var indexList in indexData)
                            {
                                for (int i = 0; i < indexList.Count; i += 3)
                                {
                                    TriStrip triStrip = new TriStrip();

                                    triStrip.vertexList.Add(triStripIndex++);
                                    triStrip.vertexList.Add(triStripIndex++);
                                    triStrip.vertexList.Add(triStripIndex++);
                                    face.StripData.Add(triStrip);

                                    int vertex0 = indexList[i];
                                    int vertex1 = indexList[i + 1];
                                    int vertex2 = indexList[i + 2];

                                    Vertex2PositionMap.Add(vertex0);
                                    Vertex2PositionMap.Add(vertex1);
                                    Vertex2PositionMap.Add(vertex2);

                                    // PartMesh requires an equivalent normal
                                    //    We just point them all to the same, placeholder normal
                                    Vertex2NormalMap.Add(NormalList.Count - 1);         
                                    // NormalList.Count - 1 is the placeholder just appended.
                                    // Primitive normals were loaded before any group ran, so this
                                    // index sits after them and does not shift their indices.
                                    Vertex2NormalMap.Add(NormalList.Count - 1);
                                    Vertex2NormalMap.Add(NormalList.Count - 1);
                                }
                            }
                        }
                    },
                    {
                        PrimitiveType.LINE_STRIP_NV, (indexData) =>
                        {
                            {
                                // Every line strip list is concatenated into the single edge
                                // curve. Its indices are primitive vertex indices, which equal
                                // PositionList indices here.
                                foreach (var edgeIndexList in indexData)
                                {
                                    edgeCurve.EdgePositionIndices.AddRange(edgeIndexList);
                                }
                            }
                        }
                    }
                };


            // Loading positions and normals before the group loop keeps primitive indices valid
            // unchanged. For example, a TRIMESH2 placeholder added first would push every loaded
            // normal up one slot.
            for (int i = 0; i < primitives.VertexCount; i++)
            {
                PositionList.Add(primitives.GetVertex(i).ToCoords3f());
            }

            for (int i = 0; i < primitives.NormalCount; i++)
            {
                NormalList.Add(primitives.GetNormal(i).ToCoords3f());
            }

            foreach (PrimitiveGroup pg in primitives.PrimitiveGroups)
            {
                Action<IList<IList<int>>> processIndexData;
                // Group types without a handler are reported to the console and their indices are
                // not brought in.
                if (primitiveTypeToProcessFunc.TryGetValue(pg.GroupPrimitiveType, out processIndexData))
                {
                    processIndexData(pg.VertexIndexData);
                }
                else
                {
                    Console.WriteLine($"{pg.GroupPrimitiveType} is not supported!");
                }
            }

            // Added even when no supported group filled them, giving one face with no strips and
            // one edge with no indices.
            TriStripFaceList.Add(face);
            EdgeList.Add(edgeCurve);
        }

        /// <summary>
        /// Emits one TRIANGLE_STRIP_NV group per face, carrying its colour and pid, and one
        /// LINE_STRIP_NV group per edge. The pid is cast to uint, so a negative pid such as -1
        /// becomes 4294967295.
        /// </summary>
        public Primitives ToPrimitives()
        {
            Primitives primitives = new Primitives();

            foreach (TriStripFace face in TriStripFaceList)
            {
                PrimitiveGroup pg = new PrimitiveGroup(PrimitiveType.TRIANGLE_STRIP_NV, face.Color, GroupType.GROUP_SPECIFIED,
                    (uint)face.FacePid, 0.25f, LineFont.Solid);
                primitives.AddPrimitiveGroup(pg);

                foreach (TriStrip triStrip in face.StripData)
                {
                    List<int> indexList = new List<int>();
                    primitives.AddVertexIndexList(pg, indexList);

                    for (int index = 0; index < triStrip.vertexList.Count; index++)
                    {
                        // Each strip vertex is written as a normal index followed by a position
                        // index. This is the alternating layout the TRIANGLE_STRIP_NV handler in
                        // the Primitives constructor reads.
                        Coords3f normal = NormalList[Vertex2NormalMap[triStrip.vertexList[index]]];
                        indexList.Add(primitives.AddNormal(normal));

                        Coords3f position = PositionList[Vertex2PositionMap[triStrip.vertexList[index]]];
                        indexList.Add(primitives.AddVertex(position));
                    }
                }
            }

            foreach (EdgeCurve ec in EdgeList)
            {
                PrimitiveGroup pg = new PrimitiveGroup(PrimitiveType.LINE_STRIP_NV, Color4f.DefaultColor, GroupType.GROUP_SPECIFIED,
                    (uint)ec.EdgePid, 0.25f, LineFont.Solid);
                primitives.AddPrimitiveGroup(pg);

                List<int> indexList = new List<int>();
                primitives.AddVertexIndexList(pg, indexList);

                foreach (int pi in ec.EdgePositionIndices)
                {
                    // Edge indices go straight into PositionList, with no map in between.
                    Coords3f position = PositionList[pi];
                    indexList.Add(primitives.AddVertex(position));
                }
            }

            return primitives;
        }

        /// <summary>
        /// Builds a new mesh holding copies of the given faces, keeping only the vertices,
        /// positions and normals they use, each renumbered densely from 0. Faces are visited in
        /// this mesh's order and tested with List.Contains. Edges are not copied, and PartMeshType
        /// is not set on the result.
        /// </summary>
        private PartMesh CopyByFacelist(List<TriStripFace> faceListToCopy)
        {
            PartMesh copyMesh = new PartMesh();

            // build new lists of raw data, removing duplicate
            // data along the way
            Dictionary<int, int> oldVertexToNewMap = new Dictionary<int, int>();
            int vertexCount = 0;

            foreach (TriStripFace face in TriStripFaceList)
            {
                if (faceListToCopy.Contains(face) == false)
                {
                    continue;
                }

                TriStripFace triStripFace = face.Copy();

                foreach (TriStrip triStrip in triStripFace.StripData)
                {
                    List<int> triStripVertexIndices = new List<int>();

                    foreach (int vertex in triStrip.vertexList)
                    {
                        // vertexCount++ supplies the new numbers. With strips [5, 7, 9] and [9, 7,
                        // 11], the numbers become 5→0, 7→1, 9→2, 11→3, and the strips become [0,
                        // 1, 2] and [2, 1, 3]. The loops below index the copy's maps by
                        // pair.Value, so the values must run from 0 to the count minus one.
                        triStripVertexIndices.Add(oldVertexToNewMap.GetOrAdd(vertex, () => vertexCount++));
                    }

                    // The same strip object keeps its place in the copied face and receives the
                    // renumbered vertices.
                    triStrip.vertexList.Clear();
                    triStrip.vertexList.AddRange(triStripVertexIndices);
                }

                copyMesh.TriStripFaceList.Add(triStripFace);
            }

            {
                Dictionary<int, int> positionLinearizingMap = new Dictionary<int, int>();
                int positionLinearizingIndex = 0;
                // Each old position used by a kept vertex gets the next dense number on first
                // sight. If old vertices 5 and 7 use position 3 and vertex 9 uses position 1, then
                // 3→0 and 1→1, and the copy's map becomes [0, 0, 1].
                foreach (KeyValuePair<int, int> pair in oldVertexToNewMap)
                {
                    int oldPosition = Vertex2PositionMap[pair.Key];
                    if (!positionLinearizingMap.TryGetValue(oldPosition, out int newPosition))
                    {
                        newPosition = positionLinearizingIndex++;
                        positionLinearizingMap.Add(oldPosition, newPosition);
                        // Zero coordinates reserve the slot, and the loop below overwrites it with
                        // the real position.
                        copyMesh.PositionList.Add(new Coords3f(0, 0, 0));
                    }

                    // Gives the copy's map one entry per new vertex, so the loop below can write
                    // each entry at pair.Value.
                    copyMesh.Vertex2PositionMap.Add(0); // fake newPosition value for now
                }

                foreach (KeyValuePair<int, int> pair in positionLinearizingMap)
                {
                    Coords3f oldPosition = PositionList[pair.Key];
                    copyMesh.PositionList[pair.Value] = new Coords3f(oldPosition.x, oldPosition.y, oldPosition.z);
                }

                foreach (KeyValuePair<int, int> pair in oldVertexToNewMap)
                {
                    copyMesh.Vertex2PositionMap[pair.Value] =
                        positionLinearizingMap[Vertex2PositionMap[pair.Key]];
                }

                {
                    // Same three passes for normals: number each used normal once, copy its
                    // components into the reserved slot, then fill Vertex2NormalMap by new vertex
                    // number.
                    Dictionary<int, int> normalLinearizingMap = new Dictionary<int, int>();
                    int normalLinearizingIndex = 0;
                    foreach (KeyValuePair<int, int> pair in oldVertexToNewMap)
                    {
                        int oldNormal = Vertex2NormalMap[pair.Key];
                        if (!normalLinearizingMap.TryGetValue(oldNormal, out int newNormal))
                        {
                            newNormal = normalLinearizingIndex++;
                            normalLinearizingMap.Add(oldNormal, newNormal);
                            copyMesh.NormalList.Add(new Coords3f(0, 0, 0));
                        }

                        copyMesh.Vertex2NormalMap.Add(0); // fake newNormal value for now
                    }

                    foreach (KeyValuePair<int, int> pair in normalLinearizingMap)
                    {
                        Coords3f oldNormal = NormalList[pair.Key];
                        copyMesh.NormalList[pair.Value] = new Coords3f(oldNormal.x, oldNormal.y, oldNormal.z);
                    }

                    foreach (KeyValuePair<int, int> pair in oldVertexToNewMap)
                    {
                        copyMesh.Vertex2NormalMap[pair.Value] =
                            normalLinearizingMap[Vertex2NormalMap[pair.Key]];
                    }

                    // Positions used only by edges were not carried over, since only face vertices
                    // were walked.
                    return copyMesh;
                }
            }
        }

        /// <summary>
        /// Colours are compared by their packed ToUint32 values. HasColorAttribute is not checked,
        /// so uncoloured faces match on whatever Color holds. The result has no edges.
        /// </summary>
        public PartMesh CopyByColor(Color4f color)
        {
            List<TriStripFace> faceListByColor = new List<TriStripFace>();
            foreach (TriStripFace face in TriStripFaceList)
            {
                if (face.Color.ToUint32() == color.ToUint32())
                {
                    faceListByColor.Add(face);
                }
            }

            return CopyByFacelist(faceListByColor);
        }

        public void Append(PartMesh inMesh)
        {
            // Append strips from merged mesh
            int triStripOffset = Vertex2PositionMap.Count;
            foreach (TriStripFace inFace in inMesh.TriStripFaceList)
            {
                // Face pids are copied as they are, so two faces may end up sharing a pid.
                // FindFace then returns the earlier one, and GetIndexedFaceSnapshot reports a
                // duplicate.
                TriStripFace faceCopy = inFace.Copy();
                foreach (TriStrip strip in faceCopy.StripData)
                {
                    for (int i = 0; i < strip.vertexList.Count; i++)
                    {
                        strip.vertexList[i] += triStripOffset;
                    }
                }
                TriStripFaceList.Add(faceCopy);
            }

            // Taken before any incoming positions or normals are added, so incoming map entries
            // and edge indices land on the appended copies. With 4 positions and 1 normal already
            // present, incoming entries 0 become 4 and 1.
            int positionOffset = PositionList.Count;
            int normalOffset = NormalList.Count;


            // Append position/normal data from mesh
            foreach (Coords3f inPosition in inMesh.PositionList)
            {
                PositionList.Add(new Coords3f(inPosition.x, inPosition.y, inPosition.z));
            }
            foreach (Coords3f inNormal in inMesh.NormalList)
            {
                NormalList.Add(new Coords3f(inNormal.x, inNormal.y, inNormal.z));
            }
            foreach (int inPositionIndex in inMesh.Vertex2PositionMap)
            {
                Vertex2PositionMap.Add(inPositionIndex + positionOffset);
            }
            foreach (int inNormalIndex in inMesh.Vertex2NormalMap)
            {
                Vertex2NormalMap.Add(inNormalIndex + normalOffset);
            }

            // Append edges from merged mesh
            foreach (EdgeCurve inEdgeCurve in inMesh.EdgeList)
            {
                EdgeCurve edgeCurveCopy = inEdgeCurve.Copy();
                for (int i = 0; i < edgeCurveCopy.EdgePositionIndices.Count; i++)
                {
                    // Edge indices are position indices, so they shift by positionOffset rather
                    // than triStripOffset.
                    edgeCurveCopy.EdgePositionIndices[i] += positionOffset;
                }
                EdgeList.Add(edgeCurveCopy);
            }
        }

        public void AppendStrips(PartMesh inMesh)
        {
            // STrangely conceptular, but conceptionally very close to what 
            // video cards want to see.  This function appends all strip data from one partmesh
            // into this partmesh.
            if (TriStripFaceList.Count == 0)
            {
                // An empty mesh takes everything through Append, including edges. The grouping
                // path below does not append edges.
                Append(inMesh);
                return;
            }

            // Append strips from merged mesh
            int triStripOffset = Vertex2PositionMap.Count;
            foreach (TriStripFace inFace in inMesh.TriStripFaceList)
            {
                TriStripFace faceCopy = inFace.Copy();
                // Find an approprate face to put strip into
                TriStripFace faceToPutRWCopy = null;
                // Matches either when both faces lack a colour or when both have one and the
                // colours are equal. The loop does not stop at the first match, so the last
                // matching face in the list receives the strips.
                foreach (TriStripFace faceInOurMesh in TriStripFaceList)
                {
                    if (faceInOurMesh.HasColorAttribute == false && faceCopy.HasColorAttribute == false)
                    {
                        faceToPutRWCopy = faceInOurMesh;
                    }
                    else if (faceInOurMesh.HasColorAttribute == true && faceCopy.HasColorAttribute == true)
                    {
                        if (faceInOurMesh.Color.Equals(faceCopy.Color))
                        {
                            faceToPutRWCopy = faceInOurMesh;
                        }
                    }
                }
                // Make appropriate face if we couldn't find one
                if (faceToPutRWCopy == null)
                {
                    // Takes the incoming face's colour state. Its pid is not set here.
                    faceToPutRWCopy = new TriStripFace();
                    faceToPutRWCopy.HasColorAttribute = inFace.HasColorAttribute;
                    faceToPutRWCopy.Color = inFace.Color;
                    TriStripFaceList.Add(faceToPutRWCopy);
                }


                foreach (TriStrip strip in faceCopy.StripData)
                {
                    for (int i = 0; i < strip.vertexList.Count; i++)
                    {
                        // Same vertex shift as in Append, so the strip stays aligned with the map
                        // entries appended below.
                        strip.vertexList[i] += triStripOffset;
                    }
                    faceToPutRWCopy.StripData.Add(strip);
                }
            }


            // Append position/normal data from mesh
            int positionOffset = PositionList.Count;
            int normalOffset = NormalList.Count;

            foreach (Coords3f inPosition in inMesh.PositionList)
            {
                PositionList.Add(new Coords3f(inPosition.x, inPosition.y, inPosition.z));
            }
            foreach (Coords3f inNormal in inMesh.NormalList)
            {
                NormalList.Add(new Coords3f(inNormal.x, inNormal.y, inNormal.z));
            }
            for (int i = 0; i < inMesh.Vertex2PositionMap.Count; i++)
            {
                Vertex2PositionMap.Add(inMesh.Vertex2PositionMap[i] + positionOffset);
            }
            for (int i = 0; i < inMesh.Vertex2NormalMap.Count; i++)
            {
                Vertex2NormalMap.Add(inMesh.Vertex2NormalMap[i] + normalOffset);
            }
        }

        /// <summary>
        /// Compression afterwards drops every vertex, position and normal left unreferenced once
        /// the face is gone.
        /// </summary>
        private void KillFaceFromMesh(TriStripFace deadFace)
        {

            // Remove face from list
            TriStripFaceList.Remove(deadFace);

            // Compress mesh
            CompressMeshLists();
        }

        /// <summary>
        /// Only the first face with the pid is removed. Throws when no face has it or when the mesh
        /// has no vertices.
        /// </summary>
        public void RemoveFace(int inFacePid)
        {
            TriStripFace deadFace = FindFace(inFacePid);
            if (deadFace == null)
            {
                throw new Exception("Face pid not found");
            }
            if (Vertex2PositionMap.Count == 0)
            {
                throw new Exception("Cannot remove from empty mesh");
            }

            KillFaceFromMesh(deadFace);
        }

        public void RemoveStrips(List<TriStrip> strips)
        {

            // Turn strips into a dictionary
            Dictionary<TriStrip, bool> stripDictionary = new Dictionary<TriStrip, bool>();
            // Dictionary.Add throws ArgumentException if the same strip appears twice in strips.
            // Lookups use TriStrip's own equality and hash code.
            foreach (TriStrip strip in strips)
            {
                stripDictionary.Add(strip, true);
            }

            // Remove "strips"
            foreach (TriStripFace face in TriStripFaceList)
            {
                // Iterating a snapshot lets Remove change face.StripData during the loop. Faces
                // left with no strips stay in the list.
                List<TriStrip> newListOfStrips = new List<TriStrip>();
                newListOfStrips.AddRange(face.StripData);
                foreach (TriStrip strip in newListOfStrips)
                {
                    if (stripDictionary.ContainsKey(strip))
                    {
                        face.StripData.Remove(strip);
                    }
                }
            }


            // "Compress" mesh
            CompressMeshLists();
        }

        // Mutator will compress mesh by removing vertices that aren't referenced by trip strips any more
        private void CompressMeshLists()
        {
            // Total hack, but is easier to copy the lists with a copy method
            // then to purge the lists manually and deal with index data manually.
            PartMesh copyMesh = CopyByFacelist(TriStripFaceList);

            // Edges index PositionList directly, so record where each old position lands. The
            // order matches the one CopyByFacelist uses when it numbers positions.
            Dictionary<int, int> oldToNewPosition = new Dictionary<int, int>();
            // Edges are not part of that copy, so this walk records each face-used position's new
            // number for the edge renumbering below.
            foreach (TriStripFace face in TriStripFaceList)
            {
                foreach (TriStrip strip in face.StripData)
                {
                    foreach (int vertex in strip.vertexList)
                    {
                        int oldPosition = Vertex2PositionMap[vertex];
                        if (!oldToNewPosition.ContainsKey(oldPosition))
                        {
                            oldToNewPosition.Add(oldPosition, oldToNewPosition.Count);
                        }
                    }
                }
            }
            // Kept because PositionList is cleared below, while edge-only positions still have to
            // be read from the old list.
            List<Coords3f> oldPositions = new List<Coords3f>(PositionList);

            // Copy data back into place
            TriStripFaceList.Clear();
            // The faces are replaced by their copies, so face objects obtained before this call,
            // for example from FindFace, are no longer in the list.
            TriStripFaceList.AddRange(copyMesh.TriStripFaceList);

            PositionList.Clear();
            PositionList.AddRange(copyMesh.PositionList);

            // Renumber edge indices; positions used only by edges are kept at the end of the list.
            for (int e = 0; e < EdgeList.Count; e++)
            {
                EdgeCurve edgeCurve = EdgeList[e].Copy();
                for (int i = 0; i < edgeCurve.EdgePositionIndices.Count; i++)
                {
                    int oldIndex = edgeCurve.EdgePositionIndices[i];
                    // Example: faces use positions 4 then 2, and an edge holds [2, 9].
                    // PositionList becomes [p4, p2], 2 maps to 1, and 9 is appended at 2, so the
                    // edge becomes [1, 2].
                    if (!oldToNewPosition.TryGetValue(oldIndex, out int newIndex))
                    {
                        newIndex = PositionList.Count;
                        PositionList.Add(oldPositions[oldIndex]);
                        oldToNewPosition.Add(oldIndex, newIndex);
                    }
                    edgeCurve.EdgePositionIndices[i] = newIndex;
                }
                // Each edge is replaced by a renumbered copy rather than edited in place.
                EdgeList[e] = edgeCurve;
            }

            NormalList.Clear();
            NormalList.AddRange(copyMesh.NormalList);

            Vertex2PositionMap.Clear();
            Vertex2PositionMap.AddRange(copyMesh.Vertex2PositionMap);

            Vertex2NormalMap.Clear();
            Vertex2NormalMap.AddRange(copyMesh.Vertex2NormalMap);
        }


        public void ZeroOutFace(TriStripFace deadFace)
        {
            // Sets every position the face's vertices reach to the origin. Positions shared with
            // other faces or edges move too, and no list changes length.
            foreach (TriStrip strip in deadFace.StripData)
            {
                foreach (int index in strip.vertexList)
                {
                    Coords3f pos = PositionList[Vertex2PositionMap[index]];
                    pos.x = pos.y = pos.z = 0;
                    // Storing the changed value back is what takes effect if Coords3f is a value
                    // type, since pos would then be a copy.
                    PositionList[Vertex2PositionMap[index]] = pos;
                }
            }
        }

        /// <summary>
        /// Traverses mesh to find a triStripFace that contains inFacePid.
        /// </summary>
        /// <param name="inFacePid"></param>
        /// <returns>Returns the mesh face or null if it doesn't exist</returns>
        public TriStripFace FindFace(int inFacePid)
        {
            // First face with the pid, or null, because List.Find returns the default value when
            // nothing matches.
            return TriStripFaceList.Find(item => item.FacePid == inFacePid);
        }

        /// <summary>
        /// Builds a fresh dictionary over the same face objects. When pids repeat, the first face
        /// in list order is kept and later ones are only reported.
        /// </summary>
        public Dictionary<int, TriStripFace> GetIndexedFaceSnapshot()
        {
            Dictionary<int, TriStripFace> pidToFaceMap = new Dictionary<int, TriStripFace>();
            foreach (TriStripFace face in TriStripFaceList)
            {
                int pid = face.FacePid;

                if (pidToFaceMap.ContainsKey(pid) == false)
                {
                    pidToFaceMap.Add(pid, face);
                }
                else
                {
                    Console.WriteLine("Problem:  duplicate face pid found!");
                }
            }

            return pidToFaceMap;
        }
        
        /// <summary>
        /// Applies transform to mesh positions and normals
        /// </summary>
        /// <param name="inTransform"></param>
        public void ApplyTransform(Matrix4x4 inTransform)
        {
            // Positions go through TransformPosition and normals through TransformNormal, each
            // widened to double and narrowed back to float. Maps and edge indices stay valid
            // because no list changes length.
            for(int i=0; i < PositionList.Count; i++)
            {
                Vector3d newPosition = new Vector3d(PositionList[i].x, PositionList[i].y, PositionList[i].z);
                Vector3d transformedPosition = inTransform.TransformPosition(newPosition);
                Coords3f convertedPosition = new Coords3f((float)transformedPosition.X, (float)transformedPosition.Y, (float)transformedPosition.Z);
                this.PositionList[i] = convertedPosition;
            }

            for (int i = 0; i < NormalList.Count; i++)
            {
                Vector3d newNormal = new Vector3d(NormalList[i].x, NormalList[i].y, NormalList[i].z);
                Vector3d transformedNormal = inTransform.TransformNormal(newNormal);
                Coords3f convertedNormal = new Coords3f((float)transformedNormal.X, (float)transformedNormal.Y, (float)transformedNormal.Z);
                this.NormalList[i] = convertedNormal;
            }
        }


        /// <summary>
        /// Gets the bounding box of the entire mesh
        /// </summary>
        public BBox GetBBox()
        {
            // Covers every entry in PositionList, including positions used only by edges or by no
            // face. With no positions, the box is returned exactly as constructed.
            BBox bbox = new BBox();
            foreach (Coords3f c in PositionList)
            {
                Vector3d newCorner = new Vector3d(c.x, c.y, c.z);
                bbox.Add(newCorner);
            }

            return bbox;
        }

        /// <summary>
        /// Gets the bounding box of the given trip strip face
        /// </summary>
        /// <param name="inMeshFace"></param>
        public BBox GetBBox(TriStripFace inMeshFace)
        {

            BBox bbox = new BBox();
            // Goes through the vertex map, so a position shared by several vertices is added more
            // than once, which leaves the bounds unchanged.
            foreach (TriStrip strip in inMeshFace.StripData)
            {
                foreach (int index in strip.vertexList)
                {
                    int positionIndex = Vertex2PositionMap[index];
                    Coords3f position = PositionList[positionIndex];

                    bbox.Add(position.x, position.y, position.z);
                }
            }

            return bbox;
        }

        public BBox GetBBox(EdgeCurve edgeCurve)
        {
            BBox bbox = new BBox();
            // Edge indices are used as PositionList indices directly.
            foreach (int positionIndex in edgeCurve.EdgePositionIndices)
            {
                var position = PositionList[positionIndex];
                bbox.Add(position.x, position.y, position.z);
            }

            return bbox;
        }

        public HashSet<int> GetPositionIndices(TriStripFace meshFace)
        {
            // The set removes repeats. A strip [0, 1, 2] with map entries [3, 3, 5] gives {3, 5}.
            HashSet<int> indices = new HashSet<int>();

            foreach (TriStrip strip in meshFace.StripData)
            {
                foreach (int index in strip.vertexList)
                {
                    int positionIndex = Vertex2PositionMap[index];
                    indices.Add(positionIndex);
                }
            }

            return indices;
        }

        /// <summary>
        /// Calculates the centroid of a mesh and outputs the total surface area
        /// </summary>
        /// <param name="inMeshFace"></param>
        /// <param name="surfaceArea"></param>
        /// <returns></returns>
        public Vector3d GetCentroidAndArea(TriStripFace inMeshFace, out double surfaceArea)
        {
            surfaceArea = 0.0;
            Vector3d simpleCentroid = new Vector3d(0, 0, 0);
            Vector3d volumeCentroidBuildIndex = new Vector3d(0, 0, 0);

            // Get centroid
            foreach (TriStrip strip in inMeshFace.StripData)
            {
                // Loop through all sets of three vertices belonging to face
                for (int i = 0; i < strip.vertexList.Count - 2; i++)
                {
                    // Compute local surface area and keep adding individual triangular surfaces to total surface area
                    Vector3d[] pts = new Vector3d[3];
                    for (int j = 0; j < 3; j++)
                    {
                        // For even i the three vertices are read backwards (i+2, i+1, i); for odd
                        // i they are read forwards (i, i+1, i+2).
                        int lookUpJ = i % 2 == 0 ? 2 - j : j;
                        int index = strip.vertexList[i + lookUpJ];
                        int positionIndex = Vertex2PositionMap[index];
                        Coords3f position = PositionList[positionIndex];
                        pts[j] = new Vector3d(position.x, position.y, position.z);
                    }
                    Vector3d d1 = new Vector3d(pts[0], pts[1]);
                    Vector3d d2 = new Vector3d(pts[0], pts[2]);
                    // Half the cross product length of two sides is the triangle area. For
                    // (0,0,0), (1,0,0), (0,1,0) it is 0.5, with center (1/3, 1/3, 0).
                    double localSurfaceArea = 0.5f * d1.Cross(d2).Length();
                    surfaceArea += localSurfaceArea;
                    
                    // Get centroid of local triangle using naive algorithm.  Result is basically the average of 
                    // three corresponding input points.
                    Vector3d centerOfMass = new Vector3d(0, 0, 0);
                    for (int j=0; j < 3; j++)
                    {
                        centerOfMass.AddInPlace(pts[j]);
                    }
                    centerOfMass.ScaleInPlace(1.0 / 3.0);
                    simpleCentroid.AddInPlace(centerOfMass);

                    // Add input centroid, weighted by local surface area
                    volumeCentroidBuildIndex.ScaleAndAddInPlace(centerOfMass, localSurfaceArea);
                }
            }

            // Something is wrong, just use typical centroid calculations.
            if (surfaceArea <= 0.00000001)
                return simpleCentroid;
            else
                return volumeCentroidBuildIndex.Scale(1.0 / surfaceArea);
        }

        public int GetNumberOfPolygons()
        {
            int polygonCount = 0;
            // A strip of 4 vertices adds 2. An empty strip would add −2, and a one-vertex strip
            // −1.
            foreach (TriStripFace face in TriStripFaceList)
            {
                foreach (TriStrip strip in face.StripData)
                {
                    // Assumes triStrip has at least 3 verts
                    polygonCount += (strip.vertexList.Count - 2); 
                }
            }
            return polygonCount;
        }
        /// <summary>
        /// Folds PrimitiveHelpers.GetMostExtreme over every position, starting from the first, so
        /// the result is always one of the stored positions. With no positions it returns the
        /// origin.
        /// </summary>
        public Coords3f GetExtremePoint()
        {
            if(PositionList.Count > 0)
            {
                Coords3f minPos = PositionList[0];
                foreach (Coords3f curPos in PositionList)
                {
                    minPos = PrimitiveHelpers.GetMostExtreme(curPos, minPos);
                }
                return minPos;
            }
            else
            {
                return new Coords3f(0, 0, 0);
            }
        }

        /// <summary>
        /// Starts from the first vertex of the first strip and folds over every strip vertex. A
        /// face with no strips returns the origin, and an empty first strip throws on
        /// vertexList[0].
        /// </summary>
        public Coords3f GetExtremePoint(TriStripFace inMeshFace)
        {
            if (inMeshFace.StripData.Count > 0)
            {
                int index0 = inMeshFace.StripData[0].vertexList[0];
                int positionIndex0 = Vertex2PositionMap[index0];
                Coords3f minPos = PositionList[positionIndex0];
                foreach (TriStrip strip in inMeshFace.StripData)
                {
                    foreach (int index in strip.vertexList)
                    {
                        int positionIndex = Vertex2PositionMap[index];
                        Coords3f position = PositionList[positionIndex];
                        minPos = PrimitiveHelpers.GetMostExtreme(position, minPos);
                    }
                }
                return minPos;
            }
            else
            {
                return new Coords3f(0, 0, 0);
            }
        }
    }
}
