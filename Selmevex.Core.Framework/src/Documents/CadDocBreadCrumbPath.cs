using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    [Serializable]
    public class CadDocBreadCrumbPath : IdBasedPath<int>
    {
        public CadDocBreadCrumbPath() {}

        public CadDocBreadCrumbPath(IdBasedPath<int> pathToCopy)
        {
            AddPath(pathToCopy.Path);
        }

        public CadDocBreadCrumbPath(IList<int> pathToCopy, int newRootId)
        {
            // The supplied root becomes entry 0; pathToCopy[0] is dropped, so depth equals
            // pathToCopy.Count, or 1 when it is empty.
            AddId(newRootId);
            //NOTE: we are intentionally skipping the raw root ID since
            //we are supplying the new root ID in the constructor.
            for(int i = 1; i < pathToCopy.Count; i++)
                AddId(pathToCopy[i]);
        }

        protected override int ParseIdText(string token)
        {
            // Invariant culture keeps saved text readable regardless of the machine's regional
            // settings.
            return Int32.Parse(token, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
