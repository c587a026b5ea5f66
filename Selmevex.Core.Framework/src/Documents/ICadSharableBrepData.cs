using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Part of context implementation for storing import part surface definition data from the kernel.
    /// Http://www.geometryfactory.com/technology/brep.html is one of the better references I found for how
    /// these services should work.
    /// </summary>
    public interface ICadSharableBrepData : ICadSharableHeavyData
    {
        /// <summary>
        /// Retrieve the B-rep that defines a model.
        /// </summary>
        void GetBrepData(out byte[] brepData, out int dataSize);

         /// <summary>
        /// This method finds the number of faces contained in this structure, or the number of tri strips that define surfaces.  
        /// </summary>
        int FaceCount { get; }
      
        /// <summary>
        /// This method stores a collection of information that defines a face that can be read to
        /// generate a fingerprint for that face.
        /// </summary>
        void SetFaceData(BrepFaceData faceData, ICadPart ownerPart);

        /// <summary>
        /// This method returns an enumerator to collection of faces that reside on the brep.  This provides
        /// a mechanism whereby faces can be found without tessellation using the mesh model.
        /// </summary>
        IEnumerable<ICadFace> GetFaces();

        /// <summary>
        /// This method returns a list of faces that represent the fingerprits that were supplied.  The user specified
        /// variant is not taken into consideration since the referenced data is considered immutable.
        /// </summary>
        IList<ICadFace> FindFacesByFingerprint(ICoreFingerprint faceFingerprint);

        /// <summary>
        /// This method nvalidates a Pid that is not present in our validated list of faces resident in the brep data.
        /// </summary>
        ICadFace FindFaceByPid(int facePid);
        /// <summary>
        /// Adds a face to the brep's face list; ClearFaces empties it.
        /// </summary>
        void AddFace(ICadFace face);
        /// <summary>
        /// reset the CadFaces for this brep
        /// </summary>
        void ClearFaces();

        /// <summary>
        /// Use any supposed byte structure that represents what the cad here is capable of, and pass it along without hesitation for write.
        /// Used de novo by SolidWorks.
        /// </summary>
        void AddBrepData(byte[] brepData, int dataSize);

 

        /// <summary>
        /// This method will fetch the face the first time a process asks for a face with the iterator function.
        /// </summary>
        ICadFace GetFirstAddedFace();

    }
}
