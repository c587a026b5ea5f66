/*
 * Resets the 3D view either to a saved animation frame or to a saved named view, whichever is
 * chosen. Show evaluates the view against the document and gives the renderer its camera, the
 * occurrences it shows and their placements and coordinate systems, all while ChangingView is
 * true.
 */
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// The 3D view shows again the animation frame chosen, or else the view chosen, as it was
    /// saved: its camera, what it shows and where it places the occurrences; the changes made in
    /// the 3D view since are dropped.
    /// </summary>
    public class ResetViewCommand : AnimationFrameCommand
    {
        public ResetViewCommand() : base("ResetView", "Reset View")
        {
        }

        protected override ViewId FrameViewId => ViewSelection?.AnimationFrameContainedViewId ?? ViewId.InvalidId;

        /// <summary>
        /// Beyond what the base class allows, a plain chosen view is also enough to run.
        /// </summary>
        public override bool CanExecute => base.CanExecute || (ViewSelection != null && ViewSelection.ViewId != ViewId.InvalidId);

        public override void Execute(object commandParameter)
        {
            var viewSelection = ViewSelection ?? throw new CommandCannotExecuteException("No view is chosen.");
            // A frame's contained view takes priority over the chosen view.
            if (FrameViewId != ViewId.InvalidId)
            {
                var sequence = Sequence;
                var frame = Frame;
                Show(frame.ContainedView, CameraOf(sequence, frame));
                viewSelection.SetSelectedAnimationFrame(sequence.Id, frame.ContainedView.ViewId);
                // The frame now matches what is saved, so the dirty flag is cleared.
                viewSelection.IsAnimationFrameDirty = false;
            }
            else
            {
                var view = Product.GetViewById(viewSelection.ViewId) ?? throw new CommandCannotExecuteException("No view is chosen.");
                // The named view gives its own camera settings.
                Show(view, view);
                viewSelection.ViewId = view.ViewId;
            }
        }

        private void Show(INamedView view, ICameraSettings camera)
        {
            var renderer = Renderer;
            var evaluated = new EvaluatedNamedView(view, Document, null);
            var occurrences = Product.OccurrencesNotDeleted.ToList();
            // The id list and the placement lists are built from the same occurrence list, so they
            // stay in the same order.
            var ids = occurrences.Select(o => o.Id).ToList();
            renderer.ChangingView = true;
            try
            {
                renderer.SetCameraSettings(camera, true);
                renderer.ShowOrHideObjects(evaluated.GetAllVisibleOccurrences().Select(e => e.Id).ToList(), EHideShowMode.ShowOnly, false);
                // An occurrence the view gives no placement receives a default Matrix4x4.
                renderer.SetPlacements(ids, occurrences.Select(o => evaluated.GetPlacement(o)?.Placement ?? new Matrix4x4()).ToList());
                renderer.SetCoordinateSystems(ids, occurrences.Select(o => evaluated.GetPlacement(o)?.CoordinateSystem ?? new Matrix4x4()).ToList());
            }
            finally
            {
                // Reset in finally, so the renderer leaves view-changing mode even if one of the
                // calls throws.
                renderer.ChangingView = false;
            }
        }
    }
}
