/*
 * Pairs an object-type and attribute-id tuple with a display name and description; ObjectTypeId
 * and AttributeId are read through that tuple rather than stored separately.
 */
namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public struct AttributeUsage
    {
        public AttributeUsage(DynamicObjectTypeAttributeIdTuple attributeIdTuple, string attributeDisplayName, string description)
        {
            AttributeIdTuple = attributeIdTuple;
            AttributeDisplayName = attributeDisplayName;
            Description = description;
        }

        public DynamicObjectTypeId ObjectTypeId => AttributeIdTuple.ObjectTypeId;

        public string AttributeDisplayName { get; }

        public string Description { get; }

        public DynamicAttributeId AttributeId => AttributeIdTuple.AttributeId;

        public DynamicObjectTypeAttributeIdTuple AttributeIdTuple { get; }
    }
}
