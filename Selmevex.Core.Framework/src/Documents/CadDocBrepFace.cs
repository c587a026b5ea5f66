/*
 * A face of a part's exact geometry that also records which sharable boundary representation it
 * came from. That id goes into the face's fingerprint along with the face and its owner part.
 */
using System;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A face of a part's exact geometry.
    /// </summary>
    [Serializable]
    public class CadDocBrepFace : CadDocFace, ICadBrepFace
    {
        public CadDocBrepFace(ICadPart ownerPart, int ownerSharableBrepId, int facePid, CadGeometricSignature geometricSignature, bool hasColorAttribute, Color4f color)
            : base(ownerPart, facePid, geometricSignature, hasColorAttribute, color)
        {
            OwnerSharableBrepId = ownerSharableBrepId;
        }

        public int OwnerSharableBrepId { get; }

        /// <summary>
        /// Built anew on every read from the face, its owner part and OwnerSharableBrepId.
        /// </summary>
        public override ICoreFingerprint Fingerprint => new BrepFaceFingerprint(this, OwnerPart, OwnerSharableBrepId);
    }
}
