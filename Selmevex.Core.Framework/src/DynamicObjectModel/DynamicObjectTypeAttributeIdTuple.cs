/*
 * Immutable pair of an object type id and an attribute id, for use as a dictionary key. Two pairs
 * are equal when both parts are equal, and the attribute id follows DynamicAttributeId's rules,
 * including name comparison for imported or empty-Guid ids.
 */
namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// This is a struct to hold an objectType/attributeId tuple so it can be used as a dictionary key.
    /// </summary>
    public struct DynamicObjectTypeAttributeIdTuple
    {
        public DynamicObjectTypeAttributeIdTuple(DynamicObjectTypeId objectTypeId, DynamicAttributeId attributeId)
        {
            ObjectTypeId = objectTypeId;
            AttributeId = attributeId;
        }

        public DynamicAttributeId AttributeId { get; }

        public DynamicObjectTypeId ObjectTypeId { get; }

        public override bool Equals(object obj)
        {
            var other = (DynamicObjectTypeAttributeIdTuple)obj;
            return Equals(other);
        }

        public bool Equals(DynamicObjectTypeAttributeIdTuple other)
        {
            if (!other.ObjectTypeId.Equals(ObjectTypeId))
                return false;
            return other.AttributeId.Equals(AttributeId);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so the type hash is scaled before the
            // attribute hash is mixed in.
            return ObjectTypeId.GetHashCode() * 397 ^ AttributeId.GetHashCode();
        }
    }
}
