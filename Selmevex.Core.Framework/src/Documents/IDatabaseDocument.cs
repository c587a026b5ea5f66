using System;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Adds an identity that stays the same across database versions, so two versions of one
    /// document share the same Id.
    /// </summary>
    public interface IDatabaseDocument : IDatabaseAnonymousDocument
    {
        #region public properties
        /// <summary>
        /// Provides a globally unique, version independent identifier for this document.
        /// </summary>
        Guid Id { get; }
        #endregion
    }
}
