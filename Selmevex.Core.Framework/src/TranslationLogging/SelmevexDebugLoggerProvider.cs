/*
 * Returns a new SelmevexDebugLogger for any category. Those loggers drop their lines and hold no
 * resources, so Dispose has nothing to do.
 */
using System;

namespace Selmevex.Core.Framework.TranslationLogging
{
    using Microsoft.Extensions.Logging;

    class SelmevexDebugLoggerProvider : ILoggerProvider, IDisposable
    {
        public void Dispose()
        {
        }

        public ILogger CreateLogger(string categoryName)
        {
            return new SelmevexDebugLogger();
        }
    }
}
