using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Base of the commands that show or hide the selected occurrences in every frame of the
    /// sequence of the frame.
    /// </summary>
    public abstract class AnimationSequenceVisibilityCommand : AnimationFrameCommand
    {
        private readonly bool show;

        protected AnimationSequenceVisibilityCommand(string commandName, string displayText, bool show) : base(commandName, displayText)
        {
            this.show = show;
        }

        public override void Execute(object commandParameter)
        {
            var sequence = Sequence;
            var targets = CurrentSelection.GetComponentOccurrences()
                .SelectMany(o => o.GetSubtreeOccurrences())
                .Where(o => o is ICadPartOccurrence || o is ICadGdtOccurrence || o is ICadSupplementalGeometryOccurrence)
                .Select(o => o.Id).ToList();
            foreach (var frame in sequence.Frames.Where(f => f != null))
            {
                var shown = new HashSet<int>(Evaluate(frame).GetAllVisibleOccurrences().Select(e => e.Id));
                if (show)
                    shown.UnionWith(targets);
                else
                    shown.ExceptWith(targets);
                ViewFactory.SetShownEntities(frame.ContainedView, Document, shown, false, Recipe);
            }

            RecordSequenceEdit(sequence);
        }
    }

    /// <summary>
    /// The selected occurrences are shown in every frame of the sequence.
    /// </summary>
    public class MakeVisibleInAnimationSequence : AnimationSequenceVisibilityCommand
    {
        public MakeVisibleInAnimationSequence() : base("MakeVisibleInAnimationSequence", "Show in Sequence", true)
        {
        }
    }

    /// <summary>
    /// The selected occurrences are hidden in every frame of the sequence.
    /// </summary>
    public class MakeHiddenInAnimationSequence : AnimationSequenceVisibilityCommand
    {
        public MakeHiddenInAnimationSequence() : base("MakeHiddenInAnimationSequence", "Hide in Sequence", false)
        {
        }
    }
}
