/*
 * Identifies a named body inside a parent occurrence and round-trips it through text of the form
 * `bodyoccurrence name="<body>" $POCC$=<catalog reference>`. The parsing constructor splits on the
 * delimiter, checks the header, extracts the name and resolves the parent through the fingerprint
 * catalog. ToString does the reverse by handing the parent to the catalog. Equality and hashing
 * combine the parent and the body name, but ordering uses the name alone. Fixing entity ids and
 * filling in missing information work on a deep copy of the parent and wrap it in a new instance,
 * so the current one is left unchanged.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class BodyOccurrenceCaxFingerprint : CoreFingerprint
    {
        /// <summary>
        /// Body name used by equality, hashing, ordering, the serialized text and GetTargetName.
        /// </summary>
        private readonly string bodyName;

        public const string FingerprintHeader = "bodyoccurrence";
        /// <summary>
        /// The leading space is part of the separator, and ToString writes it directly after the
        /// closing quote of the name attribute.
        /// </summary>
        private const string Delimiter = " $POCC$=";

        public BodyOccurrenceCaxFingerprint(string serializedFingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            // The input must contain the delimiter: with StringSplitOptions.None and no delimiter,
            // parts has a single element and parts[1] below throws IndexOutOfRangeException.
            string[] parts = serializedFingerprint.Split(new string[] { Delimiter }, StringSplitOptions.None);
            // The header is used as a regex pattern, so the check passes when "bodyoccurrence"
            // appears anywhere in the first part, not only at its start.
            if (!Regex.IsMatch(parts[0], FingerprintHeader))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The serialized fingerprint '{0}' is not a body occurrence fingerprint!", serializedFingerprint), "serializedFingerprint");
            }

            bodyName = CoreFingerprint.ExtractName(parts[0]);

            // The trimmed remainder is the catalog reference written by ToString; the cast throws
            // InvalidCastException if the catalog returns anything other than an
            // OccurrenceFingerprint.
            ParentOccurrenceFingerprint = (OccurrenceFingerprint)fingerprintCatalog.GetFingerprint(parts[1].Trim());
        }

        public BodyOccurrenceCaxFingerprint(OccurrenceFingerprint parentOccurrenceFingerprint, string bodyName)
        {
            ParentOccurrenceFingerprint = parentOccurrenceFingerprint;
            this.bodyName = bodyName;
        }

        // A copy is made with a new parent
        public BodyOccurrenceCaxFingerprint CloneWithNewParent(OccurrenceFingerprint newParent)
        {
            // Only the parent changes; the body name is carried over and this instance is not
            // modified.
            return new BodyOccurrenceCaxFingerprint(newParent, bodyName);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so the parent hash is scaled by 397 before
            // the name hash is mixed in; overflow wraps in the default unchecked context.
            return ParentOccurrenceFingerprint.GetHashCode() * 397 ^ bodyName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is BodyOccurrenceCaxFingerprint otherFeatureFingerprint))
            {
                return false;
            }

            // The static object.Equals tolerates a null on either side, so two instances whose
            // parents are both null still compare by name.
            return Equals(otherFeatureFingerprint.ParentOccurrenceFingerprint, ParentOccurrenceFingerprint) && Equals(otherFeatureFingerprint.bodyName, bodyName);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            if (!(obj is BodyOccurrenceCaxFingerprint otherFeatureFingerprint))
            {
                return false;
            }

            // Stricter than Equals: the parent is compared with its own FullEquals, so
            // ParentOccurrenceFingerprint must not be null here.
            return bodyName == otherFeatureFingerprint.bodyName && ParentOccurrenceFingerprint.FullEquals(otherFeatureFingerprint.ParentOccurrenceFingerprint);
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            // The cast throws InvalidCastException for any other fingerprint type; the order is
            // ordinal on the body name, and the parent is ignored.
            var otherFeatureFingerprint = (BodyOccurrenceCaxFingerprint)fingerprint;
            return string.CompareOrdinal(bodyName, otherFeatureFingerprint.bodyName);
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            // Names have no tolerance, so this gives the same result as the exact comparison.
            return CompareWith(fingerprint);
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // For body "Body1" and a catalog reference "P7", this yields `bodyoccurrence
            // name="Body1" $POCC$=P7`, which the parsing constructor splits back into the name and
            // "P7".
            return string.Format(CultureInfo.InvariantCulture, "{0} name=\"{1}\"{2}{3}",
                                 FingerprintHeader, bodyName, Delimiter,
                                 fingerprintCatalog.AddToOrUpdateCatalog(ParentOccurrenceFingerprint));
        }

        /// <summary>
        /// Set only by the constructors.
        /// </summary>
        public OccurrenceFingerprint ParentOccurrenceFingerprint { get; }

        public override string GetTargetName()
        {
            return bodyName;
        }

        public override ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            // The copy keeps the id fix-up from altering the parent shared with this instance; the
            // result is cast back because the call returns the interface type.
            OccurrenceFingerprint occurrenceFprint = ParentOccurrenceFingerprint.DeepCopy();
            occurrenceFprint = (OccurrenceFingerprint)occurrenceFprint.FixFingerprintEntityIds(product);
            return new BodyOccurrenceCaxFingerprint(occurrenceFprint, bodyName);
        }

        public override ICoreFingerprint AddMissingFingerprintInformation(ICadProduct product)
        {
            // Same copy-then-update pattern as FixFingerprintEntityIds, so this instance keeps its
            // original parent.
            OccurrenceFingerprint occurrenceFprint = ParentOccurrenceFingerprint.DeepCopy();
            occurrenceFprint = (OccurrenceFingerprint)occurrenceFprint.AddMissingFingerprintInformation(product);
            return new BodyOccurrenceCaxFingerprint(occurrenceFprint, bodyName);
        }
    }
}
