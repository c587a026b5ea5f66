namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// A copy of the frame, under a name of its own, goes right after it.
    /// </summary>
    public class InsertDuplicateAnimationFrameCommand : AnimationFrameCommand
    {
        public InsertDuplicateAnimationFrameCommand() : base("InsertDuplicateAnimationFrame", "Duplicate Frame")
        {
        }

        public override void Execute(object commandParameter)
        {
            var sequence = Sequence;
            sequence.InsertDuplicateFrame(FrameViewId, Recipe.GenerateDuplicateAnimationFrameName(Frame.ContainedViewName));
            RecordSequenceEdit(sequence);
        }
    }
}
