/*
 * Wraps a text box fingerprint together with the occurrence fingerprint of the component instance
 * that holds it, so the same text box can be told apart in different occurrences. Both parts are
 * written only as catalog keys, after a fixed header and joined by a delimiter, and the parsing
 * constructor reads them back in that order. Ordering delegates wholly to the text box, while
 * equality, hash and full equality also involve the parent. Id fixing and information filling work
 * on deep copies of both parts and return a new instance.
 */
#region

using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

#endregion

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Pairs a text box fingerprint with the occurrence that holds it. Ordering uses only the text
    /// box, but equality and hash also include the parent.
    /// </summary>
    [Serializable]
    public class OverlayTextBoxOccurrenceFingerprint : CoreFingerprint
    {
        public OverlayTextBoxOccurrenceFingerprint(string serializedFingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            // Example: "overlaytextboxoccurrence K1 $POCC$=K2" splits into
            // "overlaytextboxoccurrence K1" and "K2", and removing the 24-character header and
            // trimming leaves "K1". Without the delimiter, dataParts has one element and reading
            // dataParts[1] throws IndexOutOfRangeException.
            var dataParts = serializedFingerprint.Split(new string[] { Delimiter }, StringSplitOptions.None);
            // The header is used as a regex pattern, so it only has to occur somewhere in the
            // first part, while Substring below removes its length from the start.
            if (!Regex.IsMatch(dataParts[0], FingerprintHeader))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture, "The serialized fingerprint '{0}' is not a gdt occurrence fingerprint!", serializedFingerprint),
                    "serializedFingerprint");
            }
            // Element 0 is the header, a space and the text box catalog key; Substring removes the
            // header before the key is looked up.
            OverlayTextBoxFingerprint = (OverlayTextBoxFingerprint)fingerprintCatalog.GetFingerprint(dataParts[0].Substring(FingerprintHeader.Length).Trim());
            // As with the text box key, the cast throws InvalidCastException if the key resolves
            // to another fingerprint kind.
            ParentOccurrenceFingerprint = (OccurrenceFingerprint)fingerprintCatalog.GetFingerprint(dataParts[1].Trim());
        }

        /// <summary>
        /// Neither argument is checked; a null part is stored as is and later makes GetHashCode or
        /// CompareWith throw NullReferenceException.
        /// </summary>
        public OverlayTextBoxOccurrenceFingerprint(OccurrenceFingerprint parentOccurrenceFingerprint, OverlayTextBoxFingerprint overlayTextBoxFingerprint)
        {
            ParentOccurrenceFingerprint = parentOccurrenceFingerprint;
            OverlayTextBoxFingerprint = overlayTextBoxFingerprint;
        }

        public OverlayTextBoxOccurrenceFingerprint CloneWithNewParent(OccurrenceFingerprint newParent)
        {
            // The text box fingerprint is shared with the original, not copied.
            return new OverlayTextBoxOccurrenceFingerprint(newParent, OverlayTextBoxFingerprint);
        }

        public override int GetHashCode()
        {
            // OverlayTextBoxFingerprint.GetHashCode always returns 397, so the result changes only
            // with the parent's hash; overflow wraps in the default unchecked context.
            return (ParentOccurrenceFingerprint.GetHashCode() * 397) ^ OverlayTextBoxFingerprint.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var fingerprint = obj as OverlayTextBoxOccurrenceFingerprint;
            if (fingerprint == null)
            {
                return false;
            }
            // The static Equals tolerates null parts, and the text box part uses its
            // id-or-signature match, so two occurrences can be equal although their text box ids
            // differ.
            return Equals(fingerprint.ParentOccurrenceFingerprint, ParentOccurrenceFingerprint) &&
                    Equals(fingerprint.OverlayTextBoxFingerprint, OverlayTextBoxFingerprint);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            var fingerprint = obj as OverlayTextBoxOccurrenceFingerprint;
            if (fingerprint == null)
            {
                return false;
            }

            // Stricter than Equals: both parts must match on every field through their own
            // FullEquals.
            return
                OverlayTextBoxFingerprint.FullEquals(fingerprint.OverlayTextBoxFingerprint)
                && ParentOccurrenceFingerprint.FullEquals(fingerprint.ParentOccurrenceFingerprint);
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            var fp = (OverlayTextBoxOccurrenceFingerprint)fingerprint;
            // The parent is ignored here, so fingerprints under different occurrences can compare
            // as 0 while Equals returns false.
            return OverlayTextBoxFingerprint.CompareWith(fp.OverlayTextBoxFingerprint);
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            var fp = (OverlayTextBoxOccurrenceFingerprint)fingerprint;
            // As in CompareWith, the parent plays no part; only the text box comparison is
            // tolerant.
            return OverlayTextBoxFingerprint.CompareWithTolerance(fp.OverlayTextBoxFingerprint);
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // Text box key first, then the delimiter and the parent key, matching the split order
            // in the parsing constructor.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}{2}{3}",
                FingerprintHeader, fingerprintCatalog.AddToOrUpdateCatalog(OverlayTextBoxFingerprint), Delimiter, fingerprintCatalog.AddToOrUpdateCatalog(ParentOccurrenceFingerprint));
        }

        private const string FingerprintHeader = "overlaytextboxoccurrence";
        public OccurrenceFingerprint ParentOccurrenceFingerprint { get; }
        public OverlayTextBoxFingerprint OverlayTextBoxFingerprint { get; }

        private const string Delimiter = " $POCC$=";

        public override string GetTargetName()
        {
            return OverlayTextBoxFingerprint.Name;
        }

        public override ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            // Both parts are deep-copied before their ids are fixed, and a new instance is built
            // from the results, so the fix works on copies rather than on the stored parts.
            var overlayTextBoxCopy = OverlayTextBoxFingerprint.DeepCopy();
            overlayTextBoxCopy = (OverlayTextBoxFingerprint)overlayTextBoxCopy.FixFingerprintEntityIds(product);
            var parentCopy = ParentOccurrenceFingerprint.DeepCopy();
            parentCopy = (OccurrenceFingerprint)parentCopy.FixFingerprintEntityIds(product);

            return new OverlayTextBoxOccurrenceFingerprint(parentCopy, overlayTextBoxCopy);
        }

        public override ICoreFingerprint AddMissingFingerprintInformation(ICadProduct product)
        {
            // Follows the same copy-then-rebuild pattern as FixFingerprintEntityIds.
            var overlayTextBoxCopy = OverlayTextBoxFingerprint.DeepCopy();
            overlayTextBoxCopy.AddMissingFingerprintInformation(product);
            var parentCopy = ParentOccurrenceFingerprint.DeepCopy();
            parentCopy = (OccurrenceFingerprint)parentCopy.AddMissingFingerprintInformation(product);

            return new OverlayTextBoxOccurrenceFingerprint(parentCopy, overlayTextBoxCopy);
        }
    }
}
