/*
 * Stores a saved view as data keyed by fingerprints: camera, clipping, section caps, annotations,
 * the show list, placements, colour overrides, flashing and opacity queries. Mutating methods bump
 * UpdateCount, and those that change the show list also bump VisibilityUpdateCount, so callers can
 * detect changes by comparing counters. When resolved entities are needed, the view is evaluated
 * into an EvaluatedNamedView against a document. The regeneration methods go the other way and
 * rebuild the show list from an evaluation. Fingerprint rewrites all go through one helper that
 * touches every fingerprint-keyed collection, and copies duplicate the state, ids included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A saved view: camera, the occurrences it shows, placements, colour overrides, flashing,
    /// clipping and queries. Entities are kept by fingerprint and resolved against the product
    /// when the view is evaluated (EvaluatedNamedView).
    /// </summary>
    [Serializable]
    public class NamedView : CadDocEntity, INamedView
    {
        /// <summary>
        /// Private camera object. The ICameraSettings members at the end forward to it, and copies
        /// copy its settings rather than share it.
        /// </summary>
        private readonly CameraSettings camera = new CameraSettings();
        private readonly List<ICadAnnotation> annotations = new List<ICadAnnotation>();
        private readonly List<Plane3d> clippingPlanes = new List<Plane3d>();
        private readonly List<ICoreFingerprint> entitiesToShow = new List<ICoreFingerprint>();
        private readonly Dictionary<ICoreFingerprint, PlacementInfo> placements = new Dictionary<ICoreFingerprint, PlacementInfo>();
        private readonly Dictionary<ICoreFingerprint, Color4f> colorOverrides = new Dictionary<ICoreFingerprint, Color4f>();
        private readonly HashSet<ICoreFingerprint> flashing = new HashSet<ICoreFingerprint>();
        private readonly List<ICadSupplementalGeometry> sectionCapGeometry = new List<ICadSupplementalGeometry>();
        private readonly List<ViewQueryInfo> queries = new List<ViewQueryInfo>();

        /// <param name="name">Name of the view; also its published name.</param>
        /// <param name="renderMode">How the view is drawn.</param>
        /// <param name="creatingActionId">The action that creates the view.</param>
        /// <param name="document">The document the view belongs to; its id comes from there.</param>
        /// <param name="ownerComponent">The component the view lives in, or null for a user view.</param>
        public NamedView(string name, RenderMode renderMode, int creatingActionId, ICadDocument document, ICadDagComponent ownerComponent)
            : base(document, document?.AllocateNewId() ?? 0)
        {
            // Without a document the base gets id 0. DeepCopy passes null for this reason, so no
            // new id is allocated, and then sets the owner and id itself.
            Name = name;
            // This also sets the backing field, so PublishedName stays at the initial name through
            // later renames unless it is set back to null.
            PublishedName = name;
            RenderMode = renderMode;
            ActionId = creatingActionId;
            OwnerComponent = ownerComponent;
        }

        public override EntityType TypeOfEntity => EntityType.View;

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.ViewType;

        /// <summary>
        /// Built anew from Name and the owner component's fingerprint on every read, so renaming
        /// the view or moving it to another component changes its fingerprint.
        /// </summary>
        public override ICoreFingerprint Fingerprint => new ViewFingerprint(Name, OwnerComponent?.Fingerprint);

        #region View properties

        private string publishedName;

        /// <summary>
        /// The name the view is published under; the view's name while none is set.
        /// </summary>
        public string PublishedName { get => publishedName ?? Name; set => publishedName = value; }

        /// <summary>
        /// This is the identity that Equals(INamedView) compares. Each constructed view gets a
        /// fresh one, which is replaced only by GenerateNewId or overwritten in a copy.
        /// </summary>
        public ViewId ViewId { get; private set; } = ViewId.CreateNewId();

        public bool IsDeleted { get; set; }

        public bool IsDefault { get; set; }

        public RenderMode RenderMode { get; set; }

        public bool IsLegacyHideView { get; set; }

        public ICadDagComponent OwnerComponent { get; internal set; }

        public ICoreFingerprint PromotedFromFingerprint { get; private set; }

        public void ReplacePromotedFromFingerprint(ICoreFingerprint newFingerprint)
        {
            PromotedFromFingerprint = newFingerprint;
            Changed();
        }

        public string NonUniqueName { get; set; }

        public bool NameWasFixed { get; set; }

        /// <summary>
        /// Counts only show-list changes. UpdateCount counts every change made through the methods,
        /// because VisibilityChanged also calls Changed. Plain property setters such as IsDefault,
        /// or the camera members, change neither counter.
        /// </summary>
        public int VisibilityUpdateCount { get; private set; }

        public int UpdateCount { get; private set; }

        public BBox CapturedSelectionBoundingBox { get; set; } = new BBox();

        private void Changed()
        {
            UpdateCount++;
        }

        private void VisibilityChanged()
        {
            VisibilityUpdateCount++;
            Changed();
        }

        public void GenerateNewId()
        {
            ViewId = ViewId.CreateNewId();
        }

        #endregion View properties

        #region Annotations, clipping, section caps

        public int AnnotationCount => annotations.Count;

        public IEnumerable<ICadAnnotation> Annotations => annotations;

        public void ClearAnnotations()
        {
            annotations.Clear();
            Changed();
        }

        public int ClippingPlaneCount => clippingPlanes.Count;

        public IEnumerable<Plane3d> ClippingPlanes => clippingPlanes;

        public void AddClippingPlane(Plane3d plane)
        {
            clippingPlanes.Add(plane);
            Changed();
        }

        public void ClearClippingPlanes()
        {
            clippingPlanes.Clear();
            Changed();
        }

        public BoxClippingPlaneInfo ClippingPlaneInfo { get; set; }

        public void AddSectionCapGeometry(ICadSupplementalGeometry capGeometry)
        {
            sectionCapGeometry.Add(capGeometry);
            Changed();
        }

        public void ClearSectionCapGeometry()
        {
            sectionCapGeometry.Clear();
            Changed();
        }

        public IEnumerable<ICadSupplementalGeometry> SectionCapGeometry => sectionCapGeometry;

        #endregion Annotations, clipping, section caps

        #region Entities to show

        public bool IsEntityInHideShowCollection(ICoreFingerprint occurrenceFingerprint) => entitiesToShow.Contains(occurrenceFingerprint);

        public int EntitiesToShowCount => entitiesToShow.Count;

        public IEnumerable<ICoreFingerprint> EntitiesToShow => entitiesToShow;

        public void AddEntityToShow(ICoreFingerprint fingerprint)
        {
            // A fingerprint already in the list is ignored and no counter moves.
            if (entitiesToShow.Contains(fingerprint))
                return;
            entitiesToShow.Add(fingerprint);
            VisibilityChanged();
        }

        public bool RemoveEntityToShow(ICoreFingerprint fingerprint)
        {
            bool removed = entitiesToShow.Remove(fingerprint);
            if (removed)
                VisibilityChanged();
            return removed;
        }

        public void ClearEntitiesToShow()
        {
            // Counts a visibility change even when the list was already empty.
            entitiesToShow.Clear();
            VisibilityChanged();
        }

        /// <summary>
        /// Removes the shown annotation occurrences the qualifier accepts. Entries that are
        /// annotation occurrence fingerprints but resolve to nothing are offered as null.
        /// </summary>
        public bool RemoveAnnotations(Func<ICadGdtOccurrence, bool> qualifierFunc, IHideableEntityProvider fingerprintResolver)
        {
            // Matches are gathered first and removed afterwards, because the list cannot change
            // while it is being enumerated.
            var toRemove = new List<ICoreFingerprint>();
            foreach (var fingerprint in entitiesToShow)
            {
                var entity = fingerprintResolver?.FindHideableEntityByFingerprint(fingerprint);
                // Without a resolver, or when an annotation fingerprint resolves to nothing, the
                // qualifier receives null and must accept it. Entries that are neither annotation
                // entities nor annotation fingerprints are never offered.
                if ((entity is ICadGdtOccurrence || fingerprint is GdtOccurrenceFingerprint) && qualifierFunc(entity as ICadGdtOccurrence))
                    toRemove.Add(fingerprint);
            }
            foreach (var fingerprint in toRemove)
                entitiesToShow.Remove(fingerprint);
            if (toRemove.Count > 0)
                VisibilityChanged();
            return toRemove.Count > 0;
        }

        /// <summary>
        /// Adds to the view what the visibility function shows: a visible occurrence is added as
        /// a whole (its subtree comes with it), a partly visible one is looked into. Entities made
        /// by the given actions are added whatever their visibility. Targeting an occurrence that
        /// a collapsed assembly hides throws.
        /// </summary>
        public static void AddVisibleEntities(INamedView view, ICadDocument document, Func<ICadOccurrence, EHideFlag> visibility,
                                              HashSet<int> occurrencesThatAreUnavailableDueToCollapse, bool includeHiddenEntities,
                                              HashSet<int> configuratorScriptRequiringIdsToAlwaysAlsoInclude)
        {
            // Works only through INamedView, so duplicate fingerprints are filtered by the view's
            // own AddEntityToShow.
            var root = document.GetProduct().RootOccurrence;
            if (root == null)
                return;

            var pending = new Stack<ICadOccurrence>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var occurrence = pending.Pop();
                if (occurrence.IsDeleted)
                    continue;

                var flag = visibility(occurrence);
                bool alwaysInclude = configuratorScriptRequiringIdsToAlwaysAlsoInclude != null && configuratorScriptRequiringIdsToAlwaysAlsoInclude.Contains(occurrence.ActionId);
                // The collapse check runs before inclusion and exempts only hidden occurrences. A
                // visible or partly visible occurrence in the unavailable set therefore throws,
                // even when it is also in the always-include set.
                if (flag != EHideFlag.Hidden && occurrencesThatAreUnavailableDueToCollapse != null && occurrencesThatAreUnavailableDueToCollapse.Contains(occurrence.Id))
                    throw new CannotTargetEntitiesUnderCollapsedAssemblyException(occurrence.Id);

                // An added occurrence is not descended into, and a hidden one that is not included
                // is skipped with its whole subtree. For example, with a partly visible root whose
                // children are a visible A and a hidden B, the root is opened, A is added and B is
                // skipped.
                if (flag == EHideFlag.Visible || alwaysInclude || (includeHiddenEntities && flag == EHideFlag.Hidden))
                {
                    view.AddEntityToShow(occurrence.Fingerprint);
                    continue;
                }

                if (flag == EHideFlag.Partial)
                {
                    // Children are pushed in reverse so they are popped, and added, in their
                    // original order.
                    foreach (var child in occurrence.GetChildren().OfType<ICadOccurrence>().Reverse())
                        pending.Push(child);
                }
            }
        }

        #endregion Entities to show

        #region Placement, colour, flashing

        public IEnumerable<KeyValuePair<ICoreFingerprint, PlacementInfo>> Placement => placements;

        public void AddPlacement(ICoreFingerprint fingerprint, PlacementInfo placementInfo)
        {
            // Overwrites any earlier placement for the same fingerprint.
            placements[fingerprint] = placementInfo;
            Changed();
        }

        public PlacementInfo GetPlacement(ICoreFingerprint fingerprint) =>
            fingerprint != null && placements.TryGetValue(fingerprint, out var placement) ? placement : null;

        public int PlacementCount => placements.Count;

        public void ClearPlacedOccurrencesAndCoordinateSystems()
        {
            placements.Clear();
            Changed();
        }

        public bool RemovePlacedOccurrenceAndCoordinateSystem(ICoreFingerprint fingerPrint)
        {
            bool removed = placements.Remove(fingerPrint);
            if (removed)
                Changed();
            return removed;
        }

        public void ReplacePlacementFingerprint(ICoreFingerprint originalFingerprint, ICoreFingerprint newFingerprint)
        {
            // Does nothing when the original fingerprint has no placement. A placement already
            // stored under the new fingerprint is replaced.
            if (placements.TryGetValue(originalFingerprint, out var placement))
            {
                placements.Remove(originalFingerprint);
                placements[newFingerprint] = placement;
                Changed();
            }
        }

        public IEnumerable<KeyValuePair<ICoreFingerprint, Color4f>> ColorOverride => colorOverrides;

        public void AddColorOverride(ICoreFingerprint fingerprint, Color4f color)
        {
            colorOverrides[fingerprint] = color;
            Changed();
        }

        public Color4f GetColorOverride(ICoreFingerprint fingerprint) =>
            fingerprint != null && colorOverrides.TryGetValue(fingerprint, out var color) ? color : null;

        public int ColorOverrideCount => colorOverrides.Count;

        public void ClearColorOverrides()
        {
            colorOverrides.Clear();
            Changed();
        }

        public bool RemoveColorOverride(ICoreFingerprint fingerPrint)
        {
            bool removed = colorOverrides.Remove(fingerPrint);
            if (removed)
                Changed();
            return removed;
        }

        public void ReplaceColorOverrideFingerprint(ICoreFingerprint originalFingerprint, ICoreFingerprint newFingerprint)
        {
            if (colorOverrides.TryGetValue(originalFingerprint, out var color))
            {
                colorOverrides.Remove(originalFingerprint);
                colorOverrides[newFingerprint] = color;
                Changed();
            }
        }

        public IEnumerable<ICoreFingerprint> Flashing => flashing;

        public void ClearFlashingStates()
        {
            flashing.Clear();
            Changed();
        }

        public void SetFlashing(ICoreFingerprint fingerprint, bool state)
        {
            // Adds or removes according to state, and bumps UpdateCount only when membership
            // actually changed.
            if (state ? flashing.Add(fingerprint) : flashing.Remove(fingerprint))
                Changed();
        }

        #endregion Placement, colour, flashing

        #region Queries

        public void AddQuery(ViewQueryInfo queryInfo)
        {
            queries.Add(queryInfo);
            Changed();
        }

        public void RemoveQuery(int queryActionId)
        {
            // Removes every query with that action id. When none matched, the counter is left
            // alone.
            if (queries.RemoveAll(q => q.QueryActionId == queryActionId) > 0)
                Changed();
        }

        /// <summary>
        /// Exposes the list itself, so edits made through it bypass the counters.
        /// </summary>
        public IList<ViewQueryInfo> Queries => queries;

        public void ClearQueries()
        {
            queries.Clear();
            Changed();
        }

        #endregion Queries

        #region Calculated data

        /// <summary>
        /// Yields null when there is no owner document or it has no product. AllEntities then falls
        /// back to the raw show list, and the counts fall back to zero. The null map makes the
        /// evaluation use an empty subtree map.
        /// </summary>
        private IEvaluatedNamedView Evaluate() => OwnerCadDoc?.GetProduct() == null ? null : new EvaluatedNamedView(this, OwnerCadDoc, null);

        /// <summary>
        /// Fingerprints of the entities the view shows in its document.
        /// </summary>
        public IEnumerable<ICoreFingerprint> AllEntities =>
            Evaluate()?.GetAllVisibleOccurrences().Select(e => e.Fingerprint).ToList() ?? entitiesToShow.ToList();

        /// <summary>
        /// Each read builds a fresh evaluation against the current product, so the counts follow
        /// the document at the cost of a full resolution per call.
        /// </summary>
        public int PartBodyCount => Evaluate()?.GetAllVisibleOccurrences().Count(e => e is ICadPartOccurrence) ?? 0;

        public int GdtCount => Evaluate()?.GetAllVisibleOccurrences().Count(e => e is ICadGdtOccurrence) ?? 0;

        public int SupplementalGeometryCount => Evaluate()?.GetAllVisibleOccurrences().Count(e => e is ICadSupplementalGeometryOccurrence) ?? 0;

        #endregion Calculated data

        #region Changes after regeneration

        /// <summary>
        /// The show list becomes the smallest set of occurrences with the same visibility: an
        /// occurrence whose whole subtree is visible stands for it (assemblies that contain nothing
        /// to see count as visible). Every visible occurrence is recorded under the view's name.
        /// Entries made by the ignored actions are kept as they are.
        /// </summary>
        public void OptimizeAndTrackVisibleOccurrences(ICadDocument cadDocument, Dictionary<ICadComponentOccurrence, ICadComponentOccurrence> assemblyOccurrencesWithNoGeometry,
                                                       MapMap<ICadOccurrence, string, bool> occurrenceToViewNamesMap, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap,
                                                       HashSet<int> actionIdsToIgnore)
        {
            var product = cadDocument.GetProduct();
            var evaluated = new EvaluatedNamedView(this, cadDocument, occurrenceIdToSubTreeMap);
            var visible = new HashSet<ICadEntity>(evaluated.GetAllVisibleOccurrences());

            // The recording uses an evaluation of the show list as it is before the rewrite below.
            foreach (var occurrence in visible.OfType<ICadOccurrence>())
                occurrenceToViewNamesMap[occurrence, Name] = true;

            // Entries whose entity was made by an ignored action survive unchanged. Unresolvable
            // fingerprints are not kept, because IsMadeByIgnoredAction is false for null.
            var kept = entitiesToShow.Where(fp => IsMadeByIgnoredAction(product.FindHideableEntityByFingerprint(fp), actionIdsToIgnore)).ToList();
            var optimized = new List<ICoreFingerprint>();
            var root = product.RootOccurrence;
            if (root != null)
            {
                var pending = new Stack<ICadOccurrence>();
                pending.Push(root);
                while (pending.Count > 0)
                {
                    var occurrence = pending.Pop();
                    // An occurrence made by an ignored action is skipped along with its subtree,
                    // so the kept entries are the only record of that part of the tree.
                    if (IsMadeByIgnoredAction(occurrence, actionIdsToIgnore))
                        continue;
                    // For example, assembly A with visible parts P1 and P2 yields only A. If P2 is
                    // hidden, A is opened and P1 is added on its own. A wholly visible occurrence
                    // that is not itself in the visible set adds nothing and is not opened.
                    if (IsWhollyVisible(occurrence, visible, assemblyOccurrencesWithNoGeometry, occurrenceIdToSubTreeMap))
                    {
                        if (visible.Contains(occurrence))
                            optimized.Add(occurrence.Fingerprint);
                        continue;
                    }
                    foreach (var child in occurrence.GetChildren().OfType<ICadOccurrence>())
                        pending.Push(child);
                }
            }

            // Kept entries come first, and optimized ones follow, skipping any already kept.
            entitiesToShow.Clear();
            entitiesToShow.AddRange(kept);
            foreach (var fingerprint in optimized.Where(fp => !entitiesToShow.Contains(fp)))
                entitiesToShow.Add(fingerprint);
            VisibilityChanged();
        }

        private static bool IsMadeByIgnoredAction(ICadEntity entity, HashSet<int> actionIdsToIgnore)
        {
            // False for a null entity and for a null ignore set.
            return entity != null && actionIdsToIgnore != null && actionIdsToIgnore.Contains(entity.ActionId);
        }

        private static bool IsWhollyVisible(ICadOccurrence occurrence, HashSet<ICadEntity> visible,
                                            Dictionary<ICadComponentOccurrence, ICadComponentOccurrence> assemblyOccurrencesWithNoGeometry,
                                            Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            // Deleted occurrences, and component occurrences listed as having no geometry, do not
            // stop an occurrence from counting as wholly visible.
            return occurrence.GetSubtreeOccurrences(occurrenceIdToSubTreeMap)
                             .All(o => o.IsDeleted || visible.Contains(o) ||
                                       (o is ICadComponentOccurrence c && assemblyOccurrencesWithNoGeometry != null && assemblyOccurrencesWithNoGeometry.ContainsKey(c)));
        }

        /// <summary>
        /// The show list becomes the optimized visible occurrences of the evaluated view, leaving
        /// out those made by the ignored actions and, with the collapse rule, those hidden inside
        /// collapsed assemblies.
        /// </summary>
        public void UpdateViewShowList(ICadDocument document, IEvaluatedNamedView evaluatedView, bool checkCollapseRule, HashSet<int> actionIdsToIgnore)
        {
            // Only entries whose value is true are used. With EvaluatedNamedView, these are the
            // visible occurrences and the partly visible collapsed assemblies; plain partly
            // visible ones are skipped. Duplicate fingerprints are added once.
            entitiesToShow.Clear();
            foreach (var entry in evaluatedView.GetOptimizedVisibleOccurrences().Where(e => e.Value))
            {
                if (IsMadeByIgnoredAction(entry.Key, actionIdsToIgnore))
                    continue;
                if (checkCollapseRule && entry.Key is ICadOccurrence occurrence && occurrence.IsCoveredByCollapseAssembly)
                    continue;
                if (!entitiesToShow.Contains(entry.Key.Fingerprint))
                    entitiesToShow.Add(entry.Key.Fingerprint);
            }
            VisibilityChanged();
        }

        public void CameraFitToBbox(BBox bbox)
        {
            // Does the same fit as ViewFitCameraPositionAndTargetDistance, but also bumps
            // UpdateCount.
            camera.ViewFitCameraPositionAndTargetDistance(bbox);
            Changed();
        }

        /// <summary>
        /// Moves the camera and the clipping planes, and the coordinate systems of the placements.
        /// </summary>
        public void TransformView(Matrix4x4 transform)
        {
            camera.Transform(transform);
            for (int i = 0; i < clippingPlanes.Count; i++)
            {
                var plane = clippingPlanes[i];
                // Points move as positions and normals as directions. The normal is renormalized
                // because the transform may scale it.
                clippingPlanes[i] = new Plane3d(transform.TransformPosition(plane.PointOnPlane), transform.TransformNormal(plane.NormalVector).Normalize());
            }
            // Placements without a coordinate system are left alone. The others have their
            // PlacementInfo objects changed in place.
            foreach (var placement in placements.Values.Where(p => p?.CoordinateSystem != null))
                placement.CoordinateSystem = placement.CoordinateSystem.Multiply(transform);
            Changed();
        }

        public INamedView TransformWithRespectToOwnerOccurrence(ICadComponentOccurrence ownerOccurrence, ICadProduct product)
        {
            // Transforms a copy rather than this view, and the copy keeps this view's ViewId.
            var copy = (NamedView)DeepCopy(OwnerCadDoc);
            copy.TransformView(ownerOccurrence.GetFullyResolvedTransform());
            return copy;
        }

        private void ReplaceFingerprints(Func<ICoreFingerprint, ICoreFingerprint> replace)
        {
            // The dictionaries are walked over snapshots because they are rewritten inside the
            // loops. When two fingerprints map to the same new one, the dictionaries and the
            // flashing set keep a single entry (the later value wins), while the show list keeps
            // both.
            for (int i = 0; i < entitiesToShow.Count; i++)
                entitiesToShow[i] = replace(entitiesToShow[i]);
            foreach (var entry in placements.ToList())
            {
                placements.Remove(entry.Key);
                placements[replace(entry.Key)] = entry.Value;
            }
            foreach (var entry in colorOverrides.ToList())
            {
                colorOverrides.Remove(entry.Key);
                colorOverrides[replace(entry.Key)] = entry.Value;
            }
            var flashingCopy = flashing.ToList();
            flashing.Clear();
            foreach (var fingerprint in flashingCopy)
                flashing.Add(replace(fingerprint));
            if (PromotedFromFingerprint != null)
                PromotedFromFingerprint = replace(PromotedFromFingerprint);
            Changed();
        }

        public void FixFingerprintEntityIds(ICadProduct product)
        {
            // Fingerprints that are not CoreFingerprint, or for which the fix yields null, stay as
            // they are.
            ReplaceFingerprints(fp => (fp as CoreFingerprint)?.FixFingerprintEntityIds(product) ?? fp);
        }

        public void AddMissingFingerprintInformation(ICadProduct product)
        {
            ReplaceFingerprints(fp => (fp as CoreFingerprint)?.AddMissingFingerprintInformation(product) ?? fp);
        }

        public void ReplaceCollapsedFingerprint(ICoreFingerprint searchFp, ICoreFingerprint replaceFp)
        {
            // Every collection is searched, PromotedFromFingerprint included, and each equal entry
            // becomes replaceFp.
            ReplaceFingerprints(fp => Equals(fp, searchFp) ? replaceFp : fp);
        }

        /// <summary>
        /// Brings the fingerprints up to the product's current ids.
        /// </summary>
        public void Refresh(ICadProduct product, ICommandArgs args, ref ICommandOutputArgs outputArgs, bool isUpdateRecipe)
        {
            FixFingerprintEntityIds(product);
        }

        /// <summary>
        /// Same name, render mode, clipping, shown entities, colour overrides and flashing.
        /// </summary>
        public bool EqualsIgnoreCameraAndPlacement(INamedView otherView, ICadProduct product)
        {
            if (otherView == null)
                return false;
            // The show list and flashing are compared as sets, so order and duplicates do not
            // matter. Clipping planes must match in order. Colour overrides need the same count
            // and equal colours per key. IsLegacyHideView must match as well.
            return Name == otherView.Name
                   && RenderMode == otherView.RenderMode
                   && IsLegacyHideView == otherView.IsLegacyHideView
                   && clippingPlanes.SequenceEqual(otherView.ClippingPlanes)
                   && new HashSet<ICoreFingerprint>(entitiesToShow).SetEquals(otherView.EntitiesToShow)
                   && new HashSet<ICoreFingerprint>(flashing).SetEquals(otherView.Flashing)
                   && colorOverrides.Count == otherView.ColorOverrideCount
                   && colorOverrides.All(c => Equals(otherView.GetColorOverride(c.Key), c.Value));
        }

        #endregion Changes after regeneration

        #region Copy

        /// <summary>
        /// The copy keeps the ViewId and entity id; call GenerateNewId when it is to be a second
        /// view.
        /// </summary>
        public INamedView DeepCopy(ICadDocument newOwnerDocument) => DeepCopy(newOwnerDocument, OwnerComponent);

        public INamedView DeepCopyAndPreserveId(ICadDocument newOwnerDocument) => DeepCopy(newOwnerDocument, OwnerComponent);

        public INamedView DeepCopy(ICadDagComponent newOwnerComponent) => DeepCopy(OwnerCadDoc, newOwnerComponent);

        public INamedView DeepCopy(ICadDocument newOwnerDocument, ICadDagComponent newOwnerComponent)
        {
            // A null document keeps the constructor from allocating a new id. The owner is then
            // set without an update and the original id is kept.
            var copy = new NamedView(Name, RenderMode, ActionId, null, newOwnerComponent);
            copy.SetOwnerCadDocNoUpdate(newOwnerDocument);
            copy.KeepId(Id);
            copy.ViewId = ViewId;
            copy.publishedName = publishedName;
            copy.IsDeleted = IsDeleted;
            copy.IsDefault = IsDefault;
            copy.IsLegacyHideView = IsLegacyHideView;
            copy.NonUniqueName = NonUniqueName;
            copy.NameWasFixed = NameWasFixed;
            copy.PromotedFromFingerprint = PromotedFromFingerprint;
            copy.camera.CopySettingsFrom(camera);
            // A new box filled from the original, so the two views do not share it.
            copy.CapturedSelectionBoundingBox = new BBox();
            copy.CapturedSelectionBoundingBox.Set(CapturedSelectionBoundingBox);
            // Annotations, clipping planes, placements and queries are rebuilt, while fingerprints
            // and section cap geometry are the same objects as in the original.
            copy.annotations.AddRange(annotations.Select(a => a.DeepCopy()));
            copy.clippingPlanes.AddRange(clippingPlanes.Select(p => new Plane3d(p)));
            copy.ClippingPlaneInfo = ClippingPlaneInfo;
            copy.entitiesToShow.AddRange(entitiesToShow);
            foreach (var placement in placements)
                copy.placements[placement.Key] = placement.Value?.DeepCopy();
            foreach (var color in colorOverrides)
                copy.colorOverrides[color.Key] = color.Value;
            foreach (var fingerprint in flashing)
                copy.flashing.Add(fingerprint);
            copy.sectionCapGeometry.AddRange(sectionCapGeometry);
            copy.queries.AddRange(queries.Select(q => new ViewQueryInfo(q.QueryActionId, q.OpacityPercent)));
            // Imported attributes are carried over together with their action ids.
            foreach (var attributeId in GetImportedAttributeIds())
                copy.AddImportedAttributeValue(attributeId.Name, GetImportedAttributeValue(attributeId), GetImportedAttributeActionId(attributeId));
            return copy;
        }

        #endregion Copy

        #region Equality

        /// <summary>
        /// Views are the same view when they have the same ViewId.
        /// </summary>
        public bool Equals(INamedView other) => other != null && other.ViewId == ViewId;

        /// <summary>
        /// Compares only the camera. Equals(INamedView) compares only the ViewId, so a copy equals
        /// its original there until GenerateNewId is called.
        /// </summary>
        public bool Equals(ICameraSettings other) => camera.Equals(other);

        #endregion Equality

        #region ICameraSettings

        /// <summary>
        /// These camera members forward to the private camera and, unlike CameraFitToBbox and
        /// TransformView, do not bump UpdateCount.
        /// </summary>
        public EViewProjectionMode Projection { get => camera.Projection; set => camera.Projection = value; }

        public Vector3d Position { get => camera.Position; set => camera.Position = value; }

        public Vector3d UpVector { get => camera.UpVector; set => camera.UpVector = value; }

        public Vector3d ViewDirection { get => camera.ViewDirection; set => camera.ViewDirection = value; }

        public float TargetDistance { get => camera.TargetDistance; set => camera.TargetDistance = value; }

        public float ClipX { get => camera.ClipX; set => camera.ClipX = value; }

        public float ClipY { get => camera.ClipY; set => camera.ClipY = value; }

        public float WindowSize { get => camera.WindowSize; set => camera.WindowSize = value; }

        public float FieldOfView { get => camera.FieldOfView; set => camera.FieldOfView = value; }

        public void CopySettingsFrom(ICameraSettings settings) => camera.CopySettingsFrom(settings);

        public bool EqualsExact(ICameraSettings other) => camera.EqualsExact(other);

        public bool EqualsApparent(ICameraSettings other) => camera.EqualsApparent(other);

        public void AdjustCameraToAvoidClipping(BBox box) => camera.AdjustCameraToAvoidClipping(box);

        public void ViewFitCameraPositionAndTargetDistance(BBox box) => camera.ViewFitCameraPositionAndTargetDistance(box);

        public Vector3d GetLookAtPoint() => camera.GetLookAtPoint();

        /// <summary>
        /// Moves only the camera, whereas TransformView also moves clipping planes and placement
        /// coordinate systems.
        /// </summary>
        public void Transform(Matrix4x4 transform) => camera.Transform(transform);

        #endregion ICameraSettings
    }
}
