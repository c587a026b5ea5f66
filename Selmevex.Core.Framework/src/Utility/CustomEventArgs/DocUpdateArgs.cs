/*
 * Event payload saying which entities changed, what kind of update happened and, optionally, which
 * owner they belong to. Every value is set once in a constructor and is read-only afterwards.
 */
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility.CustomEventArgs
{
    [Serializable]
    public class DocUpdateArgs : EventArgs
    {

        /// <summary>
        /// With this overload OwnerId stays null.
        /// </summary>
        public DocUpdateArgs(List<int> entityIds, DocUpdateType docUpdateType)
        {
            this.EntityIds = entityIds;
            this.UpdateType = docUpdateType;
        }
        public DocUpdateArgs(int? ownerId, List<int> entityIds, DocUpdateType docUpdateType)
        {
            this.OwnerId = ownerId;
            this.EntityIds = entityIds;
            this.UpdateType = docUpdateType;
        }

        public DocUpdateType UpdateType { get; }
        /// <summary>
        /// This is the caller's list reference, not a copy, so later changes to that list show
        /// through here.
        /// </summary>
        public List<int> EntityIds { get; }
        public int? OwnerId { get; }
    }
}
