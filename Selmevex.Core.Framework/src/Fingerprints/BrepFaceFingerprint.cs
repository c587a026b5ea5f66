/*
 * Extends a face fingerprint with the index of the brep variant slot that owns the face, and
 * includes that index in the serialized text and in FullEquals. One constructor asks the part for
 * the slot that belongs to an owning brep id. The other takes the index directly, together with
 * the signature, pid and part fingerprint.
 */
using System;
using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class BrepFaceFingerprint : FaceFingerprint
    {
        public BrepFaceFingerprint(ICadBrepFace inFace, ICadPart inPart, int ownerBrepId)
            : base(inFace, inPart)
        {
            // The part maps the owning brep id to its variant slot index.
            BrepVariantSlotIndex = inPart.FindVariantSlotIndex(ownerBrepId);
        }

        public BrepFaceFingerprint(CadGeometricSignature faceGeometricSignature, int facePid, ICoreFingerprint partFingerprint, int brepVariantSlotIndex)
            : base(faceGeometricSignature, facePid, partFingerprint)
        {
            BrepVariantSlotIndex = brepVariantSlotIndex;
        }

        public int BrepVariantSlotIndex { get; }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // With signature S, slot 2, pid 41 and part reference R, this writes `face
            // signature="S" brepVariant="2" pid="41";R`.
            return string.Format(CultureInfo.InvariantCulture, "face signature=\"{0}\" brepVariant=\"{1}\" pid=\"{2}\";{3}",
                                 faceGeometricSignature, BrepVariantSlotIndex, facePid,
                                 fingerprintCatalog.AddToOrUpdateCatalog(partFingerprint));
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            // The cast is reached only when base.FullEquals is true. Equals is not overridden
            // here, so plain equality ignores the slot index.
            return base.FullEquals(obj) && ((BrepFaceFingerprint)obj).BrepVariantSlotIndex == BrepVariantSlotIndex;
        }
    }
}
