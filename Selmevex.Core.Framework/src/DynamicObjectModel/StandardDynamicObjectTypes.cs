/*
 * A singleton, created on first use, holds one DynamicObjectType per standard kind of object, each
 * with a fixed Guid id. The static properties reach these types through Instance. AllTypes lists
 * ten of them, leaving out the inspection characteristic, process plan step and overlay text box
 * types. SetEventBroker and ClearAttributesWithActionId iterate AllTypes, and Clear names the same
 * ten types. TypeById checks two of the excluded types first and then searches AllTypes, so it
 * never returns the overlay text box type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// The core standard dynamic object types referenced by the system.
	/// </summary>
	public class StandardDynamicObjectTypes
	{
		private readonly IDynamicObjectType workspaceType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("ADC9B16C-9E2F-416f-A3F9-3A8EA71BC39F"), "workspace"), "Workspace");
		private readonly IDynamicObjectType instanceType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("EB7F11AE-387C-4bba-9A8B-F9C2C46CA7E3"), "instance"), "Component Instance");
		private readonly IDynamicObjectType componentType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("737BAEB9-DBC1-4a43-9475-31C817166708"), "component"), "Component");
		private readonly IDynamicObjectType occurrenceType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("0C61F06C-BC93-4c15-84B7-76797EFDAC66"), "occurrence"), "Entity");
		private readonly IDynamicObjectType gdtType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("445ECF14-F21E-4416-AE6D-3FECCDF3939B"), "gd&t"), "GD&T");
		private readonly IDynamicObjectType overlayTextBoxType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("64AB4820-F377-4DF7-8E4C-C2BD66349DDF"), "overlaytextbox"), "Overlay Text Box");
		private readonly IDynamicObjectType viewType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("11450947-C778-430b-AB3F-ADABEA5960B0"), "view"), "View");
		private readonly IDynamicObjectType supplementalGeometryType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("0B4E2F50-7B50-4bda-9687-91EE4DAA24C0"), "supplementalgeometry"), "Supplemental Geometry");
		private readonly IDynamicObjectType inspectionCharacteristicType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("C6EFA656-CAEF-4250-8EAA-3EC62AA9BDBC"), "qip record"), "Inspection Characteristic");
		private readonly IDynamicObjectType bodyType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("9baa2d3d-c4aa-46ce-bbf2-59f2c34da6f0"), "body"), "Body");
		private readonly IDynamicObjectType processStepType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("EBDB5A41-8A53-4958-80EF-4A2EB7751437"), "process plan step"), "Process Plan Step");
		private readonly IDynamicObjectType documentType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("B42AC9B1-EA65-41BB-96A3-8333EEAC75C5"), "document"), "Document");
		private readonly IDynamicObjectType documentPageType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("E93FE5F8-5BFF-4CB5-9F65-A6FA294C5B08"), "document page"), "Document Page");

		/// <summary>
		/// Assigned in the constructor because a field initializer cannot read another instance
		/// field such as occurrenceType.
		/// </summary>
		private readonly IDynamicObjectType componentOccurrenceType;

		private StandardDynamicObjectTypes()
		{
			// Inheritance makes Attributes and GetAttribute fall back to the occurrence type, and
			// AttributeCount adds its count. AddAttribute goes through GetAttribute, so it rejects
			// an id that already exists on the occurrence type.
			componentOccurrenceType = new DynamicObjectType(new DynamicObjectTypeId(new Guid("5B38369F-292B-4BD5-A21E-CAC78A25F533"), "component occurrence"), "Component Occurrence", occurrenceType);
		}

		private static readonly object SyncRoot = new object();
		/// <summary>
		/// volatile makes the unlocked null test read the most recently published instance.
		/// </summary>
		private static volatile StandardDynamicObjectTypes instance;

		private static StandardDynamicObjectTypes Instance
		{
			get
			{
				// The outer check avoids taking the lock once the singleton exists. The inner
				// check stops two threads that both saw null from each building an instance.
				if (instance == null)
				{
					lock (SyncRoot)
					{
						if (instance == null)
							instance = new StandardDynamicObjectTypes();
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// Runs without the lock. The next Instance access builds new types with no attributes and
		/// no event broker, while references that callers already hold still point to the old
		/// types.
		/// </summary>
		public static void ClearInstance()
		{
			instance = null;
		}

		/// <summary>
		/// Sets the broker each DynamicObjectType has to talk to the rest of the system.
		/// </summary>
		/// <param name="eventBroker">Interface to communicate with the rest of the system.</param>
		public static void SetEventBroker(IEventBroker eventBroker)
		{
			// Reaching AllTypes creates the singleton if needed. The three types outside AllTypes
			// keep whatever broker they had.
			foreach (var type in AllTypes)
				type.EventBroker = eventBroker;

		}

		public static IDynamicObjectType WorkspaceType { get { return Instance.workspaceType; } }

		public static IDynamicObjectType InstanceType { get { return Instance.instanceType; } }

		public static IDynamicObjectType ComponentType { get { return Instance.componentType; } }

		public static IDynamicObjectType OccurrenceType { get { return Instance.occurrenceType; } }

		public static IDynamicObjectType ComponentOccurrenceType { get { return Instance.componentOccurrenceType; } }

		public static IDynamicObjectType GdtType { get { return Instance.gdtType; } }

		public static IDynamicObjectType OverlayTextBoxType { get { return Instance.overlayTextBoxType; } }

		public static IDynamicObjectType BodyType { get { return Instance.bodyType; } }

		public static IDynamicObjectType ViewType { get { return Instance.viewType; } }

		public static IDynamicObjectType SupplementalGeometryType { get { return Instance.supplementalGeometryType; } }

		public static IDynamicObjectType InspectionCharacteristicType { get { return Instance.inspectionCharacteristicType; } }

		public static IDynamicObjectType ProcessStepType { get { return Instance.processStepType; } }

		public static IDynamicObjectType DocumentType { get { return Instance.documentType; } }

		public static IDynamicObjectType DocumentPageType { get { return Instance.documentPageType; } }

		public static IEnumerable<IDynamicObjectType> AllTypes
		{
			get
			{
				// A new read-only list is built on every call, so callers cannot add to it. Its
				// order is the order TypeById searches.
				return new List<IDynamicObjectType>
				{
					WorkspaceType,
					ComponentType,
					InstanceType,
					ComponentOccurrenceType,
					GdtType,
					ViewType,
					SupplementalGeometryType,
					OccurrenceType,
					DocumentType,
					DocumentPageType
				}.AsReadOnly();
			}
		}

		/// <summary>
		/// Clear all the attributes in all standard DynamicObjectTypes.
		/// </summary>
		public static void Clear()
		{
			// Each Clear removes only the type's own attributes one at a time, raising one
			// AttributeRemoved event per attribute. The occurrence attributes that the component
			// occurrence type inherits are cleared by the OccurrenceType call.
			WorkspaceType.Clear();
			ComponentType.Clear();
			InstanceType.Clear();
			ComponentOccurrenceType.Clear();
			OccurrenceType.Clear();
			GdtType.Clear();
			SupplementalGeometryType.Clear();
			ViewType.Clear();
			DocumentType.Clear();
			DocumentPageType.Clear();
		}

		/// <summary>
		/// Return the standard dynamic object type that match the given object type id.
		/// </summary>
		/// <param name="id">The id of requested dynamic object type.</param>
		/// <returns>The standard dynamic object type.</returns>
		public static IDynamicObjectType TypeById(DynamicObjectTypeId id)
		{
			// Ids compare by Guid only, so an id with a different debug name still finds its type.
			// The process plan step id fails this first test, matches the second, and returns
			// without building AllTypes. An unknown id gives null.
			if (id == InspectionCharacteristicType.Id)
				return InspectionCharacteristicType;
			if (id == ProcessStepType.Id)
				return ProcessStepType;
			return AllTypes.FirstOrDefault(type => type.Id == id);
		}

		/// <summary>
		/// Clear all the attributes in all standard DynamicObjectTypes.
		/// </summary>
		/// <param name="actionId">The unique id of the Action that created this attribute type in the first place.</param>
		public static void ClearAttributesWithActionId(int actionId)
		{
			// Each type drops the action id from its own attributes and then removes any attribute
			// left with no creating action id.
			foreach (var type in AllTypes)
				type.RemoveAttributesWithActionId(actionId);
		}

		/// <summary>
		/// Gives InvalidId when the type is unknown or no attribute has exactly this case-sensitive
		/// display name. Attributes is sorted by display name, so among duplicate names the first
		/// in that order wins. The component occurrence type also searches its inherited occurrence
		/// attributes.
		/// </summary>
		public static DynamicAttributeId GetAttributeIdByAttributeName(DynamicObjectTypeId objectTypeId, string attributeName)
		{
			var objectType = TypeById(objectTypeId);
			var attributeType = objectType?.Attributes.FirstOrDefault(a => a.DisplayName == attributeName);
			return attributeType?.Id ?? DynamicAttributeId.InvalidId;
		}
	}
}
