using System;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents.Animation
{
    #region IAnimationEngine
    /// <summary>
    /// Provides a playback timer and simple event handling to drive
    /// an animation of the supplied sequence. Coordinated with associated
    /// update functions on an animation target, a sequence can be played.
    /// </summary>
    public interface IAnimationEngine
    {
        /// <summary>
        /// Raised when the animation starts.
        /// </summary>
        event EventHandler<AnimationSequenceEventArgs> StartedPlaying;

        /// <summary>
        /// Raised when the animation finishes.
        /// </summary>
        event EventHandler<AnimationSequenceFinishedEventArgs> FinishedPlaying;

        /// <summary>
        /// Raised just before rendering the current frame.
        /// </summary>
        event EventHandler<AnimationFrameEventArgs> PlayingFrame;

        /// <summary>
        /// Reflects the state of animation. True if animating, false otherwise.
        /// </summary>
        bool IsPlaying { get; }

        /// <summary>
        /// Settable timer interface
        /// </summary>
        IUiTimer Timer { get; set; }

        /// <summary>
        /// Performs an animation of the supplied IAnimationSequence.
        /// </summary>
        void Play(IEvaluatedAnimationSequence sequenceToPlay);

        /// <summary>
        /// Pauses the current animation.
        /// </summary>
        void Pause();
    }
    #endregion IAnimationEngine
}
