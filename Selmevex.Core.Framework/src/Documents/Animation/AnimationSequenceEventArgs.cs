/*
 * Base event data holding the sequence; AnimationEngine sends it with StartedPlaying, and the
 * frame and finished args extend it.
 */
using System;

namespace Selmevex.Core.Framework.Documents.Animation
{
    public class AnimationSequenceEventArgs : EventArgs
    {
        public AnimationSequenceEventArgs(IEvaluatedAnimationSequence animationSequence)
        {
            AnimationSequence = animationSequence;
        }

        public IEvaluatedAnimationSequence AnimationSequence { get; private set; }
    }
}
