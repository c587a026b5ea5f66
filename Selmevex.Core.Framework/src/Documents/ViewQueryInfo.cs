/*
 * Serializable pairing of a query action id, which can be reassigned, with a fixed opacity
 * percentage.
 */
using System;

namespace Selmevex.Core.Framework.Documents
{
	[Serializable]
	public class ViewQueryInfo
	{
		public int OpacityPercent { get; }

		public int QueryActionId { get; set; }


		public ViewQueryInfo(int queryActionId, int opacityPercent)
		{
			QueryActionId = queryActionId;
			OpacityPercent = opacityPercent;
		}
	}
}
