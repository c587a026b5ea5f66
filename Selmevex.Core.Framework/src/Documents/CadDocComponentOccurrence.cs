/*
 * Models a node in the occurrence tree: a component reached through an instance under a parent
 * occurrence. Identity, deletion and world transforms are all derived by walking up the Parent
 * chain: the bread crumb, fingerprint, IsDeleted, SourceCadIdTrail and the resolved transforms.
 * Nothing along that walk is cached. Each occurrence also owns five lists of child occurrences
 * (GDT, supplemental geometry, views, bodies, overlay text boxes), with add, lookup and
 * stale-removal methods. Subclasses supply the component children that follow these in
 * ChildOccurrences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An occurrence of a part or assembly: the component reached through a chain of instances.
    /// Its bread crumb is the root assembly id followed by (instance id, component id) for each
    /// level below the root.
    /// </summary>
    [Serializable]
    public abstract class CadDocComponentOccurrence : CadDocOccurrence, ICadComponentOccurrence
    {
        /// <summary>
        /// One list per kind of child occurrence. Adding does not check for duplicates, and only
        /// RemoveGdtOccurrence and RemoveStaleChildOccurrences remove entries.
        /// </summary>
        private readonly List<ICadGdtOccurrence> gdtNodes = new List<ICadGdtOccurrence>();
        private readonly List<ICadSupplementalGeometryOccurrence> supplementalGeometryNodes = new List<ICadSupplementalGeometryOccurrence>();
        private readonly List<ICadViewOccurrence> viewNodes = new List<ICadViewOccurrence>();
        private readonly List<ICadBodyOccurrence> bodyNodes = new List<ICadBodyOccurrence>();
        private readonly List<ICadOverlayTextBoxOccurrence> overlayTextBoxNodes = new List<ICadOverlayTextBoxOccurrence>();
        /// <summary>
        /// Set only through the Name setter; null means the name is borrowed.
        /// </summary>
        private string name;

        protected CadDocComponentOccurrence(ICadDocument ownerCadDoc, int id, ICadComponentOccurrence parent, ICadInstance instance, ICadDagComponent dagComponent)
            : base(ownerCadDoc, id, parent)
        {
            Instance = instance;
            DagComponent = dagComponent;
            // The instance's action id is used first, then the component's, and -1 when both are
            // missing.
            ActionId = instance?.ActionId ?? dagComponent?.ActionId ?? -1;
        }

        /// <summary>
        /// The name given to the occurrence, otherwise that of its instance or component.
        /// </summary>
        public override string Name
        {
            // Setting null brings back the instance name, or the component name when there is no
            // instance.
            get => name ?? Instance?.Name ?? DagComponent?.Name;
            set => name = value;
        }

        public override ICoreFingerprint Fingerprint
        {
            get
            {
                // An occurrence without a parent gets the root fingerprint; the others walk to the
                // top of the chain to build theirs.
                if (Parent == null)
                    return new RootOccurrenceFingerprint();
                ICadComponentOccurrence root = this;
                while (root.Parent != null)
                    root = root.Parent;
                return new OccurrenceFingerprint(this, root);
            }
        }

        public ICadInstance Instance { get; set; }

        public ICadDagComponent DagComponent { get; set; }

        public Matrix4x4 InstanceTransform => Instance?.Transform ?? new Matrix4x4();

        public bool IsSelfDeleted { get; internal set; }

        /// <summary>
        /// Deletion of any parent, or of the instance, makes this occurrence deleted; the check
        /// recurses up the chain on each read.
        /// </summary>
        public override bool IsDeleted => IsSelfDeleted || (Instance?.IsDeleted ?? false) || (Parent?.IsDeleted ?? false);

        /// <summary>
        /// True only for a collapsing assembly not already covered by another collapse assembly.
        /// </summary>
        public bool IsRootOfCollapseTree => DagComponent is ICadAssembly assembly && assembly.CollapseOnExport && !IsCoveredByCollapseAssembly;

        #region Bread crumbs

        public IList<int> BreadCrumb
        {
            get
            {
                // Example: root assembly 1, child through instance 10 of component 20, grandchild
                // through instance 11 of component 21. The grandchild yields [1, 10, 20, 11, 21].
                // Missing ids become -1.
                var crumb = Parent == null ? new List<int>() : new List<int>(Parent.BreadCrumb);
                if (Parent != null)
                    crumb.Add(Instance?.Id ?? -1);
                crumb.Add(DagComponent?.Id ?? -1);
                return crumb;
            }
        }

        public CadDocBreadCrumbPath BreadCrumbPath
        {
            get
            {
                var path = new CadDocBreadCrumbPath();
                path.AddPath(BreadCrumb);
                return path;
            }
        }

        public bool Matches(CadDocBreadCrumbPath path, ICadDagComponent occurrenceComponent, ICadInstance parentInstance)
        {
            // Instance and component must be the very same objects, not merely have equal ids.
            return BreadCrumbPath.Equals(path) && ReferenceEquals(DagComponent, occurrenceComponent) && ReferenceEquals(Instance, parentInstance);
        }

        /// <summary>
        /// The source CAD ids of the instances from the root down to this occurrence.
        /// </summary>
        public SourceCadIdTrail SourceCadIdTrail
        {
            get
            {
                var trail = new SourceCadIdTrail();
                // Instances without a SourceCadId are skipped, so the trail can be shorter than
                // the chain.
                foreach (var occurrence in GetAncestors().OfType<ICadComponentOccurrence>().Reverse().Concat(new[] { this }))
                {
                    if (occurrence.Instance?.SourceCadId != null)
                        trail.AddId(occurrence.Instance.SourceCadId.Value);
                }
                return trail;
            }
        }

        /// <summary>
        /// Counts whatever GetAncestors yields.
        /// </summary>
        public int GetDepth() => GetAncestors().Count();

        #endregion Bread crumbs

        #region Transforms

        public Matrix4x4 GetFullyResolvedTransform()
        {
            var local = InstanceTransform;
            // The root returns a new matrix holding its own transform; every other level combines
            // its local transform with the parent's resolved one.
            return Parent == null ? new Matrix4x4(local) : local.Multiply(Parent.GetFullyResolvedTransform());
        }

        /// <summary>
        /// Each level uses the placement the view gives its occurrence, applied after the
        /// instance transform.
        /// </summary>
        public Matrix4x4 GetFullyResolvedTransformForView(IEvaluatedNamedView evalView)
        {
            var local = InstanceTransform;
            // Without a view, or without a placement for this occurrence, the level uses its
            // instance transform alone.
            var placement = evalView?.GetPlacement(this)?.Placement;
            if (placement != null)
                local = local.Multiply(placement);
            return Parent == null ? new Matrix4x4(local) : local.Multiply(Parent.GetFullyResolvedTransformForView(evalView));
        }

        /// <summary>
        /// Looked up by fingerprint in the product's default view; null when there is no product,
        /// view or placement.
        /// </summary>
        private PlacementInfo PlacementInDefaultView => OwnerProduct?.GetDefaultView()?.GetPlacement(Fingerprint);

        public Matrix4x4 GetDisplacedCoordinateSystemInDefaultView()
        {
            var coordinateSystem = PlacementInDefaultView?.CoordinateSystem;
            // A default-constructed matrix is returned when the default view has no coordinate
            // system for this occurrence.
            return coordinateSystem == null ? new Matrix4x4() : new Matrix4x4(coordinateSystem);
        }

        public Matrix4x4 GetDisplacedPlacementInDefaultView()
        {
            var placement = PlacementInDefaultView?.Placement;
            // Same fallback to a default-constructed matrix when there is no placement.
            return placement == null ? new Matrix4x4() : new Matrix4x4(placement);
        }

        public Matrix4x4 GetDisplacedTransformInDefaultView()
        {
            // The instance transform combined with the default view's placement; only this level
            // is used, not the parents'.
            return InstanceTransform.Multiply(GetDisplacedPlacementInDefaultView());
        }

        /// <summary>
        /// Centre of the component's geometry box in world coordinates.
        /// </summary>
        public Vector3d GetCentroidInWcs()
        {
            // Uses the geometry-only box of the component.
            var box = DagComponent?.CalculateBoundingBox(true) ?? new BBox();
            if (box.IsEmpty())
                return GetFullyResolvedTransform().TransformPosition(new Vector3d());
            box.Transform(GetFullyResolvedTransform());
            return box.Center();
        }

        #endregion Transforms

        #region Child occurrences

        public void AddGdtOccurrence(ICadGdtOccurrence gdtOccurrence) => gdtNodes.Add(gdtOccurrence);

        public void RemoveGdtOccurrence(ICadGdtOccurrence gdtOccurrence) => gdtNodes.Remove(gdtOccurrence);

        public void AddSupplementalGeometryOccurrence(ICadSupplementalGeometryOccurrence supplementalOccurrence) => supplementalGeometryNodes.Add(supplementalOccurrence);

        public void AddViewOccurrence(ICadViewOccurrence viewOccurrence) => viewNodes.Add(viewOccurrence);

        public void AddBodyOccurrence(ICadBodyOccurrence bodyOccurrence) => bodyNodes.Add(bodyOccurrence);

        public void AddOverlayTextBoxOccurrence(ICadOverlayTextBoxOccurrence overlayTextBoxOccurrence) => overlayTextBoxNodes.Add(overlayTextBoxOccurrence);

        /// <summary>
        /// Order is GDT, overlay text boxes, supplemental geometry, views, then bodies; lookups by
        /// id return the first match in this order.
        /// </summary>
        public IEnumerable<ICadChildOccurrence> ChildNodes =>
            gdtNodes.Cast<ICadChildOccurrence>().Concat(overlayTextBoxNodes).Concat(supplementalGeometryNodes).Concat(viewNodes).Concat(bodyNodes);

        public IEnumerable<ICadGdtOccurrence> GdtNodes => gdtNodes;

        public IEnumerable<ICadOverlayTextBoxOccurrence> OverlayTextBoxNodes => overlayTextBoxNodes;

        public IEnumerable<ICadViewOccurrence> ViewNodes => viewNodes;

        public IEnumerable<ICadSupplementalGeometryOccurrence> SupplementalGeometryNodes => supplementalGeometryNodes;

        public IEnumerable<ICadBodyOccurrence> BodyNodes => bodyNodes;

        public int GdtNodesCount => gdtNodes.Count;

        public int SupplementalGeometryNodesCount => supplementalGeometryNodes.Count;

        public int BodyNodesCount => bodyNodes.Count;

        public int ViewNodesCount => viewNodes.Count;

        public ICadGdtOccurrence GetGdtOccurrenceById(int id) => gdtNodes.FirstOrDefault(o => o.Id == id);

        public ICadSupplementalGeometryOccurrence GetSupplementalGeometryOccurrenceById(int id) => supplementalGeometryNodes.FirstOrDefault(o => o.Id == id);

        public ICadBodyOccurrence GetBodyOccurrenceById(int id) => bodyNodes.FirstOrDefault(o => o.Id == id);

        public ICadViewOccurrence GetViewOccurrenceById(int viewOccurrenceId) => viewNodes.FirstOrDefault(o => o.Id == viewOccurrenceId);

        public ICadChildOccurrence GetChildOccurrenceById(int childOccurrenceId) => ChildNodes.FirstOrDefault(o => o.Id == childOccurrenceId);

        public ICadEntity FindGdtOccurrenceByFingerprint(GdtOccurrenceFingerprint gdtOccurrenceFingerprint) =>
            gdtNodes.FirstOrDefault(o => gdtOccurrenceFingerprint.Equals(o.Fingerprint));

        public ICadEntity FindOverlayTextBoxOccurrenceByFingerprint(OverlayTextBoxOccurrenceFingerprint overlayTextBoxOccurrenceFingerprint) =>
            overlayTextBoxNodes.FirstOrDefault(o => overlayTextBoxOccurrenceFingerprint.Equals(o.Fingerprint));

        public ICadEntity FindSupplementalGeometryOccurrenceByFingerprint(SupplementalGeometryOccurrenceFingerprint supplementalGeometryOccurrenceFingerprint) =>
            supplementalGeometryNodes.FirstOrDefault(o => supplementalGeometryOccurrenceFingerprint.Equals(o.Fingerprint));

        public ICadEntity FindViewOccurrenceByFingerprint(ViewOccurrenceFingerprint viewOccurrenceFingerprint) =>
            viewNodes.FirstOrDefault(o => viewOccurrenceFingerprint.Equals(o.Fingerprint));

        public ICadGdtOccurrence GetGdtOccurrenceByGdtId(int gdtId) => gdtNodes.FirstOrDefault(o => o.Gdt?.Id == gdtId);

        public ICadSupplementalGeometryOccurrence GetSupplementalGeometryOccurrenceBySupplementalId(int supId) =>
            supplementalGeometryNodes.FirstOrDefault(o => o.SupplementalGeometry?.Id == supId);

        public ICadBodyOccurrence GetBodyOccurrenceByBodyId(int bodyId) => bodyNodes.FirstOrDefault(o => o.Body?.Id == bodyId);

        public ICadOverlayTextBoxOccurrence GetOverlayTextBoxOccurrenceByOverlayTextBoxId(int gdtId) =>
            overlayTextBoxNodes.FirstOrDefault(o => o.OverlayTextBox?.Id == gdtId);

        public IEnumerable<ICadChildOccurrence> RemoveStaleChildOccurrences()
        {
            // Stale children are collected before the lists are pruned, so the caller receives
            // exactly those removed.
            var stale = ChildNodes.Where(o => o.IsStale).ToList();
            gdtNodes.RemoveAll(o => o.IsStale);
            supplementalGeometryNodes.RemoveAll(o => o.IsStale);
            viewNodes.RemoveAll(o => o.IsStale);
            bodyNodes.RemoveAll(o => o.IsStale);
            overlayTextBoxNodes.RemoveAll(o => o.IsStale);
            return stale;
        }

        #endregion Child occurrences

        /// <summary>
        /// Child occurrences first, then the component occurrences below this one.
        /// </summary>
        protected override IEnumerable<ICadOccurrence> ChildOccurrences => ChildNodes.Cast<ICadOccurrence>().Concat(ComponentChildren);

        /// <summary>
        /// The part or assembly occurrences directly below this one.
        /// </summary>
        protected virtual IEnumerable<ICadComponentOccurrence> ComponentChildren => Enumerable.Empty<ICadComponentOccurrence>();

        public IEnumerable<ICadComponentOccurrence> GetSubtreeComponentOccurrences()
        {
            // Materialised, so later changes to the tree do not alter the returned list.
            return GetSubtreeOccurrences().OfType<ICadComponentOccurrence>().ToList();
        }
    }
}
