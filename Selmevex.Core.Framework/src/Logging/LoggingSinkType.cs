using System;

namespace Selmevex.Core.Framework.Logging
{
    /// <summary>
    /// Enum that denotes the possible sink(s) for
    /// the Log4net messages.
    /// </summary>
    public enum LoggingSinkType
    {
        /// <summary>
        /// Selmevex.Core.Framework's BufferingForwardingEventLogAppender, used
        /// when logging from an unelevated process.
        /// </summary>
        EventLog,

        /// <summary>
        /// Enum that denotes using the Log4net framework's RollingFileAppender.
        /// Another server application will handle rolling this file over
        /// into a database.  Written to
        /// C:\Documents and Settings\All Users\Application Data\Selmevex\logs
        /// Filename specified in SELMEVEX.Core.Common.Logging.dll.config as
        /// 'SELMEVEX.Core.Common.Logging.dll.log'
        /// </summary>
        LogFile,

        /// <summary>
        /// Enum that denotes using the Log4Net framework's ADONetAppender to
        /// write log entries to a database.
        /// </summary>
        Database,

        /// <summary>
        /// Sends entries through ILoggingTransport instead of writing them locally.
        /// </summary>
        Transport,

        /// <summary>
        /// Enum that denotes using the Log4Net framework's ConsoleAppender to
        /// output log entries in Warn, Error and Fatal messages.  Color coded.
        /// </summary>
        Console,
    }
}
