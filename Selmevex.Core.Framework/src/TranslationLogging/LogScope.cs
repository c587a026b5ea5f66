using System;
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Framework.TranslationLogging
{
    /// <summary>
    /// A named scope of a logger for the time of a using block: the scope the logger begins for
    /// the name ends when this is disposed.
    /// </summary>
    public sealed class LogScope : IDisposable
    {
        private readonly IDisposable scope;

        public LogScope(ILogger logger, string name)
        {
            scope = logger?.BeginScope(name);
        }

        public void Dispose()
        {
            scope?.Dispose();
        }
    }
}
