/*
 * Adds whether playback ran to the end: AnimationEngine passes true when the sequence expires and
 * false when Pause stops it.
 */
namespace Selmevex.Core.Framework.Documents.Animation
{
    public class AnimationSequenceFinishedEventArgs : AnimationSequenceEventArgs
    {
        public AnimationSequenceFinishedEventArgs(IEvaluatedAnimationSequence animationSequence, bool completed)
            : base(animationSequence)
        {
            Completed = completed;
        }

        public bool Completed { get; private set; }
    }
}
