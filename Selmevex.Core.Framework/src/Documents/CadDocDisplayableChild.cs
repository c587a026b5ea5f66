using System;
namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A drawable child of a component (annotation, supplemental geometry, body). It takes its id
    /// from the document of the owning component.
    /// </summary>
    [Serializable]
    public abstract class CadDocDisplayableChild : CadDocEntity, ICadDisplayableChild
    {
        private string publishedName;

        protected CadDocDisplayableChild(ICadDagComponent ownerComponent)
            : base(ownerComponent?.OwnerCadDoc, ownerComponent?.OwnerCadDoc?.AllocateNewId() ?? 0)
        {
            OwnerComponent = ownerComponent;
        }

        public Primitives.Primitives VisualRepresentation { get; set; } = new Primitives.Primitives();

        public bool IsDeleted { get; set; }

        public CadGeometricSignature GeometricSignature { get; protected set; } = new CadGeometricSignature();

        /// <summary>
        /// Falls back to OriginalPublishedName while no published name was given; the first name
        /// set also becomes the original one.
        /// </summary>
        public string PublishedName
        {
            get => publishedName ?? OriginalPublishedName;
            set
            {
                publishedName = value;
                if (OriginalPublishedName == null)
                    OriginalPublishedName = value;
            }
        }

        public string OriginalPublishedName { get; set; }

        public ICadDagComponent OwnerComponent { get; set; }

        public int OwnerComponentId => OwnerComponent?.Id ?? -1;

        /// <summary>
        /// Copies the names, flags, signature and drawing of this child onto a copy.
        /// </summary>
        protected void CopyDisplayDataTo(CadDocDisplayableChild copy)
        {
            copy.Name = Name;
            copy.ActionId = ActionId;
            copy.OriginalPublishedName = OriginalPublishedName;
            copy.publishedName = publishedName;
            copy.IsDeleted = IsDeleted;
            copy.GeometricSignature = new CadGeometricSignature(GeometricSignature);
            copy.VisualRepresentation = VisualRepresentation?.DeepCopy();
            foreach (var attributeId in GetImportedAttributeIds())
                copy.AddImportedAttributeValue(attributeId.Name, GetImportedAttributeValue(attributeId), GetImportedAttributeActionId(attributeId));
        }
    }
}
