using System;
using System.Globalization;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Models a temporary GD&amp;T fingerprint.
    /// </summary>
    [Serializable]
    public class TemporaryGdtFingerprint : CoreFingerprint
    {
        #region Constructors

        /// <summary>
        /// Create a temporary GDT with the GDT identifier, its type, its name, and its geometric signature.
        /// </summary>
        /// <param name="gdtId">Original GDT id, so that we can create an XFING with correct guids,</param>
        /// <param name="gdtType">Type of GDT, no support for "Unknown".</param>
        /// <param name="name">Name of gdt as known in this CAD system.</param>
        /// <param name="signature">Geometric signature of this GDT.</param>
        /// <param name="componentId">Original componentId for this GDT.</param>
        public TemporaryGdtFingerprint(string gdtId, GdtType gdtType, string name, CadGeometricSignature signature, int componentId)
        {
            // No argument is validated here, even though the name is documented as required.
            GdtId = gdtId;
            GdtType = gdtType;
            Name = name;
            Signature = signature;
            ComponentId = componentId;
        }
        #endregion Constructors

        #region Public Properties
        /// <summary>
        /// Gets the original GdtId.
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
        /// Gets the name of this temporary GDT.  This name is required.
        /// </summary>
        public String Name { get; }

        /// <summary>
        /// Gets the type of this temporary GD&amp;T.
        /// </summary>
        public GdtType GdtType { get; }

        /// <summary>
        /// Gets the geometric signature of this temporary GD&amp;T. Note that this
        /// may return an uninitialized geometric signature, so accessing its
        /// properties may return null or 0.
        /// </summary>
        public CadGeometricSignature Signature { get; }
        #endregion Public Properties

        #region Other Public API

        /// <summary>
        /// OccurrencePath and ComponentId can change after construction, so equality and the
        /// serialized form can change while the instance sits in a hash set.
        /// </summary>
        public override bool Equals(object obj)
        {
            var gdtFingerprint = obj as TemporaryGdtFingerprint;
            if (gdtFingerprint == null)
            {
                return false;
            }
            // Signature.Equals is called on this instance's signature, so a null Signature throws
            // here.
            return
                this.Name == gdtFingerprint.Name &&
                this.GdtId == gdtFingerprint.GdtId &&
                this.GdtType == gdtFingerprint.GdtType &&
                this.Signature.Equals(gdtFingerprint.Signature) && 
                this.ComponentId == gdtFingerprint.ComponentId &&
                Equals(this.OccurrencePath, gdtFingerprint.OccurrencePath);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            return this.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The hash leaves out Name, GdtId, ComponentId and OccurrencePath, which keeps it
            // stable when the mutable members change. Equal instances still hash alike because
            // signature and type are part of Equals.
            return Signature.GetHashCode() ^ GdtType.GetHashCode();
        }

		public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // The type is written as its integer value, and OccurrencePath and GdtId are not
            // serialized.
            return string.Format(CultureInfo.InvariantCulture, "pmi name=\"{0}\" type=\"{1}\" signature=\"{2}\";{3}", Name, (int)GdtType, Signature, ComponentId);
        }

        /// <summary>
        /// Temporary fingerprints have no ordering; sorting or tolerance matching them throws.
        /// </summary>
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
        /// <returns>TemporaryGdtFingerprint with OccurrencePath added</returns>
        public TemporaryGdtFingerprint WithSpecifiedOccurrence(CadDocBreadCrumbPath occurrencePath)
        {
            // This mutates and returns the same instance for chaining; it does not create a copy.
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
