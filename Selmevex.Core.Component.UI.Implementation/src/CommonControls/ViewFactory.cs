using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.UI.Implementation.CommonControls
{
    /// <summary>
    /// Makes named views of what the 3D view shows: the occurrences shown (taken from the tree,
    /// which follows the 3D view), the camera, the occurrences moved there, the clipping and the
    /// box around the selection.
    /// </summary>
    public class ViewFactory
    {
        public enum Error
        {
            None,
            CannotTargetEntitiesUnderCollapsedAssembly
        }

        /// <summary>
        /// A view shows a collapsed assembly whole or not at all: when only some of what it holds
        /// is shown, the current view can't be captured.
        /// </summary>
        public Error CheckIfCurrentViewCanBeCaptured(ICoreRenderer renderer, ITreeObjectProvider treeObjectProvider, ICadDocument document, ICadScriptDocument script)
        {
            try
            {
                CaptureShownEntities(new NamedView("", RenderMode.Shaded, 0, null, null), document, treeObjectProvider, false, script);
                return Error.None;
            }
            catch (CannotTargetEntitiesUnderCollapsedAssemblyException)
            {
                return Error.CannotTargetEntitiesUnderCollapsedAssembly;
            }
        }

        /// <summary>
        /// A new view of the current 3D view, with what the flags ask for besides the occurrences
        /// shown.
        /// </summary>
        /// <exception cref="CannotTargetEntitiesUnderCollapsedAssemblyException">The 3D view shows part of a collapsed assembly.</exception>
        public INamedView CreateNewView(string name, ICadDocument document, ICoreRenderer renderer, ITreeObjectProvider treeObjectProvider, bool captureSelectionBoundingBox,
                                        IBasicSelection selection, bool capturePlacements, bool captureClippingPlanes, bool includeHiddenEntities, bool captureCamera, ICadScriptDocument script)
        {
            var view = new NamedView(name, RenderMode.Shaded, 0, document, null);
            CaptureShownEntities(view, document, treeObjectProvider, includeHiddenEntities, script);
            if (captureCamera)
                view.CopySettingsFrom(renderer.CameraSettings);
            if (capturePlacements)
                CapturePlacements(view, document.GetProduct(), renderer);
            if (captureClippingPlanes)
                CaptureClipping(view, renderer);
            if (captureSelectionBoundingBox)
                CaptureSelectionBoundingBox(view, renderer, selection);
            return view;
        }

        /// <summary>
        /// A new view of all of the current 3D view, added to the recipe, which gives it to the
        /// product.
        /// </summary>
        public INamedView CreateNewViewAndAddToRecipe(string name, ICadScriptDocument script, ICadDocument document, ICoreRenderer renderer, ITreeObjectProvider treeObjectProvider,
                                                      ProgressTracker progressTracker, IBasicSelection selection)
        {
            var view = CreateNewView(name, document, renderer, treeObjectProvider, true, selection, true, true, false, true, script);
            script.AddView(view, document.GetProduct(), progressTracker);
            return view;
        }

        /// <summary>
        /// The view takes all of the current 3D view, keeping its name, queries and default.
        /// </summary>
        public void UpdateView(INamedView view, ICadDocument document, ICoreRenderer renderer, ITreeObjectProvider treeObjectProvider, IBasicSelection selection, ICadScriptDocument script)
        {
            CaptureShownEntities(view, document, treeObjectProvider, false, script);
            view.CopySettingsFrom(renderer.CameraSettings);
            CapturePlacements(view, document.GetProduct(), renderer);
            CaptureClipping(view, renderer);
            CaptureSelectionBoundingBox(view, renderer, selection);
        }

        /// <summary>
        /// The occurrences' placements and coordinate systems in the 3D view, in the animation
        /// fields too when they are for an animation.
        /// </summary>
        /// <exception cref="CannotTargetEntitiesUnderCollapsedAssemblyException">An occurrence inside a collapsed assembly is moved.</exception>
        public static List<KeyValuePair<ICadComponentOccurrence, PlacementInfo>> GetPlacementInfo(ICadProduct product, ICoreRenderer renderer, IEnumerable<ICadComponentOccurrence> occurrences, bool forAnimation)
        {
            var occurrenceList = occurrences.ToList();
            var ids = occurrenceList.Select(o => o.Id).ToList();
            var placements = renderer.GetPlacements(ids);
            var coordinateSystems = renderer.GetCoordinateSystems(ids);
            var result = new List<KeyValuePair<ICadComponentOccurrence, PlacementInfo>>();
            for (int i = 0; i < occurrenceList.Count; i++)
            {
                var placement = placements?[i] ?? new Matrix4x4();
                var coordinateSystem = coordinateSystems?[i] ?? new Matrix4x4();
                if (occurrenceList[i].IsCoveredByCollapseAssembly && !(placement.IsIdentity() && coordinateSystem.IsIdentity()))
                    throw new CannotTargetEntitiesUnderCollapsedAssemblyException(occurrenceList[i].Id);
                var info = forAnimation
                    ? new PlacementInfo(placement, coordinateSystem, new Matrix4x4(placement), new Matrix4x4(coordinateSystem))
                    : new PlacementInfo(placement, coordinateSystem, new Matrix4x4(), new Matrix4x4());
                result.Add(new KeyValuePair<ICadComponentOccurrence, PlacementInfo>(occurrenceList[i], info));
            }
            return result;
        }

        /// <summary>
        /// An occurrence is visible when all the part, GD&amp;T and supplemental geometry
        /// occurrences under it are shown, partly visible when some are. Entities of plug-in
        /// actions are always taken.
        /// </summary>
        private static void CaptureShownEntities(INamedView view, ICadDocument document, ITreeObjectProvider treeObjectProvider, bool includeHiddenEntities, ICadScriptDocument script)
        {
            SetShownEntities(view, document, treeObjectProvider.GetVisibleOrPartiallyVisiblePartOccurrenceIdsOrGdtOccurrenceIdsOrSupplementalGeometryOccurrenceIds(), includeHiddenEntities, script);
        }

        /// <summary>
        /// The view shows the part, GD&amp;T and supplemental geometry occurrences whose ids are
        /// given, each occurrence named by the fewest fingerprints.
        /// </summary>
        /// <exception cref="CannotTargetEntitiesUnderCollapsedAssemblyException">Only part of a collapsed assembly is shown.</exception>
        public static void SetShownEntities(INamedView view, ICadDocument document, IEnumerable<int> shownIds, bool includeHiddenEntities, ICadScriptDocument script)
        {
            var shown = new HashSet<int>(shownIds);
            var subtrees = new Dictionary<int, ICadOccurrence[]>();
            EHideFlag Visibility(ICadOccurrence occurrence)
            {
                var counted = occurrence.GetSubtreeOccurrences(subtrees)
                                        .Where(o => !o.IsDeleted && (o is ICadPartOccurrence || o is ICadGdtOccurrence || o is ICadSupplementalGeometryOccurrence))
                                        .ToList();
                int shownCount = counted.Count(o => shown.Contains(o.Id));
                if (shownCount == 0)
                    return EHideFlag.Hidden;
                return shownCount == counted.Count ? EHideFlag.Visible : EHideFlag.Partial;
            }

            var product = document.GetProduct();
            var plugInActionIds = new HashSet<int>(script?.PlugInActions.Select(a => a.ActionId) ?? Enumerable.Empty<int>());
            view.ClearEntitiesToShow();
            NamedView.AddVisibleEntities(view, document, Visibility, product.GetOccurrencesThatAreUnavailableDueToCollapse(), includeHiddenEntities, plugInActionIds);
        }

        /// <summary>
        /// Only the occurrences moved in the 3D view are kept with the view.
        /// </summary>
        private static void CapturePlacements(INamedView view, ICadProduct product, ICoreRenderer renderer)
        {
            view.ClearPlacedOccurrencesAndCoordinateSystems();
            foreach (var placement in GetPlacementInfo(product, renderer, product.OccurrencesNotDeleted, false))
            {
                if (!placement.Value.Placement.IsIdentity() || !placement.Value.CoordinateSystem.IsIdentity())
                    view.AddPlacement(placement.Key.Fingerprint, placement.Value);
            }
        }

        private static void CaptureClipping(INamedView view, ICoreRenderer renderer)
        {
            view.ClearClippingPlanes();
            foreach (var plane in renderer.Renderer?.GetClippingPlanes() ?? new List<Plane3d>())
                view.AddClippingPlane(plane);
            view.ClippingPlaneInfo = renderer.Renderer?.GetBoxClippingPlaneInfo();
        }

        private static void CaptureSelectionBoundingBox(INamedView view, ICoreRenderer renderer, IBasicSelection selection)
        {
            var ids = selection?.GetFilteredItems(EntityType.Occurrence).Select(i => i.EntityId).ToList() ?? new List<int>();
            view.CapturedSelectionBoundingBox = ids.Count > 0 ? renderer.GetBoundingBox(ids) ?? new BBox() : new BBox();
        }
    }
}
