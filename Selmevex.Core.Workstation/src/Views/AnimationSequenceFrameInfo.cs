using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// A frame of an animation sequence as the process planning tab names it; the frame is null
    /// for the place where a frame is added, or when none is chosen. Two infos are equal when
    /// they name the same sequence and frame.
    /// </summary>
    public class AnimationSequenceFrameInfo
    {
        public AnimationSequenceFrameInfo(IAnimationSequence sequence, IAnimationFrame frame)
        {
            Sequence = sequence;
            Frame = frame;
        }

        public IAnimationSequence Sequence { get; }
        public IAnimationFrame Frame { get; }

        public override bool Equals(object obj) =>
            obj is AnimationSequenceFrameInfo other && ReferenceEquals(Sequence, other.Sequence) && ReferenceEquals(Frame, other.Frame);

        public override int GetHashCode() => ((Sequence?.GetHashCode() ?? 0) * 397) ^ (Frame?.GetHashCode() ?? 0);
    }
}
