using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Selects the occurrences the frame moves.
    /// </summary>
    public class SelectAnimationFrameMoversCommand : AnimationFrameCommand
    {
        public SelectAnimationFrameMoversCommand() : base("SelectAnimationFrameMovers", "Select Movers")
        {
        }

        public override void Execute(object commandParameter) =>
            Select(Evaluate(Frame).GetPlacement().Select(p => p.Key).OfType<ICadOccurrence>());
    }

    /// <summary>
    /// Base of the commands that select what a frame changes in what is shown, against the frame
    /// before it (none, for the first frame).
    /// </summary>
    public abstract class AnimationFrameVisibilityChangeCommand : AnimationFrameCommand
    {
        protected AnimationFrameVisibilityChangeCommand(string commandName, string displayText) : base(commandName, displayText)
        {
        }

        protected IEnumerable<ICadOccurrence> Shown(IAnimationFrame frame) =>
            frame == null ? Enumerable.Empty<ICadOccurrence>() : Evaluate(frame).GetAllVisibleOccurrences().OfType<ICadOccurrence>().ToList();

        protected IAnimationFrame Previous
        {
            get
            {
                var sequence = Sequence;
                int index = sequence.Frames.IndexOf(Frame);
                return index > 0 ? sequence.Frames[index - 1] : null;
            }
        }
    }

    /// <summary>
    /// Selects the occurrences the frame shows that the frame before does not.
    /// </summary>
    public class SelectAnimationFrameShowersCommand : AnimationFrameVisibilityChangeCommand
    {
        public SelectAnimationFrameShowersCommand() : base("SelectAnimationFrameShowers", "Select Showers")
        {
        }

        public override void Execute(object commandParameter) => Select(Shown(Frame).Except(Shown(Previous)));
    }

    /// <summary>
    /// Selects the occurrences the frame before shows that the frame hides.
    /// </summary>
    public class SelectAnimationFrameHidersCommand : AnimationFrameVisibilityChangeCommand
    {
        public SelectAnimationFrameHidersCommand() : base("SelectAnimationFrameHiders", "Select Hiders")
        {
        }

        public override void Execute(object commandParameter) => Select(Shown(Previous).Except(Shown(Frame)));
    }
}
