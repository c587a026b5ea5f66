/*
 * Differs from CadDocFace only in its fingerprint, a VizFaceFingerprint built on each read from
 * this face and its owning part; the pid, geometric signature and colour go straight to the base
 * constructor.
 */
using System;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A face of a part's visualisation mesh.
    /// </summary>
    [Serializable]
    public class CadDocVizFace : CadDocFace, ICadVizFace
    {
        public CadDocVizFace(ICadPart ownerPart, int facePid, CadGeometricSignature geometricSignature, bool hasColorAttribute, Color4f color)
            : base(ownerPart, facePid, geometricSignature, hasColorAttribute, color)
        {
        }

        public override ICoreFingerprint Fingerprint => new VizFaceFingerprint(this, OwnerPart);
    }
}
