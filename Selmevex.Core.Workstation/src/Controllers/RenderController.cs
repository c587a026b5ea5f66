using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The controller of the 3D view (MvcView). When the user changes the camera, the placements
    /// or what is shown in the 3D view, the 3D view becomes what was chosen last
    /// ("ViewSelection": Viewport), so the view or frame chosen before counts as changed; this
    /// is held while a controller shows a view or frame itself (DisableViewSelectionUpdate).
    /// It gives the main window the render style commands, and is the target the animation
    /// engine plays the document's evaluated sequences on.
    /// </summary>
    public class RenderController : IAnimationTarget
    {
        private readonly ICadBaseController appController;
        private readonly MainWindowViewModel viewModel;
        private int viewSelectionUpdatesHeld;

        public RenderController(ICoreRenderer mvcView, ICadBaseController appController, MainWindowViewModel viewModel = null,
            ITreeObjectProvider treeObjectProvider = null, IBasicSelection selection = null)
        {
            MvcView = mvcView;
            this.appController = appController;
            this.viewModel = viewModel;
            mvcView.PropertyChanged += MvcView_PropertyChanged;
            mvcView.PlacementDirty += (sender, e) => ViewChangedByUser();
            mvcView.EntityVisibilityChanged += (sender, e) =>
            {
                if (!e.ChangingView)
                    ViewChangedByUser();
            };
            if (viewModel != null)
                viewModel.RenderModeSolidCommand = new DumbCommand(() => SetRenderMode(RenderMode.Solid));
        }

        public ICoreRenderer MvcView { get; }

        public void DisableViewSelectionUpdate() => viewSelectionUpdatesHeld++;

        public void EnableViewSelectionUpdate() => viewSelectionUpdatesHeld--;

        /// <summary>
        /// The 3D view is drawn again with what changed in the document.
        /// </summary>
        public void Update() => MvcView.Renderer?.Dirty();

        private void SetRenderMode(RenderMode renderMode)
        {
            MvcView.Renderer?.SetRenderMode(renderMode);
            if (viewModel != null)
                viewModel.RenderStyleSolidButtonIsChecked = renderMode == RenderMode.Solid;
        }

        private void MvcView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICoreRenderer.CameraSettings))
                ViewChangedByUser();
        }

        private void ViewChangedByUser()
        {
            if (viewSelectionUpdatesHeld > 0 || MvcView.ChangingView)
                return;
            if (appController.CommandContainer.GetVariable(VariableNames.ViewSelection) is ViewSelection viewSelection)
                viewSelection.LatestSelectionType = ViewSelection.SelectionType.Viewport;
        }

        #region Playing animations

        /// <summary>
        /// While a sequence plays, what the 3D view shows is the animation's, not the user's.
        /// </summary>
        public void StartAnimation(IEvaluatedAnimationSequence sequence)
        {
            DisableViewSelectionUpdate();
            MvcView.ChangingView = true;
        }

        public void StopAnimation(bool complete)
        {
            MvcView.ChangingView = false;
            EnableViewSelectionUpdate();
        }

        /// <summary>
        /// A new frame shows its camera, what it shows and its clipping; its moves are played
        /// over the frame's time, from where they start to where they end.
        /// </summary>
        public void UpdateAnimation(IEvaluatedAnimationFrame currentFrame, double timeIntoStep, IEvaluatedAnimationFrame nextFrame, bool isNewStep)
        {
            if (isNewStep)
            {
                if (currentFrame.CameraSettings != null)
                    MvcView.SetCameraSettings(currentFrame.CameraSettings, true);
                MvcView.HideThenShowObjects(currentFrame.EntityIdsToHide, currentFrame.EntityIdsToShow, true, EHideShowMode.ShowOnly);
                MvcView.SetClippingPlanes(currentFrame.ClippingPlanes.ToList());
            }

            var moves = currentFrame.PlacementData.Where(p => p.Occurrence != null).ToList();
            if (moves.Count == 0)
                return;
            double fraction = currentFrame.Time > 0 ? Math.Min(1, Math.Max(0, timeIntoStep / currentFrame.Time)) : 1;
            var ids = moves.Select(m => m.Occurrence.Id).ToList();
            List<Matrix4x4> Played(Func<PlacementInfo, Matrix4x4> matrix) =>
                moves.Select(m => Between(m.PlacementFrom == null ? null : matrix(m.PlacementFrom), m.PlacementTo == null ? null : matrix(m.PlacementTo), fraction)).ToList();
            MvcView.SetPlacements(ids, Played(p => p.Placement));
            MvcView.SetCoordinateSystems(ids, Played(p => p.CoordinateSystem));
            MvcView.SetAnimationPlacements(ids, Played(p => p.AnimationPlacement));
            MvcView.SetAnimationCoordinateSystems(ids, Played(p => p.AnimationCoordinateSystem));
        }

        /// <summary>
        /// The matrix the fraction of the way from one to the other, element by element (exact
        /// for moves without a turn).
        /// </summary>
        private static Matrix4x4 Between(Matrix4x4 from, Matrix4x4 to, double fraction)
        {
            double[] start = (from ?? new Matrix4x4()).ToDoubles();
            double[] end = (to ?? new Matrix4x4()).ToDoubles();
            return new Matrix4x4(start.Select((value, i) => value + (end[i] - value) * fraction).ToArray());
        }

        #endregion
    }
}
