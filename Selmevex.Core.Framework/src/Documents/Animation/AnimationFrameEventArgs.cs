/*
 * Sequence event data plus a frame index; AnimationEngine raises PlayingFrame with it for each
 * newly reached frame, skipped ones included.
 */
namespace Selmevex.Core.Framework.Documents.Animation
{
    public class AnimationFrameEventArgs : AnimationSequenceEventArgs
    {
        public AnimationFrameEventArgs(IEvaluatedAnimationSequence animationSequence, int frameIndex)
            : base(animationSequence)
        {
            FrameIndex = frameIndex;
        }

        public int FrameIndex { get; private set; }
    }
}
