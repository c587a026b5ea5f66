/*
 * Keeps an assembly's instances together with a saved snapshot of them. It also keeps a
 * collapse-on-export flag whose changes are pushed to registered callbacks. AddInstance links each
 * instance back to this assembly. SaveOriginalInstances copies the current list into the snapshot,
 * and the remove and clear calls leave the snapshot untouched. Visibility, mesh type, polygon
 * count, bounds and source-id lookups walk the instances, recursing into assemblies they
 * reference. ShallowCopy shares instances and children with the source, whereas DeepCopy registers
 * a new assembly in the target product and copies the instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An assembly definition: the instances it places, and the set of instances it had when
    /// SaveOriginalInstances last ran.
    /// </summary>
    [Serializable]
    public class CadDocAssembly : CadDocDagComponent, ICadAssembly
    {
        /// <summary>
        /// Current instances, without duplicates when added through AddInstance.
        /// </summary>
        private readonly List<ICadInstance> instances = new List<ICadInstance>();
        /// <summary>
        /// Snapshot of instances, changed only by SaveOriginalInstances, AddOriginalInstance and
        /// the copies.
        /// </summary>
        private readonly List<ICadInstance> originalInstances = new List<ICadInstance>();
        /// <summary>
        /// Callbacks run when CollapseOnExport changes; the same action may appear more than once.
        /// </summary>
        private readonly List<Action> collapseOnExportSubscribers = new List<Action>();
        private bool collapseOnExport;

        public CadDocAssembly(ICadDocument ownerCadDoc, int id)
            : base(ownerCadDoc, id)
        {
        }

        public override EntityType TypeOfEntity => EntityType.Assembly;

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.ComponentType;

        /// <summary>
        /// The root assembly of the product has the root fingerprint.
        /// </summary>
        public override ICoreFingerprint Fingerprint =>
            ReferenceEquals(OwnerProduct?.RootAssembly, this)
                ? new RootAssemblyFingerprint()
                : (ICoreFingerprint)new AssemblyFingerprint(Id, Name, GeometricSignature, ActionId, NameIndex, SourceCadIdTrails);

        #region Instances

        public IEnumerable<ICadInstance> Instances => instances;

        public int InstanceCount => instances.Count;

        public void AddInstance(ICadInstance inInstance)
        {
            // The back link is set even when the instance is already listed.
            inInstance.ContainerAssembly = this;
            if (!instances.Contains(inInstance))
                instances.Add(inInstance);
        }

        public void RemoveInstance(ICadInstance instance)
        {
            // Neither the snapshot nor the instance's ContainerAssembly is changed.
            instances.Remove(instance);
        }

        public void ClearInstances()
        {
            // The snapshot is kept, so OriginalInstances may still list the cleared instances.
            instances.Clear();
        }

        public bool ContainsInstance(ICadInstance instance) => instances.Contains(instance);

        public bool IsEmpty() => instances.Count == 0;

        public void SaveOriginalInstances()
        {
            // The snapshot holds the same instance objects, not copies.
            originalInstances.Clear();
            originalInstances.AddRange(instances);
        }

        public void OverwriteOriginalInstancesWithCurrentInstances()
        {
            SaveOriginalInstances();
        }

        public void AddOriginalInstance(ICadInstance instance)
        {
            if (!originalInstances.Contains(instance))
                originalInstances.Add(instance);
        }

        public IEnumerable<ICadInstance> OriginalInstances => originalInstances;

        public int OriginalInstanceCount => originalInstances.Count;

        public IEnumerable<ICadComponentOccurrence> AssemblyOccurrences => Occurrences;

        #endregion Instances

        #region Collapse on export

        public bool CollapseOnExport
        {
            get => collapseOnExport;
            set
            {
                if (collapseOnExport == value)
                    return;
                collapseOnExport = value;
                // Only a real change notifies. The list is copied first, so a callback can
                // unsubscribe itself while it runs.
                foreach (var subscriber in collapseOnExportSubscribers.ToList())
                    subscriber();
            }
        }

        public void SubscribeToCollapseOnExportChange(Action subscriber)
        {
            // Adding the same action twice makes it run twice; Unsubscribe removes one occurrence
            // of it.
            collapseOnExportSubscribers.Add(subscriber);
        }

        public void UnsubscribeFromCollapseOnExportChange(Action subscriber)
        {
            collapseOnExportSubscribers.Remove(subscriber);
        }

        #endregion Collapse on export

        /// <summary>
        /// True when an instance that is not deleted leads to a part with geometry, or when the
        /// assembly or one below it carries annotations or supplemental geometry.
        /// </summary>
        public bool ContainsAnythingThatCanBeSeen
        {
            get
            {
                // The assembly's own annotations and supplemental geometry are checked before any
                // instance.
                if (GdtAnnotationsNotDeleted.Any() || SupplementalGeometryNotDeleted.Any())
                    return true;
                foreach (var instance in instances.Where(i => !i.IsDeleted))
                {
                    // Recursion into sub-assemblies; deleted instances were already filtered out,
                    // so their subtrees are not visited.
                    if (instance.ReferencedEntity is ICadAssembly assembly && assembly.ContainsAnythingThatCanBeSeen)
                        return true;
                    if (instance.ReferencedEntity is ICadPart part &&
                        (part.HasGeometry || part.GdtAnnotationsNotDeleted.Any() || part.SupplementalGeometryNotDeleted.Any()))
                        return true;
                }
                return false;
            }
        }

        public ICadDagComponent FindComponentBySourceCadIdTrail(SourceCadIdTrail trail, int currentIndex, int searchActionId)
        {
            // A trail with Depth 0 resolves to this assembly itself.
            if (currentIndex >= trail.Depth)
                return this;

            // Example: trail [7, 12]. At index 0 the instance with SourceCadId 7 and the action id
            // is found; it is not the last, so the search recurses into its assembly at index 1.
            // There instance 12 is found and, being last, its referenced entity is returned.
            var instance = instances.FirstOrDefault(i => i.ActionId == searchActionId && i.SourceCadId == trail[currentIndex]);
            if (instance == null)
                return null;
            if (currentIndex == trail.Depth - 1)
                return instance.ReferencedEntity;
            // Null when a middle instance does not reference an assembly.
            return instance.ReferencedAssembly?.FindComponentBySourceCadIdTrail(trail, currentIndex + 1, searchActionId);
        }

        public ICadInstance FindInstanceBySourceCadId(int actionId, uint sourceCadId)
        {
            return instances.FirstOrDefault(i => i.ActionId == actionId && i.SourceCadId == sourceCadId);
        }

        /// <summary>
        /// Meshes here come from imports, so they count as system-defined.
        /// </summary>
        public EAssemblyMeshType GetAssemblyMeshType()
        {
            // Recurses through sub-assemblies; one part with a sharable mesh anywhere below makes
            // the whole assembly AllSystemDefined.
            bool anyMesh = instances.Any(i => i.ReferencedPart?.GetSharableMesh() != null ||
                                              (i.ReferencedAssembly != null && i.ReferencedAssembly.GetAssemblyMeshType() == EAssemblyMeshType.AllSystemDefined));
            return anyMesh ? EAssemblyMeshType.AllSystemDefined : EAssemblyMeshType.Unknown;
        }

        /// <summary>
        /// Deleted instances and instances without a referenced entity add nothing.
        /// </summary>
        public override int NumberOfPolygons => instances.Where(i => !i.IsDeleted && i.ReferencedEntity != null).Sum(i => i.ReferencedEntity.NumberOfPolygons);

        protected override BBox CalculateContentBoundingBox(bool geometryOnly)
        {
            var box = new BBox();
            // Each referenced component adds its box under its instance's transform; an assembly
            // with no such instances returns an empty box.
            foreach (var instance in instances.Where(i => !i.IsDeleted && i.ReferencedEntity != null))
                instance.ReferencedEntity.AddToBoundingBox(box, instance.Transform, geometryOnly);
            return box;
        }

        #region Copy

        /// <summary>
        /// The same assembly (id, name, instances and children) in another document; it is not
        /// registered with that document's product.
        /// </summary>
        public ICadAssembly ShallowCopy(ICadDocument inOwnerDocument)
        {
            // The copy keeps this assembly's id.
            var copy = new CadDocAssembly(inOwnerDocument, Id) { Name = Name, ActionId = ActionId };
            CopyDefinitionTo(copy);
            // Both lists hold the same instance objects, and AddInstance is bypassed, so their
            // ContainerAssembly still points here.
            copy.instances.AddRange(instances);
            copy.originalInstances.AddRange(originalInstances);
            foreach (var gdt in GdtAnnotations)
                copy.AddGdt(gdt);
            foreach (var sup in SupplementalGeometry)
                copy.AddGeometry(sup);
            foreach (var view in Views)
                copy.AddView(view);
            return copy;
        }

        /// <summary>
        /// A new assembly in the given document, with deep copies of the instances (and so of the
        /// components below). With copyAll the annotations, supplemental geometry and views are
        /// copied too.
        /// </summary>
        public ICadAssembly DeepCopy(ICadDocument inOwnerDocument, bool keepOriginalId, bool keepOriginalSupplementalGeometryIds, bool copyAll)
        {
            // Registered with the target product before anything is copied into it.
            var copy = new CadDocAssembly(inOwnerDocument, keepOriginalId ? Id : inOwnerDocument.AllocateNewId()) { Name = Name, ActionId = ActionId };
            inOwnerDocument.GetProduct().AddAssembly(copy);
            CopyDefinitionTo(copy);
            foreach (var instance in instances)
                copy.AddInstance(instance.DeepCopy(inOwnerDocument));
            // The copy's snapshot is its own copied instances, not the source's original
            // instances.
            copy.SaveOriginalInstances();

            if (copyAll)
            {
                foreach (var gdt in GdtAnnotations)
                    copy.AddGdt(gdt.DeepCopy(copy));
                foreach (var sup in SupplementalGeometry)
                    copy.AddGeometry(sup.DeepCopy(copy, keepOriginalSupplementalGeometryIds));
                foreach (var view in Views)
                    copy.AddView(view.DeepCopy(inOwnerDocument, copy));
            }
            return copy;
        }

        private void CopyDefinitionTo(CadDocAssembly copy)
        {
            copy.ResetPublishedName(PublishedName);
            copy.GeometricSignature = new CadGeometricSignature(GeometricSignature);
            copy.Layer = Layer;
            // The field is set directly, so no collapse callbacks run.
            copy.collapseOnExport = collapseOnExport;
            foreach (var trail in SourceCadIdTrails)
                copy.AddSourceCadIdTrail(trail);
            copy.CopyImportedAttributesFromComponent(this);
        }

        #endregion Copy
    }
}
