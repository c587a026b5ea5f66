using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.Applications;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// This class defines an ordered collection of attributes. In generalized terms, DynamicObjectType is equivalent to a
	/// template (in the sense of object orientation). When data flows into the dynamic object system from an external
	/// system (strings from a CSV file, a table from a DataTable, a document from PMI-XML, etc.) the external data
	/// is sorted into associations of objects with dynamic object types and dynamic attribute types. For example,
	/// component instances have one dynamic object type. The data parser creates a new dynamic object of type 
	/// component instance for each instance it encounters in a CSV file. It then parses each cell in the CSV
	/// file into values of dynamic attribute types. This means that each dynamic object has its associated
	/// dynamic object type and contains an ordered collection of attributes whose values can be accessed using
	/// an indexer. The indexer using the dynamic attribute type as a key. 
	/// 
	/// Both dynamic object types and dynamic attribute types are registered with a static cache. This allows the
	/// system to efficiently look up a data type in known contexts using just a dynamic object type ID and a dynamic
	/// attribute type ID. The cache is used by virtually all DODM classes that need to create UI for data or access
	/// attributes. For example, an increasing amount of the data shown in Quality Inspector comes from DODM objects.
	/// Using the dynamic object type ID and the dynamic attribute type ID, QI can find and present UI for the
	/// object in situations where there is no natural place to look up lighter-weight type information.
	/// 
	/// It is important to note that Selmevex DODM objects are not classes that are subclassed. 
	/// 
	/// All objects are basically of type CoreDynamicObject (subclassed possilby far removed by CaseObject,
	/// InstanceObject, TolerancedValue, DatumReference). The attributes for CoreDynamicObject are: Position,
	/// VisualId, StrId'; and, depending how high in the stack you are, the attributes associated with the type. 
	/// </summary>
	public class DynamicObjectType : IDynamicObjectType
	{
		/// <summary>
		/// Optional parent type. Lookups fall back to it when an id is not found here, so a type
		/// sees its own attributes plus everything up the chain.
		/// </summary>
		private readonly IDynamicObjectType inheritsFrom;
		/// <summary>
		/// Keyed by attribute id, so an id can appear at most once in this type. AddAttribute also
		/// rejects an id already reachable through the parent.
		/// </summary>
		private readonly Dictionary<DynamicAttributeId, IDynamicAttributeType> attributes = new Dictionary<DynamicAttributeId, IDynamicAttributeType>(4000);

		public DynamicObjectType(DynamicObjectTypeId id, string displayName)
		{
			Id = id;
			DisplayName = displayName;
		}

		public DynamicObjectType(DynamicObjectTypeId id, string displayName, IDynamicObjectType inheritsFrom)
		{
			Id = id;
			DisplayName = displayName;
			this.inheritsFrom = inheritsFrom;
		}

		public DynamicObjectTypeId Id { get; }
		public string DisplayName { get; }

		/// <summary>
		/// Attributes in sorted alphabetic order by DisplayName
		/// </summary>
		public IEnumerable<IDynamicAttributeType> Attributes
		{
			get
			{
				// With no parent, the merged list is the same as this type's own list.
				if (inheritsFrom == null)
					return OwnAttributes;
				else
					return attributes.Values.Concat(inheritsFrom.Attributes)
							.Select(att => att.Id)
							.Distinct()
							.Select(GetAttribute)
							.OrderBy(t => t.DisplayName);
			}
		}
		/// <summary>
		/// Attributes in sorted alphabetic order by DisplayName, only from this object type,
		/// excluding attributes available to be inherited.
		/// </summary>
		public IEnumerable<IDynamicAttributeType> OwnAttributes
		{
			get
			{
				return attributes.Values.OrderBy(t => t.DisplayName);
			}
		}

		public IDynamicAttributeType GetAttribute(DynamicAttributeId attributeId)
		{
			// This type is searched before the parent, so a local attribute shadows an inherited
			// one with the same id.
			var attribute = GetOwnAttribute(attributeId);
			if (attribute == null && inheritsFrom != null)
				return inheritsFrom.GetAttribute(attributeId);
			return attribute;
		}

		public IDynamicAttributeType GetOwnAttribute(DynamicAttributeId attributeId)
		{
			// A missing id gives null rather than an exception.
			attributes.TryGetValue(attributeId, out IDynamicAttributeType attribute);
			return attribute;
		}

		public int AttributeCount
		{
			get
			{
				// Counts are added without removing duplicates, so an id held both here and in the
				// parent is counted twice. The result can then differ from the number of items in
				// Attributes.
				if (inheritsFrom != null)
					return attributes.Count + inheritsFrom.AttributeCount;
				return attributes.Count;
			}
		}

		#region Manipulate contents

		/// <summary>
		/// Broadcast events to notify other parts of the system.
		/// </summary>
		public IEventBroker EventBroker { get; set; }

		/// <summary>
		///  Broadcast an event so other parts of the system can react to this dynamic object type.
		/// </summary>
		/// <param name="eventType">The event type.</param>
		private void SendBrokeredEvent(BrokeredEventType eventType)
		{
			// With no broker assigned, the change happens without any notification.
			EventBroker?.ReceiveEvent(eventType, null);
		}

		/// <summary>
		/// Add a dynamic attribute type to this dynamic object type. This is a way to extend object types.
		/// The id of the data type is used to efficiently look (that is in constant time) if the data 
		/// type exists in this dynamic data type.
		/// </summary>
		/// <param name="attributeType">The attribute to add.</param>
		public void AddAttribute(IDynamicAttributeType attributeType)
		{
			// The duplicate check includes inherited attributes, so an id already present in the
			// parent cannot be added here.
			var existingType = GetAttribute(attributeType.Id);
			if (existingType != null)
				throw new InvalidOperationException(
					String.Format(CultureInfo.CurrentCulture,
						"Attempted to add attribute type '{0}' having a duplicate attribute id '{1}' to dynamic object type '{2}'.",
						attributeType, attributeType.Id, this));
			// The event is raised only after the dictionary has changed, so listeners see the new
			// state.
			attributes.Add(attributeType.Id, attributeType);
			SendBrokeredEvent(BrokeredEventType.AttributeAdded);
		}

		public void RemoveAttribute(DynamicAttributeId attributeId)
		{
			// The check looks through the parent as well, but removal touches only this type's
			// dictionary. An id that exists only in the parent passes the check, removes nothing,
			// and still raises AttributeRemoved.
			if (GetAttribute(attributeId) == null)
				throw new InvalidOperationException(
					String.Format(CultureInfo.CurrentCulture,
						"Attempted to remove a non-existent attribute with id '{0}' from dynamic object type '{1}'.", attributeId, this));
			attributes.Remove(attributeId);
			SendBrokeredEvent(BrokeredEventType.AttributeRemoved);
		}

		/// <summary>
		/// Remove all attributes from this DynamicObjectType
		/// </summary>
		public void Clear()
		{
			// The keys are copied first because RemoveAttribute changes the dictionary, which
			// would break a live enumeration. One event is raised for each removed attribute.
			var attributeIds = attributes.Keys.ToArray();
			foreach (var attributeId in attributeIds)
			{
				RemoveAttribute(attributeId);
			}
		}

		/// <summary>
		/// Remove all attributes that match the filter criteria from this DynamicObjectType.
		/// </summary>
		/// <param name="actionId">The unique id of the Action that created this attribute type in the first place.</param>
		public void RemoveAttributesWithActionId(int actionId)
		{
			// Every attribute loses this action id first. Only those left with no creating action
			// are removed, so attributes shared by several actions survive.
			foreach (var attribute in attributes.Values)
				attribute.RemoveCreatingActionId(actionId);
			// ToArray takes the ids before any removal changes the dictionary.
			var attributeIds = (from attribute in attributes.Values
								where !attribute.HasAnyCreatingActionId()
								select attribute.Id).ToArray();
			foreach (var attributeId in attributeIds)
				RemoveAttribute(attributeId);
		}

		public void RemoveAttributeWithActionIdAndAttributeId(int actionId, DynamicAttributeId attributeId)
		{
			// GetAttribute can return an inherited attribute. In that case the action id is
			// stripped from the parent's attribute, and the removal below touches only this type.
			var attribute = GetAttribute(attributeId);
			if (attribute == null)
				return;
			attribute.RemoveCreatingActionId(actionId);
			if (!attribute.HasAnyCreatingActionId())
				RemoveAttribute(attributeId);
		}

		#endregion

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{0} ({1})", Id, DisplayName);
		}
	}
}
