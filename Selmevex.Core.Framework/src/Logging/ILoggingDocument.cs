/*
 * Log sink taking level, topic, message and optionally a run Guid, with a settable transport and
 * application type.
 */
using System;

namespace Selmevex.Core.Framework.Logging
{
    public interface ILoggingDocument
    {
        void Log(LoggingLevel loggingLevel, string topic, string message);
        void Log(LoggingLevel loggingLevel, Guid runId, string topic, string message);
    
        LoggingLevel LoggingLevel { get; }

        void SetLoggingTransport(ILoggingTransport transporter);
        void SetApplicationType(LoggingApplicationType type);
    }
}
