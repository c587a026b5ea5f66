/*
 * Immutable bundle of an attribute type, the object types it applies to, whether it can be edited,
 * and its sort position. Every value is set once in the constructor and exposed through get-only
 * properties.
 */
namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// A class that might be useful to an <see cref="IDynamicAttributeInfo"/> to pass information to a <see cref="DynamicObjectManager"/>.
	/// </summary>
	public class DynamicAttributeInfo : IDynamicAttributeInfo
	{
		/// <summary>
		/// Stores the arguments as given, with no checks, so nulls pass through unchanged.
		/// </summary>
		public DynamicAttributeInfo(IDynamicAttributeType attributeType, CoreDynamicObjectTypeCollection applicableObjectTypes, bool canEdit, int sortIndex)
		{
			AttributeType = attributeType;
			SortIndex = sortIndex;
			CanEdit = canEdit;
			ApplicableObjectTypes = applicableObjectTypes;
		}

		/// <summary>
		/// Information about the attribute type itself.
		/// </summary>
		public IDynamicAttributeType AttributeType { get; }

		/// <summary>
		/// The object types that this attribute is applicable to.
		/// </summary>
		public CoreDynamicObjectTypeCollection ApplicableObjectTypes { get; }

		/// <summary>
		/// A boolean indicating whether or not this attribute is editable
		/// </summary>
		public bool CanEdit { get; }

		/// <summary>
		/// The sort index of this attribute within the list of other attributes.
		/// </summary>
		public int SortIndex { get; }
	}
}
