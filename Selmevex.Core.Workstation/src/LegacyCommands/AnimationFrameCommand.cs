using System.ComponentModel;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Base of the commands on an animation frame: the frame the context menu was opened on
    /// ("ContextAnimationFrame"), else the frame chosen ("ViewSelection"), and its sequence in
    /// the recipe. An edited sequence is given to the document.
    /// </summary>
    public abstract class AnimationFrameCommand : PlanningCommand
    {
        private ViewSelection watchedViewSelection;

        protected AnimationFrameCommand(string commandName, string displayText) : base(commandName, displayText)
        {
            AddParameter<ViewSelection>(VariableNames.ViewSelection, CoreParameterDirection.Input);
            AddParameter<ViewId>(VariableNames.ContextAnimationFrame, CoreParameterDirection.Input);
            AddParameter<ICoreRenderer>(VariableNames.RenderView, CoreParameterDirection.Input);
        }

        protected ViewSelection ViewSelection => Get<ViewSelection>(VariableNames.ViewSelection);

        protected ICoreRenderer Renderer => Get<ICoreRenderer>(VariableNames.RenderView) ?? throw new CommandCannotExecuteException("There is no 3D view.");

        protected virtual ViewId FrameViewId
        {
            get
            {
                var context = Get<ViewId>(VariableNames.ContextAnimationFrame);
                return context != ViewId.InvalidId ? context : ViewSelection?.AnimationFrameContainedViewId ?? ViewId.InvalidId;
            }
        }

        public override bool CanExecute => FrameViewId != ViewId.InvalidId;

        protected IAnimationSequence Sequence => Recipe.GetAnimationByStepId(FrameViewId) ?? throw new CommandCannotExecuteException("No animation frame is chosen.");

        protected IAnimationFrame Frame => Sequence.GetFrame(FrameViewId);

        protected EvaluatedNamedView Evaluate(IAnimationFrame frame) => new EvaluatedNamedView(frame.ContainedView, Document, null);

        /// <summary>
        /// The frame's own camera, or the one it keeps from the frames before.
        /// </summary>
        protected ICameraSettings CameraOf(IAnimationSequence sequence, IAnimationFrame frame) =>
            frame.UseThisCamera ? frame.ContainedView : Product.GetAnimationFrameById(sequence.Id, frame.ContainedView.ViewId)?.CameraSettings ?? frame.ContainedView;

        protected void RecordSequenceEdit(IAnimationSequence sequence)
        {
            sequence.IncrementUpdateCounter();
            Recipe.UpdateAnimationSequence(sequence, Document);
            RecordEdit();
        }

        /// <summary>
        /// Whether the command can run is asked again when the chosen view or frame changes.
        /// </summary>
        protected override void OnParameterSet(string parameterName, object value)
        {
            base.OnParameterSet(parameterName, value);
            if (parameterName != VariableNames.ViewSelection || ReferenceEquals(value, watchedViewSelection))
                return;
            if (watchedViewSelection != null)
                watchedViewSelection.PropertyChanged -= ViewSelectionChanged;
            watchedViewSelection = value as ViewSelection;
            if (watchedViewSelection != null)
                watchedViewSelection.PropertyChanged += ViewSelectionChanged;
        }

        private void ViewSelectionChanged(object sender, PropertyChangedEventArgs e) => UpdateCanExecute();
    }
}
