namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A document that can be saved to a database but exposes no stable identifier of its own;
    /// IDatabaseDocument adds the Guid.
    /// </summary>
    public interface IDatabaseAnonymousDocument : IDocument
    {
        /// <summary>
        /// Explicitly persisted to a database.
        /// </summary>
        bool IsPersisted { get; }

        /// <summary>
        /// Tracks modifications to the document after its version number has been incremented in the database.
        /// Indicates that this document is out of sync with the database version and that the document
        /// should be persisted before the next version lock is obtained.
        /// </summary>
        bool IsDirty { get; }
    }
}
