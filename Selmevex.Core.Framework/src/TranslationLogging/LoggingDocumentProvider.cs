/*
 * Ignores the category name and returns a new LoggingDocumentLogger for the topic given at
 * construction on every CreateLogger call. Dispose does nothing.
 */
using System;

namespace Selmevex.Core.Framework.TranslationLogging
{
    using Microsoft.Extensions.Logging;

    class LoggingDocumentProvider : ILoggerProvider, IDisposable
    {
        readonly String logTopic;

        public LoggingDocumentProvider(String logTopic) : base()
        {
            this.logTopic = logTopic;
        }

        public void Dispose()
        {
        }

        public ILogger CreateLogger(string categoryName)
        {
            return new LoggingDocumentLogger(logTopic);
        }
    }
}
