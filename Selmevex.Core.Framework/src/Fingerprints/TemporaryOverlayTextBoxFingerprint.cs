using System;
using System.Globalization;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Models a temporary overlay text box fingerprint.
    /// </summary>
    [Serializable]
    public class TemporaryOverlayTextBoxFingerprint : CoreFingerprint
    {
        #region Constructors

        /// <summary>
        /// Create a temporary overlay text box with its identifier, its name, and its geometric signature.
        /// </summary>
        /// <param name="gdtId">Original id, so that we can create an XFING with correct guids,</param>
        /// <param name="name">Name of the overlay text box as known in this CAD system.</param>
        /// <param name="signature">Geometric signature of this overlay text box.</param>
        /// <param name="componentId">Original componentId for this overlay text box.</param>
        public TemporaryOverlayTextBoxFingerprint(string gdtId, string name, CadGeometricSignature signature, int componentId)
        {
            // The id parameter is named gdtId even for text boxes, and it is stored as GdtId.
            GdtId = gdtId;
            Name = name;
            Signature = signature;
            ComponentId = componentId;
        }
        #endregion Constructors

        #region Public Properties
        /// <summary>
        /// Gets the original id.
        /// </summary>
        public string GdtId { get; }

        /// <summary>
        /// Gets the OccurrencePath as fingerprint without EntityId.
        /// </summary>
        public CadDocBreadCrumbPath OccurrencePath { get; private set; }

        /// <summary>
        /// Gets the original ComponentId.
        /// </summary>
        public int ComponentId { get; private set; }

        /// <summary>
        /// Gets the name of this temporary overlay text box.  This name is required.
        /// </summary>
        public String Name { get; }

        /// <summary>
        /// Gets the geometric signature of this temporary overlay text box. Note that this
        /// may return an uninitialized geometric signature, so accessing its
        /// properties may return null or 0.
        /// </summary>
        public CadGeometricSignature Signature { get; }
        #endregion Public Properties

        #region Other Public API

        public override bool Equals(object obj)
        {
            var overlayTextBoxFingerprint = obj as TemporaryOverlayTextBoxFingerprint;
            if (overlayTextBoxFingerprint == null)
            {
                return false;
            }
            // OccurrencePath is compared with static Equals, so two unset (null) paths count as
            // equal.
            return
                this.Name == overlayTextBoxFingerprint.Name &&
                this.GdtId == overlayTextBoxFingerprint.GdtId &&
                this.Signature.Equals(overlayTextBoxFingerprint.Signature) && 
                this.ComponentId == overlayTextBoxFingerprint.ComponentId &&
                Equals(this.OccurrencePath, overlayTextBoxFingerprint.OccurrencePath);
        }
        public override bool FullEquals(ICoreFingerprint obj)
        {
            return this.Equals(obj);
        }

        /// <summary>
        /// Only the signature is hashed, since every other field that Equals checks is either
        /// mutable or optional.
        /// </summary>
        public override int GetHashCode()
        {
            return Signature.GetHashCode();
        }

		public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // GdtId and OccurrencePath are left out of the serialized text, so the string does not
            // identify an instance the way Equals does.
            return string.Format(CultureInfo.InvariantCulture, "overlaytextbox name=\"{0}\" signature=\"{1}\";{2}", Name, Signature, ComponentId);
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
        /// <returns>TemporaryOverlayTextBoxFingerprint with OccurrencePath added</returns>
        public TemporaryOverlayTextBoxFingerprint WithSpecifiedOccurrence(CadDocBreadCrumbPath occurrencePath)
        {
            // This mutates in place and returns this instance for fluent use after construction.
            OccurrencePath = occurrencePath;
            return this;
        }

        /// <summary>
        /// This allows the CoreContext to reset the RootComponentId.
        /// </summary>
        /// <param name="componentId">The original ComponentId.</param>
        public void ResetComponentId(int componentId)
        {
            // ComponentId is part of Equals, so changing it alters the instance's equality.
            ComponentId = componentId;
        }

        #endregion
    }
}
