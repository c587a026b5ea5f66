using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Turns stored fingerprints back into live entities, so views can be resolved after the model
    /// regenerates.
    /// </summary>
    public interface IHideableEntityProvider
    {
        /// <summary>
        /// Retrieve a single entity from fingerprint
        /// </summary>
        ICadEntity FindHideableEntityByFingerprint(ICoreFingerprint fingerprint);

        /// <summary>
        /// Gets an occurrence from the fingerprint
        /// </summary>
        ICadComponentOccurrence FindOccurrenceByFingerprint(ICoreFingerprint fingerprint);
    }
}
