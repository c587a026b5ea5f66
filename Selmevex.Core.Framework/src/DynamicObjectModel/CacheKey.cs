/*
 * Dictionary key that pairs an object context key with a DynamicAttributeId. Two keys are equal
 * when the context keys are equal by their own Equals and the attribute ids are equal under
 * DynamicAttributeId's rules.
 */
using System;
using System.Globalization;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	public struct CacheKey
	{
		readonly DynamicAttributeId attributeId;
		readonly object objectContextKey;

		public CacheKey(object objectContextKey, DynamicAttributeId attributeId)
		{
			this.objectContextKey = objectContextKey;
            this.attributeId = attributeId;
		}

		public override bool Equals(object obj)
		{
			var other = (CacheKey)obj;
			if (!other.objectContextKey.Equals(objectContextKey))
				return false;
			return other.attributeId.Equals(attributeId);
		}

		public override int GetHashCode()
		{
			// Both this method and Equals call into the context key, so it must not be null.
			return objectContextKey.GetHashCode() ^ attributeId.GetHashCode();
		}

        public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "CacheKey {0},{1}", objectContextKey, attributeId);
		}
	}
}
