/*
 * Identifies a view by its name together with the fingerprint of the component it belongs to.
 * Equals, GetHashCode and ordering use the name only, while FullEquals also requires the component
 * fingerprints to match. The serialized form is the quoted name followed by the catalog string for
 * the component, which the second constructor reads back through the catalog. Entity-id fixing and
 * filling in missing information work on a deep copy and return that copy.
 */
using System;
using System.Globalization;

using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Models a view fingerprint.
    /// </summary>
    [Serializable]
    public class ViewFingerprint : CoreFingerprint
    {
        #region Constructors

        /// <seealso cref="CoreFingerprint" />
        public ViewFingerprint(string viewName, ICoreFingerprint componentFingerprint)
        {
            this.ViewName = viewName;
            this.ComponentFingerprint = componentFingerprint;
        }

        public ViewFingerprint(string serializedFingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            // The first part holds the view name and the second is looked up in the catalog for
            // the component, the same layout ToString writes.
            var fingerprints = CoreFingerprint.SplitDualFingerprint(serializedFingerprint);

            var componentFingerprintInformation = fingerprints[0];

            this.ViewName = CoreFingerprint.ExtractName(componentFingerprintInformation);
            this.ComponentFingerprint = fingerprintCatalog.GetFingerprint(fingerprints[1]);
        }

        public ViewFingerprint DeepCopy()
        {
            // The component is cast to ComponentFingerprint before copying, so a component of
            // another type makes this throw InvalidCastException.
            return new ViewFingerprint(this.ViewName, ((ComponentFingerprint)ComponentFingerprint).DeepCopy());
        }

        #endregion Constructors

        #region Properties

        public string ViewName { get; }

        public ICoreFingerprint ComponentFingerprint { get; }

        #endregion Properties

        #region Methods

        public const string FingerprintHeader = "view";

        public override bool Equals(object obj)
        {
            ViewFingerprint fingerprint = obj as ViewFingerprint;
            if (fingerprint == null)
            {
                return false;
            }
            return this.ViewName == fingerprint.ViewName;
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            var fp = obj as ViewFingerprint;
            if (fp == null)
            {
                return false;
            }

            return this.ViewName == fp.ViewName && this.ComponentFingerprint.FullEquals(fp.ComponentFingerprint);
        }

        public override int GetHashCode()
        {
            // Hashing only the name keeps this consistent with Equals; a null ViewName makes this
            // throw.
            return this.ViewName.GetHashCode();
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            return this.CompareWith(fingerprint);
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            ViewFingerprint viewFingerprint = (ViewFingerprint)fingerprint;

            // string.CompareTo compares using the current culture; a fingerprint that is not a
            // ViewFingerprint makes the cast throw.
            return this.ViewName.CompareTo(viewFingerprint.ViewName);
        }

		public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // For name Front and a catalog string C this yields: view name="Front" ;C
            return string.Format(CultureInfo.InvariantCulture, "view name=\"{0}\" ;{1}", this.ViewName,
                fingerprintCatalog.AddToOrUpdateCatalog(this.ComponentFingerprint));
        }

        #endregion

        #region ICoreFingerprint Support


        /// <summary>
        /// Get the view name.
        /// </summary>
        /// <returns></returns>
        public override string GetTargetName()
        {
            return this.ViewName;
        }

        public override ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            // Copy first so that fixing the entity id changes the copy's component and not the one
            // this instance holds.
            var fp = this.DeepCopy();

            ((EntityFingerprint)fp.ComponentFingerprint).FixEntityId(product);

            return fp;
        }

        /// <summary>
        /// Adds missing non-EntityId information to the fingerprint.
        /// </summary>
        /// <param name="product"></param>
        public override ICoreFingerprint AddMissingFingerprintInformation(ICadProduct product)
        {
            var fp = this.DeepCopy();

            ((EntityFingerprint)fp.ComponentFingerprint).AddMissingFingerprintInformation(product);

            return fp;

        }
        #endregion
    }
}
