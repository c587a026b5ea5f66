using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Defines the attribute value and type, along with some information on how it can be interacted with.
	/// 
	/// This information may be cached if the connector supplier does not support:
	/// 1) dynamic queries: listening for control key e and refreshing all attributes and their values.
	/// 2) resolving from native context: querying value from native object via object's native context (e.g. DataRow for a secondary attribute type)
	/// including getting the object's current representation.
	/// 3) object representation construction: setup a temp file or other mechanism to return object's native context (e.g. row values). 
	/// </summary>
	public interface IDynamicAttributeType
	{
		/// <summary>
		/// The attribute id.
		/// </summary>
		DynamicAttributeId Id { get; }

		/// <summary>
		/// Gets the user's friendly display name.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Returns a possibly shortened version of the attribute name - such as for use in a dynamic table header for a datatable viewing grid.
		/// </summary>
		string ShortDisplayName { get; }

		/// <summary>
		/// The DynamicUi framework will set this flag if the attribute cannot be edited by the user in place. 
		/// GetValue will always be queried to fetch the value of this attribute type, even if the data connector supports lazy loading or caching of values.
		/// </summary>
		bool IsReadOnly { get; set; } 

		/// <summary>
		/// Gets the type of the value being represented in the data connector.
		/// </summary>
		Type DataType { get; }


		/// <summary>
		/// If long constant (greater than zero), cache the return value for at most this many milliseconds - -1 to re-query every time.
		/// Not recommended if caching is only set to be within an action (ticks only set to last within the duration)
		/// </summary>
		long ValueCacheInterval { get; }

		/// <summary>
		/// Gets the current value of the specified native context object.
		/// </summary>
		/// <returns>The value of the native context object.</returns>
		object GetValue(IDynamicObject nativeAndDynamicObjectContext);

		/// <summary>
		/// Converts the specified value representation (as provided from GetValue) into its text representation, suitable for saving in a CAD document. This representation is usually simply the ToString() of the object to be returned.
		/// </summary>
		/// <param name="nativeAndDynamicObjectContext">The object returning this attribute or otherwise resolving into this attribute type from the native context of the CAD object.</param>
		/// <param name="value">The value (representation) to convert into its text format.</param>
		/// <returns>The value in its Selmevex based string format. This is usually ToString() of the value, unless there are unique considerations to writing it to Selmevex files.</returns>
		string ConvertValueToText(IDynamicObject nativeAndDynamicObjectContext, object value);


		/// <summary>
		/// Sets the specified value to the native object. Optionally, if the setter method is supported on the attribute, store the native value in the object.
		/// </summary>
		/// <param name="nativeAndDynamicObjectContext">The object returning this attribute or otherwise resolving into this attribute type from the native context of the CAD object.</param>
		/// <param name="value">The value.</param>
		void SetValue(IDynamicObject nativeAndDynamicObjectContext, object value, int actionId);

		/// <summary>
		///  Optionally reverts the specified object's attribute to the passed in original value, if this operation is supported (when PreserveOriginalValues is true).
		///  Otherwise, no operation is performed.
		/// </summary>
		/// <param name="nativeAndDynamicObjectContext">The object returning this attribute or otherwise resolving into this attribute type from the native context of the CAD object.</param>
		/// <param name="originalValue">The original value to revert </param>
		void RevertValue(IDynamicObject nativeAndDynamicObjectContext, object originalValue);

		/// <summary>
		/// Determines if the specified value is valid for the specified data type.
		/// </summary>
		/// <param name="nativeAndDynamicObjectContext">The object returning this attribute or otherwise resolving into this attribute type from the native context of the CAD object.</param>
		/// <param name="value">The value.</param>
		DynamicValidationResult ValidateValue(IDynamicObject nativeAndDynamicObjectContext, object value);
		
		/// <summary>
		/// The value has been requested and is no longer the user's requested value.
		/// </summary>
		IList<object> PossibleEnumeratedValues { get; }


        /// <summary>
        /// This property indicates that the PossibleEnumeratedValues provided are the only values for the attribute, 
        /// and any change should be ignored.
        /// </summary>
        bool IsStrictEnumeration { get; }

		/// <summary>
		/// An instance for a custom presentation style of the dynamic attribute. NULL means not custom and use automatic.
		/// </summary>
		UiWidgetInfo UserInterfaceWidget { get; set; }

		/// <summary>
		/// Gets the system's default "not specified"|"unassigned"|"empty" value for this type.
		/// </summary>
		object EmptyValue { get; }

		/// <summary>
		/// Gets the data connector that created this attribute type.
		/// </summary>
		IAttributeDataConnector DataConnector { get; }

		/// <summary>
		/// Determines whether this attribute can have its values saved for offline use later.
		/// </summary>
		AttributeOfflineRequirement OfflineValueRequirement { get; }

		/// <summary>
		/// Determines whether this is a system attribute created internally by the connector.
		/// </summary>
		bool IsSystemAttribute { get; }

		/// <summary>
		/// Sets the specified CAD action id as a CadActionId where this attribute's value was set.
		/// </summary>
		/// <param name="actionId"></param>
		void SetCreatingActionId(int actionId);

		/// <summary>
		/// Indicates whether the attribute value has been set by the specified actionId.
		/// </summary>
		/// <param name="actionId"></param>
		bool HasCreatingActionId(int actionId);

		/// <summary>
		/// Indicates whether the attribute value has been set by any action.
		/// </summary>
		bool HasAnyCreatingActionId();

		/// <summary>
		/// Removes the specified creating action id.
		/// </summary>
		/// <param name="actionId"></param>
		/// <returns></returns>
		bool RemoveCreatingActionId(int actionId);

		/// <summary>
		/// Gets a list of all the known actions that have edited this type.  There is no guarantee that these 
		/// actions are actually for this part, these are the actions known for any instance of this attribute type,
		/// which includes across many parts.
		/// </summary>
		IEnumerable<int> CreatingActionIds { get; }

		/// <summary>
		/// Gets whether to preserve the original values of this attribute as defined when it was created.
		/// During a query, this controls whether the original value is restored when a part does not
		/// satisfy the query.
		/// </summary>
		bool PreserveOriginalValues { get; }
	}
}
