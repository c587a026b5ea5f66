/*
 * Adapts the Microsoft.Extensions.Logging ILogger interface to the LoggingDocument singleton. Log
 * converts the level with LogLevelToLoggingLevel, formats the message with the caller's formatter,
 * adds any exception text, and writes it under the topic fixed at construction. IsEnabled reports
 * every level as enabled, so this logger filters nothing itself. Each scope logs one Debug message
 * when it starts and another when it is disposed.
 */
using Selmevex.Core.Framework.Logging.Documents;
using Microsoft.Extensions.Logging;
using System;

namespace Selmevex.Core.Framework.TranslationLogging
{
    /// <summary>
    /// Sends messages to the LoggingDocument singleton under one fixed topic, whatever the
    /// category.
    /// </summary>
    class LoggingDocumentLogger : ILogger
    {
        /// <summary>
        /// Set once by the constructor and passed to every LoggingDocument call, scope messages
        /// included.
        /// </summary>
        string logTopic;

        public LoggingDocumentLogger(String logTopic)
        {
            this.logTopic = logTopic;
        }

        Logging.LoggingLevel LogLevelToLoggingLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                // Trace and Debug both map to Debug. Unknown levels map to None.
                case LogLevel.Trace:
                    return Logging.LoggingLevel.Debug;
                case LogLevel.Debug:
                    return Logging.LoggingLevel.Debug;
                case LogLevel.Information:
                    return Logging.LoggingLevel.Info;
                case LogLevel.Warning:
                    return Logging.LoggingLevel.Warn;
                case LogLevel.Error:
                    return Logging.LoggingLevel.Error;
                case LogLevel.Critical:
                    return Logging.LoggingLevel.Fatal;
                case LogLevel.None:
                    return Logging.LoggingLevel.None;
                default:
                    return Logging.LoggingLevel.None;
            }
        }

        /// <summary>
        /// The formatter runs even when exception is null. An exception is appended after a newline
        /// in its string form, so "Failed" with an exception becomes "Failed", a newline, then the
        /// exception text.
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            Logging.Documents.LoggingDocument.Instance.Log(LogLevelToLoggingLevel(logLevel), logTopic, formatter(state, exception)
                                                           + (exception != null ? Environment.NewLine + exception : ""));
        }

        /// <summary>
        /// Returns true even for None, so callers that check IsEnabled always go on to call Log.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            // Its "Starting" message is written at once, before the caller gets the scope back.
            return new Scope<TState>(state, logTopic);
        }

        class Scope<TState> : IDisposable
        {
            TState state;
            String logTopic;

            public Scope(TState state, String logTopic)
            {
                // No space separates the prefix from the state text, so a scope "X" is logged as
                // "StartingX". The matching "Finishing" message is logged on Dispose.
                Logging.Documents.LoggingDocument.Instance.Log(Logging.LoggingLevel.Debug, logTopic, "Starting" + state.ToString());
                this.logTopic = logTopic;
                this.state = state;
            }

            public void Dispose()
            {
                Logging.Documents.LoggingDocument.Instance.Log(Logging.LoggingLevel.Debug, logTopic, "Finishing" + state.ToString());
            }
        }
    }
}
