using System;
using System.Drawing;
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Toolkits;

namespace Selmevex.Core.Framework
{
    /// <summary>
    /// Contract for the 3D viewer that shows a CAD document's scene, and handles highlighting,
    /// visibility, clipping, placement, camera and image capture.
    /// </summary>
    public interface IRenderer
    {
        #region Init / Get Methods

        /// <summary>
        /// Returns the underlying browser object untyped, so callers must cast it to the type the
        /// implementation uses.
        /// </summary>
        object GetBrowser();

        /// <summary>
        /// Test mode pairs with SyncRendererForTest, which brings the scene up to date with the
        /// toolkit's asynchronous work before a test checks it.
        /// </summary>
        bool IsTestMode();
        void SetIsTestMode(bool isTestMode);

        /// <summary> Method to initialize the 3D renderer </summary>
        void InitBrowser();

        /// <summary> Sets the focus on the renderer window of the 3D app </summary>
        void FocusRenderer();
        #endregion

        #region CAD Document methods

        /// <summary> Method to build the scene in the 3D renderer </summary>
        /// <param name="cadDocument"></param>
        void BuildScene(ICadDocument cadDocument);

        /// <summary> Method to modify an occurrence in the 3D renderer scene </summary>
        /// <param name="cadDocument"></param>
        /// <param name="ownerId"></param>
        /// <param name="entityId"></param>
        void ModifyOccurrenceInScene(ICadDocument cadDocument, int? ownerId, int entityId);

        /// <summary> Method to modify the color of an occurrence in the 3D renderer scene </summary>
        /// <param name="cadDocument"></param>
        /// <param name="ownerId"></param>
        /// <param name="entityId"></param>
        /// <param name="facesChanged"></param>
        void ModifyOccurrenceColorsInScene(ICadDocument cadDocument, int? ownerId, int entityId, bool facesChanged);

        /// <summary> Method to modify the transform of an occurrence in the 3D renderer scene </summary>
        /// <param name="cadDocument"></param>
        /// <param name="ownerId"></param>
        /// <param name="entityId"></param>
        void ModifyTransformInScene(ICadDocument cadDocument, int? ownerId, int entityId);

        /// <summary>
        /// Refresh the color of an occurrence in the 3D renderer's 3D view, to reflect the current color of that
        /// occurrence as defined by a display configuration, within the 2D tree.
        /// </summary>
        /// <param name="cadDocument"></param>
        /// <param name="occurrenceId"></param>
        /// <param name="strength"></param>
        void RefreshViewColorWithStrength(ICadDocument cadDocument, int occurrenceId, float strength);

        /// <summary> Method to turn flashing on or off for entities </summary>
        /// <param name="entityIds"></param>
        /// <param name="state"></param>
        void SetFlashing(List<int> entityIds, bool state);

        #endregion

        #region Document Properties Methods

        /// <summary> Method to get the camera's position </summary>
        Utility.Math.Vector3d GetCameraPosition();

        /// <summary> Method to get the camera's up vector </summary>
        Utility.Math.Vector3d GetCameraUpVector();

        /// <summary> Method to get the camera view direction </summary>
        Utility.Math.Vector3d GetCameraViewDirection();

        /// <summary> Method to get the camera's size of the window being viewed </summary>
        float GetCameraWindowSize();

        /// <summary> Method to get the camera's field of view in degrees </summary>
        float GetCameraFieldOfView();
        
        /// <summary> Method to set the camera's view based on the settings </summary>
        /// <param name="settings"></param>
        void SetCameraWithSettings(Utility.ICameraSettings settings);

        /// <summary> Method to set the camera's view (no animation) based on the camera settings. DOES NOT refit or scale camera. </summary>
        /// <param name="settings"></param>
        void SetCameraDirect(Utility.ICameraSettings settings);

        /// <summary> Method to get the distance from the camera to the target </summary>
        float GetCameraTargetDistance();

        /// <summary>
        /// The list returned here is the same element type SetClippingPlanes accepts, so a get
        /// followed by a set restores the planes.
        /// </summary>
        List<Utility.Math.Plane3d> GetClippingPlanes();

        void SetClippingPlanes(List<Utility.Math.Plane3d> clippingPlanes);

        /// <summary>
        /// Box clipping is kept apart from the plane list; ClearBoxClippingPlaneInfo removes it
        /// without passing an empty value.
        /// </summary>
        Utility.BoxClippingPlaneInfo GetBoxClippingPlaneInfo();

        void SetBoxClippingPlaneInfo(Utility.BoxClippingPlaneInfo boxClippingPlaneInfo);

        void ClearBoxClippingPlaneInfo();

        /// <summary>
        /// The size is a percentage, as the parameter name says.
        /// </summary>
        void SetPlacementWidgetSize(int sizeInPercent);

        /// <summary>
        /// The top and bottom colors are set separately, so one can change while the other stays as
        /// it was.
        /// </summary>
        void SetBackgroundGradientTopColor(Color color);

        void SetBackgroundGradientBottomColor(Color color);

        void SetCrossSectionCapColor(Color color);

        /// <summary> Method to clear the scene in the 3D renderer </summary>
        void ClearScene();
        #endregion

        #region Image Capture Methods

        /// <summary>
        /// Sets the SceneGraph's state for image capture; RestoreSceneGraphStateAfterImageCapture() resets it
        /// </summary>
        void PrepareSceneGraphStateForImageCapture(bool restoreToDefaultColors,
            int width,
            int height,
            ERenderMode screenMode,
            System.Drawing.Color backgroundColor,
            System.Drawing.Color crossSectionCapColor,
            Utility.RenderMode overrideMode,
            bool pmiInFront,
            Primitives.ReducedPointFont pointFont,
            bool removeUndesiredIllustrationLines);

        /// <summary>
        /// Change the style of rendering after the image capture begins, for setting view in 3D display through state lists
        /// </summary>
        void UpdateSceneGraphStateForImageCapture(bool restoreToDefaultColors,
            int width,
            int height,
            ERenderMode screenMode,
            System.Drawing.Color backgroundColor,
            System.Drawing.Color crossSectionCapColor,
            Utility.RenderMode overrideMode,
            bool pmiInFront,
            Primitives.ReducedPointFont pointFont,
            bool removeUndesiredIllustrationLines);

        /// <summary>
        /// Must follow PrepareSceneGraphStateForImageCapture, because the prepare call changes
        /// scene state that only this call resets.
        /// </summary>
        void RestoreSceneGraphStateAfterImageCapture();
        #endregion

        #region Annotation, Overlay TextBox Methods

        /// <summary>
        /// Annotation lookups take the annotation id, which is not the same thing as an occurrence
        /// id.
        /// </summary>
        Documents.ICadGdtOccurrence GetGdtOccurrenceById(int annotationId);

        /// <summary>
        /// The four TextBox getters return one corner each of the annotation text box, numbered 0
        /// to 3.
        /// </summary>
        Utility.Math.Vector3d GetAnnotation3DTextLocationLeaderLineAnchor(int annotationId);

        Utility.Math.Vector3d GetAnnotation3DTextBox0(int annotationId);

        Utility.Math.Vector3d GetAnnotation3DTextBox1(int annotationId);

        Utility.Math.Vector3d GetAnnotation3DTextBox2(int annotationId);

        Utility.Math.Vector3d GetAnnotation3DTextBox3(int annotationId);

        Documents.ICadOverlayTextBoxOccurrence GetOverlayTextBoxOccurrenceById(int overlayTextBoxId);

        void SetAssociationColor(System.Drawing.Color color);
        #endregion

        /// <summary> Method to check of an occurrence is currently in the 3D renderers scene </summary>
        /// <param name="occurrenceId"></param>
        bool IsInScene(int occurrenceId);

        /// <summary> Method to check if an occurrence has the given highlight style </summary>
        /// <param name="occurrenceId"></param>
        /// <param name="highlightStyle"></param>
        bool HasHighlightStyle(int occurrenceId, EHighlightStyle highlightStyle);

        /// <summary>
        /// Returns whether X and Y clips are present; the values passed in are overwritten only
        /// when it returns true.
        /// </summary>
        bool HasXYClips(ref float xClip, ref float yClip);

        void SetRenderMode(Utility.RenderMode renderMode);
        Utility.RenderMode GetRenderMode();

        void SetSelectionColor(Color color);
        void SetQueryColor(Color color);

        /// <summary>
        /// The projection mode is read and written as a pair, so an implementation should return
        /// the value that was last set.
        /// </summary>
        void SetCameraProjectionMode(Utility.EViewProjectionMode value);
        Utility.EViewProjectionMode GetCameraProjectionMode();

        /// <summary>
        /// Tells whether an occurrence was deleted from the scene graph, which is separate from
        /// whether it is hidden.
        /// </summary>
        bool OccurrenceIsDeletedInSceneGraph(int occurrenceId);

        /// <summary>
        /// Controls whether a show applied to a part occurrence also shows its body occurrences.
        /// </summary>
        void IncludeBodyOccurrencesWithPartOccurrencesWhenApplyingShow(
            bool includeBodyOccurrencesWithPartOccurrences);

        /// <summary>
        /// Forces the show-on-top state to update for one occurrence.
        /// </summary>
        void ForceUpdateShowOnTop(int occurrenceId, bool showOnTop);

        /// <summary>
        /// Returns the recipe (script document) linked to this renderer.
        /// </summary>
        Documents.Script.ICadScriptDocument Recipe();

        /// <summary>
        /// Lets callers check for a root node before working on the scene, since an empty scene has
        /// none.
        /// </summary>
        bool HasRootNode();

        /// <summary>
        /// Updates the current scene from the current renderer to remain in sync with Rendertoolkit's asynchronous methods
        /// </summary>
        void SyncRendererForTest();

        /// <summary> Method to resize the 3D renderer view port </summary>
        /// <param name="inWidth"></param>
        /// <param name="inHeight"></param>
        void Resize(int inWidth, int inHeight);

        /// <summary> Method to view fit the 3D view </summary>
        void ViewFit();

        /// <summary>
        /// Method to view fit the specified entity ids
        /// </summary>
        /// <param name="objectIds"> list of entity ids to perform view fit on </param>
        void ViewFit(List<int> objectIds);
        /// <summary>
        /// Get and set use the same settings type, so a value read here can be put back later to
        /// restore the style.
        /// </summary>
        Utility.RenderSettings GetRenderSettings();
        void SetRenderSettings(Utility.RenderSettings inViewStyleMode);

        #region Object Highlight Methods

        /// <summary> Method to pick an object in the 3D renderer with given ray with for a given maximum distance </summary>
        /// <param name="pickOrigin">Orogin of pick ray</param>
        /// <param name="maxDistance"> Maximum distance allowed for pick</param>
        /// <param name="entityIdToDistance">Dictionary that stores entity id to distance of pick result respectively.</param>
        void PickObjects(Utility.Math.Vector3d pickOrigin, float maxDistance, Dictionary<int, float> entityIdToDistance);

        /// <summary>
        /// Highlights a part or assembly occurrence in the 3D renderer, given the occurrence id
        /// Calls this version to guarantee an appropriate Color4f argument will be found
        /// </summary>
        /// <param name="inObjectId">Identifier for the occurrence which will be highlighted or removed</param>
        /// <param name="inHighlightMode">Either highlight the occurrence or remove the highlight</param>
        /// <param name="inHighlightStyle">Animation or non-animation variant</param>
        /// <param name="inProduct"> product to use when trying to find the color4f </param>
        int HighlightObject(int inObjectId, Utility.EHighlightMode inHighlightMode, EHighlightStyle inHighlightStyle, ICadProduct inProduct);

        /// <summary> Method to highlight a face </summary>
        /// <param name="inObjectId"></param>
        /// <param name="inFacePid"></param>
        /// <param name="inHighlightMode"></param>
        /// <param name="inHighlightStyle"></param>
        int HighlightFace(int inObjectId, int inFacePid, Utility.EHighlightMode inHighlightMode, EHighlightStyle inHighlightStyle);

        /// <summary>
        /// Highlights or removes highlight from more than one object in the 3D renderer, given their entity ids
        /// </summary>
        /// <param name="inObjectIds">Identifiers for occurrences which will be highlighted (or un-highlighted)</param>
        /// <param name="inHighlightMode">Either highlight the occurrence or remove the highlight</param>
        /// <param name="inHighlightStyle">Animation or non-animation variant</param>
        /// <param name="inProduct"> product to use when trying to find the color4f </param>
        int HighlightMultipleObjects(List<int> inObjectIds, Utility.EHighlightMode inHighlightMode, EHighlightStyle inHighlightStyle, ICadProduct inProduct);

        /// <summary> Method to highlight multiple object faces</summary>
        /// <param name="inObjectAndFaceIds">List of object and face pairs to highlight</param>
        /// <param name="inHighlightMode">Highlight mode, highlight, reset, disable or enable</param>
        /// <param name="inHighlightStyle"> Highlight color defined in highlight style</param>
        int HighlightMultipleFaces(List<int> inObjectAndFaceIds, Utility.EHighlightMode inHighlightMode, EHighlightStyle inHighlightStyle);
        #endregion

        #region Object Visibility Methods

        /// <summary> Method to set object visibility by entity id's </summary>
        /// <param name="inObjectId"></param>
        /// <param name="inShowMode"></param>
        /// <param name="suppressAssemblyHighlight"></param>
        void SetObjectVisibility(int inObjectId, Utility.EHideShowMode inShowMode, bool suppressAssemblyHighlight);

        /// <summary> Method to determine if an object is hidden or shown </summary>
        /// <param name="inObjectId"></param>
        bool IsObjectHidden(int inObjectId);

        /// <summary>
        /// Given a list of occurrence ids (inObjectIds), determines if all of the occurrence ids in the list,
        /// if they exist in the scene graph, have the passed-in visibilty status based on the bool 'visible'
        /// </summary>
        /// <param name="inObjectIds">Occurrence ids to check the visibility of</param>
        /// <param name="visible">The visibility state ('visible = true' or 'hidden = false') to check these occurrences against</param>
        /// <returns></returns>
        bool AllObjectsHaveVisibilityState(List<int> inObjectIds, bool visible);
        #endregion

        #region Camera/Compass Methods

        /// <summary> Method to place an axis label on the 3D renderer compass </summary>
        /// <param name="compassAxisLabelTriangleData"></param>
        /// <param name="compassAxisLabel"></param>
        /// <param name="axisId"></param>
        void CompassAxisLabel(List<Utility.Math.Vector3d> compassAxisLabelTriangleData, string compassAxisLabel, int axisId);

        /// <summary> Method to mark the current state of the 3D renderer as dirty/changed </summary>
        void Dirty();

        /// <summary> Method to align the 3D renderers camera with any of the 3 main axis, aligned with the coordinate system </summary>
        /// <param name="axis"></param>
        /// <param name="negate"></param>
        void SetCameraToPlacementAxis(int axis, bool negate);

        #endregion

        #region Annotation Methods

        /// <summary> Method to setup the 3D renderer to recognize and pick annotations </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="negate"></param>
        int SetDoubleClick(int x, int y, bool negate);

        /// <summary> Method to set the 3D renderers placement widget to the annotation plane direction </summary>
        Utility.Math.Vector3d GetAnnotationPlaneDirection();

        /// <summary> Method to get the entity id of the first anchor occurrence that the User has chosen</summary>
        int GetAnnotationStartOccurrenceId();
        #endregion

        #region Placement Methods

        /// <summary> Method to reset the placement coordinate system by multiple entity ids </summary>
        /// <param name="resetCoordinateSystem"></param>
        /// <param name="entityIds"></param>
        /// <param name="firePlacementDirtyEvent"></param>
        void ResetPlacementMultiple(bool resetCoordinateSystem, List<int> entityIds, bool firePlacementDirtyEvent);

        /// <summary> Method to reset the placement coordinate system for a single entity </summary>
        /// <param name="resetCoordinateSystem"></param>
        /// <param name="entityId"></param>
        /// <param name="firePlacementDirtyEvent"></param>
        void ResetPlacement(bool resetCoordinateSystem, int entityId, bool firePlacementDirtyEvent);
        /// <summary>
        /// These calls act on the cross-section and clipping state of the current selection.
        /// </summary>
        void ResetCrossSectionBoundingBox();
        void SetCurrentlySelectedClippingPlaneAsPrimary();
        /// <summary>
        /// Clipping is switched off or on per occurrence id; the other occurrences keep their
        /// current clipping.
        /// </summary>
        void DisableClippingForSelectedOccurrences(int[] occurrences);
        void EnableClippingForSelectedOccurrences(int[] occurrences);
        void RealignCoordinateSystem();

        /// <summary> Method to set the placements for multiple entity ids </summary>
        /// <param name="entityId"></param>
        /// <param name="matrix"></param>
        void SetPlacements(List<int> entityId, List<Utility.Math.Matrix4x4> matrix);

        /// <summary> Method to set the placements for animation purposes for multiple entity ids </summary>
        /// <param name="entityId"></param>
        /// <param name="matrix"></param>
        void SetAnimationPlacements(List<int> entityId, List<Utility.Math.Matrix4x4> matrix);

        /// <summary> Method to set the coordinate systems for multiple entity ids </summary>
        /// <param name="entityId"></param>
        /// <param name="matrix"></param>
        void SetCoordinateSystems(List<int> entityId, List<Utility.Math.Matrix4x4> matrix);

        /// <summary> Method to set the animation coordinate systems for multiple entity ids </summary>
        /// <param name="entityId"></param>
        /// <param name="matrix"></param>
        void SetAnimationCoordinateSystems(List<int> entityId, List<Utility.Math.Matrix4x4> matrix);

        /// <summary> Method to get the placement matrix for multiple entity ids </summary>
        /// <param name="entityIds"></param>
        List<Utility.Math.Matrix4x4> GetPlacements(List<int> entityIds);

        /// <summary> Method to get the animation placement matrix for multiple entity ids </summary>
        /// <param name="entityIds"></param>
        List<Utility.Math.Matrix4x4> GetAnimationPlacements(List<int> entityIds);

        /// <summary> Method to get the coordinate systems for multiple entity ids </summary>
        /// <param name="entityIds"></param>
        List<Utility.Math.Matrix4x4> GetCoordinateSystems(List<int> entityIds);

        /// <summary> Method to get the coordinate systems for multiple entity ids and reset the animation coordinate systems for those entities </summary>
        /// <param name="entityIds"></param>
        List<Utility.Math.Matrix4x4> GetAndResetAnimationCoordinateSystems(List<int> entityIds);

        #endregion

        #region Cross section Methods

        /// <summary> Method to show the cross section tool in the 3D renderer </summary>
        void ShowCrossSectionTool();

        /// <summary> Method to hide the cross section tool in the 3D renderer </summary>
        void HideCrossSectionTool();

        /// <summary>
        /// clippingPlaneIndex refers to a position among the clipping planes;
        /// ClippingPlaneIsEnabled reads the same flag back.
        /// </summary>
        void SetClippingPlaneEnabled(int clippingPlaneIndex, bool enabled);

        void SetBoxCrossSectionMargin(float margin);

        bool ClippingPlaneIsEnabled(int clippingPlaneIndex);

        #endregion

        #region Placement Methods

        /// <summary> Method to show or hide the placement widget in the 3D renderer </summary>
        /// <param name="enablePlacementWidget"></param>
        void EnablePlacementWidget(bool enablePlacementWidget);

        /// <summary>
        /// Events the renderer raises. PlacementDirty can also be raised on demand through
        /// FirePlacementDirty, and AddedOverlayTextBox through FireAddedOverlayTextBox.
        /// </summary>
        event EventHandler<EventArgs> PlacementDirty;
        event EventHandler<EventArgs> BoxCrossSectionDirty;
        event EventHandler<EventArgs> SceneCleared;
        event EventHandler<EventArgs> AddedAnnotation;
        event EventHandler<EventArgs> AddedOverlayTextBox;

        #endregion

        #region GetBBox Methods

        /// <summary> Method to obtain the bounding box of an occurrence </summary>
        /// <param name="inOccurrenceIds"></param> 
        Utility.Math.BBox GetBBox(List<int> inOccurrenceIds);
        #endregion

        #region Visible Occurrence Methods

        /// <summary> Returned visible occurrence ids </summary>
        /// <param name="visibleOccurrenceIds"></param>
        void GetVisibleOccurrenceIds(List<int> visibleOccurrenceIds);
        #endregion

        #region Image Capture Methods

        /// <summary> Method to check if the current scene contains a cross section </summary>
        bool CrossSectionPlaneIsSelected();

        /// <summary> Method to get the margin for the cross section Box in the 3D renderer </summary>
        float GetBoxCrossSectionMargin();

        /// <summary> Method to capture the current 3D scene in an image for exports </summary>
        System.Drawing.Bitmap CaptureImage();
        #endregion

        /// <summary> Method to get the Color4f of the first face of a part occurrence </summary>
        /// <param name="occurrenceId"></param>
        Utility.Math.Color4f GetColorOfFirstFaceOnPartOccurrence(int occurrenceId);
        
        #region Scene graph Methods

        /// <summary> Method to update the 3D renderers scene with modified values </summary>
        /// <param name="ownerId"></param>
        /// <param name="entityIds"></param>
        /// <param name="document"></param>
        /// <param name="updateSceneMode"></param>
        void UpdateScene(int? ownerId, List<int> entityIds, ICadDocument document, EUpdateSceneMode updateSceneMode);

        /// <summary> Method to set the camera's default mode </summary>
        /// <param name="mode"></param>
        void SetDefaultCameraMode(ERenderManipulatorMode mode);
        void FirePlacementDirty();
        #endregion

        #region Annotation, Overlay TextBox methods

        /// <summary>
        /// Rebuilds one GD&amp;T occurrence in the scene from its edit data; RebuildMultipleGdt
        /// takes occurrence and edit-data pairs so a batch is done in one call.
        /// </summary>
        void RebuildGdt(Documents.ICadGdtOccurrence gdtOccurrence,
            Annotation3dEditData annotation3dEditData);

        void RebuildMultipleGdt(List<Tuple<Documents.ICadGdtOccurrence, Annotation3dEditData>> gdts);

        /// <summary>
        /// Rebuilds the scene geometry for one supplemental geometry occurrence.
        /// </summary>
        void RebuildSupplementalGeometry(ICadSupplementalGeometryOccurrence supplementalGeometryOccurrence);

        #endregion

        #region Placement Control Methods

        /// <summary> Method to suspend the 3D placement widget from redrawing </summary>
        void SuspendRedraw();

        /// <summary> Method to resume the 3D placement widgets redrawing </summary>
        void ResumeRedraw();

        #endregion

        #region Arrow Charm Methods

        /// <summary>
        /// Starts interactive placement of an arrow in the view.
        /// </summary>
        void StartArrowCharmPlacement();
        #endregion

        #region Overlay TextBox Methods

        /// <summary>
        /// Starts interactive placement of an overlay text box. The style setters below take string
        /// values, except bold and italic, and FireAddedOverlayTextBox raises AddedOverlayTextBox.
        /// </summary>
        void StartOverlayTextBoxPlacement();

        void SetRichTextStyleFont(string font);
        void SetRichTextStyleFontSize(string size);
        void SetRichTextStyleColor(string color);
        void SetRichTextStyleBold(bool bold);
        void SetRichTextStyleItalic(bool italic);
        void SetRichTextStyleAlignment(string alignment);
        void SetTextBoxStyleBoxType(string boxType);
        void SetTextBoxStyleLeaderLineType(string leaderLineType);
        void SetTextBoxStyleBorderWidth(string borderWidth);
        void SetTextBoxStyleBorderColor(string borderColor);
        void SetTextBoxStyleBackgroundColor(string backgroundColor);
        void FireAddedOverlayTextBox();
        #endregion

        /// <summary> Method to add annotations</summary>
        void SetToCurrentPrimaryPlane(Documents.IAnnotation3d annotation3D);

        /// <summary> Method to create an annotation in the current camera plane</summary>
        void SetToCurrentCameraPlane(Documents.IAnnotation3d annotation3D);

        /// <summary>
        /// Hide then show. Necessary for correct highlight behavior. Returns a Dictionary of EntityId -> hide flag
        /// </summary>
        /// <param name="idsToHide"></param>
        /// <param name="idsToShow"></param>
        /// <param name="suppressAssemblyHighlight"></param>
        /// <param name="showMode"></param>
        Dictionary<int, EHideFlag> HideThenShowObjects(List<int> idsToHide, List<int> idsToShow,
            bool suppressAssemblyHighlight, Utility.EHideShowMode showMode);

        /// <summary>
        /// A batch form of the single-id SetObjectVisibility; it returns the hide flag for each
        /// entity id.
        /// </summary>
        Dictionary<int, EHideFlag> SetObjectVisibility(List<int> entityIds, Utility.EHideShowMode visibilityMode,
            bool suppressAssemblyHighlight);

        /// <summary> Method to force render details to make RestoreToDefaultColor() work </summary>
        void SetForceRenderDetails(bool forceRenderDetails);

        /// <summary>
        /// Sets the camera from a named view.
        /// </summary>
        void SetCameraWithView(INamedView namedView, bool fixedCameraSettings);

        /// <summary> Methods to acknowledge mouse events </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        void SGMouseButtonDownPan(int x, int y);
        /// <summary>
        /// Each button-down call starts its own drag mode (pan, rotate, zoom or marquee);
        /// SGMouseMove continues the drag and SGMouseButtonUp ends it.
        /// </summary>
        void SGMouseButtonDownRotate(int x, int y);
        void SGMouseButtonDownZoom(int x, int y);
        void SGMouseButtonDownMarquee(int x, int y);
        void SGMouseMove(int x, int y);
        void SGMouseButtonUp(int x, int y);

        /// <summary>
        /// Applies one color strength to several entities at once, in the same way
        /// RefreshViewColorWithStrength does for a single occurrence.
        /// </summary>
        void ModifyViewColorsInSceneForMultipleEntities(ICadDocument document, List<int> entityIds, float strength);
    }

    /// <summary> Enum to define types of picking for selection </summary>
    public enum PickType
    {
        /// <summary>
        /// Tells which kind of scene object a pick hit; None means nothing was hit.
        /// </summary>
        None,
        Occurrence,
        Gdt,
        SupplementalGeometry,
        CrossSectionClippingPlane,
        OverlayTextBox,
    }
}
