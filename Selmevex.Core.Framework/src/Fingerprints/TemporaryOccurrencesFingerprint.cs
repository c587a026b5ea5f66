/*
 * Wraps a breadcrumb path as a fingerprint whose identity is that path alone. Equality, hashing
 * and the catalog string all come from BreadCrumbPath, and ordering is not supported. Each
 * constructor adds the given path to a breadcrumb object created for that instance, and one of
 * them also records a visibility flag.
 */
using System;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using System.Drawing.Design;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Models a temporary occurrences fingerprint.
    /// </summary>
    [Serializable]
    public class TemporaryOccurrencesFingerprint : CoreFingerprint
    {
        #region Enums
        /// <summary>
        /// Enums of wildcard values for a component signature.
        /// </summary>
        public enum Type : int
        {
            InstanceWildcard = -999,
            ComponentWildcard = -666,
        };
        #endregion Enums

        #region Constructors

        public TemporaryOccurrencesFingerprint(CadDocBreadCrumbPath path)
        {
            // The property initializer has already created BreadCrumbPath before this body runs,
            // so AddPath has an object to add to.
            this.BreadCrumbPath.AddPath(path);
        }

        public TemporaryOccurrencesFingerprint(CadDocBreadCrumbPath path, bool isTemp)
        {
            this.BreadCrumbPath.AddPath(path);
            // IsPartiallyVisible is set only here; the other constructor leaves it false.
            IsPartiallyVisible = isTemp;
        }

        #endregion Constructors

        #region Public Properties
        public CadDocBreadCrumbPath BreadCrumbPath { get; } = new CadDocBreadCrumbPath();

        public bool IsPartiallyVisible { get; }
        #endregion Public Properties

        #region Other Public API

        /// <summary>
        /// IsPartiallyVisible takes no part in equality, so two instances with the same path but
        /// different flags are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var fingerprint = obj as TemporaryOccurrencesFingerprint;
            return fingerprint != null && this.BreadCrumbPath.Equals(fingerprint.BreadCrumbPath);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            return this.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this.BreadCrumbPath.GetHashCode();
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            return this.BreadCrumbPath.ToString();
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            // Both comparisons throw, so these fingerprints cannot be ordered through CompareWith
            // or CompareWithTolerance.
            throw new System.NotSupportedException();
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            throw new System.NotSupportedException();
        }
        #endregion

    }
}
