/*
 * Acts as a value-style key made of an object type id and an attribute name. Equality and hashing
 * are overridden so that two instances with the same pair match in dictionaries and hash sets.
 */
using System;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.CommandSets
{
    // A set of metadata about a suppressed recipe for an attribute of a type.
    public class SuppressedAttributeRecipeInfo
    {
        public SuppressedAttributeRecipeInfo(DynamicObjectTypeId objectTypeId, string attributeName)
        {
            ObjectTypeID = objectTypeId;
            AttributeName = attributeName;
        }

        public DynamicObjectTypeId ObjectTypeID { get; }
        public string AttributeName { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type check makes a subclass never equal to this class, so equality stays
            // symmetric.
            if (obj.GetType() != typeof(SuppressedAttributeRecipeInfo))
                return false;

            return Equals((SuppressedAttributeRecipeInfo)obj);
        }

        public bool Equals(SuppressedAttributeRecipeInfo other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Object.Equals treats two null names as equal. String comparison is ordinal and
            // case-sensitive, so "Width" and "width" are different keys.
            return other.ObjectTypeID.Equals(ObjectTypeID) &&
                   Object.Equals(other.AttributeName, AttributeName);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap instead of throwing in checked builds. For
            // example, a type hash of 1 and a name hash of 5 give 397 ^ 5 = 392. A null name adds
            // 0, which keeps the hash consistent with Equals.
            unchecked
            {
                var hash = ObjectTypeID.GetHashCode();
                hash = (hash * 397) ^ (AttributeName != null ? AttributeName.GetHashCode() : 0);
                return hash;
            }
        }
    }
}
