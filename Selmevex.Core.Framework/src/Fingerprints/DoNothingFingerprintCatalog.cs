/*
 * Catalog that stores nothing: adding returns the fingerprint's own text, and lookup parses that
 * text back through FromString, so references are written and read inline.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Fingerprints
{
    public class DoNothingFingerprintCatalog : IFingerprintCatalog
    {
        public string AddToOrUpdateCatalog(ICoreFingerprint fingerprint) { return fingerprint.ToString(); }
        public ICoreFingerprint GetFingerprint(string catalogIndex) { return CoreFingerprint.FromString(catalogIndex, this); }
        public bool IsFingerprintOnlyPass { get; set; }
    }
}
