using System;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
	/// <summary>
	/// Converts between one entity type and another.
	/// This guy is used to provide you a generic interface to cad entities that means you don't
	/// have to worry about the details of how those entities link together behind the scenes.
	/// </summary>
	public class EntityConverter
	{
		private readonly EntityType targetEntityType;

		/// <summary>
		/// Constructs a converter that will convert entities of any type to the specified entity type.
		/// </summary>
		public EntityConverter(EntityType targetEntityType)
		{
			this.targetEntityType = targetEntityType;
		}

		public EntityConverter(DynamicObjectTypeId targetObjectTypeId)
		{
			targetEntityType = GetEntityTypeByObjectType(targetObjectTypeId);
		}

		/// <summary>
		/// Converts a cad entity of any kind to an entity of the target type.
		/// </summary>
		/// <param name="sourceEntity">The entity to convert.</param>
		/// <returns>Will return null if the source entity is null or cannot be converted to the given target type.  Otherwise will return a reference
		/// to an entity of the target type.</returns>
		public ICadEntity ConvertEntity(ICadEntity sourceEntity)
		{
			if (sourceEntity == null)
			{
				return null;
			}

			// Target kinds are flags; any shared bit counts as a match.
			if ((sourceEntity.TypeOfEntity & targetEntityType) != 0)
			{
				return sourceEntity;
			}

			ICadComponentOccurrence sourceEntityAsComponentOccurence = sourceEntity as ICadComponentOccurrence;

			// Only an exact Instance target maps a component occurrence to its instance; combined
			// flags fall through to the branches below.
			if (targetEntityType == EntityType.Instance && sourceEntityAsComponentOccurence != null)
			{
				return sourceEntityAsComponentOccurence.Instance;
			}
			else if ((targetEntityType & EntityType.Gdt) != 0)
			{
				ICadGdtOccurrence sourceEntityAsGdtOccurrence = sourceEntity as ICadGdtOccurrence;
				if (sourceEntityAsGdtOccurrence == null) { return null; }
				return sourceEntityAsGdtOccurrence.Gdt;
			}
			else if ((targetEntityType & EntityType.OverlayTextBox) != 0)
			{
				ICadOverlayTextBoxOccurrence sourceEntityAsOverlayTextBoxOccurrence = sourceEntity as ICadOverlayTextBoxOccurrence;
				if (sourceEntityAsOverlayTextBoxOccurrence == null) { return null; }
				return sourceEntityAsOverlayTextBoxOccurrence.OverlayTextBox;
			}
			else if ((targetEntityType & EntityType.SupplementalGeometry) != 0)
			{
				ICadSupplementalGeometryOccurrence sourceEntityAsSupplementalGeometryOccurrence = sourceEntity as ICadSupplementalGeometryOccurrence;
				if (sourceEntityAsSupplementalGeometryOccurrence == null) { return null; }
				return sourceEntityAsSupplementalGeometryOccurrence.SupplementalGeometry;
			}
			else if ((targetEntityType & EntityType.View) != 0)
			{
				ICadViewOccurrence sourceEntityAsViewOccurrence = sourceEntity as ICadViewOccurrence;
				if (sourceEntityAsViewOccurrence == null) { return null; }
				return sourceEntityAsViewOccurrence.View;
			}
			else if ((targetEntityType & EntityType.Component) != 0)
			{
				// We want to convert down from OCC to CPT.
				if (sourceEntityAsComponentOccurence != null)
				{
					// Component occurrences go to their DAG component, instances to the entity
					// they reference; other sources yield null.
					return sourceEntityAsComponentOccurence.DagComponent;
				}
				ICadInstance sourceEntityAsInstance = sourceEntity as ICadInstance;
				if (sourceEntityAsInstance != null)
				{
					return sourceEntityAsInstance.ReferencedEntity;
				}
			}

			return null;
		}

		/// <summary>
		/// Only the listed object types are supported; any other throws NotImplementedException
		/// from the constructor.
		/// </summary>
		private EntityType GetEntityTypeByObjectType(DynamicObjectTypeId dynamicObjectTypeId)
		{
			if (dynamicObjectTypeId == StandardDynamicObjectTypes.ComponentType.Id)
			{
				return EntityType.Component;
			}
			if (dynamicObjectTypeId == StandardDynamicObjectTypes.InstanceType.Id)
			{
				return EntityType.Instance;
			}
			if (dynamicObjectTypeId == StandardDynamicObjectTypes.OccurrenceType.Id)
			{
				return EntityType.Occurrence;
			}
			if (dynamicObjectTypeId == StandardDynamicObjectTypes.ComponentOccurrenceType.Id)
			{
				return EntityType.ComponentOccurrence;
			}
			if (dynamicObjectTypeId == StandardDynamicObjectTypes.GdtType.Id)
			{
				return EntityType.Gdt;
			}
			if (dynamicObjectTypeId == StandardDynamicObjectTypes.SupplementalGeometryType.Id)
			{
				return EntityType.SupplementalGeometry;
			}
			if (dynamicObjectTypeId == StandardDynamicObjectTypes.ViewType.Id)
			{
				return EntityType.View;
			}
			if (dynamicObjectTypeId == StandardDynamicObjectTypes.WorkspaceType.Id)
			{
				return EntityType.Workspace;
			}
			if (dynamicObjectTypeId == StandardDynamicObjectTypes.DocumentType.Id)
			{
				return EntityType.Document;
			}
			if (dynamicObjectTypeId == StandardDynamicObjectTypes.DocumentPageType.Id)
			{
				return EntityType.DocumentPage;
			}

			throw new NotImplementedException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Object type '{0}' not supported.", dynamicObjectTypeId));
		}
	}
}
