/*
 * Declares a triangle-strip mesh of faces and edge curves built over position and normal lists,
 * with separate vertex-to-position and vertex-to-normal maps. Faces and edges are found by pid or
 * by index, and they can be added, removed, merged and renumbered. The whole mesh can be
 * transformed. The mesh can be copied whole, with flipped normals or by color, and it can be
 * appended with another mesh, welded, converted to IPrimitives, and written to or read from XML.
 */
using System.Collections.Generic;
using System.Xml;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    public interface IPartMesh
    {
        PartMeshType PartMeshType { get; set; }
        IEnumerable<ITriStripFace> TriStripFaceList { get; }
        IEnumerable<IFaceEdges> FaceEdges();
        IEnumerable<IEdgeCurve> EdgeList { get; }

        List<Coords3f> PositionList { get; }
        List<Coords3f> NormalList { get; }
        List<int> Vertex2PositionMap { get; }
        List<int> Vertex2NormalMap { get; }
        int GetNumberOfPolygons();
        double GetSurfaceArea();
        IPartMesh Copy();
        IPartMesh CopyWithFlippedNormals();
        IPartMesh CopyByColor(Utility.Math.Color4f color);
        int MeshMemoryUsage { get; }
        int FaceCount { get; }
        int GetHighestFacePid();
        void RenumberFacePids(int facePidOffset);
        void Append(IPartMesh inMesh);
        void AppendStrips(IPartMesh inMesh);
        /// <summary>
        /// Faces can be removed one at a time or as a sequence of pids, while ZeroOutFace takes the
        /// face object itself.
        /// </summary>
        void RemoveFace(int inFacePid);
        void RemoveFaces(IEnumerable<int> inFacePids);
        void ZeroOutFace(ITriStripFace deadFace);
        void ApplyTransform(Matrix4x4 inTransform);
        BBox GetBBox();
        BBox GetBBox(ITriStripFace inFace);
        BBox GetBBox(EdgeCurve edgeCurve);
        HashSet<int> GetPositionIndices(ITriStripFace meshFace);
        Vector3d GetCentroidAndArea(ITriStripFace inMeshFace, out double area);
        Coords3f GetExtremePoint(ITriStripFace inFace);
        ITriStripFace FindFace(int inFacePid);
        IPartMesh WeldVertices(double toleranceInMeters);
        bool MeshHasNaN();
        void RemoveStrips(List<TriStrip> strips);
        /// <summary>
        /// ReadXml takes the CAD document version along with the reader, while WriteXml takes only
        /// a writer.
        /// </summary>
        void ReadXml(XmlReader reader, System.Version cadDocVersion);
        void WriteXml(XmlWriter writer);
        void BurnDefaultColorIntoMesh(Utility.Math.Color4f defaultPartColor);
        void AddFace(ITriStripFace face);
        void ClearFaces();
        ITriStripFace GetFace(int index);
        void InsertFaceAtBeginning(ITriStripFace face);
        void AddEdge(IEdgeCurve edge);
        void ClearEdges();
        IEdgeCurve GetEdge(int index);
        IEdgeCurve FindEdgeByPid(int edgePid);
        /// <summary>
        /// The first argument is the pid of the face that persists and the second is the pid of the
        /// face merged into it, so the argument order matters.
        /// </summary>
        void MergeFaces(int faceIdToPersist, int faceIdToBeMerged);
        Utility.Math.Color4f DominantColor { get; }

        IPrimitives ToPrimitives();
        void CompressAndMergeFaceAndEdgeIndices(bool joinVertexData);
        void MergeFaceIndices();
        void Compress();
        uint GetLargestFaceId();
        Dictionary<int, ITriStripFace> GetIndexedFaceSnapshot();
    }
}
