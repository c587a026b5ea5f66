using System;

namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// Plays an evaluated sequence on each timer tick. The elapsed time selects the current frame,
    /// and the frames are passed to the target in order.
    /// </summary>
    public class AnimationEngine : IAnimationEngine
    {
        private readonly IAnimationTarget animationTarget;
        private IUiTimer timer;
        private IEvaluatedAnimationSequence sequence;
        private DateTime playStartTime;
        private IEvaluatedAnimationFrame previousFrame;
        private int previousStepIndex;

        /// <summary>
        /// Fires when the Play method is called, before any frames of the sequence are played.
        /// </summary>
        public event EventHandler<AnimationSequenceEventArgs> StartedPlaying;

        /// <summary>
        /// Fires when the sequence has been played completely, or Pause has been invoked.
        /// </summary>
        public event EventHandler<AnimationSequenceFinishedEventArgs> FinishedPlaying;

        /// <summary>
        /// Fires when a new evaluated animation frame is being played, before the IAnimationTarget has been notified.
        /// </summary>
        public event EventHandler<AnimationFrameEventArgs> PlayingFrame;

        public AnimationEngine(IAnimationTarget animationTarget, IUiTimer timer)
        {
            this.animationTarget = animationTarget;
            Timer = timer;
            // The default clock is wall time since Play. Replacing it lets scrubbing or a
            // scrollbar drive the position.
            GetCurrentPlayDurationSeconds = () => (DateTime.Now - playStartTime).TotalMilliseconds / 1000d;
        }

        private void TimerTick(object sender, EventArgs e)
        {
            var stepIndex = 0;
            var timeIntoStep = 0d;
            // A null frame means the elapsed time has passed the sum of all frame times.
            var currentFrame = DetermineCurrentStepDetails(out stepIndex, out timeIntoStep);
            var isFinishedWithSequence = currentFrame == null;
            // Frames skipped since the last tick must be replayed before the end or current frame
            // is handled, so the target sees every frame.
            EnsureNoStepsWereSkipped(isFinishedWithSequence, stepIndex);

            if (isFinishedWithSequence)
            {
                OnFinished(true);
                return;
            }

            // The same frame across ticks counts as a continuation, so PlayingFrame fires only on
            // the tick a new frame starts.
            var isNewFrame = previousFrame != currentFrame;
            FirePlayingStepEventIfNeeded(stepIndex, isNewFrame);
            var nextFrame = GetNextStep(stepIndex);

            animationTarget.UpdateAnimation(currentFrame, timeIntoStep, nextFrame, isNewFrame);
            previousFrame = currentFrame;
            previousStepIndex = stepIndex;
        }

        /// <summary>
        /// If enough time has passed since the last timer tick
        /// a delta can occur that causes an animation frames to be skipped over.
        /// This method ensures we still play all the frames we skipped.
        /// </summary>
        private void EnsureNoStepsWereSkipped(bool isFinishedWithSequence, int currentStepIndex)
        {
            // When nothing has played yet (index -1), a finished sequence replays from frame 0.
            // Otherwise the replay starts at the current frame, so nothing is replayed.
            var firstMissedFrame = previousStepIndex < 0
                            ? (isFinishedWithSequence ? 0 : currentStepIndex)
                            : previousStepIndex;

            for(var i = firstMissedFrame; i < currentStepIndex; i++)
            {
                // The previously played frame is replayed without a new-frame event; only later
                // frames count as new.
                var isNewFrame = i > previousStepIndex;
                var step = sequence[i];
                FirePlayingStepEventIfNeeded(i, isNewFrame);
                // A skipped frame is reported at its full time, as though played to its end.
                animationTarget.UpdateAnimation(step, step.Time, GetNextStep(i), isNewFrame);
            }
        }

        private void FirePlayingStepEventIfNeeded(int currentStepIndex, bool isNewStepTransition)
        {
            if (isNewStepTransition && PlayingFrame != null)
            {
                PlayingFrame(null, new AnimationFrameEventArgs(sequence, currentStepIndex));
            }
        }

        /// <summary>
        /// Returns null for the last frame, so the target knows there is nothing to blend toward.
        /// </summary>
        private IEvaluatedAnimationFrame GetNextStep(int currentStepIndex)
        {
            return sequence.FrameCount <= currentStepIndex + 1
                    ? null
                    : sequence[currentStepIndex + 1];
        }

        /// <summary>
        /// Returns null if at the end of the sequence, otherwise sets the stepIndex and timeIntoStep parameters.
        /// </summary>
        private IEvaluatedAnimationFrame DetermineCurrentStepDetails(out int stepIndex, out double timeIntoStep)
        {
            var playDurationSeconds = GetCurrentPlayDurationSeconds();
            var totalTimeSoFar = 0d;
            for (var i = 0; i < sequence.FrameCount; i++)
            {
                var step = sequence[i];
                totalTimeSoFar += step.Time;
                // The comparison is strict, so at an exact boundary the next frame is chosen. With
                // times 1 and 2 and 1.5s elapsed, the result is frame 1 with timeIntoStep 0.5.
                if (totalTimeSoFar > playDurationSeconds)
                {
                    stepIndex = i;
                    timeIntoStep = step.Time - (totalTimeSoFar - playDurationSeconds);
                    return step;
                }
            }

            // Setting stepIndex to FrameCount makes the skip check replay every remaining frame
            // before finishing.
            stepIndex = sequence.FrameCount;
            timeIntoStep = 0d;
            return null; //expired
        }

        /// <summary>
        /// Allows a Func to be injected to replace what would 
        /// otherwise be the total duration the timer has been running.
        /// This could for example be a function of mouse x position or scrollbar position.
        /// </summary>
        public Func<double> GetCurrentPlayDurationSeconds { get; set; }

        public void Play(IEvaluatedAnimationSequence sequenceToPlay)
        {
            previousFrame = null;
            // Set to -1 so the first tick treats every frame up to the current one as new.
            previousStepIndex = -1;
            sequence = sequenceToPlay;

            if (StartedPlaying != null)
            {
                StartedPlaying(null, new AnimationSequenceEventArgs(sequence));
            }

            IsPlaying = true;
            animationTarget.StartAnimation(sequenceToPlay);
            // The start time is taken after StartAnimation, so time spent setting up the target is
            // not counted.
            playStartTime = DateTime.Now;
            timer.Start();
        }

        private void OnFinished(bool complete)
        {
            Console.Out.WriteLine("AnimationEngine total play time = {0} seconds. Complete = {1}.",
                        GetCurrentPlayDurationSeconds(), complete);

            // Stop is called only when the timer is running, so Pause after the sequence finishes
            // does not stop it twice.
            if (timer.Enabled)
            {
                timer.Stop();
            }
            animationTarget.StopAnimation(complete);
            IsPlaying = false;

            if (FinishedPlaying != null)
            {
                FinishedPlaying(null, new AnimationSequenceFinishedEventArgs(sequence, complete));
            }
        }

        public bool IsPlaying { get; private set; }

        public IUiTimer Timer
        {
            get { return timer; }
            set
            {
                // The handler is moved from the old timer to the new one, so only one timer ever
                // drives TimerTick.
                if (timer != null)
                {
                    timer.Tick -= TimerTick;
                }

                timer = value;

                if (timer != null)
                {
                    timer.Tick += TimerTick;
                }
            }
        }

        /// <summary>
        /// Pause ends playback and reports Completed false. Calling Play again starts from the
        /// beginning.
        /// </summary>
        public void Pause()
        {
            OnFinished(false);
        }
    }
}
