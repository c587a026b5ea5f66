/*
 * Places a part or assembly inside an assembly with a transform. It remembers the first referenced
 * component and the first transform as the originals. The fingerprint is built from the original
 * component when there is one, so replacing ReferencedEntity later does not change the instance's
 * identity. The instance's occurrences are found by scanning the product's occurrences.
 * ShallowCopy keeps the id and the component. DeepCopy asks the target product for a new instance
 * and deep-copies the component into that document. Both share CopyTo for names, transforms,
 * trails and imported attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.CustomEventArgs;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A placement of a part or assembly inside an assembly, with its transform. The first
    /// reference and transform given are kept as the original ones.
    /// </summary>
    [Serializable]
    public class CadDocInstance : CadDocDagBase, ICadInstance
    {
        /// <summary>
        /// Kept free of duplicates by AddOwnerAssemblyTrails and kept in the order the trails were
        /// added.
        /// </summary>
        private readonly List<SourceCadIdTrail> ownerAssemblyTrails = new List<SourceCadIdTrail>();
        private ICadDagComponent referencedEntity;

        public CadDocInstance(ICadDocument ownerCadDoc, int id)
            : base(ownerCadDoc, id)
        {
        }

        public override EntityType TypeOfEntity => EntityType.Instance;

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.InstanceType;

        public override ICoreFingerprint Fingerprint
        {
            get
            {
                // Example: an instance that first referenced part A and was later pointed at part
                // B still takes its fingerprint from A.
                var componentFingerprint = (OriginalReferencedEntity ?? ReferencedEntity)?.Fingerprint as IDagEntityFingerprint;
                if (componentFingerprint == null)
                    return new InstanceFingerprint(null, Name, GeometricSignature, ActionId);
                return new InstanceFingerprint(Id, Name, NameIndex, GeometricSignature, ActionId, SourceCadId, ownerAssemblyTrails, componentFingerprint);
            }
        }

        public uint? SourceCadId { get; set; }

        public ICadAssembly ReferencedAssembly => ReferencedEntity as ICadAssembly;

        public ICadPart ReferencedPart => ReferencedEntity as ICadPart;

        public ICadDagComponent ReferencedEntity
        {
            get => referencedEntity;
            set
            {
                referencedEntity = value;
                // Only the first non-null assignment fixes the original. Assigning null first
                // leaves the original null, and the next non-null value becomes the original.
                if (OriginalReferencedEntity == null)
                    OriginalReferencedEntity = value;
            }
        }

        public ICadDagComponent OriginalReferencedEntity { get; set; }

        /// <summary>
        /// Transform starts as a new default matrix, while OriginalTransform stays null until the
        /// first SetTransform.
        /// </summary>
        public Matrix4x4 Transform { get; private set; } = new Matrix4x4();

        public Matrix4x4 OriginalTransform { get; private set; }

        public void SetTransform(Matrix4x4 transform)
        {
            // A new matrix is built from the argument, so the instance does not hold the caller's
            // matrix object.
            Transform = new Matrix4x4(transform);
            if (OriginalTransform == null)
                OriginalTransform = new Matrix4x4(transform);
            // Observers are told after both matrices are set, with the container assembly's id,
            // which is null when there is no container.
            NotifyObservers(ContainerAssembly?.Id, DocUpdateType.TransformModified);
        }

        public IEnumerable<ICadComponentOccurrence> InstanceOccurrences =>
            OwnerProduct?.Occurrences.Where(o => o.Instance == this).ToList() ?? Enumerable.Empty<ICadComponentOccurrence>();

        public bool IsDeleted { get; set; }

        public IEnumerable<SourceCadIdTrail> OwnerAssemblyTrails => ownerAssemblyTrails;

        public void AddOwnerAssemblyTrails(IEnumerable<SourceCadIdTrail> trails)
        {
            foreach (var trail in trails)
            {
                // Trails already present are skipped, so calling this twice with the same trails
                // adds nothing.
                if (!ownerAssemblyTrails.Contains(trail))
                    ownerAssemblyTrails.Add(trail);
            }
        }

        public ICadAssembly ContainerAssembly { get; set; }

        /// <summary>
        /// The same instance in another document, referencing the same component; it is not
        /// registered with that document's product.
        /// </summary>
        public ICadInstance ShallowCopy(ICadDocument inOwnerDocument)
        {
            // Keeps the same Id in the other document and does not register the copy with that
            // document's product.
            var copy = new CadDocInstance(inOwnerDocument, Id);
            CopyTo(copy);
            // The field is written directly, bypassing the setter's first-value rule; the next
            // line then copies the original reference as it stands.
            copy.referencedEntity = referencedEntity;
            copy.OriginalReferencedEntity = OriginalReferencedEntity;
            return copy;
        }

        /// <summary>
        /// A new instance in the given document referencing a deep copy of the component.
        /// </summary>
        public ICadInstance DeepCopy(ICadDocument inOwnerDocument)
        {
            // The target product supplies a new id. The cast assumes that this product creates
            // CadDocInstance objects.
            var copy = (CadDocInstance)inOwnerDocument.GetProduct().CreateCadInstance();
            CopyTo(copy);
            // Parts are copied with copyAll true and new ids. Through the setter, the copied
            // component also becomes the copy's original, not the source's original. Other
            // component kinds leave the copy without a reference.
            if (ReferencedEntity is ICadPart part)
                copy.ReferencedEntity = part.DeepCopy(inOwnerDocument, false, part.Name, part.PublishedName, part.ActionId, false, true);
            else if (ReferencedEntity is ICadAssembly assembly)
                copy.ReferencedEntity = assembly.DeepCopy(inOwnerDocument, false, false, true);
            return copy;
        }

        private void CopyTo(CadDocInstance copy)
        {
            copy.Name = Name;
            copy.ActionId = ActionId;
            copy.ResetPublishedName(PublishedName);
            // A new signature object, so editing the copy's signature leaves this one unchanged.
            copy.GeometricSignature = new CadGeometricSignature(GeometricSignature);
            copy.SourceCadId = SourceCadId;
            copy.IsDeleted = IsDeleted;
            copy.Transform = new Matrix4x4(Transform);
            copy.OriginalTransform = OriginalTransform == null ? null : new Matrix4x4(OriginalTransform);
            // Appended without a duplicate check. A fresh instance has an empty list, so no
            // duplicates arise.
            copy.ownerAssemblyTrails.AddRange(ownerAssemblyTrails);
            // Imported attributes are copied by name, together with their value and action id.
            foreach (var attributeId in GetImportedAttributeIds())
                copy.AddImportedAttributeValue(attributeId.Name, GetImportedAttributeValue(attributeId), GetImportedAttributeActionId(attributeId));
        }
    }
}
