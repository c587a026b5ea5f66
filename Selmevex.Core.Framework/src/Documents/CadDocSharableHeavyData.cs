using System;
using System.Threading;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Reference-counted heavy data (mesh or b-rep) of a part. When the last part using it lets go,
    /// SharableHeavyDataDeleted is raised.
    /// </summary>
    [Serializable]
    public abstract class CadDocSharableHeavyData : ICadSharableHeavyData
    {
        private static int lastId;
        private int refCount;

        protected CadDocSharableHeavyData(ICadPart ownerPart, string processKey)
        {
            Id = Interlocked.Increment(ref lastId);
            OwnerPartId = ownerPart?.Id ?? -1;
            ProcessKey = processKey;
            refCount = 1;
        }

        public string ProcessKey { get; }

        public int Id { get; }

        public int OwnerPartId { get; }

        public int RefCount => refCount;

        public event EventHandler SharableHeavyDataDeleted;

        public void IncrementRefCount(ICadPart part)
        {
            refCount++;
        }

        public void DecrementRefCount(ICadPart inOwner)
        {
            if (refCount == 0)
                return;
            refCount--;
            if (refCount == 0)
                OnShareAbleHeavyDataDeleted();
        }

        /// <summary>
        /// The data keeps no bread crumbs to entities of a document.
        /// </summary>
        public void ResolveBreadcrumbs(ICadDocument inOwnerDoc)
        {
        }

        public void OnShareAbleHeavyDataDeleted()
        {
            SharableHeavyDataDeleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
