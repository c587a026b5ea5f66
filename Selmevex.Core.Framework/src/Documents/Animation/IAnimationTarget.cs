using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// Receives playback calls: StartAnimation once, then repeated UpdateAnimation calls, then
    /// StopAnimation.
    /// </summary>
    public interface IAnimationTarget
    {
        /// <summary>
        /// Notifies the target that an animation sequence as started.
        /// </summary>
        void StartAnimation(IEvaluatedAnimationSequence sequence);

        /// <summary>
        /// Notifies the target that an animation sequence has completed.
        /// </summary>
        void StopAnimation(bool complete);

        /// <summary>
        /// Performs an update of the resulting frame at the specified time index within the current frame.
        /// Render and pause tasks should be taken into account within these frames.
        /// </summary>
        void UpdateAnimation(IEvaluatedAnimationFrame currentFrame, double timeIntoStep, IEvaluatedAnimationFrame nextFrame, bool isNewStep);
    }
}
