/*
 * Describes one dynamic attribute: its id, names, data type, UI widget, and caching and offline
 * settings. Every value operation is forwarded to the IAttributeDataConnector with this
 * attribute's Id, so the type itself holds no values. It also keeps the ids of creating actions as
 * a set that remembers insertion order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// A class that allows immediate retrieval of attribute information as well as other common attribute operations.  It is the first main interface to a 
    /// readonly (name, DynamicAttributeId, etc.) and readwrite property (e.g. value) of a dynamic attribute type.
    /// </summary>
    public class DynamicAttributeType : IDynamicAttributeType
    {
		/// <summary>
		/// Used as an ordered set: the values are always true, and only the keys and their
		/// enumeration order matter.
		/// </summary>
		private readonly Dictionary<int, bool> actionIds = new(50);
        /// <summary>
        /// The constructor always assigns this, so callers see the offlineValueRequirement
        /// argument, which defaults to Unwanted.
        /// </summary>
        public AttributeOfflineRequirement OfflineValueRequirement { get; } = AttributeOfflineRequirement.Required;
        private readonly string shortDisplayName;

		// ReSharper disable once MemberCanBeProtected.Global
		public DynamicAttributeType(IAttributeDataConnector dataConnector, DynamicAttributeId attributeId, string displayName, Type dataType,
			AttributeOfflineRequirement offlineValueRequirement = AttributeOfflineRequirement.Unwanted, 
            long valueCacheInterval = 0, 
            object emptyValue = null, 
            UiWidgetInfo uiWidgetInfo = null, 
            string shortDisplayName = null, bool preserveOriginalValues = false, bool isSystemAttribute = true)
		{
			// A null uiWidgetInfo skips these checks. Otherwise a custom widget type must
			// implement ISelmevexCustomAttributeEditor, matched by the interface's full name, and
			// if there is no custom type a common widget other than None is required.
			if (uiWidgetInfo != null)
			{
                if (uiWidgetInfo.CustomWidgetType != null &&
					uiWidgetInfo.CustomWidgetType.GetInterface(typeof(ISelmevexCustomAttributeEditor).FullName) == null)
					throw new ApplicationException("The ui widget must implement the ISelmevexCustomAttributeEditor interface.");
                if (uiWidgetInfo.CustomWidgetType == null && uiWidgetInfo.CommonWidget == CommonUiWidget.None)
					throw new ApplicationException("The ui widget was not properly specified.");
			}

			DataConnector = dataConnector;
			Id = attributeId;
			DisplayName = displayName;
			DataType = dataType;
			ValueCacheInterval = valueCacheInterval;
			EmptyValue = emptyValue;
			UserInterfaceWidget = uiWidgetInfo;
			OfflineValueRequirement = offlineValueRequirement;
			this.shortDisplayName = shortDisplayName;
			PreserveOriginalValues = preserveOriginalValues;
            IsSystemAttribute = isSystemAttribute;
        }

        public DynamicAttributeId Id { get; }

        public string DisplayName { get; }

        public string ShortDisplayName
		{
			// Only null falls back to DisplayName; an empty short name is returned as is.
			get { return (shortDisplayName != null) ? shortDisplayName : DisplayName; }
		}

		public bool IsReadOnly { get; set; }

		public bool IsSystemAttribute { get; }

        /// <remarks>
		/// Note that this must be insertion order sensitive; the ordering determines whether or not a user
		/// has superseded a daemon-provided value.
		/// </remarks>
		public void SetCreatingActionId(int actionId)
		{
			// Assigning a key that already exists leaves it where it is, so repeating an action id
			// does not move it to the end.
			actionIds[actionId] = true;
		}

		public bool HasCreatingActionId(int actionId)
		{
			return actionIds.ContainsKey(actionId);
		}

		public bool HasAnyCreatingActionId()
		{
			return actionIds.Count > 0;
		}

		public bool RemoveCreatingActionId(int actionId)
		{
			if (!actionIds.Remove(actionId))
				return false;
			// Rebuild so later insertions are appended after the remaining ids.
			var remaining = new List<int>(actionIds.Keys);
			// Dictionary puts the next insertion into the slot of a removed key, so without this
			// rebuild a newly added id would enumerate where the removed one was. Example: ids 1,
			// 2, 3; remove 2; add 4; the order is 1, 3, 4.
			actionIds.Clear();
			foreach (var id in remaining)
				actionIds[id] = true;
			return true;
		}

		/// <remarks>
		/// Note that this must be insertion order sensitive; the ordering determines whether or not a user
		/// has superseded a daemon-provided value.
		/// </remarks>
		public IEnumerable<int> CreatingActionIds
		{
			// Returns the live key collection, so adding or removing ids while enumerating it
			// throws.
			get { return actionIds.Keys; }
		}

		/// <summary>
		/// Preserve the original values of the attribute before setting. Necesssary with non-native attributes to provide an undo capability.
		/// When false, SetValue calls should not record original values in order to conserve memory.
		/// </summary>
		public bool PreserveOriginalValues { get; }

		public Type DataType { get; }

		public DynamicValidationResult ValidateValue(IDynamicObject nativeAndDynamicObjectContext, object value)
		{
            return DataConnector.ValidateValue(nativeAndDynamicObjectContext, Id, value);
        }

		public long ValueCacheInterval { get; }

        public object GetValue(IDynamicObject nativeAndDynamicObjectContext)
		{
			return DataConnector.GetValue(nativeAndDynamicObjectContext, Id);
		}

		public string ConvertValueToText(IDynamicObject nativeAndDynamicObjectContext, object value)
		{
			return DataConnector.ConvertValueToText(nativeAndDynamicObjectContext, Id, value);
		}

		public void SetValue(IDynamicObject nativeAndDynamicObjectContext, object value, int actionId)
		{
			DataConnector.SetValue(nativeAndDynamicObjectContext, Id, value, actionId);
		}

        public void RevertValue(IDynamicObject nativeAndDynamicObjectContext, object originalValue)
		{
			DataConnector.RevertValue(nativeAndDynamicObjectContext, Id, originalValue);
		}

		/// <summary>
		/// Asks the connector on every read; nothing is cached.
		/// </summary>
		public IList<object> PossibleEnumeratedValues => DataConnector.GetPossibleEnumeratedValues(Id);

        public bool IsStrictEnumeration { get; set; }

        public UiWidgetInfo UserInterfaceWidget { get; set; }

        public object EmptyValue { get; }

        public IAttributeDataConnector DataConnector { get; }

		public override string ToString()
		{
			// GetType().Name reports the runtime subclass name.
			return string.Format(CultureInfo.InvariantCulture, "{0} '{1}'", GetType().Name, DisplayName);
		}
	}
}
