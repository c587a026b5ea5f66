/*
 * Adapts ILogger onto INXAdvancedFormatService. Entries at or above a threshold (Trace by default,
 * so every level passes) are formatted and sent to service.Log. Each BeginScope call opens a named
 * scope on the service, and disposing the returned handle closes it.
 */
using Selmevex.Core.Framework.Formats;
using Microsoft.Extensions.Logging;
using System;

namespace Selmevex.Core.Framework.TranslationLogging
{
    public class NXFormatServiceLogger : ILogger
    {
        private INXAdvancedFormatService service;
        private LogLevel thresholdLevel;

        public NXFormatServiceLogger(INXAdvancedFormatService service, LogLevel thresholdLevel = LogLevel.Trace)
        {
            this.service = service;
            this.thresholdLevel = thresholdLevel;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // The formatter runs only when the level passes, so filtered entries cost no
            // formatting. The exception reaches the service only as far as the formatter includes
            // it.
            if(logLevel >= thresholdLevel)
                service.Log(logLevel, formatter(state, exception));
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel >= thresholdLevel;
        }

        /// <summary>
        /// A null state throws here. The service sees only paired begin and end calls, so each
        /// handle should be disposed once, innermost first.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state)
        {
            service.BeginLogScope(state.ToString());
            return new LogScope(service);
        }

        class LogScope : IDisposable
        {
            INXAdvancedFormatService service;

            public LogScope(INXAdvancedFormatService service)
            {
                this.service = service;
            }
            public void Dispose()
            {
                // Disposing the same handle twice calls EndLogScope twice.
                service.EndLogScope();
            }
        }
    }
}
