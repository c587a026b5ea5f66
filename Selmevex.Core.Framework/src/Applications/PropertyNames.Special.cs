using System;

namespace Selmevex.Core.Framework.Applications
{
    /// <summary>
    /// Event args for brokered events.
    /// </summary>
    public class BrokeredEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BrokeredEventArgs"/> class.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="data">The data.</param>
        public BrokeredEventArgs(BrokeredEventType eventType, System.Collections.IEnumerable data)
        {
            // Data is stored as given; callers share the same enumerable, and it may be null.
            this.EventType = eventType;
            this.Data = data;
        }

        /// <summary>
        /// Gets the type of the event.
        /// </summary>
        /// <value>The type of the event.</value>
        public BrokeredEventType EventType { get; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public System.Collections.IEnumerable Data { get; }
    }
}
