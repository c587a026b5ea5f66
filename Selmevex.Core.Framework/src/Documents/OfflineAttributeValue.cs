/*
 * Immutable snapshot of one dynamic attribute's value, its suppressed flag and an action id, all
 * fixed at construction.
 */
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
	public class OfflineAttributeValue
	{
		public OfflineAttributeValue(DynamicAttributeId attributeId, object attributeValue, bool suppressed, int actionId)
		{
			AttributeId = attributeId;
			AttributeValue = attributeValue;
			Suppressed = suppressed;
			ActionId = actionId;
		}


		public bool Suppressed { get; }

		public DynamicAttributeId AttributeId { get; }

		public object AttributeValue { get; }

		public int ActionId { get; }
	}
}
