/*
 * Adds an abstract Guid Id, skipped by XML serialization, to the anonymous database document base.
 */
using System;

namespace Selmevex.Core.Framework.Documents
{
    [Serializable]
    public abstract class CoreDatabaseDocument : CoreDatabaseAnonymousDocument, IDatabaseDocument
    {
        #region Implementation of IDocument

        [System.Xml.Serialization.XmlIgnore]
        public abstract Guid Id { get; set; }

        #endregion
    }
}
