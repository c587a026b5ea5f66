using System;
using System.Xml.Serialization;

namespace Selmevex.Core.Framework.Documents
{
    [Serializable]
    public abstract class CoreDatabaseAnonymousDocument : IDatabaseAnonymousDocument
    {
        private bool isPersisted = false;
        private bool isDirty = false;

        private string serviceUrl = null;

        #region Implementation of IDocument

        /// <summary>A flag indicating whether this model has been persisted in the database before</summary>
        public bool IsPersisted 
        {
            get
            {
                return isPersisted;
            }
            set
            {
                isPersisted = value;
            }
        }
 
        /// <summary>A flag that indicates this model may not faithfully represent the state of the database</summary>
        public bool IsDirty
        {
            get
            {
               // A never-persisted document always reports dirty, whatever was assigned to
               // IsDirty.
               return !isPersisted || isDirty;
            }
                
            set { isDirty = value; }
        }

        [XmlIgnore]
        public string ServiceUrl
        {
            get
            {
                return serviceUrl;
            }
            set
            {
                // Excluded from XML, so after deserialization this is null until set again.
                serviceUrl = value;;
            }

        }

        #endregion

        /// <summary>A database record holds no CAD product.</summary>
        public virtual ICadProduct GetProduct()
        {
            return null;
        }

        [XmlIgnore]
        public virtual Version Version { get; set; } = new Version(1, 0);

        /// <summary>
        /// Records are identified by their Guid where they have one; the int id is not used for
        /// them.
        /// </summary>
        int IDocument.Id => this is IDatabaseDocument document ? document.Id.GetHashCode() : 0;

        #region Implementation of IDisposable

        public virtual void Dispose()
        {
            
        }

        #endregion

        #region Functors

        protected void SetDirty()
        {
            // The flag is static, so setting IgnoreChildChanges suppresses change tracking for
            // every document in the process until it is cleared.
            if (!ignoreChildChanges)
                isDirty = true;
        }

        #endregion

        /// <summary>Resets the IsDirty flag to Clean</summary>
        public virtual void ResetDirty()
        {
            // Clears only the explicit flag; IsDirty stays true while IsPersisted is false.
            isDirty = false;
        }

        private static bool ignoreChildChanges;

        [XmlIgnore]
        public static bool IgnoreChildChanges
        {
            // Write-only; callers must remember to reset it, as nothing here restores it.
            set { ignoreChildChanges = value; }
        }
    }
}
