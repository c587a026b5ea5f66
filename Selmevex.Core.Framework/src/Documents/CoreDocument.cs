using System;

namespace Selmevex.Core.Framework.Documents
{
    [Serializable]
    public class CoreDocument : IDocument
    {

        #region Constructors - Destructors

        protected CoreDocument()
        {
            disposed = false;
        }
        ~CoreDocument()
        {
            // Called from the finalizer with false, so overrides must not touch other managed
            // objects in that path.
            Dispose(false);
        }

        #endregion

        #region Dispose Methods

        protected virtual void Dispose(bool disposing)
        {
            // Guard makes repeated Dispose calls harmless.
            if (!disposed)
            {
                disposed = true;
            }
        }

        #endregion

        #region IDocument Implementation

        private static int lastAllocatedId;

        /// <summary>
        /// A plain document holds no CAD product; documents that do override this.
        /// </summary>
        public virtual ICadProduct GetProduct()
        {
            return null;
        }

        public virtual Version Version { get; protected set; } = new Version(1, 0);

        /// <summary>
        /// Unique within the process, handed out when the document is created.
        /// </summary>
        public virtual int Id { get; } = System.Threading.Interlocked.Increment(ref lastAllocatedId);

        #endregion

        #region IDisposable Implementation

        private bool disposed;
        public void Dispose()
        {
            Dispose(true);
            // Finalization is no longer needed once disposal has run explicitly.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
