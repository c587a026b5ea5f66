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

        #region Ausatz Methods

        protected virtual void Dispose(bool disposing)
        {
            // Guard makes repeated Dispose calls harmless.
            if (!disposed)
            {
                disposed = true;
            }
        }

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
