namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Defines objects that catalog fingerprints
    /// </summary>
    public interface IFingerprintCatalog
    {
        /// <summary>
        /// Adds or updates the fingerprint in the catalog
        /// </summary>
        /// <param name="fingerprint">The fingerprint</param>
        /// <returns>Fingerprint Index</returns>
        string AddToOrUpdateCatalog(ICoreFingerprint fingerprint);

        /// <summary>
        /// Retrieves a fingerprint by index
        /// </summary>
        /// <param name="catalogIndex">Catalog index</param>
        /// <returns></returns>
        ICoreFingerprint GetFingerprint(string catalogIndex);

        /// <summary>
        /// True only when again reconcile process finished
        /// </summary>
        bool IsFingerprintOnlyPass { get; set; }
    }
}
