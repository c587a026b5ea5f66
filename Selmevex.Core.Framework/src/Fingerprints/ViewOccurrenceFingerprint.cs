/*
 * Pairs a view fingerprint with the occurrence fingerprint of its parent. Both parts are stored in
 * the fingerprint catalog, and the serialized form holds only their catalog strings joined by the
 * delimiter; the string constructor resolves them back through the same catalog. Equality and
 * hashing use both parts, ordering uses only the view, and entity-id fixing or filling in
 * information yields a new instance built from fixed copies of both parts.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Models a view occurrence fingerprint.
    /// </summary>
    [Serializable]
    public class ViewOccurrenceFingerprint : CoreFingerprint
    {
        #region Constructors

        public ViewOccurrenceFingerprint(OccurrenceFingerprint parentOccurrenceFingerprint, ViewFingerprint viewFingerprint)
        {
            this.ParentOccurrenceFingerprint = parentOccurrenceFingerprint;
            this.ViewFingerprint = viewFingerprint;
        }

        /// <summary>
        /// Creates a new fingerprint instance from a serialized fingerprint.
        /// </summary>
        /// <param name="serializedFingerprint">Serialized view occurrence fingerprint.</param>
        /// <param name="fingerprintCatalog">The catalog the fingerprint is part of.</param>
        /// <exception cref="ArgumentException">Thrown when the passed serialized fingerprint is not valid or is not a view occurrence fingerprint.</exception> 
        public ViewOccurrenceFingerprint(string serializedFingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            // The first part holds the header plus the view's catalog string, the second the
            // parent's; input without the delimiter gives one part, and reading fingerprints[1]
            // then throws IndexOutOfRangeException.
            string[] fingerprints =
serializedFingerprint.Split(new string[] { ViewOccurrenceFingerprint.Delimiter }, StringSplitOptions.None);

            // The header is used as a regular expression and may match anywhere in the first part,
            // not only at its start.
            if (!Regex.IsMatch(fingerprints[0], ViewOccurrenceFingerprint.FingerprintHeader))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The serialized fingerprint '{0}' is not a view occurrence fingerprint!", serializedFingerprint), "serializedFingerprint");
            }

            // substring takes off the tag name
            this.ViewFingerprint = (ViewFingerprint)fingerprintCatalog.GetFingerprint(fingerprints[0].Substring(FingerprintHeader.Length).Trim());
            // Example: with catalog strings A and B, the input viewoccurrence A $POCC$=B splits
            // into viewoccurrence A and B; dropping the 14 header characters and trimming gives A
            // for the view and B for the parent.
            this.ParentOccurrenceFingerprint = (OccurrenceFingerprint)fingerprintCatalog.GetFingerprint(fingerprints[1].Trim());
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Only the parent changes; the clone shares this instance's ViewFingerprint object rather
        /// than a copy.
        /// </summary>
        public ViewOccurrenceFingerprint CloneWithNewParent(OccurrenceFingerprint newParent)
        {
            return new ViewOccurrenceFingerprint(newParent, this.ViewFingerprint);
        }

        public override int GetHashCode()
        {
            // XOR of both hashes, so objects that Equals accepts, which needs both parts equal,
            // hash alike.
            return this.ParentOccurrenceFingerprint.GetHashCode() ^ this.ViewFingerprint.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ViewOccurrenceFingerprint viewOccurrenceFingerprint = obj as ViewOccurrenceFingerprint;
            if (viewOccurrenceFingerprint == null)
            {
                return false;
            }

            return
                Equals(viewOccurrenceFingerprint.ParentOccurrenceFingerprint, this.ParentOccurrenceFingerprint) &&
                Equals(viewOccurrenceFingerprint.ViewFingerprint, this.ViewFingerprint);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            var fp = obj as ViewOccurrenceFingerprint;
            if (fp == null)
            {
                return false;
            }

            return this.ViewFingerprint.FullEquals(fp.ViewFingerprint) && this.ParentOccurrenceFingerprint.FullEquals(fp.ParentOccurrenceFingerprint);
        }

        /// <summary>
        /// Orders by the view alone, so two instances with different parents can compare as 0 while
        /// Equals is false; another fingerprint type makes the cast throw InvalidCastException.
        /// </summary>
        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            ViewOccurrenceFingerprint viewFingerprint = (ViewOccurrenceFingerprint)fingerprint;

            return this.ViewFingerprint.CompareWith(viewFingerprint.ViewFingerprint);
        }

		public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            ViewOccurrenceFingerprint viewFingerprint = (ViewOccurrenceFingerprint)fingerprint;

            return this.ViewFingerprint.CompareWithTolerance(viewFingerprint.ViewFingerprint);
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // The view is added to the catalog before the parent; the result is the header, a
            // space, the view string, the delimiter and the parent string, the layout the string
            // constructor parses.
            string viewSerialized = fingerprintCatalog.AddToOrUpdateCatalog(this.ViewFingerprint);
            string parentSerialized = fingerprintCatalog.AddToOrUpdateCatalog(this.ParentOccurrenceFingerprint);
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}{2}{3}", ViewOccurrenceFingerprint.FingerprintHeader,
                viewSerialized, ViewOccurrenceFingerprint.Delimiter, parentSerialized);
        }

        #endregion Public Methods

        #region Public Properties

        public OccurrenceFingerprint ParentOccurrenceFingerprint { get; }

        public ViewFingerprint ViewFingerprint { get; }

        #endregion Public Properties

        #region ICoreFingerprint Support

        /// <summary>
        /// Get the name of the view.
        /// </summary>
        /// <returns></returns>
        public override string GetTargetName()
        {
            return this.ViewFingerprint.GetTargetName();
        }
        #endregion

        public const string FingerprintHeader = "viewoccurrence";
        /// <summary>
        /// The leading space belongs to the delimiter, so splitting removes it along with the
        /// marker.
        /// </summary>
        private const string Delimiter = " $POCC$=";

        public override ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            // ViewFingerprint.FixFingerprintEntityIds makes its own copy as well; both parts are
            // fixed on copies and combined into a new instance, leaving this one as it was.
            var fp = this.ViewFingerprint.DeepCopy();
            fp = (ViewFingerprint)fp.FixFingerprintEntityIds(product);
            var parentFp = this.ParentOccurrenceFingerprint.DeepCopy();
            parentFp = (OccurrenceFingerprint)parentFp.FixFingerprintEntityIds(product);

            return new ViewOccurrenceFingerprint( parentFp, fp );
        }

        /// <summary>
        /// Adds missing non-EntityId information to the fingerprint.
        /// </summary>
        /// <param name="product"></param>
        public override ICoreFingerprint AddMissingFingerprintInformation(ICadProduct product)
        {
            var fp = this.ViewFingerprint.DeepCopy();
            fp = (ViewFingerprint)fp.AddMissingFingerprintInformation(product);

            var parentFp = this.ParentOccurrenceFingerprint.DeepCopy();
            parentFp = (OccurrenceFingerprint)parentFp.AddMissingFingerprintInformation(product);

            return new ViewOccurrenceFingerprint( parentFp, fp);
        }
    }
}
