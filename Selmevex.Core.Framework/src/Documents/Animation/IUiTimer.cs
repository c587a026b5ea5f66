/*
 * Abstracts a UI timer, the kind IAnimationEngine takes through its settable Timer property: Start
 * and Stop switch it, Enabled reports its state, and listeners subscribe to Tick.
 */
using System;

namespace Selmevex.Core.Framework.Documents.Animation
{
    public interface IUiTimer
    {
        #region Publicly Exposed UI Timer Properties
        /// <summary>
        /// Enabled state of the timer
        /// </summary>
        bool Enabled { get; }

        #endregion Publicly Exposed UI Timer Properties
        #region Publicly Exposed UI Timer Events
        event EventHandler<EventArgs> Tick;
        #endregion Publicly Exposed UI Timer Events

        #region Publicly Exposed UI Timer Methods
        void Start();
        void Stop();
        #endregion Publicly Exposed UI Timer Methods
    }
}
