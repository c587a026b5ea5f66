/*
 * Wraps an IDynamicObject so its attributes can be read, changed, reverted and marked deleted
 * through the attribute types of an IDynamicObjectType. Each read or write looks the attribute up
 * on ObjectType and passes the wrapped object to that attribute type; an unknown id throws
 * DynamicAttributeNotFoundException. The wrapper keeps three local maps: the value each attribute
 * had before its first change or preservation, the first action id that set it, and the deletion
 * flags. Deletion flags are bookkeeping only; reads and writes on deleted ids still go through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Extensions;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Provides access to a dynamic object.  Used to wrap another object.
	/// </summary>
	public class DynamicObject : IDynamicObject
	{
		private readonly IDynamicObject nativeAndDynamicObject;
		/// <summary>
		/// An entry is added on the first SetAttributeValue or PreserveAttributeValues for an id
		/// and is not replaced later. Only SetOriginalValue overwrites it.
		/// </summary>
		readonly Dictionary<DynamicAttributeId, object> originalValues = new(10);
		/// <summary>
		/// Keeps the first action id that set each attribute; later setters do not replace it.
		/// </summary>
		readonly Dictionary<DynamicAttributeId, int> settingActionIds = new(10);

		/// <summary>
		/// This should only be used if some attributes are not backed by the object being wrapped.
		/// </summary>
		/// <param name="objectType"></param>
		/// <param name="nativeAndDynamicObject"></param>
		public DynamicObject(IDynamicObjectType objectType, IDynamicObject nativeAndDynamicObject)
		{
			ObjectType = objectType;
			this.nativeAndDynamicObject = nativeAndDynamicObject;
		}

		/// <summary>
		/// A unique identifier that can be used to look up information about this object in a database and may be other information about it.
		/// </summary>
		public DynamicObjectId UniqueId => nativeAndDynamicObject.UniqueId;

		/// <summary>
		/// Gets the DynamicObjectType of this object.
		/// </summary>
		public IDynamicObjectType ObjectType { get; }

		/// <summary>
		/// Gets a value for the given attribute on this object.
		/// </summary>
		/// <param name="attributeId"></param>
		/// <returns></returns>
		public object GetAttributeValue(DynamicAttributeId attributeId)
		{
			var attribute = GetAttribute(attributeId);
			return attribute.GetValue(nativeAndDynamicObject);
		}

		/// <summary>
		/// Gets the text of the given attribute on this object.
		/// </summary>
		/// <param name="attributeId"></param>
		/// <returns></returns>
		public string GetAttributeValueAsText(DynamicAttributeId attributeId)
		{
			var attribute = GetAttribute(attributeId);
			return attribute.ConvertValueToText(nativeAndDynamicObject, attribute.GetValue(nativeAndDynamicObject));
		}

		/// <summary>
		/// Gets the original value of an attribute on this object.
		/// </summary>
		/// <param name="attributeId"></param>
		/// <returns></returns>
		public object GetOriginalAttributeValue(DynamicAttributeId attributeId)
		{
			// The lambda reads the current value and is only the fallback for ids that have no
			// stored original.
			return originalValues.AtOrFallback(attributeId, () => GetAttributeValue(attributeId));
		}

		/// <summary>
		/// Gets whether or not an attribute's value has been changed.
		/// </summary>
		/// <param name="attributeId"></param>
		/// <returns></returns>
		public bool HasValueBeenSet(DynamicAttributeId attributeId)
		{
			// Also true after PreserveAttributeValues or SetOriginalValue even if no value was
			// ever set, and it stays true after RevertAttributeValue.
			return originalValues.ContainsKey(attributeId);
		}

		/// <summary>
		/// Gets whether or not an attribute's value has been changed by an action.
		/// </summary>
		/// <param name="attributeId"></param>
		/// <param name="actionIds">Specifies the list of action ids in the order they were processed allowing the scope of a query on whether
		/// or not an attribute was changed by an action.
		/// </param>
		/// <returns></returns>
		public bool HasValueBeenSetByAction(DynamicAttributeId attributeId, HashSet<int> actionIds)
		{
			// All three conditions must hold. Example: a set by action 5 followed by one by action
			// 7 records 5, so this returns true for {5} and false for {7}.
			return settingActionIds.TryGetValue(attributeId, out var settingActionId) 
                   && actionIds.Contains(settingActionId) && originalValues.ContainsKey(attributeId);
		}

		/// <summary>
		/// Gets the original value of an attribute on this object as text.
		/// </summary>
		/// <param name="attributeId"></param>
		/// <returns></returns>
		public string GetOriginalAttributeValueAsText(DynamicAttributeId attributeId)
		{
			return GetAttribute(attributeId).ConvertValueToText(nativeAndDynamicObject, GetOriginalAttributeValue(attributeId));
		}

		/// <summary>
		/// Allows the specified attribute values to be preserved so that <see cref="GetOriginalAttributeValue"/> can be accessed after setting.
		/// </summary>
		/// <param name="idsToPreserve"></param>
		public void PreserveAttributeValues(DynamicAttributeId[] idsToPreserve)
		{
			for (var i = 0; i < idsToPreserve.Length; i++)
				PreserveOriginalValue(idsToPreserve[i]);
		}

		/// <summary>
		/// Gets an enumeration of original values
		/// </summary>
		/// <returns></returns>
		public IEnumerable<KeyValuePair<DynamicAttributeId, object>> GetOriginalAttributeValues()
		{
			return originalValues;
		}

		/// <summary>
		/// Sets the value for an attribute.
		/// </summary>
		/// <param name="attributeId"></param>
		/// <param name="value"></param>
		/// <param name="setterActionId"></param>
		public void SetAttributeValue(DynamicAttributeId attributeId, object value, int setterActionId)
		{
			// The current value must be captured before SetValue; otherwise the stored original
			// would already be the new value.
			PreserveOriginalValue(attributeId);

			if (!settingActionIds.ContainsKey(attributeId))
			    settingActionIds.Add(attributeId, setterActionId);

			GetAttribute(attributeId).SetValue(nativeAndDynamicObject, value, setterActionId);
		}

		private void PreserveOriginalValue(DynamicAttributeId attributeId)
		{
			if (!originalValues.ContainsKey(attributeId))
				originalValues.Add(attributeId, GetAttributeValue(attributeId));
		}

        /// <summary>
        /// Used to configure the original value for a dynamic attribute.  In situations where attribute values are being assigned
        /// before all attribute values are known, some attribute implementations (e.g. computed attributes) will not have an original
        /// value assigned, but during the customization process, SetAttributeValue will be called.  In that circumstation SetOriginalValue
        /// should be called so that the original value can be used to establish the starting conditions for the computed attribute.
        /// </summary>
        /// <param name="attributeId"></param>
        /// <param name="value"></param>
        public void SetOriginalValue(DynamicAttributeId attributeId, object value)
		{
			// Overwrites any original already captured, unlike PreserveOriginalValue.
			originalValues[attributeId] = value;
		}

        /// <summary>
		/// Checks the <paramref name="value"/> for the given attribute that would typically be passed to
		/// <see cref="SetAttributeValue"/>.
		/// </summary>
		/// <param name="attributeId"></param>
		/// <param name="value"></param>
		public DynamicValidationResult ValidateValue(DynamicAttributeId attributeId, object value)
		{
			return GetAttribute(attributeId).ValidateValue(nativeAndDynamicObject, value);
		}

		/// <summary>
		/// Used to revert a changed attribute value.  Cannot be used to cancel the creation of a new attribute.
		/// </summary>
		/// <param name="attributeId"></param>
		public void RevertAttributeValue(DynamicAttributeId attributeId)
		{
			// Needs a stored original, because the indexer throws KeyNotFoundException for an id
			// that was never set or preserved. The original stays in originalValues, so a later
			// set keeps the same original.
			GetAttribute(attributeId).RevertValue(nativeAndDynamicObject, originalValues[attributeId]);
            if (settingActionIds.ContainsKey(attributeId))
                settingActionIds.Remove(attributeId);
        }

		/// <summary>
		/// Used to determine whether an attribute exists.
		/// </summary>
		/// <param name="attributeId"></param>
		/// <returns></returns>
		public bool HasAttribute(DynamicAttributeId attributeId)
		{
			// Unlike GetAttribute this returns false instead of throwing, and it ignores deletion
			// flags.
			return ObjectType.GetAttribute(attributeId) != null;
		}

		private IDynamicAttributeType GetAttribute(DynamicAttributeId attributeId)
		{
			var result = ObjectType.GetAttribute(attributeId);
			if (result == null)
				throw new DynamicAttributeNotFoundException(string.Format(CultureInfo.CurrentCulture, "Dynamic attribute with id '{0}' not found in dynamic object '{1}'.", attributeId, nativeAndDynamicObject), attributeId, nativeAndDynamicObject.ToString());
			return result;
		}

		/// <summary>
		/// Delete the attribute from the knowledge of this presentation.
		/// </summary>
		/// <param name="attributeId"></param>
		public void DeleteAttribute(DynamicAttributeId attributeId)
		{
			// Does not check that the id belongs to ObjectType and does not change the attribute's
			// value.
			deletedAttributes[attributeId] = true;
		}

		/// <summary>
		/// Delete all of the attributes.  Presentations who do not know about or who handle these attributes may choose to ignore them.
		/// </summary>
		public void DeleteAllAttributes()
		{
			// Marks every attribute of ObjectType; marking an id that is already deleted changes
			// nothing.
			foreach (var attribute in ObjectType.Attributes)
				deletedAttributes[attribute.Id] = true;
		}

		/// <summary>
		/// Undelete the attribute from the knowledge of this presentation. 
		/// </summary>
		/// <param name="attributeId"></param>
		/// <returns></returns>
		public void UndeleteAttribute(DynamicAttributeId attributeId)
		{
			// Removing an id that is not marked does nothing.
			deletedAttributes.Remove(attributeId);
		}

		/// <summary>
		/// Undelete all of the attributes.  Presentations who do not know about or who handle these attributes may choose to ignore this call.
		/// </summary>
		/// <returns>A boolean indicating <b>true</b> if any attributes were undeleted.</returns>
		public bool UndeleteAllAttributes()
		{
			// Read before Clear, because afterwards the count is always zero.
			var returnValue = deletedAttributes.Count > 0;
			deletedAttributes.Clear();
			return returnValue;
		}

		/// <summary>
		/// Determines whether or not an attribute has been deleted.
		/// </summary>
		public bool IsAttributeDeleted(DynamicAttributeId attributeId)
		{
			return deletedAttributes.ContainsKey(attributeId);
		}

		/// <summary>
		/// Gets the attribute ids that have been deleted.
		/// </summary>
		public IEnumerable<DynamicAttributeId> DeletedAttributeIds => deletedAttributes.Keys;

        /// <summary>
		/// Gets the attributes that "have not been deleted".
		/// </summary>
		public IEnumerable<IDynamicAttributeType> AttributesNotDeleted => ObjectType.Attributes.Where(a => !IsAttributeDeleted(a.Id));

        /// <summary>
        /// Enumerates the members of a dynamic object collection if this dynamic object represents a collection (e.g., a drawing)
        /// </summary>
        /// <param name="objectTypeId"></param>
        /// <returns></returns>
        public HashSet<DynamicObjectId> GetObjectCollectionIds(DynamicObjectTypeId objectTypeId)
        {
            return nativeAndDynamicObject.GetObjectCollectionIds(objectTypeId);
        }

        /// <summary>
        /// Declared last but, like every field initializer, it is set before the constructor body
        /// runs. It is used as a set of deleted ids whose values are always true.
        /// </summary>
        readonly Dictionary<DynamicAttributeId, bool> deletedAttributes = new(100);
	}
}
