using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// ICadPart is the interface for an atom in the 
    /// design graph.  It is a reusable design object that has
    /// no placement, its newWorldTransform is calculated by the graph.
    /// ICadPart contains a state that determines how it behaves.
    /// Parts can be duplicated with a ICadInstance for sub assemblies.
    /// </summary>
    public interface ICadPart : ICadDagComponent,
                                ICadEntity,
                                ICadVariant,
                                IFingerprintable,
                                IDynamicObject,
                                IMeshControls
    {
        /// <summary>
        /// This bool flags whether an imported part/subassembly contains any geometry.
        /// </summary>
        bool HasGeometry { get; set; }
                                
        /// <summary>
        /// BBox for this part in part local space.
        /// </summary>
        BBox BBox { get; set; }

        /// <summary>
        /// The color defined when created.
        /// </summary>
        Color4f DefaultColor { get; set; }

        /// <summary>
        /// The dominant color computed from all material groups on the part.
        /// </summary>
        Color4f DominantColor { get; }

        /// <summary>
        /// Returns bodies that can be replaced by another importer.  If the importer is a fake partable then
        /// this will return a single body that fills the part's mesh.  Use BodiesCount to determine how many
        /// bodies there are.  
        /// </summary>
        /// <remarks>This will throw when called on a part in a collapsed assembly.</remarks>
        IEnumerable<ICadModifiableBody> ModifiableBodies { get; }

        /// <summary>
        /// Count of the entries ModifiableBodies yields; read it to size work without enumerating,
        /// since enumerating throws on a part in a collapsed assembly.
        /// </summary>
        int ModifiableBodiesCount { get; }

        /// <summary>
        /// The bodies defined by this part.
        /// </summary>
        IEnumerable<ICadBody> Bodies { get; }
        /// <summary>
        /// Count of the entries Bodies yields, kept beside the enumerable so callers can check for
        /// an empty part without walking it.
        /// </summary>
        int BodiesCount { get; }

        /// <summary>
        /// Add a fully formed body to the part with a unique name.  
        /// </summary>
        /// <remarks>bodyName must not be empty since that causes a crash during body sync.</remarks>
        ICadBody AddNamedBody( PartMesh bodyMesh, String bodyName);

        /// <summary>
        /// Add a body that does not set the FacePidOffsetIndex.  For kernels that emit
        /// unique pids we only need to set the offset to avoid collisions.
        /// </summary>
        ICadBody AddNamedBodyWithoutFacePidOffsets(PartMesh bodyMesh, String bodyName);

        /// <summary>
        /// Copy all the bodies stored in the child occurrence instances to this part.
        /// </summary>
        void BuildPartSignatureFromBodies();

        /// <summary>
        /// Find a body by name.  Returns null if the name cannot be found.
        /// </summary>
        ICadBody BodyByName(String name);

        /// <summary>
        /// BRep data for this part.
        /// </summary>
        ICadSharableBrepData SetBrepData(byte[] brepData, int dataSize, String processKey);
        /// <summary>
        /// Same as the three-argument overload but stores the data in the given slot; the
        /// three-argument form leaves the slot choice to the implementation.
        /// </summary>
        ICadSharableBrepData SetBrepData(byte[] brepData, int dataSize, String processKey, int slotIndex);
        /// <summary>
        /// Only dataSize bytes of outBrepData are meaningful; the array may be longer than the data
        /// it holds.
        /// </summary>
        void GetBrepData(out byte[] outBrepData, out int dataSize);

        /// <summary>
        /// New version of SetMesh that incorporates the level of detail.
        /// </summary>
        ICadSharableMeshData SetMesh(String processKey, PartMesh mesh, MeshControls meshControls, uint timeStamp, bool isDoubleSided, int sourceBrepVariantKey = 0);
        /// <summary>
        /// Same as the six-argument overload but writes to an explicit mesh index, which must be
        /// below NumberOfMeshes when more than one mesh is defined.
        /// </summary>
        ICadSharableMeshData SetMesh(String processKey, PartMesh mesh, MeshControls meshControls, uint timeStamp, bool isDoubleSided, int sourceBrepVariantKey, int meshIndex);

        /// <summary>
        /// Simple polygonal data for this part.
        /// </summary>
        PartMesh GetMesh();


        /// <summary>
        /// Returns the non-mesh primitive data held by the part, separate from the tessellated
        /// PartMesh returned by GetMesh.
        /// </summary>
        Primitives.Primitives GetPrimitives();
       

        /// <summary>
        /// Number of meshes supported by this part.  Usually 0 or 1.
        /// This number represents the number of outputs that an operator
        /// can compute on a part.
        /// </summary>
        int NumberOfMeshes { get; }

        /// <summary>
        /// Direct access to the low-level heavy-data struct.  This is the zero-copy path - anyone doing mesh surgery must use
        /// this method instead of retrieving a PartMesh and calling SetMesh.  Copies and joins are the two common cases.
        /// </summary>
        ICadSharableMeshData GetSharableMesh();
        /// <summary>
        /// Zero-copy access to the b-rep heavy data, the counterpart of GetSharableMesh; change
        /// shared data through this rather than a copied byte array.
        /// </summary>
        ICadSharableBrepData GetBrep();

        /// <summary>
        /// Create a copy of a part with newWorldTransform created (unless copying is false).
        /// </summary>
        ICadPart DeepCopy(ICadDocument ownerDocument, bool keepOriginalId, String newName, String newPublishedName, int newActionId, bool keepOriginalSupplementalGeometryIds, bool copyAll);
        /// <summary>
        /// Unlike DeepCopy, no id, name or action id is supplied, so the copy is tied only to the
        /// new owner document.
        /// </summary>
        ICadPart ShallowCopy(ICadDocument ownerDocument);

        /// <summary>
        /// Get all child part occurrences of this part
        /// </summary>
        IEnumerable<ICadComponentOccurrence> PartOccurrences { get; }

        /// <summary>
        /// Return total number of child part ocurrences of this part
        /// </summary>
        int PartOccurrenceCount { get; }

        /// <summary>
        /// In simulate variant mode, the part's reported face count may be different than the part mesh number of faces.
        /// Returns the correct value.
        /// </summary>
        int CurrentFaceCount { get; }

        /// <summary>
        /// Count the number of non-dangling user-defined polygons on this part. In simulate variant mode, System-Defined
        /// polygons present here will be converted to User-Defined before the count is performed.
        /// </summary>
        int CountUserDefinedPolygons();

        /// <summary>
        /// Count both system defined and user defined polygons on this part.  This is a static method that examines this part's
        /// mesh data; it doesn't care about the present simulate variant mode.
        /// </summary>
        int CountPolygons();

        /// <summary>
        /// This method opens every variant of characteristic data on every slot on this part, looking for user defined characteristics.
        /// If one is found, then it exits with a true value.
        /// </summary>
        bool HasPerFaceCharacteristics();

        /// <summary>
        /// This method examines the ICadVariant interface.  If the parameter refers to a known interval (or fuzzy interval) key in the associated brep data,
        /// then the correct slot index is returned.  If the key cannot be validated, then the index of a slot containing the same cad kernel as supplied by the parameter is returned.  Failing this
        /// the first (me too!) slot is the selected.  This algorithm can return a valid index even if the part can be tessellated properly.
        /// </summary>
        int FindVariantSlotIndex(int brepId);

        /// <summary>
        /// Find the brepdata in a particular slot given the variant parameter.
        /// </summary>
        ICadSharableBrepData FindBrep(int inputSlot);

        /// <summary>
        /// Simple occurrence not used for data storage.
        /// Legacy parts don't have hierarchy awareness, leading to the issue of using the part and the part count to
        /// determine the number of parts stored in the document.  
        /// </summary>
        bool IsPartActuallyABody { get; set; }

        /// <summary>
        /// Use the validated intervals in the brep to find the face location.  The parameter is a face pid.  In
        /// simulate variant mode, if a reference is made to a face that was not validated on the current variant, then
        /// it will switch the data to validate the user specified reference by switching the simulate mode to user defined,
        /// or system-defined.  The face pid -137 will switch to simulate \u2013 */137 */*, which will maintain the current
        /// tessellation artifacts.   A reference to face pid -11 will cause an error popup.  
        /// </summary>
        IList<ICadFace> FacesByFingerprint(ICoreFingerprint faceFingerprint, int variantSlot);

        /// <summary>
        /// Obtain a tri strip face given a pid number that is resident on the triangle strip. 
        /// </summary>
        EdgeCurve FindEdgeByPid(int edgePid);

        /// <summary>
        /// This method will find the face index, triangles strips for a face or an edge from the user specified pids. If not found,
        /// it will return null.
        /// </summary>
        ICadFace FindFaceByPid(int facePid);
        ICadFace FindFaceByPid(int facePid, int variantSlot);

        /// <summary>
        /// Find the face first validated in variant zero.  This will not work for simulate variant.  If the part has
        /// not been sync'ed, then a part data must be resolved first.
        /// </summary>
        ICadFace FindBrepFaceByPid(int facePid);

        /// <summary>
        /// Return a collection of ICadFace that represents the topology of a face as defined by the associated b-rep data.
        /// </summary>
        IEnumerable<ICadFace> GetFaces();

        /// <summary>
        /// Return a collection of ICadFace that represents the topology of a face as defined by the associated b-rep data.
        /// </summary>
        IEnumerable<ICadFace> GetFaces( int inputSlot);

        /// <summary>
        /// Return this part's bodies as a collection of body faces that represent the user defined topology of a face as defined by the associated b-rep data.
        /// </summary>
        IEnumerable<ICadFace> GetBodyFaces();


        /// <summary>
        /// Flag the part as being a dud.  All occurrences are marked as deleted.  If the part is already deleted, then
        /// do nothing.  
        /// </summary>
        void QuarantineDudPart();

        /// <summary>
        /// Check if all this part's occurrences are marked as deleted.
        /// </summary>
        bool AreAllOccurrencesDeleted { get; }

        /// <summary>
        /// Implements the dispose pattern!
        /// </summary>
        void Dispose();

        /// <summary>
        /// Helper method to get the base color for a face based on the dominant color of the owning body.
        /// </summary>
        Color4f GetFaceColor(TriStripFace face);

        /// <summary>
        /// After a block of part modifications this method will revert a part back to its original mesh.  The refCounts to
        /// each of the heavy data indexed by the sourceVariantKey will be decremented by 1.  The vector index for the variant
        /// data of the part will be set back to the original mesh index as well.
        /// </summary>
        void RevertToOriginalMesh(int variantKey);

        /// <summary>
        /// Decrement the ref count for the mesh and brep data for the supplied variant key.
        /// </summary>
        void DecrementMeshRefCount(int variantKey = 0);


        /// <summary>
        /// This method retrieves the mesh resident at the supplied slot index.
        /// </summary>
        ICadSharableMeshData FindMesh(int inputSlot = 0);

        /// <summary>
        /// Get the processKey for a given slot.
        /// </summary>
        string GetProcessKey(int slotIndex = 0);

        /// <summary>
        /// This method will find all the occurrences of a part and resolve the breadcrumbs into sharables.
        /// Typically this will be performed before an export occurs since before an occurrence engine query is performed,
        /// breadcrumbs will be resolved using the normal part processing path.
        /// </summary>
        void ResolveOccurrencesSharables();

        /// <summary>
        /// This method will clear all the sharable data that is resident in the pool.
        /// </summary>
        void ClearSharableHeavyPool();


        /// <summary>
        /// This method will return the number of meshes that reside in the local sharable pool.  It is used by
        /// the performance tests to ensure that the count is known to work.
        /// </summary>
        int GetSharableHeavyPoolMeshTotal();

        /// <summary>
        /// Return all the sharable brep data on all the sharable list for a part. 
        /// </summary>
        IEnumerable<ICadSharableBrepData> GetSharableBrepsForAllVariants();


        /// <summary>
        /// Return all the sharable mesh data on all the sharable list for a part.
        /// </summary>
        IEnumerable<ICadSharableMeshData> GetSharableMeshesForAllVariants();

        /// <summary>
        /// This method will iterate through all the variant keys for the sharable brep data for this part.
        /// If the variant key refers to the tessellation model, then the variant key will be flipped
        /// from system defined to user defined.
        /// </summary>
        void FlipVariantZeroSystemDefinedToUserDefined();

        /// <summary>
        /// This method decrements the ref count of a sharable mesh at a specific variant.
        /// </summary>
        /// <remarks>this method preserves the old behavior of DecrementMeshRefCount - which decremented the
        /// ref counts on both mesh and brep variants.</remarks>
        void DecrementBrepRefCount(int variantKey = 0);

        /// <summary>
        /// This method will find sharable mesh data by variant.
        /// </summary>
        ICadSharableMeshData FindSharableMeshByOwner(int slotIndex);

        /// <summary>
        /// This method will find sharable brep data by variant.
        /// </summary>
        ICadSharableBrepData FindSharableBrepByProcessKey(int slotIndex, string processKey);

        /// <summary>
        /// This method returns the numbers of indices associated with the sharable mesh pool.  It is used for testing.
        /// </summary>
        int GetNumberOfSharableMeshIndices();

        /// <summary>
        /// This method will tell us if this part has an existing mesh that has the same process key
        /// as the one specified in the call.  Typically it means that we can reuse this part's mesh
        /// instead of computing a new one.  This only works with a mesh variant key of 0 and not simulate variant
        /// mode.
        /// </summary>
        bool HasExistingMeshWithSameProcessKey(int slotIndex, string processKey);
        /// <summary>
        /// The same test on slot 0.
        /// </summary>
        bool HasExistingMeshWithSameProcessKey(string processKey);

        /// <summary>
        /// This method will find a sharable mesh that comes from the same source brep.  If it is found, then the return
        /// value of this method is true and the part is updated at its default mesh variant key.
        /// </summary>
        bool TryToReuseExistingSharableMesh(int slotIndex, string processKey);

        /// <summary>
        /// For this part which has a sharable brep slot containing all the data needed to tessellate a mesh calculate
        /// a b-rep part that contains the topological information.
        /// </summary>
        IKernelPart NewSourceBrep(int slotIndex, ICadKernel cadKernel);
        /// <summary>
        /// The kernel part of the b-rep in slot 0.
        /// </summary>
        IKernelPart NewSourceBrep(ICadKernel cadKernel);

        /// <summary>
        /// This method is used to retessellate a part.
        /// </summary>
        IOutputArgs RetessellateIfNeeded(IKernelPart brep, string brepProcessKey, int meshIndex, MeshControls meshSettings, int sourceBrepVariant);

        /// <summary>
        /// This method will change the sharable mesh variant back to the original mesh.  By property accessors no decrement
        /// to the sourceVariantKey brep is performed.
        /// </summary>
        void RevertToOriginalMesh(ICadKernel cadKernel, int sourceVariantKey);

        /// <summary>
        /// Flip mesh variant back to source.  This must be called after a part has been resolved and before any operators
        /// are called on it.  In simulate variant mode, the process key will be ignored because operator are invoked
        /// before a new variant is specified.
        /// </summary>
        void RevertTessellation(int sourceVariantKey, int targetVariantKey);


        /// <summary>
        /// Build viz signatures for all bodies, used for viz importers (STL, OBJ).  No face pids in STL, so build a unique
        /// mapping for this viz face type.  These signatures are to be shared among all indirect occurrences so that styles can
        /// be styled for all stl occurrences.
        /// </summary>
        void BuildVizSignatures();

        /// <summary>
        /// Build viz signatures for all bodies, used for viz importers (STL, OBJ).  No face pids in STL, so build a unique
        /// mapping for this viz face type.  These signatures are to be shared among all indirect occurrences so that styles can
        /// be styled for all stl occurrences when the Indirect Occurrences Unique Per Part is checked off.
        /// </summary>
        void BuildVizSignaturesLeaveFacePids();

        /// <summary>
        /// This method is used to replace a mesh once it has been defined.  It is reserved for the UX.
        /// If multiple meshes are defined, then it validates that the mesh index does exist.
        /// </summary>
        void ReplacePartMesh(PartMesh partMesh);

        /// <summary>
        /// This method removes bodies from the part all together (does not gather their faces).
        /// This suits the single Body to Part behavior of importers like SOLIDWORKS.
        /// </summary>
        void CollapseBodiesToPart();
    }
}
