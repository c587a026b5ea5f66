/*
 * Identifies an attribute definition by a Guid plus a name, with an equality rule that decides
 * when the name matters. Names are ignored when both sides share a non-empty Guid and neither side
 * is flagged to compare names; otherwise the names must match too. All imported ids share
 * ImportedAttributeIdBase and differ only by name. ToString and ToCompressedString produce the
 * text that the string constructor parses back.
 */
using System;
using System.Globalization;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// This is the unique identifier that identifies whether or not an individual attribute definition (<see cref="IDynamicAttributeType"/>) is the same as 
	/// another one in a collection of candidate attribute types.
	/// <remarks>
	/// We must also always compare names if the guid is empty.  This forces attributes with different names to be different.
	/// </remarks>
	/// </summary>
	[Serializable]
	public struct DynamicAttributeId : IEquatable<DynamicAttributeId>
    {
		public static DynamicAttributeId InvalidId { get; } = new(new Guid("F01A02A0-5059-437f-B9BC-1690EE7FEC03"), 
            "INVALID ATTRIBUTE ID");

		public static DynamicAttributeId EmptyId { get; } = new(new Guid("00000000-0000-0000-0000-000000000000"), null);

        /// <summary>
		/// This is a special attribute ID representing the absence of an identified attribute.
		/// It does not exist explicitly as an attribute type.
		/// </summary>
		public static DynamicAttributeId WildcardId { get; } = new(new Guid("DC81F6B0-7AB0-46e9-AABA-DA6E229D64A1"),
            "WILDCARD ID");
        public static DynamicAttributeId AllId { get; } = new(new Guid("4F0CC883-A6BE-45A4-A88F-085489323C0A"),
            "ALL ID");
        public static readonly Guid ImportedAttributeIdBase = new("3948E5D9-05FB-4562-A9EB-6509818AAB3E");

        /// <summary>
        /// Set for imported ids or on request, and it makes the name part of the identity. In text
        /// form it shows as brackets around the name instead of parentheses.
        /// </summary>
        private readonly bool alwaysCompareNames;

		public static DynamicAttributeId CreateImportedId(string name)
		{
			return new DynamicAttributeId(ImportedAttributeIdBase, name, true);
		}

        /// <summary>
		/// Constructs a DynamicAttributeId given the specified guid and name.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="name"></param>
		public DynamicAttributeId(Guid id, string name)
			: this(id, name, false)
		{
		}

        /// <summary>
		/// Constructs a DynamicAttributeId given the specified guid and name.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="name"></param>
		/// <param name="alwaysCompareNames"></param>
		public DynamicAttributeId(Guid id, string name, bool alwaysCompareNames)
		{
			Id = id;
			Name = name;
			this.alwaysCompareNames = alwaysCompareNames || id == ImportedAttributeIdBase;
		}

        public DynamicAttributeId(string serializedText)
		{
            int space = serializedText.IndexOf(' ');
            string id = serializedText.Substring(0, space);
            if (id == "$I")
            {
                Id = ImportedAttributeIdBase;
                Name = serializedText.Substring(space + 1);
                alwaysCompareNames = true;
                return;
            }
            else
            {
                Id = new Guid(id);
                Name = serializedText.Substring(space + 2, serializedText.Length - (space + 3));
                alwaysCompareNames = serializedText.Substring(space + 1, 1) == "[";
            }
        }

        public static bool operator ==(DynamicAttributeId a, DynamicAttributeId b) => a.Equals(b);

        public static bool operator !=(DynamicAttributeId a, DynamicAttributeId b) => !(a == b);

        public Guid Id { get; }

		public string Name { get; }

		/// <remarks>
		/// If either is empty we need to compare the names as well or we will erroneously match attributes that are identified
		/// by different means (for example, no GUID and a specified AttributeId vs. no GUID and a specified AttributeName).
		/// </remarks>
		public bool Equals(DynamicAttributeId dynamicAttributeId)
		{
            // Example: two unflagged ids that share a non-empty Guid but are named Width and
            // Height are equal; with Guid.Empty they are not.
            return Id == dynamicAttributeId.Id
                   && ((!alwaysCompareNames && !dynamicAttributeId.alwaysCompareNames && Id != Guid.Empty)
                       || (Name == dynamicAttributeId.Name));
        }

        public override bool Equals(object obj)
		{
			if (!(obj is DynamicAttributeId))
				return false;
			return Equals((DynamicAttributeId)obj);
		}

		public override int GetHashCode()
		{
			var hash = Id.GetHashCode();
            // The name is added to the hash only in the cases where Equals compares names, so ids
            // that are equal because the name was ignored still hash alike.
            if (alwaysCompareNames || (Id == Guid.Empty))
                hash = hash * 397 ^ (Name != null ? Name.GetHashCode() : 0);
            return hash;
		}

        public override string ToString()
		{
			return string.Format(
				CultureInfo.InvariantCulture,
				alwaysCompareNames ?
                "{0} [{1}]"
                    : "{0} ({1})",
				Id,
				Name);
		}

        public string ToCompressedString()
		{
			if (Id == ImportedAttributeIdBase)
				return string.Format(CultureInfo.InvariantCulture, "$I {0}", Name);
			return ToString();
		}
	}
}
