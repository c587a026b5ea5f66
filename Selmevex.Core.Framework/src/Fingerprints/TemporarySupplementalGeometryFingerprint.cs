using System;
using System.Globalization;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Models a temporary supplemental geometry fingerprint.
    /// </summary>
    [Serializable]
    public class TemporarySupplementalGeometryFingerprint : CoreFingerprint
    {
        #region Constructors
        /// <summary>
        /// Create a temporary supplemental geometry with the supplemental geometry identifier, its type, its name, and its geometric signature.
        /// </summary>
        /// <param name="supplementalGeometryId">Original supplemental geometry id, so that we can create an XFING with correct guids,</param>
        /// <param name="supplementalGeometryType">Type of supplemental geometry, no support for "Unknown".</param>
        /// <param name="name">Name of supplemental geometry as known in this CAD system.</param>
        /// <param name="signature">Geometric signature of this supplemental geometry.</param>
        /// <param name="componentId">Original componentId for this supplemental geometry.</param>
        public TemporarySupplementalGeometryFingerprint(string supplementalGeometryId, SupplementalGeometryType supplementalGeometryType, string name, CadGeometricSignature signature, int componentId)
        {
            // The arguments are stored unchecked; Signature must be non-null for Equals and
            // GetHashCode to work.
            SupplementalGeometryId = supplementalGeometryId;
            SupplementalGeometryType = supplementalGeometryType;
            Name = name;
            Signature = signature;
            ComponentId = componentId;
        }
        #endregion Constructors

        #region Public Properties
        /// <summary>
        /// Gets the original SupplementalGeometryId.
        /// </summary>
        public string SupplementalGeometryId { get; }

        /// <summary>
        /// Gets the OccurrencePath as fingerprint without EntityId.
        /// </summary>
        public CadDocBreadCrumbPath OccurrencePath { get; private set; }

        /// <summary>
        /// Gets the original ComponentId.
        /// </summary>
        public int ComponentId { get; private set; }

        /// <summary>
        /// Gets the name of this temporary supplemental geometry.  This name is required.
        /// </summary>
        public String Name { get; }

        /// <summary>
        /// Gets the type of this temporary supplemental geometry.
        /// </summary>
        public SupplementalGeometryType SupplementalGeometryType { get; }

        /// <summary>
        /// Gets the geometric signature of this temporary supplemental geometry. Note that this
        /// may return an uninitialized geometric signature, so accessing its
        /// properties may return null or 0.
        /// </summary>
        public CadGeometricSignature Signature { get; }
        #endregion Public Properties

        #region Other Public API

        public override bool Equals(object obj)
        {
            var supplementalGeometryFingerprint = obj as TemporarySupplementalGeometryFingerprint;
            if (supplementalGeometryFingerprint == null)
            {
                return false;
            }
            // Equality needs all six members to match, including the mutable OccurrencePath and
            // ComponentId.
            return
                this.Name == supplementalGeometryFingerprint.Name &&
                this.SupplementalGeometryId == supplementalGeometryFingerprint.SupplementalGeometryId &&
                this.SupplementalGeometryType == supplementalGeometryFingerprint.SupplementalGeometryType &&
                this.Signature.Equals(supplementalGeometryFingerprint.Signature) && 
                this.ComponentId == supplementalGeometryFingerprint.ComponentId &&
                Equals(this.OccurrencePath, supplementalGeometryFingerprint.OccurrencePath);
        }
        public override bool FullEquals(ICoreFingerprint obj)
        {
            return this.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The type enum's hash is XORed in so that equal signatures of different types spread
            // apart.
            return Signature.GetHashCode() ^ SupplementalGeometryType.GetHashCode();
        }

		public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // The type is written as its integer value after a cast. The id and occurrence path
            // are not written.
            return string.Format(CultureInfo.InvariantCulture, "supplementalgeometry name=\"{0}\" type=\"{1}\" signature=\"{2}\";{3}", Name, (int)SupplementalGeometryType, Signature, ComponentId);
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            throw new System.NotSupportedException();
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Adds specified occurrence information to the fingerprint
        /// </summary>
        /// <param name="occurrencePath">Full part occurrence path, without EntityId</param>
        /// <returns>TemporarySupplementalGeometryFingerprint with OccurrencePath added</returns>
        public TemporarySupplementalGeometryFingerprint WithSpecifiedOccurrence(CadDocBreadCrumbPath occurrencePath)
        {
            // This sets the path on this same object and returns it, so any earlier reference sees
            // the change.
            OccurrencePath = occurrencePath;
            return this;
        }

        /// <summary>
        /// This allows the CoreContext to reset the RootComponentId.
        /// </summary>
        /// <param name="componentId">The original ComponentId.</param>
        public void ResetComponentId(int componentId)
        {
            ComponentId = componentId;
        }

        #endregion
    }
}
