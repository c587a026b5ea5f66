/*
 * Identifies a dynamic object type by a Guid plus a debug name. Equality and hashing use only the
 * Guid, so ids with the same Guid and different names are equal. ToString writes "guid (name)",
 * and the string constructor parses that form back.
 */
using System;
using System.Globalization;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// A class to uniquely identify DynamicObjectTypes used in the Dynamic Object Data Model.
	/// </summary>
	[Serializable]
	public struct DynamicObjectTypeId : IEquatable<DynamicObjectTypeId>
	{
		public DynamicObjectTypeId(Guid id, string debugName)
		{
			Id = id;
			DebugName = debugName;
		}

		/// <summary>
		/// Used internally - not normally called by plug-in code.
		/// </summary>
		public DynamicObjectTypeId(string serializedText)
		{
			// The Guid ends at the first space. The name starts two characters later, past the
			// space and the opening parenthesis, and drops the last character. For a 36-character
			// Guid the space is at index 36, the name starts at 38 and its length is the total
			// length minus 39. Text without a space gives -1 here, and Substring then throws.
			var splitIndex = serializedText.IndexOf(' ');
			var guidString = serializedText.Substring(0, splitIndex);
			Id = new Guid(guidString);
			DebugName = serializedText.Substring(splitIndex + 2, serializedText.Length - (splitIndex + 3));

		}

		public Guid Id { get; }
		public string DebugName { get; }

		public static DynamicObjectTypeId InvalidId { get; } =
			new DynamicObjectTypeId(Guid.Empty, "INVALID OBJECT TYPE ID");

		public static DynamicObjectTypeId CustomCollection { get; } =
			new DynamicObjectTypeId(new Guid("D0C41A40-65B6-4180-AD78-24505FD65BB9"), "CUSTOM COLLECTION");

		public static bool operator==(DynamicObjectTypeId a, DynamicObjectTypeId b)
		{
			return a.Equals(b);
		}

		public static bool operator!=(DynamicObjectTypeId a, DynamicObjectTypeId b)
		{
			return !(a == b);
		}

		public bool Equals(DynamicObjectTypeId dynamicObjectTypeId)
		{
			return Id == dynamicObjectTypeId.Id;
		}

		public override bool Equals(object obj)
		{
			if(!(obj is DynamicObjectTypeId))
				return false;
			return Equals((DynamicObjectTypeId) obj);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{0} ({1})", Id, DebugName);
		}
	}
}
