using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System.Collections.Generic;


namespace Selmevex.Core.Framework.Kernel
{

   /// <summary>
   /// Interface for an Kernel Part (or body).
   /// </summary>
   public interface IKernelPart : IKernelComponent
   {
      /// <summary>
      /// Object Id of the brep file
      /// </summary>
      int BrepId { get; }
      /// <summary>
      /// Part operations mostly report success as bool. The tessellate calls report through
      /// IOutputArgs.
      /// </summary>
      List<IKernelEdge> GetKernelEdges();
      List<IKernelFace> GetKernelFaces();
      /// <summary>
      /// The mesh is passed by ref and filled in. The timestamp and double-sided flag come back as
      /// outputs.
      /// </summary>
      IOutputArgs Tessellate(MeshControls inMeshSettings, ref PartMesh outMesh, out uint outTimeStamp, out bool outIsDoubleSided);
      /// <summary>
      /// This is like Tessellate, but the body is cut by the planes first. An empty list should
      /// match a plain tessellation.
      /// </summary>
      IOutputArgs TessellateAfterIntersectingWithClippingPlanes(MeshControls inMeshSettings, IList<Plane3d> clippingPlanes, ref PartMesh outMesh, out uint outTimeStamp, out bool outIsDoubleSided);
      BBox GetBoundIngBox();
      /// <summary>
      /// Calculates the mass properties for the body and returns them in a matrix
      /// Matrix consists of 
      /// volume (First Element in Matrix first row)
      /// centroid x (First Element in Matrix second row)
      /// centroid y (Second Element in Matrix second row)
      /// centroid z (Third Element in Matrix second row)
      /// </summary>
      /// <returns>4x4 Matrix with above defined elements</returns>
      Matrix4x4 GetMassProperties();
      /// <summary>
      /// The point is written into the vector that is passed in. The return value reports whether
      /// one was found.
      /// </summary>
      bool GetPointOn(Vector3d outPoint);
      Vector3d GetExtremePoint();
      double ClosestDistanceFromPoint(Vector3d inPoint);
      /// <summary>
      /// Calculates the center point of the body. 
      /// </summary>
      /// <param name="outCentroid">Out point location</param>
      /// <returns>Centerpoint of the bound box</returns>
      double GetBoxedCentroid(Vector3d outCentroid);
      /// <summary>
      /// The persistent id matches FacePersistentId on IKernelFace.
      /// </summary>
      IKernelFace FindFaceByPersistentId(int inPersistentId);
      void SetColor(float inR, float inG, float inB);
      void Delete();
      /// <summary>
      /// Gets the Brep data for the part
      /// </summary>
      /// <param name="outDataSize">Out data size</param>
      /// <returns>The byte array Brep</returns>
      byte[] GetBrepData(out int outDataSize);
      /// <summary>
      /// This method attempt to upgrade the Brep data to the latest version of PARASOLID kernel format.
      /// </summary>
      /// <returns>The byte array Brep</returns>
      byte[] UpgradeBrepData();
      /// <summary>
      /// There are three separate checks, so a part can pass one check and fail another.
      /// </summary>
      bool IsValid();
      bool PassesGeometryChecks();
      bool PassesCorruptionChecks();
      bool CullFaces(List<int> inFacePids);
      bool ColorFaces(List<int> inFacePids, Color4f color);
      List<int> GetFacePids();
      List<int> GetEdgePids();
      bool IsNonManifold();
      bool IsGeneral();
      /// <summary>
      /// Separate/decompose disjoint bodies/parts 
      /// </summary>
      /// <returns>Ids of the separated bodies</returns>
      List<int> MakeDisjointBodies();
      bool IsSolid();
      bool IsShell();
      bool IsWire();
      /// <summary>
      /// These predicates classify the body type. A mixed-dimension body can fail IsSolid, IsShell
      /// and IsWire alike.
      /// </summary>
      bool IsAcorn();
      bool IsMinimum();
      bool IsMixedDimension();
      int GetNumberOfSolidRegions();
      int GetNumberOfShellRegions();
      /// <summary>
      /// The faces listed in inExcludedFacePids are left out of the resulting shell.
      /// </summary>
      IKernelPart ConvertToShell(List<int> inExcludedFacePids);
      void MakeVoidShell();
      IKernelPart CreateEmptyBody();
      void ApplyTransform(Matrix4x4 transform);
      void DetachSelmevexPersistentIdAttributes();
      void CreateXtEntityIdsFromFaceAndEdgePids();
      void ConvertToSolid();
      /// <summary>
      /// Get an Attribute Id for a known tag number (Persistent ID) and a retrieval string.
      /// </summary>
      /// <param name="inTag"></param>
      /// <param name="inAttribute"></param>
      /// <returns></returns>
      int GetIdAttribute(int inTag, string inAttribute);
      Primitives.Primitives TessellateAsPolyline();
      int GetIdAttributeFromPsTag(int psTag, string inAttribute);
      string GetSelmevexIdAttribute(int psTag);
      int TryGetBrepId();
   }

   /// <summary>
   /// Interface for an Kernel Repair.
   /// </summary>
   public interface IKernelRepair
   {
      /// <summary>
      /// Helpers for finding and removing small or sliver geometry and for sewing sheets, driven by
      /// tolerances.
      /// </summary>
      List<IKernelFace> FindSliverFaces(IKernelPart part, double sliverTolerance);
      List<IKernelFace> FindSmallFaces(IKernelPart part, double radiusTolerance);
      bool RemoveSmallEntity(IKernelPart part, bool removeSpikes, double spikeTolerance, bool removeSmallEdges, double smallEdgesTolerance, bool removeSmallFaces, double smallFacesTolerance, bool removeSliverFaces, double sliverFacesTolerance);
      List<IKernelPart> HealAndSew(List<IKernelPart> sheetParts, double tolerance);
      /// <summary>
      /// Returns an int count or status, unlike HealAndSew, which returns the sewn parts.
      /// </summary>
      int SewSheetBodiesInAssembly(IKernelAssembly rootAssembly, ImportOptions importOptions);
   }


}
