using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Interface for retrieving the sharable mesh contained with a part, the controls that were used to
    /// create the meshes and other associated data.  After ResolveBreadcrumb() this is link is replaced
    /// with ICadSharableHeavyData.CallWhenMatched to the specific set.
    /// </summary>
    public interface ICadSharableMeshData : ICadSharableHeavyData
    {
        /// <summary>
        /// Retrieve the tessellation mesh.
        /// </summary>
        PartMesh GetMesh();

      
        /// <summary>
        /// This method will return the fully resolved mcsh controls that were used to generate this mesh.  There is not
        /// set method because we don't know if we have a realetional table to resolve breadcrumbs.  To set call the base
        /// HeavyData interface method IncrementRefCount, sepcify andin the iterator function SetMesh the values of the mesh controls.
        /// </summary>
        MeshControls GetMeshControls();

      

        /// <summary>
        /// Tessellator time stamp.  This should be set to Window's timestamp and represents when a mesh is 
        /// generated for a part.
        /// </summary>
        uint TimeStamp { get; set; }

      

        /// <summary>
        /// Indicates if the mesh data represents a surface that can be viewed from either all sides or one size.
        /// </summary>
        bool IsDoubleSided { get; }


		/// <summary>
		/// Helps us have a fast access to number of non-dangling user-defined polygons on the part.  This count gets reset to -1
		/// whenever a reference system value is created.  A more brutal estimate of polygonal content that includes dangler system-defined faces 
		/// is available in PartMesh.GetMeshEstimatedPolygonCount() 
		/// </summary>
		int NumberOfPolygons { get; set; }


        /// <summary>
        /// Helps us have a fast access to number of tri strips on the part.
        /// </summary>
        int NumberOfTriStripFaces { get; }

        
		/// <summary>
		/// This property returns the base key of the sharable brep that represents the input to the tessellater.  The value is represented
        /// as an index into the array of breps that are contained within the part.  If the variant number for a part is a strip face,
        /// then this value needs to be set.  
		/// </summary>
        int SourceBrepVariantKey { get; set; }

        /// <summary>
        /// This method will return the face count of a sharable mesh.  This is used to validate the number of faces that are stored
		/// with a sharable mesh.
        /// </summary>
        int FaceCount { get; }    


        /// <summary>
        /// This method returns a list of faces that represent the fingerprits that were supplied.  The user specified
        /// variant is not taken into consideration since the referenced data is considered immutable.
        /// </summary>
        IList<ICadFace> FindFacesByFingerprint(ICoreFingerprint fingerprint);

        /// <summary>
        /// This method find a face od a specific pid.  The pid refers to the cad origin data and is stored in the triangle strip
        /// header containing the number of faces that exist on a part.  The pids are not resolved and don't change even if 
        /// the mesh resolution does.
        /// </summary>
        ICadFace FindFaceByPid( int facePid );

        /// <summary>
        /// This method returns an enumerator to collection of faces that reside on a mesh.
        /// </summary>
        IEnumerable<ICadFace> GetFaces();

        /// <summary>
        /// This method will return the first created face iin the face collection.
        /// </summary>
        ICadFace GetFirstAddedFace();

        /// <summary>
        /// Attach viz tri strip data onto the mesh to associate visualization data with the triangles in the part.
        /// </summary>
        void PopulateVizFaceData(ICadPart ownerPart);

        /// <summary>
        /// Adds a visualization face, as used when viz face data is populated on the mesh.
        /// </summary>
        void AddFace(ICadVizFace face);
    }
}
