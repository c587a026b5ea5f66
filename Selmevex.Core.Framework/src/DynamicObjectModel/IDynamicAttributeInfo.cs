namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Defines what object types an attribute applies to in addition to whether the attribute can be edited or not.
	/// </summary>
	public interface IDynamicAttributeInfo
	{
		/// <summary>
		/// The native attribute type as returned by the data connector supplier.
		/// </summary>
		IDynamicAttributeType AttributeType { get; }

		/// <summary>
		/// Gets the object types this attribute applies to.
		/// </summary>
		CoreDynamicObjectTypeCollection ApplicableObjectTypes { get; }
        
        /// <summary>
        /// Whether or not this attribute info's value can be edited.
        /// </summary>
        bool CanEdit { get; }

        /// <summary>
        /// When displaying to the user, the index the attribute should be displayed to the user, allowing it to be moved.
        /// </summary>
        int SortIndex { get; }
    }
}
