// Stand-in for the renderer component (Selmevex.Core.Component.Render.Implementation), which is
// not here: a plain renderer with no window and no scene graph. It remembers the document it was
// given, the browser it was made for and which objects are hidden, and picks by the occurrences'
// bounding boxes; every other call does nothing and answers with an empty or default value.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Utility = Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Creates the render target the SDK uses for geometry queries, and the one the 3D view
    /// draws in its browser.
    /// </summary>
    public class RenderTargetFactory
    {
        public IRenderer ExecuteTool()
        {
            return new PlainRenderer(null);
        }

        public IRenderer ExecuteTool(IBrowserRenderer browser)
        {
            return new PlainRenderer(browser);
        }
    }

    /// <summary>
    /// A renderer without a display, for geometry queries only.
    /// </summary>
    public class PlainRenderer : IRenderer
    {
        private readonly IBrowserRenderer browser;
        private ICadDocument document;
        private readonly HashSet<int> hiddenObjects = new HashSet<int>();

        public PlainRenderer(IBrowserRenderer browser)
        {
            this.browser = browser;
        }

        public object GetBrowser() { return browser; }
        public bool IsTestMode() { return default; }
        public void SetIsTestMode(bool isTestMode) { }
        public void InitBrowser() { }
        public void FocusRenderer() { browser?.FocusRenderer(); }
        /// <summary>Keeps the document whose occurrences can be picked.</summary>
        public void BuildScene(ICadDocument cadDocument)
        {
            document = cadDocument;
            hiddenObjects.Clear();
        }
        public void ModifyOccurrenceInScene(ICadDocument cadDocument, int? ownerId, int entityId) { }
        public void ModifyOccurrenceColorsInScene(ICadDocument cadDocument, int? ownerId, int entityId, bool facesChanged) { }
        public void ModifyTransformInScene(ICadDocument cadDocument, int? ownerId, int entityId) { }
        public void RefreshViewColorWithStrength(ICadDocument cadDocument, int occurrenceId, float strength) { }
        public void SetFlashing(List<int> entityIds, bool state) { }
        public Utility.Math.Vector3d GetCameraPosition() { return default; }
        public Utility.Math.Vector3d GetCameraUpVector() { return default; }
        public Utility.Math.Vector3d GetCameraViewDirection() { return default; }
        public float GetCameraWindowSize() { return default; }
        public float GetCameraFieldOfView() { return default; }
        public void SetCameraWithSettings(Utility.ICameraSettings settings) { }
        public void SetCameraDirect(Utility.ICameraSettings settings) { }
        public float GetCameraTargetDistance() { return default; }
        public List<Utility.Math.Plane3d> GetClippingPlanes() { return default; }
        public void SetClippingPlanes(List<Utility.Math.Plane3d> clippingPlanes) { }
        public Utility.BoxClippingPlaneInfo GetBoxClippingPlaneInfo() { return default; }
        public void SetBoxClippingPlaneInfo(Utility.BoxClippingPlaneInfo boxClippingPlaneInfo) { }
        public void ClearBoxClippingPlaneInfo() { }
        public void SetPlacementWidgetSize(int sizeInPercent) { }
        public void SetBackgroundGradientTopColor(Color color) { }
        public void SetBackgroundGradientBottomColor(Color color) { }
        public void SetCrossSectionCapColor(Color color) { }
        public void ClearScene() { }
        public void PrepareSceneGraphStateForImageCapture(bool restoreToDefaultColors, int width, int height, ERenderMode screenMode, System.Drawing.Color backgroundColor, System.Drawing.Color crossSectionCapColor, Utility.RenderMode overrideMode, bool pmiInFront, Selmevex.Core.Framework.Primitives.ReducedPointFont pointFont, bool removeUndesiredIllustrationLines) { }
        public void UpdateSceneGraphStateForImageCapture(bool restoreToDefaultColors, int width, int height, ERenderMode screenMode, System.Drawing.Color backgroundColor, System.Drawing.Color crossSectionCapColor, Utility.RenderMode overrideMode, bool pmiInFront, Selmevex.Core.Framework.Primitives.ReducedPointFont pointFont, bool removeUndesiredIllustrationLines) { }
        public void RestoreSceneGraphStateAfterImageCapture() { }
        public Selmevex.Core.Framework.Documents.ICadGdtOccurrence GetGdtOccurrenceById(int annotationId) { return default; }
        public Utility.Math.Vector3d GetAnnotation3DTextLocationLeaderLineAnchor(int annotationId) { return default; }
        public Utility.Math.Vector3d GetAnnotation3DTextBox0(int annotationId) { return default; }
        public Utility.Math.Vector3d GetAnnotation3DTextBox1(int annotationId) { return default; }
        public Utility.Math.Vector3d GetAnnotation3DTextBox2(int annotationId) { return default; }
        public Utility.Math.Vector3d GetAnnotation3DTextBox3(int annotationId) { return default; }
        public Selmevex.Core.Framework.Documents.ICadOverlayTextBoxOccurrence GetOverlayTextBoxOccurrenceById(int overlayTextBoxId) { return default; }
        public void SetAssociationColor(System.Drawing.Color color) { }
        public bool IsInScene(int occurrenceId) { return default; }
        public bool HasHighlightStyle(int occurrenceId, EHighlightStyle highlightStyle) { return default; }
        public bool HasXYClips(ref float xClip, ref float yClip) { return default; }
        public void SetRenderMode(Utility.RenderMode renderMode) { }
        public Utility.RenderMode GetRenderMode() { return default; }
        public void SetSelectionColor(Color color) { }
        public void SetQueryColor(Color color) { }
        public void SetCameraProjectionMode(Utility.EViewProjectionMode value) { }
        public Utility.EViewProjectionMode GetCameraProjectionMode() { return default; }
        public bool OccurrenceIsDeletedInSceneGraph(int occurrenceId) { return default; }
        public void IncludeBodyOccurrencesWithPartOccurrencesWhenApplyingShow( bool includeBodyOccurrencesWithPartOccurrences) { }
        public void ForceUpdateShowOnTop(int occurrenceId, bool showOnTop) { }
        public Selmevex.Core.Framework.Documents.Script.ICadScriptDocument Recipe() { return default; }
        public bool HasRootNode()
        {
            return document != null;
        }
        public void SyncRendererForTest() { }
        public void Resize(int inWidth, int inHeight) { }
        public void ViewFit() { }
        public void ViewFit(List<int> objectIds) { }
        public Utility.RenderSettings GetRenderSettings() { return default; }
        public void SetRenderSettings(Utility.RenderSettings inViewStyleMode) { }
        /// <summary>
        /// Finds the shown part occurrences whose world-space box lies within maxDistance of the
        /// point (a negative distance is no limit), with their distance from it.
        /// </summary>
        public void PickObjects(Vector3d pickOrigin, float maxDistance, Dictionary<int, float> entityIdToDistance)
        {
            if (document == null)
                return;
            foreach (ICadPartOccurrence occurrence in document.GetProduct().AllEntities.OfType<ICadPartOccurrence>())
            {
                if (hiddenObjects.Contains(occurrence.Id) || occurrence.ReferencedPart?.BBox == null || occurrence.ReferencedPart.BBox.IsEmpty())
                    continue;
                var box = new BBox(new Vector3d(occurrence.ReferencedPart.BBox.Min), new Vector3d(occurrence.ReferencedPart.BBox.Max));
                box.Transform(occurrence.GetFullyResolvedTransform());
                double dx = System.Math.Max(0, System.Math.Max(box.Min.X - pickOrigin.X, pickOrigin.X - box.Max.X));
                double dy = System.Math.Max(0, System.Math.Max(box.Min.Y - pickOrigin.Y, pickOrigin.Y - box.Max.Y));
                double dz = System.Math.Max(0, System.Math.Max(box.Min.Z - pickOrigin.Z, pickOrigin.Z - box.Max.Z));
                var distance = (float)System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (maxDistance < 0 || distance <= maxDistance)
                    entityIdToDistance[occurrence.Id] = distance;
            }
        }
        public int HighlightObject(int inObjectId, Utility.EHighlightMode inHighlightMode, EHighlightStyle inHighlightStyle, ICadProduct inProduct) { return default; }
        public int HighlightFace(int inObjectId, int inFacePid, Utility.EHighlightMode inHighlightMode, EHighlightStyle inHighlightStyle) { return default; }
        public int HighlightMultipleObjects(List<int> inObjectIds, Utility.EHighlightMode inHighlightMode, EHighlightStyle inHighlightStyle, ICadProduct inProduct) { return default; }
        public int HighlightMultipleFaces(List<int> inObjectAndFaceIds, Utility.EHighlightMode inHighlightMode, EHighlightStyle inHighlightStyle) { return default; }
        public void SetObjectVisibility(int inObjectId, Utility.EHideShowMode inShowMode, bool suppressAssemblyHighlight)
        {
            if (inShowMode == Utility.EHideShowMode.Hide)
                hiddenObjects.Add(inObjectId);
            else
                hiddenObjects.Remove(inObjectId);
        }
        public bool IsObjectHidden(int inObjectId) { return hiddenObjects.Contains(inObjectId); }
        public bool AllObjectsHaveVisibilityState(List<int> inObjectIds, bool visible) { return default; }
        public void CompassAxisLabel(List<Utility.Math.Vector3d> compassAxisLabelTriangleData, string compassAxisLabel, int axisId) { }
        public void Dirty() { }
        public void SetCameraToPlacementAxis(int axis, bool negate) { }
        public int SetDoubleClick(int x, int y, bool negate) { return default; }
        public Utility.Math.Vector3d GetAnnotationPlaneDirection() { return default; }
        public int GetAnnotationStartOccurrenceId() { return default; }
        public void ResetPlacementMultiple(bool resetCoordinateSystem, List<int> entityIds, bool firePlacementDirtyEvent) { }
        public void ResetPlacement(bool resetCoordinateSystem, int entityId, bool firePlacementDirtyEvent) { }
        public void ResetCrossSectionBoundingBox() { }
        public void SetCurrentlySelectedClippingPlaneAsPrimary() { }
        public void DisableClippingForSelectedOccurrences(int[] occurrences) { }
        public void EnableClippingForSelectedOccurrences(int[] occurrences) { }
        public void RealignCoordinateSystem() { }
        public void SetPlacements(List<int> entityId, List<Utility.Math.Matrix4x4> matrix) { }
        public void SetAnimationPlacements(List<int> entityId, List<Utility.Math.Matrix4x4> matrix) { }
        public void SetCoordinateSystems(List<int> entityId, List<Utility.Math.Matrix4x4> matrix) { }
        public void SetAnimationCoordinateSystems(List<int> entityId, List<Utility.Math.Matrix4x4> matrix) { }
        public List<Utility.Math.Matrix4x4> GetPlacements(List<int> entityIds) { return default; }
        public List<Utility.Math.Matrix4x4> GetAnimationPlacements(List<int> entityIds) { return default; }
        public List<Utility.Math.Matrix4x4> GetCoordinateSystems(List<int> entityIds) { return default; }
        public List<Utility.Math.Matrix4x4> GetAndResetAnimationCoordinateSystems(List<int> entityIds) { return default; }
        public void ShowCrossSectionTool() { }
        public void HideCrossSectionTool() { }
        public void SetClippingPlaneEnabled(int clippingPlaneIndex, bool enabled) { }
        public void SetBoxCrossSectionMargin(float margin) { }
        public bool ClippingPlaneIsEnabled(int clippingPlaneIndex) { return default; }
        public void EnablePlacementWidget(bool enablePlacementWidget) { }
        public event EventHandler<EventArgs> PlacementDirty;
        public event EventHandler<EventArgs> BoxCrossSectionDirty;
        public event EventHandler<EventArgs> SceneCleared;
        public event EventHandler<EventArgs> AddedAnnotation;
        public event EventHandler<EventArgs> AddedOverlayTextBox;
        public Utility.Math.BBox GetBBox(List<int> inOccurrenceIds) { return default; }
        public void GetVisibleOccurrenceIds(List<int> visibleOccurrenceIds) { }
        public bool CrossSectionPlaneIsSelected() { return default; }
        public float GetBoxCrossSectionMargin() { return default; }
        public System.Drawing.Bitmap CaptureImage() { return default; }
        public Utility.Math.Color4f GetColorOfFirstFaceOnPartOccurrence(int occurrenceId) { return default; }
        public void UpdateScene(int? ownerId, List<int> entityIds, ICadDocument document, EUpdateSceneMode updateSceneMode) { }
        public void SetDefaultCameraMode(ERenderManipulatorMode mode) { }
        public void FirePlacementDirty() { }
        public void RebuildGdt(Selmevex.Core.Framework.Documents.ICadGdtOccurrence gdtOccurrence, Annotation3dEditData annotation3dEditData) { }
        public void RebuildMultipleGdt(List<Tuple<Selmevex.Core.Framework.Documents.ICadGdtOccurrence, Annotation3dEditData>> gdts) { }
        public void RebuildSupplementalGeometry(ICadSupplementalGeometryOccurrence supplementalGeometryOccurrence) { }
        public void SuspendRedraw() { }
        public void ResumeRedraw() { }
        public void StartArrowCharmPlacement() { }
        public void StartOverlayTextBoxPlacement() { }
        public void SetRichTextStyleFont(string font) { }
        public void SetRichTextStyleFontSize(string size) { }
        public void SetRichTextStyleColor(string color) { }
        public void SetRichTextStyleBold(bool bold) { }
        public void SetRichTextStyleItalic(bool italic) { }
        public void SetRichTextStyleAlignment(string alignment) { }
        public void SetTextBoxStyleBoxType(string boxType) { }
        public void SetTextBoxStyleLeaderLineType(string leaderLineType) { }
        public void SetTextBoxStyleBorderWidth(string borderWidth) { }
        public void SetTextBoxStyleBorderColor(string borderColor) { }
        public void SetTextBoxStyleBackgroundColor(string backgroundColor) { }
        public void FireAddedOverlayTextBox() { }
        public void SetToCurrentPrimaryPlane(Selmevex.Core.Framework.Documents.IAnnotation3d annotation3D) { }
        public void SetToCurrentCameraPlane(Selmevex.Core.Framework.Documents.IAnnotation3d annotation3D) { }
        public Dictionary<int, EHideFlag> HideThenShowObjects(List<int> idsToHide, List<int> idsToShow, bool suppressAssemblyHighlight, Utility.EHideShowMode showMode)
        {
            SetObjectVisibility(idsToHide, Utility.EHideShowMode.Hide, suppressAssemblyHighlight);
            return SetObjectVisibility(idsToShow, showMode, suppressAssemblyHighlight);
        }
        /// <summary>
        /// Applies the mode to the hidden set (ShowOnly hides all other entities of the document
        /// first); every entity is applied directly, so there are no substitutes.
        /// </summary>
        public Dictionary<int, EHideFlag> SetObjectVisibility(List<int> entityIds, Utility.EHideShowMode visibilityMode, bool suppressAssemblyHighlight)
        {
            if (visibilityMode == Utility.EHideShowMode.ShowOnly && document != null)
                hiddenObjects.UnionWith(document.GetProduct().AllEntities.Select(entity => entity.Id));
            foreach (int id in entityIds)
                SetObjectVisibility(id, visibilityMode == Utility.EHideShowMode.ItemsToHide ? Utility.EHideShowMode.Hide : visibilityMode, suppressAssemblyHighlight);
            return new Dictionary<int, EHideFlag>();
        }
        public void SetForceRenderDetails(bool forceRenderDetails) { }
        public void SetCameraWithView(INamedView namedView, bool fixedCameraSettings) { }
        public void SGMouseButtonDownPan(int x, int y) { }
        public void SGMouseButtonDownRotate(int x, int y) { }
        public void SGMouseButtonDownZoom(int x, int y) { }
        public void SGMouseButtonDownMarquee(int x, int y) { }
        public void SGMouseMove(int x, int y) { }
        public void SGMouseButtonUp(int x, int y) { }
        public void ModifyViewColorsInSceneForMultipleEntities(ICadDocument document, List<int> entityIds, float strength) { }
    }
}
