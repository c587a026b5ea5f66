using System.Collections.Generic;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Defines the basic interface required to access custom data. 
	/// </summary>
	public interface IAttributeDataConnector
    {
		/// <summary>
		/// Gets the key to the attribute data connector.
		/// </summary>
		AttributeDataConnectorId Id { get; }

		/// <summary>
		/// Gets the type's name as displayed to the user. If multiple instances of this type are allowed, the user can change this name.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Static display name that cannot be changed by the user
		/// </summary>
		string SimpleDisplayName { get; }
		
		/// <summary>
		/// Gets the connector's connectivity status. This value must be logically true for the attributes in this data connector to be usable.
		/// EnsureDataAccess may not parse attribute values correctly.
		/// </summary>
		AttributeDataConnectorStatus CurrentStatus { get; }
		
		/// <summary>
		/// Determines whether multiple instances of this data connector type will be allowed per CAD document.
		/// </summary>
		bool MultipleInstancesAllowed { get; }
		
		/// <summary>
		/// Gets an IEnumerable of DynamicAttributeInfo instances, which represent attribute types that are supported by this data connector.
		/// Call after InitializeData has been called.
		/// </summary>
		IEnumerable<IDynamicAttributeInfo> SupportedAttributes { get; }

		/// <summary>
		/// Returns the preferences object.
		/// </summary>
		ICoreApplicationSettings Preferences { get; }

		/// <summary>
		/// returns the dynamic attribute type for the specified attribute id. Call after CheckAttributes has been called.
		/// </summary>
		/// <param name="attributeId">The attribute id.</param>
		/// <returns></returns>
		IDynamicAttributeInfo GetSupportedAttribute(DynamicAttributeId attributeId);

		/// <summary>
		/// Determines whether the specified attribute applies to the specified object type.
		/// </summary>
		/// <param name="attributeId">The attribute id.</param>
		/// <param name="objectType">The object type.</param>
		/// <returns></returns>
		bool AttributeAppliesToObjectType(DynamicAttributeId attributeId, IDynamicObjectType objectType);

		/// <summary>
		/// Gets the value of the specified attribute. Call after CheckAttributes has been called.
		/// </summary>
		/// <param name="nativeAndDynamicObjectContext">The object's native and dynamic context to get the attribute value from.</param>
		/// <param name="attributeId">The attribute id.</param>
		/// <returns>An object of the value for the specified attribute. This object needs to be parsable according to the connector's supported attribute definition for the specified attribute id.</returns>
		object GetValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId);

		/// <summary>
		/// Sets the specified value for the specified attribute to the native object and optionally, set the dynamic object's underlying AttributeType object's creation action id (unique id). Optionally if the setter method is supported on the attribute, stores the native value in the object. Call after CheckAttributes has been called.
		/// </summary>
		/// <param name="nativeAndDynamicObjectContext">The target object's native and dynamic context used for determining the necessary native object to manipulate the value during the setter operation.</param>
		/// <param name="attributeId">The attribute id.</param>
		/// <param name="value">The value to set. This parameter must be parsable according to the connector's attribute definition.</param>
		void SetValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value, int actionId);

		/// <summary>
		/// Converts the specified value into its text representation, suitable for saving in a CAD document. This representation is usually simply the ToString() of the object to be returned.
		/// </summary>
		/// <param name="nativeAndDynamicObjectContext">The object's native and dynamic context assigned this attribute definition and the specified value in my caller.</param>
		/// <param name="attributeId">The attribute id.</param>
		/// <param name="value">The value.</param>
		/// <returns>The value in its Selmevex based string format. This is usually ToString() of the value, unless there are unique considerations to writing it to Selmevex files.</returns>
		string ConvertValueToText(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value);

		/// <summary>
		/// Determines if the specified value is valid for the specified attribute.
		/// </summary>
		/// <param name="nativeAndDynamicObjectContext">The object to validate the value for. The supplier can both return the attribute of another data connector based on the native context and use the object's native context to get the necessary native value it needs to retrieve the dynamic attribute value. An example might be returning an attribute for a spreadsheet cell contained at this row of tabular data.</param>
		/// <param name="attributeId">String attributeId</param>
		/// <param name="value">The value to validate.</param>
		DynamicValidationResult ValidateValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value);

		/// <summary>
		/// Reverts the specified attribute's value to the passed in originalValue.
		/// </summary>
		/// <param name="nativeAndDynamicObjectContext">The object's native and dynamic context to set the attribute value on.</param>
		/// <param name="attributeId">The attribute id.</param>
		/// <param name="originalValue">The original value.</param>
		void RevertValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object originalValue);

		/// <summary>
		/// Gets all available attributes used in this document or otherwise available in this instance of the data connector
		/// </summary>
		/// <returns>IList of all AttributeUsages used in this document</returns>
		IList<DynamicAttributeUsage> GetAttributesInUse();

		/// <summary>
		/// Gets a list of all unique attribute IDs used in the docuemnt or otherwise available in this instance of the
		/// data connector. This method is deprecated, please use GetAttributesInUse() instead.
		/// </summary>
		/// <returns>IList of AttributeId</returns>
	    IList<DynamicAttributeId> GetUniqueAttributesInUse();

		/// <summary>
		/// Initializes the attribute data connector, acquiring the service connection settings, loading attribute data, and parsing it in preparation for the supplier can provide attribute definitions and values during queries, setters, and additional insertions. This method can return additional and even different command arguments in the ICommandOutputArgs, which will be used to replace the native one passed in (and all of its children sub commands).
		/// </summary>
		/// <param name="outputArgs">The native command output to pass along progress and messages to.</param>
		void InitializeData(ICommandOutputArgs outputArgs);


		/// <summary>
		/// Initializes the supported attributes. This method must be called prior to any queries on the passed existingAttributeRecords and to find out if there are new attributes.
		/// This method if its needed narrows the available attributes to check against to those that are in use by the supplied existingAttributeRecords.
		/// If the connector supports delayed attribute acquisition, this will also lock the database so it cannot change from individual attribute processing from this point on.
		/// Retrieval after this point could be slower if the connector wants to only load the attributes in use lazily.
		/// </summary>
		/// <param name="existingAttributeRecords"></param>
		/// <param name="outputArgs">The native command output to append any additional attributes found which were not already in the list.</param>
		void InitializeSupportedAttributes(IList<AttributeSettingsRecord> existingAttributeRecords, ICommandOutputArgs outputArgs);

		/// <summary>
		/// Gets the possible enumerated values for the specified attributeId, optionally given a collection of other attribute id's (with the corresponding datarows these values are expected to exist on). If this list is filled, then we can present them as a datagrid.
		/// Call after CheckAttributes has been called.
		/// </summary>
		/// <param name="attributeId">Attribute id to find the list of possible enumerated values for.</param>
		/// <returns></returns>
		IList<object> GetPossibleEnumeratedValues(DynamicAttributeId attributeId);

		/// <summary>
		/// Gets the preference key definition to use for manipulating the primary file associated with this data connector. If empty or null, the data connector provides no functionality for this.
		/// </summary>
		/// <returns></returns>
		string GetPrimaryFilePreferenceKey();
	}
}
