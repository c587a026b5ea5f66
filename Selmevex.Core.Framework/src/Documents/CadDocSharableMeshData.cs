/*
 * Wraps a finished part mesh and the MeshControls used to build it, and counts its triangles once
 * at construction. The mesh and controls cannot be replaced, but TimeStamp, NumberOfPolygons and
 * SourceBrepVariantKey stay settable. The face list stays empty until PopulateVizFaceData rebuilds
 * it from the mesh's tri-strip faces, or until AddFace appends to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A part mesh with the controls it was made with and the visualisation faces found on it.
    /// </summary>
    [Serializable]
    public class CadDocSharableMeshData : CadDocSharableHeavyData, ICadSharableMeshData
    {
        private readonly PartMesh mesh;
        private readonly MeshControls meshControls;
        private readonly List<ICadFace> faces = new List<ICadFace>();

        public CadDocSharableMeshData(ICadPart ownerPart, string processKey, PartMesh mesh, MeshControls meshControls, uint timeStamp, bool isDoubleSided, int sourceBrepVariantKey)
            : base(ownerPart, processKey)
        {
            this.mesh = mesh;
            this.meshControls = meshControls;
            TimeStamp = timeStamp;
            IsDoubleSided = isDoubleSided;
            SourceBrepVariantKey = sourceBrepVariantKey;
            // Counted only here, so later changes to the mesh are not reflected unless
            // NumberOfPolygons is set again.
            NumberOfPolygons = CountTriangles(mesh);
        }

        /// <summary>
        /// Number of triangles in the strips of the mesh.
        /// </summary>
        public static int CountTriangles(PartMesh partMesh)
        {
            if (partMesh == null)
                return 0;
            // A strip of n vertices yields n - 2 triangles, so strips of 5 and 3 vertices give 3 +
            // 1 = 4. Strips with fewer than 3 vertices count as 0 instead of going negative.
            return partMesh.TriStripFaceList.SelectMany(f => f.StripData).Sum(s => System.Math.Max(0, s.vertexList.Count - 2));
        }

        public PartMesh GetMesh() => mesh;

        public MeshControls GetMeshControls() => meshControls;

        public uint TimeStamp { get; set; }

        public bool IsDoubleSided { get; }

        public int NumberOfPolygons { get; set; }

        /// <summary>
        /// Gives 0 when there is no mesh, matching CountTriangles.
        /// </summary>
        public int NumberOfTriStripFaces => mesh?.FaceCount ?? 0;

        public int SourceBrepVariantKey { get; set; }

        public int FaceCount => faces.Count;

        public IList<ICadFace> FindFacesByFingerprint(ICoreFingerprint fingerprint)
        {
            // Equals is called on the argument, so a null fingerprint throws.
            return faces.Where(f => fingerprint.Equals(f.Fingerprint)).ToList();
        }

        public ICadFace FindFaceByPid(int facePid)
        {
            return faces.FirstOrDefault(f => f.FacePid == facePid);
        }

        public IEnumerable<ICadFace> GetFaces() => faces;

        public ICadFace GetFirstAddedFace() => faces.FirstOrDefault();

        /// <summary>
        /// One visualisation face for every tri-strip face of the mesh, replacing the earlier ones.
        /// </summary>
        public void PopulateVizFaceData(ICadPart ownerPart)
        {
            // Clearing first lets the call be repeated without duplicates. It also discards faces
            // added through AddFace, and a null mesh leaves the list empty.
            faces.Clear();
            if (mesh == null)
                return;
            foreach (var face in mesh.TriStripFaceList)
                faces.Add(new CadDocVizFace(ownerPart, face.FacePid, new CadGeometricSignature(), face.HasColorAttribute, face.Color));
        }

        public void AddFace(ICadVizFace face)
        {
            faces.Add(face);
        }
    }
}
