/*
 * Event data carrying one integer entity id, fixed at construction.
 */
using System;

namespace Selmevex.Core.Framework.Documents
{
	public class EntityIdEventArgs : EventArgs
	{
		public EntityIdEventArgs(int entityId)
		{
			EntityId = entityId;
		}

		public int EntityId { get; }
	}
}
