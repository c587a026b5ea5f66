/*
 * Identifies one face of a CAD part by its geometric signature, its face pid and the fingerprint
 * of the part that owns it. Ordering, Equals and GetHashCode use the signature alone. FullEquals
 * also requires the same pid and a fully equal part fingerprint. Both comparison methods cast
 * their argument to FaceFingerprint, so they need another face fingerprint.
 */
using System;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public abstract class FaceFingerprint : CoreFingerprint
    {
        protected readonly CadGeometricSignature faceGeometricSignature;
        protected readonly int facePid;
        protected readonly ICoreFingerprint partFingerprint;

        protected FaceFingerprint(ICadFace face, ICadPart part)
        {
            // Builds a new signature object from the face's signature instead of keeping a
            // reference to the face's own object.
            faceGeometricSignature = new CadGeometricSignature(face.GeometricSignature);
            facePid = face.FacePid;
            partFingerprint = part.Fingerprint;
        }

        /// <summary>
        /// This constructor stores the given signature object as it is, so the caller and this
        /// fingerprint share it.
        /// </summary>
        protected FaceFingerprint(CadGeometricSignature faceGeometricSignature, int facePid, ICoreFingerprint partFingerprint)
        {
            this.faceGeometricSignature = faceGeometricSignature;
            this.facePid = facePid;
            this.partFingerprint = partFingerprint;
        }

        public int FacePid => facePid;

        public CadGeometricSignature FaceGeometricSignature => faceGeometricSignature;

        public ICoreFingerprint PartFingerprint => partFingerprint;

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            // The cast throws InvalidCastException for any other fingerprint type. Pid and part
            // play no part here, so faces of different parts with matching signatures compare as
            // 0.
            return faceGeometricSignature.CompareWithTolerance(((FaceFingerprint)fingerprint).faceGeometricSignature);
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            return faceGeometricSignature.CompareWith(((FaceFingerprint)fingerprint).faceGeometricSignature);
        }

        public override string GetTargetName()
        {
            // The name comes from the owning part, so every face of one part reports that part's
            // target name.
            return partFingerprint.GetTargetName();
        }

        /// <summary>
        /// Equality looks only at the geometric signature, so two faces of different parts or pids
        /// are equal when their signatures match. Any other type and null are not equal.
        /// </summary>
        public override bool Equals(object fingerprint)
        {
            var faceFp = fingerprint as FaceFingerprint;
            return faceFp != null && faceGeometricSignature.Equals(faceFp.faceGeometricSignature);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            var faceFp = obj as FaceFingerprint;

            if (faceFp == null)
            {
                return false;
            }

            // The two-argument call resolves to the static object.Equals. It is true when both
            // signatures are null, false when only one is null, and otherwise calls the instance
            // Equals.
            return Equals(faceGeometricSignature, faceFp.faceGeometricSignature)
                && facePid == faceFp.facePid
                && partFingerprint.FullEquals(faceFp.partFingerprint);
        }

        public override int GetHashCode()
        {
            // The hash uses only the signature, as Equals does, so equal
            // fingerprints hash alike.
            return faceGeometricSignature.GetHashCode();
        }
    }
}
