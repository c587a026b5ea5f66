/*
 * Pairs an annotation fingerprint with the fingerprint of the assembly occurrence it sits under,
 * and turns it to and from text through a fingerprint catalog that stores each inner fingerprint
 * under a key. Equals and FullEquals need both parts to match, while ordering passes straight to
 * the annotation. The entity-id fixing and completion methods work on deep copies of both parts
 * and wrap the results in a new instance.
 */
using System;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// An annotation placed under an assembly occurrence. Its text form is "gdtoccurrence &lt;gdt
    /// key&gt; $POCC$=&lt;parent key&gt;".
    /// </summary>
    [Serializable]
    public class GdtOccurrenceFingerprint : CoreFingerprint
    {
        #region Readonly & Static Fields

        private const string FingerprintHeader = "gdtoccurrence";
        /// <summary>
        /// The leading space belongs to the delimiter, so ToString writes none of its own before it
        /// and the first split segment ends with the annotation key.
        /// </summary>
        private const string Delimiter = " $POCC$=";

        #endregion

        #region Constructors

        public GdtOccurrenceFingerprint(string serializedFingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            string[] delimitedSerializedFingerprint = serializedFingerprint.Split(new[] { Delimiter }, StringSplitOptions.None);
            // The header check is a regex match anywhere in the first segment, not a prefix test.
            // A missing delimiter throws IndexOutOfRange at the parent lookup.
            if (!System.Text.RegularExpressions.Regex.IsMatch(delimitedSerializedFingerprint[0], FingerprintHeader)) throw new ArgumentException($"The serialized fingerprint '{serializedFingerprint}' is not a gdt occurrence fingerprint!", "serializedFingerprint");

            // Substring drops the header by its length, which assumes the segment starts with it,
            // and Trim removes the space written after it: "gdtoccurrence K1 $POCC$=K2" splits
            // into "gdtoccurrence K1" and "K2", and Substring(13) gives " K1", trimmed to "K1".
            // The casts throw if a key resolves to another fingerprint type.
            GdtFingerprint = (GdtFingerprint)fingerprintCatalog.GetFingerprint(delimitedSerializedFingerprint[0].Substring(FingerprintHeader.Length).Trim());
            ParentOccurrenceFingerprint = (OccurrenceFingerprint) fingerprintCatalog.GetFingerprint(delimitedSerializedFingerprint[1].Trim());

        }

        public GdtOccurrenceFingerprint(OccurrenceFingerprint parentOccurrenceFingerprint, GdtFingerprint gdtFingerprint)
        {
            ParentOccurrenceFingerprint = parentOccurrenceFingerprint;
            GdtFingerprint = gdtFingerprint;
        }

        #endregion

        #region Properties

        public OccurrenceFingerprint ParentOccurrenceFingerprint { get; }

        public GdtFingerprint GdtFingerprint { get;}

        #endregion

        #region Methods

        public GdtOccurrenceFingerprint CloneWithNewParent(OccurrenceFingerprint newParent)
        {
            // The new instance shares this annotation fingerprint object rather than copying it.
            return new GdtOccurrenceFingerprint(newParent, GdtFingerprint);
        }

        #endregion

        /// <summary>
        /// The hash matches Equals, since both use the parent and the annotation fingerprints.
        /// </summary>
        public override int GetHashCode()
        {
            // Multiplication binds before XOR, so this is (parent hash * 397) ^ annotation hash;
            // since GdtFingerprint.GetHashCode returns 0, only the parent changes the value.
            return ParentOccurrenceFingerprint.GetHashCode() * 397 ^ GdtFingerprint.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var secondFingerprint = obj as GdtOccurrenceFingerprint;
            if (secondFingerprint == null)
            {
                return false;
            }

            // The static Equals tolerates null parts and then defers to GdtFingerprint.Equals,
            // which matches on id or on type, signature and index, so component and name
            // differences are ignored here.
            return Equals(secondFingerprint.ParentOccurrenceFingerprint, ParentOccurrenceFingerprint) &&
                   Equals(secondFingerprint.GdtFingerprint, GdtFingerprint);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            var secondFingerprint = obj as GdtOccurrenceFingerprint;
            if (secondFingerprint == null)
            {
                return false;
            }

            // Unlike Equals, this also requires matching names, components, ids and signature
            // indexes through the inner FullEquals calls.
            return GdtFingerprint.FullEquals(secondFingerprint.GdtFingerprint) && this.ParentOccurrenceFingerprint.FullEquals(secondFingerprint.ParentOccurrenceFingerprint);
        }

        /// <summary>
        /// Ordering ignores the parent occurrence, so the same annotation under different parents
        /// compares as 0 while Equals is false.
        /// </summary>
        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            var gdtOccurrenceFingerprint = (GdtOccurrenceFingerprint)fingerprint;

            return this.GdtFingerprint.CompareWith(gdtOccurrenceFingerprint.GdtFingerprint);
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            var gdtOccurrenceFingerprint = (GdtOccurrenceFingerprint)fingerprint;

            return this.GdtFingerprint.CompareWithTolerance(gdtOccurrenceFingerprint.GdtFingerprint);
        }

        public override bool IsBalloon => GdtFingerprint.IsBalloon;

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // Each inner fingerprint is registered in the catalog and written only by its key, so
            // the same catalog must be available when the string constructor reads this text back.
            return $"{FingerprintHeader} {fingerprintCatalog.AddToOrUpdateCatalog(GdtFingerprint)}{Delimiter}{fingerprintCatalog.AddToOrUpdateCatalog(ParentOccurrenceFingerprint)}";
        }

        public override string GetTargetName()
        {
            // The name comes from the annotation, not from the parent occurrence.
            return GdtFingerprint.Name;
        }

        /// <summary>
        /// Builds a new fingerprint from fixed deep copies, so the original is never changed.
        /// </summary>
        public override ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            GdtFingerprint gdtFingerprintCopy = GdtFingerprint.DeepCopy();
            gdtFingerprintCopy = (GdtFingerprint)gdtFingerprintCopy.FixFingerprintEntityIds(product);
            OccurrenceFingerprint parentOccurrenceFingerprintCopy = ParentOccurrenceFingerprint.DeepCopy();
            parentOccurrenceFingerprintCopy = (OccurrenceFingerprint)parentOccurrenceFingerprintCopy.FixFingerprintEntityIds(product);
            return new GdtOccurrenceFingerprint(parentOccurrenceFingerprintCopy, gdtFingerprintCopy);
        }

        public override ICoreFingerprint AddMissingFingerprintInformation(ICadProduct product)
        {
            GdtFingerprint gdtFingerprintCopy = GdtFingerprint.DeepCopy();
            // The return value is not used here, while the parent's result below replaces its
            // copy.
            gdtFingerprintCopy.AddMissingFingerprintInformation(product);
            OccurrenceFingerprint parentOccurrenceFingerprintCopy = ParentOccurrenceFingerprint.DeepCopy();
            parentOccurrenceFingerprintCopy = (OccurrenceFingerprint)parentOccurrenceFingerprintCopy.AddMissingFingerprintInformation(product);
            return new GdtOccurrenceFingerprint(parentOccurrenceFingerprintCopy, gdtFingerprintCopy);
        }
    }
}
