/*
 * Immutable value that records that an attribute id is used by an object type id.
 */
namespace Selmevex.Core.Framework.DynamicObjectModel
{
	// This is a lightweight class that is created with a DynamicObjectType to record attributes usages.  It is a lighterweight
	// alternative to instantiating all of the IDynamicAttributeType instances.
	public struct DynamicAttributeUsage
	{
		public DynamicAttributeUsage(DynamicAttributeId attributeId, DynamicObjectTypeId objectTypeId)
		{
			AttributeId = attributeId;
			ObjectTypeId = objectTypeId;
		}

		public DynamicObjectTypeId ObjectTypeId { get; }

        public DynamicAttributeId AttributeId { get; }
    }
}
