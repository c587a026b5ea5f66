/*
 * Face fingerprint for ICadVizFace faces that keeps FaceFingerprint's construction and fields and
 * only supplies its own serialized form.
 */
using System;
using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{

    /// <summary>
    /// Models a face fingerprint for a viz Face.
    /// </summary>
    [Serializable]
    public class VizFaceFingerprint : FaceFingerprint
    {
        #region Constructors

        public VizFaceFingerprint(ICadVizFace inFace, ICadPart inPart) : 
            base(inFace, inPart)
        {
        }

        public VizFaceFingerprint(CadGeometricSignature faceGeometricSignature, int facePid, ICoreFingerprint partFingerprint)
            : base(faceGeometricSignature, facePid, partFingerprint)
        {
        }
        #endregion Constructors

        #region Methods

		public override string ToString(IFingerprintCatalog fingerprintCatalog)
		{
			// The part fingerprint goes into the catalog and only its catalog string is written;
			// signature S, pid 7 and catalog string P give face signature="S" pid="7";P
			return string.Format(CultureInfo.InvariantCulture, "face signature=\"{0}\" pid=\"{1}\";{2}",
				faceGeometricSignature, facePid, fingerprintCatalog.AddToOrUpdateCatalog(partFingerprint));
		}

        #endregion
    }
}
