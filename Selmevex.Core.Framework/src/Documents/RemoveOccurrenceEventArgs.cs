/*
 * Immutable event data holding an entity id and a LastOccurrence flag.
 */
using System;

namespace Selmevex.Core.Framework.Documents
{
	public class RemoveOccurrenceEventArgs : EventArgs
	{
		public RemoveOccurrenceEventArgs(int entityId, bool lastOccurrence)
		{
			EntityId = entityId;
			LastOccurrence = lastOccurrence;
		}

		public int EntityId { get; }
		public bool LastOccurrence { get; }
	}
}
