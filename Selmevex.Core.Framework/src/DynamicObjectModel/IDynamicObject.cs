using System.Collections.Generic;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// An object that can contain dynamic attributes.
	/// </summary>
	public interface IDynamicObject
	{
		/// <summary>
		/// Gets the unique object ID of this dynamic object upon which its dynamic attributes are indexed.
		/// </summary>
		DynamicObjectId UniqueId { get; }

		/// <summary>
		/// Gets the object type of this instance.
		/// </summary>
		IDynamicObjectType ObjectType { get; }

		//************************ Attributes ******************************

		/// <summary>
		/// Gets the attribute value of the specified attribute ID, which must be instantiated and exist on this native object context instance.
		/// </summary>
		/// <param name="attributeId">The attribute id to find the value for.</param>
		/// <returns>The attribute value of the specified ID, which may require polymorphic casting downstream.</returns>
		object GetAttributeValue(DynamicAttributeId attributeId);

		/// <summary>Gets the attribute value as text.</summary>
		/// <param name="attributeId">The attribute id.</param>
		/// <returns></returns>
		string GetAttributeValueAsText(DynamicAttributeId attributeId);

		/// <summary>
		/// Sets the attribute value and usually applies this change to the native context object. If the dynamic object note doesn't contain the specified attribute, a runtime exception will be generated.
		/// </summary>
		/// <param name="attributeId">The attribute id of the attribute value to set.</param>
		/// <param name="value">The value to set and apply (if the setter operation is supported) to the native object related to the dynamic object instance</param>
		/// <param name="setterActionId">The CAD action unique id, or null if the native context can store, apply, and revert the value.</param>
		void SetAttributeValue(DynamicAttributeId attributeId, object value, int setterActionId);

		/// <summary>
		/// Reverts the attribute value to its original value defined at the native context's construction or restoration from the last update.
		/// </summary>
		/// <param name="attributeId">The attribute id to revert.</param>
		void RevertAttributeValue(DynamicAttributeId attributeId);

		/// <summary>
		/// Determines whether the object has the attribute with an ID of the specified value.
		/// </summary>
		/// <param name="attributeId">The attribute id.</param>
		/// <returns>True only if the attribute is found.</returns>
		bool HasAttribute(DynamicAttributeId attributeId);

		/// <summary>
		/// Determines if the specified value is valid for the attribute with the specified attributeId, applying any attribute type validation rules (if any).
		/// </summary>
		/// <param name="attributeId">The attribute id to validate the value with.</param>
		/// <param name="value">The value to check against the attribute type object's data type and validation procedural requirements.</param>
		DynamicValidationResult ValidateValue(DynamicAttributeId attributeId, object value);

		/// <summary>
		/// Gets the original attribute value.
		/// </summary>
		/// <param name="attributeId">The attribute id.</param>
		/// <returns></returns>
		object GetOriginalAttributeValue(DynamicAttributeId attributeId);

		/// <summary>
		/// Determines whether the attribute has a value set.
		/// </summary>
		/// <param name="attributeId">The attribute id.</param>
		/// <returns></returns>
		bool HasValueBeenSet(DynamicAttributeId attributeId);

		/// <summary>
		/// Has value been set by any given action ID
		/// </summary>
		/// <param name="attributeId">Attribute id.</param>
		/// <param name="actionIds">List of actions</param>
		/// <returns>True if the value has been set by any of the given action ID's</returns>
		bool HasValueBeenSetByAction(DynamicAttributeId attributeId, HashSet<int> actionIds);

		/// <summary>
		/// Gets the original attribute value as text.
		/// </summary>
		/// <param name="attributeId">The attribute id.</param>
		/// <returns></returns>
		string GetOriginalAttributeValueAsText(DynamicAttributeId attributeId);

		/// <summary>
		/// Preserves the attributes and their current string values.
		/// </summary>
		/// <param name="idsToPreserve">The attribute ids to preserve.</param>
		void PreserveAttributeValues(DynamicAttributeId[] idsToPreserve);

		/// <summary>
		/// Sets the original value of the attribute.
		/// </summary>
		/// <param name="attributeId">The attribute id.</param>
		/// <param name="value">To set the attribute value to.</param>
		void SetOriginalValue(DynamicAttributeId attributeId, object value);

		//******************* Deletion **********************

		/// <summary>
		/// Delete the specified attribute id from preservation (admin style) while maintaining it's state
		/// while enumerating over it.
		/// </summary>
		/// <param name="attributeId">The attribute id to delete.</param>
		void DeleteAttribute(DynamicAttributeId attributeId);

		/// <summary>
		/// Deletes all attributes.
		/// </summary>
		void DeleteAllAttributes();

		/// <summary>
		/// Undeletes an attribute.
		/// </summary>
		void UndeleteAttribute(DynamicAttributeId attributeId);

		/// <summary>
		/// Undeletes all attributes.
		/// </summary>
		bool UndeleteAllAttributes();

		/// <summary>
		/// Determines if an attribute is deleted (admin style) from preservation.
		/// </summary>
		/// <param name="attributeId">The attribute id as defined by the supplier's attribute type's ID property for the specified native context object.</param>
		bool IsAttributeDeleted(DynamicAttributeId attributeId);

		/// <summary>
		/// Ids marked deleted from preservation; they stay enumerable until UndeleteAttribute
		/// restores them.
		/// </summary>
		IEnumerable<DynamicAttributeId> DeletedAttributeIds { get; }

		/// <summary>
		/// Attribute types on this object that are not marked deleted.
		/// </summary>
		IEnumerable<IDynamicAttributeType> AttributesNotDeleted { get; }

		/// <summary>
		/// Gets a list of all object ids that are grouped with the specified object type ids and this key.
		/// </summary>
		/// <param name="objectTypeId">The object type id.</param>
		/// <returns></returns>
		HashSet<DynamicObjectId> GetObjectCollectionIds(DynamicObjectTypeId objectTypeId);
	}
}
