using Selmevex.Core.Framework.Primitives.Mesh;
using System;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The part pool is a storage mechanism for a specific part.  The mechanism is a sharable resource
    /// that is thread safe and can hand out multiple versions of storage.  For a simple usage, STEP imports
    /// can share tesselations of the same part.  Because users are separated by time, the resources blow out of
    /// there lifetime scope very quickly.
    /// 
    /// This object furthermore holds references to the multiplicity of refs of the tessellation and contexts.  The
    /// context keeps track of additional information such as b-rep (surface) data and face fingerprints.  This object
    /// is useful outside of this framework package.
    /// 
    /// This data only becomes sharable after a user specifies that data should be shared.
    /// </summary>
    public interface ICadSharableHeavyPool
    {

        /// <summary>
        /// This method will add a b-rep data to the part.  The owner part must be supplied so a breadcrumb can
        /// be created.
        /// </summary>
        ICadSharableBrepData AddBrepData( ICadPart part, int slotIndex, string processKey, byte[] brepData, int dataSize );
        /// <summary>
        /// Overload for when only the owner part's id is at hand; the id stands in for the part
        /// when the breadcrumb is built.
        /// </summary>
        ICadSharableBrepData AddBrepData(int partId, int slotIndex, string processKey, byte[] brepData, int dataSize);

        /// <summary>
        /// This method will add a mesh to the part.  The owner part must be supplied so a breadcrumb can
        /// be created.
        /// </summary>
        ICadSharableMeshData AddMeshData(ICadPart part, int meshIndex, String processKey, PartMesh mesh, MeshControls meshControls, uint timeStamp, bool isDoubleSided, int sourceBrepVariantKey);
        /// <summary>
        /// Overload keyed by owner part id, as for AddBrepData.
        /// </summary>
        ICadSharableMeshData AddMeshData(int ownerPartId, int meshIndex, String processKey, PartMesh mesh, MeshControls meshControls, uint timeStamp, bool isDoubleSided, int sourceBrepVariantKey);


        /// <summary>
        /// This method will fetch a collection of sharable b-reps data that has been stamped with the
        /// supplied process key.  If no collection exists, the method will return a null value.
        /// </summary>
        ICadSharableBrepData FindSharableBrepByProcessKey(int targetSlotIndex, string processKey);

        /// <summary>
        /// This method will find a collection of sharable b-reps data based on the owner id.   It has a complexity of O(N) while
        /// the other call has a complexity of O(1).  For best practices, the other call should be used.  This method is needed
        /// to find copied b-reps where the owner id has changed.  Client should call through the ICadPartVariant interface and retrieve
        /// the slot by using FindVariantSlotIndex.
        /// </summary>
        ICadSharableBrepData FindSharableBrepByOwnerId(int targetSlotIndex, int ownerId);


        /// <summary>
        /// This method provides easy access to the resolution process.
        /// </summary>
        ICadSharableMeshData FindLatestSharableMeshByOwnerId( int inEntityId );

        /// <summary>
        /// For the mesh at a variant slot, walk the data set to find the correct mesh.  This method is O(N) where N is the number
        /// of variants that are resolved with this part.
        /// </summary>
        ICadSharableMeshData FindSharableMeshByOwnerId(int meshIndex, int ownerId);

        /// <summary>
        /// This method returns an enumerable list that represents the versions of the Brep data that is resident in the pool.
        /// </summary>
        ICadSharableHeavyList<ICadSharableBrepData> GetSharableBreps(int slotIndex);

        /// <summary>
        /// This method returns an enumerable list that represents the versions of the mesh data that is resident in the pool for
        /// a specific mesh index.
        /// </summary>
        ICadSharableHeavyList<ICadSharableMeshData> GetSharableMeshes(int meshIndex);

        /// <summary>
        /// This method returns the counts of the indices that represent mesh storage.
        /// </summary>
        int GetNumberOfMeshIndices();

        /// <summary>
        /// This method the number of meshes that are stored with a given owner id.  If the owner id doesn't exist, zero is returned.
        /// Typically this method is used to get the current mesh count of a part.  It returns an O(n) response where n is the size of
        /// the number of slots in the sharable pool.
        /// </summary>
        int GetNumberOfMeshesByOwner(int ownerId);

        /// <summary>
        /// This method will resolve an sharable brep and mesh data to the occurrences associated with the part
        /// </summary>
        void ResolveOccurrencesSharables(ICadDocument ownerDoc);
        
        /// <summary>
        /// This method returns the number of brepdata that region in the pool.
        /// </summary>
        int GetBrepTotal();

        /// <summary>
        /// This method returns the number of meshdata that region in the pool.
        /// </summary>
        int GetMeshTotal();

        /// <summary>
        /// Copy the contents of this pool to a new one.  The semantic of copy include duplicate copying the heavy inide the shrable pool list.  Each item to be copied
        /// will have its owner part id and more importantly the breadcrumbs updated for this new part.
        /// </summary>
        ICadSharableHeavyPool Copy(ICadPart newOwnerPart );

        /// <summary>
        /// This method deletes the sharable pool.
        /// </summary>
        void Clear();


    }
}
