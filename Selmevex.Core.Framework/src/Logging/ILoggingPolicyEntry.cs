using System;

namespace Selmevex.Core.Framework.Logging
{
    /// <summary>
    /// One policy row. It pairs an application type and a sink with a minimum level and a topic.
    /// </summary>
    public interface ILoggingPolicyEntry
    {
        // Enum that specifies which process model/type the logging will occur inside.
        LoggingApplicationType ApplicationType
        {
            get;
            set;
        }

        // Enum that specifies the logging sink, EventLog, Database, etc.
        LoggingSinkType SinkType
        {
            get;
            set;
        }

        // Enum that specifies the minimum level to log a message.
        LoggingLevel Level
        {
            get;
            set;
        }

        // Topics to record in the log.
        String Topic
        {
            get;
            set;
        }
    }
}
