using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An occurrence of a child of a component (annotation, supplemental geometry, view, body)
    /// under an occurrence of that component.
    /// </summary>
    [Serializable]
    public abstract class CadDocChildOccurrence : CadDocOccurrence, ICadChildOccurrence
    {
        protected CadDocChildOccurrence(ICadDocument ownerCadDoc, int id, ICadComponentOccurrence parent, ICadEntity referencedEntity)
            : base(ownerCadDoc, id, parent)
        {
            ReferencedEntity = referencedEntity;
            ActionId = referencedEntity?.ActionId ?? -1;
        }

        public ICadEntity ReferencedEntity { get; private set; }

        public override string Name
        {
            get => ReferencedEntity?.Name;
            set
            {
                if (ReferencedEntity != null)
                    ReferencedEntity.Name = value;
            }
        }

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.OccurrenceType;

        /// <summary>
        /// Deleted with its parent, or when the referenced child is deleted.
        /// </summary>
        public override bool IsDeleted => (Parent?.IsDeleted ?? false) || IsReferencedEntityDeleted;

        private bool IsReferencedEntityDeleted =>
            (ReferencedEntity as ICadDisplayableChild)?.IsDeleted ?? (ReferencedEntity as INamedView)?.IsDeleted ?? false;

        protected override IEnumerable<ICadOccurrence> ChildOccurrences => Enumerable.Empty<ICadOccurrence>();

        /// <summary>
        /// Points the occurrence at the entity with the same id in the other document.
        /// </summary>
        public void FixYourReferences(ICadDocument newOwnerDoc)
        {
            SetOwnerCadDocNoUpdate(newOwnerDoc);
            var entity = ReferencedEntity == null ? null : newOwnerDoc?.GetProduct()?.EntityById(ReferencedEntity.Id);
            if (entity != null)
                ReferencedEntity = entity;
        }
    }
}
