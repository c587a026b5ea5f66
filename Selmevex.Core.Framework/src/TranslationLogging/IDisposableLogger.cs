using System;
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Framework.TranslationLogging
{
    /// <summary>
    /// A logger for one translation run that releases its outputs (files, pipes) when disposed.
    /// </summary>
    public interface IDisposableLogger : ILogger, IDisposable
    {
        void Log(LogLevel logLevel, string message);

        void LogException(Exception exception);
    }
}
