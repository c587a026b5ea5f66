/*
 * Identifies a dynamic object by its object type id plus an arbitrary identifying object, with
 * value equality over both.
 */
using System;
using System.Globalization;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Uniquely specifies a dynamic object.  Note that the dynamic object is not always a representation of a native object. It is not valid for a 
	/// dynamic object to have no identifying information.  It is common to have dynamic objects that do not correspond to native objects in the source
	/// system since all attribute users (images, commentaries, reporting, MCS sharing, Excel export) will be interested in accessing the information in an
	/// object-agnostic manner.
	/// </summary>
	public struct DynamicObjectId : IEquatable<DynamicObjectId>
    {
		/// <summary>
		/// The identifying object here is a boxed int 0.
		/// </summary>
		public static DynamicObjectId InvalidId { get; } = new(DynamicObjectTypeId.InvalidId, 0);

		private readonly DynamicObjectTypeId objectTypeId;

		public DynamicObjectId(DynamicObjectTypeId objectTypeId, object identifyingObject)
		{
			this.objectTypeId = objectTypeId;
			IdentifyingObject = identifyingObject;
		}

		public object IdentifyingObject { get; }

        public static bool operator ==(DynamicObjectId a, DynamicObjectId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(DynamicObjectId a, DynamicObjectId b)
        {
            return !(a == b);
        }

        public bool Equals(DynamicObjectId other)
		{
			// The two-argument Equals is the static object.Equals, so two nulls match and
			// otherwise the identifying object's own Equals decides. A boxed int 0 and a boxed
			// long 0 are therefore not equal.
			return other.objectTypeId == objectTypeId && Equals(other.IdentifyingObject, IdentifyingObject);
		}

        public override bool Equals(object obj)
		{
			if (!(obj is DynamicObjectId))
				return false;

			return Equals((DynamicObjectId)obj);
		}

		public override int GetHashCode()
		{
			// A null identifying object contributes 0, which is consistent with Equals treating
			// two nulls as equal.
			return objectTypeId.GetHashCode() ^ (IdentifyingObject?.GetHashCode() ?? 0);
		}

        public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "DynamicObjectId {0},{1}", objectTypeId, IdentifyingObject);
		}
	}
}
