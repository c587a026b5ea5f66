/*
 * Overwrites the contained view of the selected animation frame with the current renderer state.
 * It refuses when the scene targets entities under a collapsed assembly, and otherwise reselects
 * the frame, clears its dirty flag and records the sequence edit.
 */
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// The chosen frame takes what the 3D view shows now (shown occurrences, camera,
    /// placements); it can run once the 3D view has been changed since the frame was chosen.
    /// </summary>
    public class UpdateAnimationFrameCommand : AnimationFrameCommand
    {
        public UpdateAnimationFrameCommand() : base("UpdateAnimationFrame", "Update Frame")
        {
            AddParameter<ITreeObjectProvider>(VariableNames.TreeObjectProvider, CoreParameterDirection.Input);
        }

        /// <summary>
        /// When there is no view selection, the frame's view id falls back to ViewId.InvalidId.
        /// </summary>
        protected override ViewId FrameViewId => ViewSelection?.AnimationFrameContainedViewId ?? ViewId.InvalidId;

        /// <summary>
        /// Besides the base checks, the latest selection must have been made in the viewport.
        /// </summary>
        public override bool CanExecute => base.CanExecute && ViewSelection.LatestSelectionType == ViewSelection.SelectionType.Viewport;

        public override void Execute(object commandParameter)
        {
            var sequence = Sequence;
            var view = Frame.ContainedView;
            var tree = Get<ITreeObjectProvider>(VariableNames.TreeObjectProvider);
            var factory = new ViewFactory();
            // The capture check runs before anything is written, so a refused update leaves the
            // frame's view as it was.
            if (factory.CheckIfCurrentViewCanBeCaptured(Renderer, tree, Document, Recipe) == ViewFactory.Error.CannotTargetEntitiesUnderCollapsedAssembly)
                throw new CommandCannotExecuteException("Entities under collapsed assemblies cannot be used in views or animations. If you un-collapse the assembly, you will be able to target those entities individually.");
            factory.UpdateView(view, Document, Renderer, tree, Selection, Recipe);
            // Reselecting the frame by sequence id and view id, then clearing the dirty flag,
            // marks the frame as matching the 3D view again.
            ViewSelection.SetSelectedAnimationFrame(sequence.Id, view.ViewId);
            ViewSelection.IsAnimationFrameDirty = false;
            RecordSequenceEdit(sequence);
        }
    }
}
