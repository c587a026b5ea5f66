/*
 * Builds and compares identifiers for CAD entities, made of an entity type, an entity id, a parent
 * id that is -1 when there is none, and an optional breadcrumb of occurrence ids.
 * CoreEntityIdFactory decides which of these each entity kind supplies, and its ICadEntity
 * overload dispatches on the runtime type to the specific overloads. A CoreEntityId cannot change
 * after construction, and equality and hashing use all four parts. ToString writes attribute-style
 * text with quoted values, which FromString reads back through ExtractStringField.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    public static class CoreEntityIdFactory
    {
        /// <summary>
        /// Create a CoreEntityId for a CAD component
        /// </summary>
        public static CoreEntityId CreateCoreEntityId(ICadComponentOccurrence occurrence) 
        {
            // The entity id is that of whatever the occurrence's instance references, not the
            // occurrence's own id; the parent is -1 and the breadcrumb places the occurrence in
            // the tree.
            return new CoreEntityId(occurrence.TypeOfEntity,
                occurrence.Instance.ReferencedEntity.Id,
                -1, occurrence.BreadCrumb);
        }

        public static CoreEntityId CreateCoreEntityId(EdgeCurve edge, int ownerPartId)
        {
            // The caller supplies the owning part id because the EdgeCurve is passed in without
            // its part; no breadcrumb is kept.
            return new CoreEntityId(EntityType.Edge, edge.EdgePid, ownerPartId, null);
        }

        public static CoreEntityId CreateCoreEntityId(ICadFace face)
        {
            return new CoreEntityId(EntityType.Face, face.FacePid, face.OwnerPartId, null);
        }

        public static CoreEntityId CreateCoreEntityId(ICadFace face, ICadPartOccurrence partOccurrence)
        {
            // Within an occurrence the parent becomes the part that occurrence references, rather
            // than the face's own OwnerPartId, and the occurrence breadcrumb is attached.
            return new CoreEntityId(EntityType.Face, face.FacePid, partOccurrence.ReferencedPart.Id,
                partOccurrence.BreadCrumb);
        }

        public static CoreEntityId CreateCoreEntityId(ICadGdtAnnotation gdt)
        {
            return new CoreEntityId(gdt.TypeOfEntity, gdt.Id, gdt.OwnerComponentId, null); 
        }

        public static CoreEntityId CreateCoreEntityId(ICadOverlayTextBox overlayTextBox)
        {
            return new CoreEntityId(overlayTextBox.TypeOfEntity, overlayTextBox.Id, overlayTextBox.OwnerComponentId, null);
        }

        public static CoreEntityId CreateCoreEntityId(ICadBody body)
        {
            return new CoreEntityId(body.TypeOfEntity, body.Id, body.OwnerComponentId, null);
        }

        public static CoreEntityId CreateCoreEntityId(ICadSupplementalGeometry supplementalGeometry)
        {
            return new CoreEntityId(supplementalGeometry.TypeOfEntity, supplementalGeometry.Id, supplementalGeometry.OwnerComponentId, null);
        }

        public static CoreEntityId CreateCoreEntityId(ICadSupplementalGeometry supplementalGeometry, ICadComponentOccurrence compOccurrence)
        {
            return new CoreEntityId(supplementalGeometry.TypeOfEntity, supplementalGeometry.Id, supplementalGeometry.OwnerComponentId, 
                compOccurrence.BreadCrumb);
        }

        public static CoreEntityId CreateCoreEntityId(ICadGdtAnnotation gdt, ICadComponentOccurrence compOccurrence)
        {
            return new CoreEntityId(gdt.TypeOfEntity, gdt.Id, gdt.OwnerComponentId, compOccurrence.BreadCrumb);
        }

        public static CoreEntityId CreateCoreEntityId(ICadBody body, ICadComponentOccurrence compOccurrence)
        {
            return new CoreEntityId(body.TypeOfEntity, body.Id, body.OwnerComponentId, compOccurrence.BreadCrumb);
        }

        public static CoreEntityId CreateCoreEntityId(EdgeCurve edge, ICadPartOccurrence partOccurrence)
        {
            return new CoreEntityId(EntityType.Edge, edge.EdgePid, partOccurrence.ReferencedPart.Id, partOccurrence.BreadCrumb);
        }

        public static CoreEntityId CreateCoreEntityIdFromEdgeId(int edgeCurveId, 
            ICadComponentOccurrence compOccurrence)
        {
            // Only the raw edge id is known here, so the parent is the occurrence's DagComponent
            // id.
            return new CoreEntityId(EntityType.Edge, edgeCurveId, compOccurrence.DagComponent.Id, compOccurrence.BreadCrumb);
        }

        public static CoreEntityId CreateCoreEntityId(ICadInstance instance)
        {
            return new CoreEntityId(EntityType.Instance, instance.Id, -1, null);
        }

        public static CoreEntityId CreateCoreEntityId(INamedView view)
        {
            // A view with no owner component gets -1, which HasParentId reports as no parent.
            return new CoreEntityId(EntityType.View, view.Id, (view.OwnerComponent == null) ? -1 : view.OwnerComponent.Id, null);
        }

        public static CoreEntityId CreateCoreEntityId(ICadPart part)
        {
            return new CoreEntityId(EntityType.Part, part.Id, -1, null);
        }

        public static bool IsGenericCreationSupported(ICadEntity entity)
        {
            if ((entity is ICadInstance) || 
                (entity is ICadPart) || 
                (entity is ICadGdtAnnotation) || 
                (entity is ICadSupplementalGeometry) ||
                (entity is INamedView) ||
                (entity is ICadComponentOccurrence) ||
                (entity is ICadBody))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Create a CoreEntityId for any CAD entity, when  the entity type is not known. 
        /// </summary>
        public static CoreEntityId CreateCoreEntityId(ICadEntity entity)
        {
            // The first matching check wins, so an object implementing several of these
            // interfaces, say ICadInstance and ICadPart, is given an Instance id.
            if (entity is ICadInstance instance)
            {
                return CreateCoreEntityId(instance);
            }
            else if (entity is ICadPart part)
            {
                return CreateCoreEntityId(part);
            }
            else if (entity is ICadGdtAnnotation gdt)
            {
                return CreateCoreEntityId(gdt);
            }
            else if (entity is ICadSupplementalGeometry supplementalGeometry)
            {
                return CreateCoreEntityId(supplementalGeometry);
            }
            else if (entity is INamedView namedView)
            {
                return CreateCoreEntityId(namedView);
            }
            else if (entity is ICadComponentOccurrence occurrence)
            {
                return CreateCoreEntityId(occurrence);
            }
            else if (entity is ICadBody body)
            {
                return CreateCoreEntityId(body);
            }
            else if (entity is ICadOverlayTextBox overlayTextBox)
            {
                return CreateCoreEntityId(overlayTextBox);
            }
            // Any kind not matched above throws here; a null entity matches nothing and so fails
            // when TypeOfEntity is read.
            throw new Exception(string.Format("Creating entity id for entity type '{0}' is not supported by this method.", entity.TypeOfEntity));
        }
    }

    [Serializable]
    public class CoreEntityId
    {
        /// <summary>
        /// Required makes ExtractStringField throw when the field name is absent; Optional lets it
        /// return null instead.
        /// </summary>
        private enum FieldPresence  {Optional, Required}

        /// <summary>
        /// Null means no breadcrumb; the constructor never leaves an empty list here.
        /// </summary>
        private readonly List<int> occurrenceBreadcrumb;

        public CoreEntityId(EntityType entType, int entId, int ownerId, IEnumerable<int> breadcrumb)
        {
            EntityType = entType;
            EntityId = entId;
            ParentId = ownerId;
            if(breadcrumb==null)
            {
                occurrenceBreadcrumb = null;
                return;
            }
            // The sequence is copied so later changes to the caller's collection do not alter this
            // id.
            occurrenceBreadcrumb = new List<int>(breadcrumb);
            // An empty breadcrumb is stored as null, so an id built from an empty list equals,
            // hashes and prints like one built from null.
            if (occurrenceBreadcrumb.Count == 0)
                occurrenceBreadcrumb = null;

        }

        public int EntityId { get; }
        
        public int ParentId { get; }
        
        public bool HasParentId
        {
            get { return (ParentId != -1); }
        }

        public IList<int> OccurrenceBreadcrumb
        {
            // With no breadcrumb a new empty list is returned on each call; otherwise the stored
            // list itself is returned, so writing to it changes this id's equality and hash.
            get { return occurrenceBreadcrumb ?? new List<int>(0); }
        }
        
        public EntityType EntityType { get; }

        public static bool operator ==(CoreEntityId a, CoreEntityId b)
        {
            // object.Equals handles nulls first, so two null ids are equal and a null and a
            // non-null id are not, before the instance Equals is called.
            return (Equals(a, b));
        }
    
        public static bool operator !=(CoreEntityId a, CoreEntityId b)
        {
            return !(a == b);
        }

        public override bool Equals(object otherObj)
        {
            var other = otherObj as CoreEntityId;
            if (ReferenceEquals(other, null))
                return false;
            return (
                (EntityId == other.EntityId) &&
                Equals(ParentId,other.ParentId) &&
                BreadcrumbEquals(other) &&
                (EntityType == other.EntityType));
        }

        /// <summary>
        /// Both absent counts as equal and one absent as different; otherwise order matters, so
        /// breadcrumbs 1 2 and 2 1 differ.
        /// </summary>
        private bool BreadcrumbEquals(CoreEntityId other)
        {
            if (occurrenceBreadcrumb == null && other.occurrenceBreadcrumb == null)
                return true;

            if (occurrenceBreadcrumb == null || other.occurrenceBreadcrumb == null)
                return false;

            return(occurrenceBreadcrumb.SequenceEqual(other.occurrenceBreadcrumb));
        }

        public override int GetHashCode()
        {
            // The three scalar fields are XORed, then each breadcrumb id is folded in with a
            // multiply by 397, so order affects the result; equal ids give the same value because
            // Equals compares the same parts.
            var value = EntityType.GetHashCode() ^ EntityId.GetHashCode() ^ ParentId.GetHashCode();
            foreach (var m in OccurrenceBreadcrumb)
            {
                value = (value * 397) ^ m.GetHashCode();
            }
            return value;
        }
        
        public override string ToString()
        {
            // EntityType is written as its integer so FromString can cast it back; for entity id
            // 12, parent -1 and breadcrumb 3, 7 the text continues entityId="12" parentId="-1"
            // breadcrumb="3 7".
            var idString = "entityType=\"" + ((int) EntityType) + "\"" +
                                 " entityId=\"" + EntityId + "\"" +
                                 " parentId=\"" + ParentId + "\"";

            if (occurrenceBreadcrumb != null)
                idString += " breadcrumb=\"" + ListToString(occurrenceBreadcrumb) + "\"";

            return idString;
        }


        private string ListToString(IEnumerable<int> list)
        {
            StringBuilder listString = new StringBuilder();

            foreach (int x in list)
                listString.Append(" " + x);

            // Each id is prefixed with a space and the result trimmed, giving space-separated ids
            // with no outer spaces.
            return listString.ToString().Trim();
        }

        private static IEnumerable<int> StringToList(string idString)
        {
            if (idString == null)
                return null;

            // RemoveEmptyEntries tolerates repeated spaces; a token that is not an integer makes
            // Convert.ToInt32 throw.
            return (idString.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries).
                Select(nameString => Convert.ToInt32(nameString, CultureInfo.InvariantCulture)).ToList());
        }

        /// <summary>
        /// Type None with -1 ids and no breadcrumb; comparison is by value, so any id built with
        /// these same values equals it.
        /// </summary>
        public static CoreEntityId InvalidId { get; } = new CoreEntityId(EntityType.None, -1, -1, null);

        /// <summary>
        /// A missing or empty parentId yields null from ExtractStringField, which Convert.ToInt32
        /// turns into 0, not -1, so HasParentId is then true; a missing breadcrumb gives null and
        /// so no breadcrumb.
        /// </summary>
        public static CoreEntityId FromString(string idString)
        {
            int type = ExtractIntField(idString, "entityType",
                FieldPresence.Required);
            int id = ExtractIntField(idString, "entityId",
                FieldPresence.Required);
            int parId = ExtractIntField(idString, "parentId",
                FieldPresence.Optional);

            IEnumerable<int> breadcrumb =
                StringToList(ExtractStringField(idString, "breadcrumb", FieldPresence.Optional));

            return new CoreEntityId((EntityType) type, id, parId, breadcrumb);
        }

        private static int ExtractIntField(string idString, string field, FieldPresence presence)
        {
            return Convert.ToInt32(ExtractStringField(idString, field, presence), CultureInfo.InvariantCulture);
        }

        private static string ExtractStringField(string textString, string field, FieldPresence presence)
        {
            string delim = field + "=";
            string returnString = null;
            if (textString.Contains(delim))
            {
                // Splitting at most once keeps the text before and after the first match; when the
                // field opens the string the empty prefix is dropped, leaving one token, so text
                // starting entityType="4" entityId="12" yields one token whose second
                // quote-separated piece is 4.
                var tokens = textString.Split(
                    new[] { delim }, 
                    2, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 2)
                {
                    // The value must be in double quotes; text with no quote after the field name
                    // makes the [1] index throw.
                    returnString = tokens[1].Split(new char[] { '\"' })[1].Trim(new char[] { '\"' });
                }
                else if (tokens.Length == 1)
                {
                    returnString = tokens[0].Split(new char[] { '\"' })[1].Trim(new char[] { '\"' });
                }
            }
            else if (presence == FieldPresence.Required)
            {
                throw new Exception("CoreEntityId field not found: " + field);
            }
            // An empty quoted value is treated like an absent one.
            if (String.IsNullOrEmpty(returnString))
            {
                return null;
            }
            return returnString;
        }

        /// <summary>
        /// False for both null and empty breadcrumbs, given the constructor's normalization.
        /// </summary>
        public bool HasBreadcrumb
        {
            get { return occurrenceBreadcrumb != null; }
        }
    }
}
