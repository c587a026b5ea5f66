/*
 * Returns a new console logger on every CreateLogger call, so each logger has its own scope
 * stacks. Dispose does nothing.
 */
using System;

namespace Selmevex.Core.Framework.TranslationLogging
{
    using Microsoft.Extensions.Logging;

    class SelmevexConsoleLoggerProvider : ILoggerProvider, IDisposable
    {
        public void Dispose()
        {
        }

        public ILogger CreateLogger(string categoryName)
        {
            return new SelmevexConsoleLogger();
        }
    }
}
