using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Models a supplemental geometry occurrence fingerprint.
    /// </summary>
    [Serializable]
    public class SupplementalGeometryOccurrenceFingerprint : CoreFingerprint
    {
        #region Constructors

        /// <summary>
        /// Neither argument is checked; a null parent or supplemental geometry fingerprint surfaces
        /// later as a NullReferenceException in GetHashCode, FullEquals or ToString.
        /// </summary>
        public SupplementalGeometryOccurrenceFingerprint(OccurrenceFingerprint parentOccurrenceFingerprint, SupplementalGeometryFingerprint supplementalGeometryFingerprint)
        {
            this.ParentOccurrenceFingerprint = parentOccurrenceFingerprint;
            this.SupplementalGeometryFingerprint = supplementalGeometryFingerprint;
        }

        /// <summary>
        /// Creates a new fingerprint instance from a serialized fingerprint.
        /// </summary>
        /// <param name="serializedFingerprint">Serialized supplemental geometry occurrence fingerprint.</param>
        /// <param name="fingerprintCatalog">The catalog the fingerprint is part of.</param>
        /// <exception cref="ArgumentException">Thrown when the passed serialized fingerprint is not valid or is not a supplemental geometry occurrence fingerprint.</exception>
        public SupplementalGeometryOccurrenceFingerprint(string serializedFingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            // Splitting on the whole delimiter string rather than a character keeps '$' or '='
            // inside the catalog keys intact. If the delimiter is absent, fingerprints has one
            // element and reading fingerprints[1] throws IndexOutOfRangeException instead of
            // ArgumentException.
            string[] fingerprints =
serializedFingerprint.Split(new string[] { SupplementalGeometryOccurrenceFingerprint.Delimiter }, StringSplitOptions.None);

            // The header is used as a regex and is not anchored, so any first part that contains
            // the header text anywhere passes this check.
            if (!Regex.IsMatch(fingerprints[0], SupplementalGeometryOccurrenceFingerprint.FingerprintHeader))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The serialized fingerprint '{0}' is not a supplemental geometry occurrence fingerprint!", serializedFingerprint), "serializedFingerprint");
            }

            // substring takes off the tag name
            this.SupplementalGeometryFingerprint = (SupplementalGeometryFingerprint)fingerprintCatalog.GetFingerprint(fingerprints[0].Substring(FingerprintHeader.Length).Trim());
            // The parent key follows the delimiter. The casts assume the catalog returns the
            // matching types and throw InvalidCastException otherwise.
            this.ParentOccurrenceFingerprint = (OccurrenceFingerprint)fingerprintCatalog.GetFingerprint(fingerprints[1].Trim());
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Only the parent changes; the supplemental geometry fingerprint instance is shared with
        /// the clone, not copied.
        /// </summary>
        public SupplementalGeometryOccurrenceFingerprint CloneWithNewParent(OccurrenceFingerprint newParent)
        {
            return new SupplementalGeometryOccurrenceFingerprint(newParent, this.SupplementalGeometryFingerprint);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            // Multiplying the parent hash by 397 before the XOR makes the hash order sensitive, so
            // swapping the two component hashes gives a different value.
            return this.ParentOccurrenceFingerprint.GetHashCode() * 397 ^
                   this.SupplementalGeometryFingerprint.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object. This TOLERATES differences in geometric signature.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            SupplementalGeometryOccurrenceFingerprint sgOccurrenceFingerprint = obj as SupplementalGeometryOccurrenceFingerprint;
            if (sgOccurrenceFingerprint == null)
            {
                return false;
            }

            // Equality uses each component's tolerant Equals, so hashing must stay consistent with
            // those component implementations.
            return
                Equals(sgOccurrenceFingerprint.ParentOccurrenceFingerprint, this.ParentOccurrenceFingerprint) &&
                Equals(sgOccurrenceFingerprint.SupplementalGeometryFingerprint, this.SupplementalGeometryFingerprint);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object. This FAILS if
        /// there are minor differences in the geometric signature information.
        /// </summary>
        public override bool FullEquals(ICoreFingerprint obj)
        {
            var fp = obj as SupplementalGeometryOccurrenceFingerprint;
            if (fp == null)
            {
                return false;
            }

            // do not tolerate minor differences in signature.
            return 
                this.SupplementalGeometryFingerprint.FullEquals(fp.SupplementalGeometryFingerprint) &&
                this.ParentOccurrenceFingerprint.FullEquals(fp.ParentOccurrenceFingerprint);
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="fingerprint"/>. Zero This instance occurs in the same position in the sort order as <paramref name="fingerprint"/>. Greater than zero This instance follows <paramref name="fingerprint"/>.
        /// </returns>
        /// <param name="fingerprint">An object to compare with this instance.</param>
        /// <exception cref="T:System.ArgumentException">
        /// <paramref name="fingerprint"/> is of a different type.
        /// </exception>
        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            // Ordering looks only at the supplemental geometry, so two occurrences under different
            // parents can compare as 0 while Equals is false. A fingerprint of another type throws
            // InvalidCastException.
            SupplementalGeometryOccurrenceFingerprint sgFingerprint = (SupplementalGeometryOccurrenceFingerprint)fingerprint;

            return this.SupplementalGeometryFingerprint.CompareWith(
                sgFingerprint.SupplementalGeometryFingerprint);
        }

        /// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates 
		/// whether the current instance precedes, follows, or occurs in the same position in the sort order as the
		/// other object within a tolerance.
		/// </summary>
		/// <param name="fingerprint">An object to compare with this instance.</param>
		/// <returns>A value that indicates the relative order of the objects being compared.</returns>
		public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            SupplementalGeometryOccurrenceFingerprint sgFingerprint = (SupplementalGeometryOccurrenceFingerprint)fingerprint;

            return this.SupplementalGeometryFingerprint.CompareWithTolerance(
                sgFingerprint.SupplementalGeometryFingerprint);
        }

		/// <summary>
		/// Converts the value of this instance to its equivalent string representation. 
		/// </summary>
		/// <returns>
		/// The string representation of the value of this instance, consisting of a sequence of words separated by white space.
		/// </returns>
		public override string ToString(IFingerprintCatalog fingerprintCatalog)
		{
            // Both parts are stored in the catalog and only their catalog strings are embedded.
            // The output is "header key $POCC$=parentKey", which is the form the string
            // constructor splits back apart.
            string fullSerialized   = fingerprintCatalog.AddToOrUpdateCatalog(this.SupplementalGeometryFingerprint);
            string parentSerialized = fingerprintCatalog.AddToOrUpdateCatalog(this.ParentOccurrenceFingerprint);
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}{2}{3}", SupplementalGeometryOccurrenceFingerprint.FingerprintHeader,
                fullSerialized, SupplementalGeometryOccurrenceFingerprint.Delimiter, parentSerialized);
		}

        #endregion Public Methods

        #region Public Properties

        public OccurrenceFingerprint ParentOccurrenceFingerprint { get; }

        public SupplementalGeometryFingerprint SupplementalGeometryFingerprint { get; }

        #endregion Public Properties

        #region ICoreFingerprint Support


        /// <summary>
        /// Get the name of the supplemental geometry fingerprint.
        /// </summary>
        /// <returns></returns>
        public override string GetTargetName()
        {
            return this.SupplementalGeometryFingerprint.Name;
        }
        #endregion

        public const string FingerprintHeader = "supplementalGeometryOccurrence";
        /// <summary>
        /// The leading space belongs to the delimiter, so ToString writes no extra space before it.
        /// </summary>
        private const string Delimiter = " $POCC$=";

        public override ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            // Both components are deep-copied before repair, so this instance stays unchanged and
            // the repaired result comes back as a new fingerprint.
            var sgFp = this.SupplementalGeometryFingerprint.DeepCopy();
            sgFp = (SupplementalGeometryFingerprint)sgFp.FixFingerprintEntityIds(product);
            var parentFp = this.ParentOccurrenceFingerprint.DeepCopy();
            parentFp = (OccurrenceFingerprint)parentFp.FixFingerprintEntityIds(product);

            return new SupplementalGeometryOccurrenceFingerprint(parentFp, sgFp );
        }

        /// <summary>
        /// Adds missing non-EntityId information to the fingerprint.
        /// </summary>
        /// <param name="product"></param>
        public override ICoreFingerprint AddMissingFingerprintInformation(ICadProduct product)
        {
            var sgFp = this.SupplementalGeometryFingerprint.DeepCopy();
            sgFp.AddMissingFingerprintInformation(product);
            var parentFp = this.ParentOccurrenceFingerprint.DeepCopy();
            parentFp = (OccurrenceFingerprint)parentFp.AddMissingFingerprintInformation(product);

            return new SupplementalGeometryOccurrenceFingerprint( parentFp, sgFp);
        }
    }
}
