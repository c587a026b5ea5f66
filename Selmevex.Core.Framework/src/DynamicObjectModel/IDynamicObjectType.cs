using System.Collections.Generic;

using Selmevex.Core.Framework.Applications;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Defines a DynamicObjectType. Each IDynamicObject can have specific attributes that are unique to it
	/// but are defined by this object's attribute definitions.  For example, Materials(Wood) and Materials(Metal)
	/// each can have attributes that only apply to them even though they are typed as Materials.
	/// </summary>
	public interface IDynamicObjectType
	{
		/// <summary>
		/// Gets the unique key for the IDynamicObjectType.
		/// </summary>
		DynamicObjectTypeId Id { get; }

		/// <summary>
		/// Gets the display name of the object type.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets an IEnumerable of all of the attributes that together define the IDynamicObjectType.
		/// </summary>
		IEnumerable<IDynamicAttributeType> Attributes { get; }

		/// <summary>
		/// Gets an IEnumerable of all of the attributes that together define the IDynamicObjectType.
		/// </summary>
		IEnumerable<IDynamicAttributeType> OwnAttributes { get; }

		/// <summary>
		/// Finds an IDynamicAttributeType by the attribute's unique ID.
		/// First searches all attributes, including aliases if this is a post-search implementation.
		/// </summary>
		/// <param name="attributeId">The unique attribute ID.</param>
		IDynamicAttributeType GetAttribute(DynamicAttributeId attributeId);

		/// <summary>
		/// Finds an IDynamicAttributeType by the attribute's unique ID.
		/// Only returns own attributes not aliases.
		/// </summary>
		/// <param name="attributeId">The unique attribute ID.</param>
		IDynamicAttributeType GetOwnAttribute(DynamicAttributeId attributeId);

		/// <summary>
		/// Gets an int containing the number of attributes associated with the IDynamicObjectType.
		/// </summary>
		int AttributeCount { get; }

		/// <summary>
		/// Gets or sets the event broker to use within the component.
		/// </summary>
		IEventBroker EventBroker { get; set; }

		/// <summary>
		/// Adds the specified <see cref="IDynamicAttributeType"/> instance to this instance of <see cref="DynamicObjectType"/>.
		/// </summary>
		/// <param name="attributeType">The attribute.</param>
		void AddAttribute(IDynamicAttributeType attributeType);

		/// <summary>
		/// Removes the specified <see cref="IDynamicAttributeType"/> instance from this instance of <see cref="DynamicObjectType"/>.
		/// You may specify null, in which case nothing will be removed.
		/// </summary>
		/// <param name="attributeId">The attributeType to remove. You may specify NULL.</param>
		void RemoveAttribute(DynamicAttributeId attributeId);

		/// <summary>
		/// Clears all attributes.
		/// </summary>
		void Clear();

		/// <summary>
		/// Removes the attribute with attribute type's creating action id by identifier.
		/// </summary>
		/// <param name="actionId">IIdentifiesCadActions.GetActionUniqueId - The action unique id.</param>
		void RemoveAttributesWithActionId(int actionId);

		/// <summary>
		/// Narrower than RemoveAttributesWithActionId: only the one attribute set by that action is
		/// removed, so other attributes from the same action stay.
		/// </summary>
		void RemoveAttributeWithActionIdAndAttributeId(int actionId, DynamicAttributeId attributeId);
	}
}
