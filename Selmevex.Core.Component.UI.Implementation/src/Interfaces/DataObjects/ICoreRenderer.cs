using System;
using System.Collections.Generic;
using System.ComponentModel;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// The 3D view as the Workstation's controllers use it: camera, visibility, placements and
    /// clipping, and the events that tell of changes made in the view.
    /// </summary>
    public interface ICoreRenderer : INotifyPropertyChanged
    {
        event EventHandler<EventArgs> AddedAnnotation;
        event EventHandler<EventArgs> AddedOverlayTextBox;
        event EventHandler<EntityVisibilityChangedEventArgs> EntityVisibilityChanged;
        event EventHandler<EventArgs> ViewColorDirty;
        event EventHandler<EventArgs> PlacementDirty;
        event EventHandler<EventArgs> BoxCrossSectionDirty;

        ICameraSettings CameraSettings { get; set; }

        /// <summary>
        /// True while a view is being applied; changes made meanwhile are not user edits.
        /// </summary>
        bool ChangingView { get; set; }

        void SetCameraSettings(ICameraSettings settings, bool force = false);
        /// <summary>
        /// The height of new annotations' text, in metres.
        /// </summary>
        float AnnotationTextHeight { get; set; }

        void ZoomToSelectionExtents();
        void ZoomToSceneExtents();
        void ShowOrHideObjects(List<int> entityIds, EHideShowMode visibilityMode, bool suppressAssemblyHighlight);
        void HideThenShowObjects(List<int> idsToHide, List<int> idsToShow, bool suppressAssemblyHighlight, EHideShowMode showMode);
        void RefreshSelectedViewOverrideColors();
        void SetPlacements(List<int> entityIds, List<Matrix4x4> matrices);
        void SetAnimationPlacements(List<int> entityIds, List<Matrix4x4> matrices);
        void SetCoordinateSystems(List<int> entityIds, List<Matrix4x4> matrices);
        void SetAnimationCoordinateSystems(List<int> entityIds, List<Matrix4x4> matrices);
        void SetClippingPlanes(List<Plane3d> clippingPlanes);

        /// <summary>
        /// The placements and coordinate systems the occurrences have in the view, in the order
        /// of the ids.
        /// </summary>
        List<Matrix4x4> GetPlacements(List<int> entityIds);
        List<Matrix4x4> GetCoordinateSystems(List<int> entityIds);
        BBox GetBoundingBox(List<int> occurrenceIds);

        /// <summary>
        /// The renderer behind the view, for its clipping.
        /// </summary>
        IRenderer Renderer { get; }
    }
}
