/*
 * Fingerprint of an imported document, identified by its action id and import index, written as
 * doc actionId="…" importIndex="…".
 */
using System;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class DocumentFingerprint : CoreFingerprint
    {
        public DocumentFingerprint(int actionId, int importIndex)
        {
            ActionId = actionId;
            ImportIndex = importIndex;
        }

        /// <summary>
        /// A missing import index throws, while a missing action id quietly becomes -1.
        /// </summary>
        public DocumentFingerprint(string serializedFingerprint)
        {
            ActionId = ExtractActionId(serializedFingerprint);
            ImportIndex = ExtractIntegerFingerprintParameter(serializedFingerprint, "importIndex", -1);
            if (ImportIndex == -1)
            {
                throw new Exception("Import Index is missing!");
            }
        }

        // Accessors
        public int ActionId { get; }

        public int ImportIndex { get; }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // The "doc " header with its trailing space is what FromString routes to this type.
            return string.Format("doc actionId=\"{0}\" importIndex=\"{1}\"", ActionId, ImportIndex);
        }

        // Comparison
        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            return CompareWith(fingerprint);
        }

        /// <summary>
        /// The cast throws for other fingerprint types. Action id is compared first, then import
        /// index.
        /// </summary>
        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            var other = (DocumentFingerprint)fingerprint;
            int result = ActionId.CompareTo(other.ActionId);
            if (result != 0)
                return result;

            result = ImportIndex.CompareTo(other.ImportIndex);
            return result;
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            var other = obj as DocumentFingerprint;
            return other != null && other.ActionId == ActionId && other.ImportIndex == ImportIndex;
        }

        public override bool Equals(object obj)
        {
            return FullEquals(obj as ICoreFingerprint);
        }

        /// <summary>
        /// Only the action id is hashed; fingerprints that are equal always share it.
        /// </summary>
        public override int GetHashCode()
        {
            return ActionId;
        }
    }
}
