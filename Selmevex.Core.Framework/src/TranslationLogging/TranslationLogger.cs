/*
 * Wraps the ILogger that TranslationLoggerBuilder produces, passes every call on to it, and owns
 * the providers the builder created, so disposing this logger disposes them.
 */
using System;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.TranslationLogging
{
    public class TranslationLogger : ILogger, IDisposableLogger
    {
        private ILogger containedLogger;
        private IEnumerable<IDisposable> disposables;

        public TranslationLogger(ILogger containedLogger, IEnumerable<IDisposable> disposables)
        {
            this.containedLogger = containedLogger;
            this.disposables = disposables;
        }

        public void Log(LogLevel logLevel, string message)
        {
            containedLogger.Log(logLevel, message);
        }

        public void LogException(Exception exception)
        {
            // Exception.ToString includes the message and stack trace, logged at Error.
            Log(LogLevel.Error, exception.ToString());
        }
        

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            containedLogger.Log(logLevel, eventId, state, exception, formatter);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // The per-output level filters run inside the contained logger, so this wrapper
            // reports every level as enabled.
            return true;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return containedLogger.BeginScope(state);
        }

        /// <summary>
        /// Disposes only the items passed to the constructor; the contained logger itself is not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in disposables)
            {
                item.Dispose();
            }
        }
    }
}
