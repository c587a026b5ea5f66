/*
 * Fingerprint of one page of an imported document, identified by action id, import index and page
 * number, and written with the "docP" header.
 */
using System;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class DocumentPageFingerprint : CoreFingerprint
    {
        private readonly int actionId;
        private readonly int importIndex;
        private readonly int pageNumber;

        public DocumentPageFingerprint(int actionId, int importIndex, int pageNumber)
        {
            this.actionId = actionId;
            this.importIndex = importIndex;
            this.pageNumber = pageNumber;
        }

        /// <summary>
        /// Page and import index are required and throw when absent; a missing action id becomes
        /// -1. Values are read by name, so their order in the text does not matter.
        /// </summary>
        public DocumentPageFingerprint(string serializedFingerprint)
        {
            actionId = ExtractActionId(serializedFingerprint);
            pageNumber = ExtractIntegerFingerprintParameter(serializedFingerprint, "page", -1);
            if (pageNumber == -1)
            {
                throw new Exception("Page number is missing!");
            }
            importIndex = ExtractIntegerFingerprintParameter(serializedFingerprint, "importIndex", -1);
            if (importIndex == -1)
            {
                throw new Exception("Import Index is missing!");
            }
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // The text order is action id, page, import index, which differs from the comparison
            // order below.
            return string.Format("docP actionId=\"{0}\" page=\"{1}\" importIndex=\"{2}\"", actionId, pageNumber, importIndex);
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            return CompareWith(fingerprint);
        }

        /// <summary>
        /// The cast throws for other types. The comparison order is action id, then import index,
        /// then page, so pages of the same import stay together.
        /// </summary>
        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            var other = (DocumentPageFingerprint)fingerprint;
            int result = actionId.CompareTo(other.actionId);
            if (result != 0)
                return result;

            result = importIndex.CompareTo(other.importIndex);
            if (result != 0)
                return result;

            return pageNumber.CompareTo(other.pageNumber);
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            var other = obj as DocumentPageFingerprint;
            return other != null && other.actionId == actionId && other.importIndex == importIndex && other.pageNumber == pageNumber;
        }

        public override bool Equals(object obj)
        {
            return FullEquals(obj as ICoreFingerprint);
        }

        /// <summary>
        /// Hashing only the action id keeps the hash consistent with equality.
        /// </summary>
        public override int GetHashCode()
        {
            return actionId;
        }
    }
}
