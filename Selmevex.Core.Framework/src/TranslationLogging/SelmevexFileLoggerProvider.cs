/*
 * Makes a new SelmevexFileLogger on each CreateLogger call, each with the same file name and
 * shared setting. It keeps them all in a list so Dispose can close them together.
 */
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.TranslationLogging
{
    using Microsoft.Extensions.Logging;

    class SelmevexFileLoggerProvider : ILoggerProvider, IDisposable
    {
        String fileName;
        bool shared;

        /// <summary>
        /// Grows on each CreateLogger call, even for a category already seen. Entries are never
        /// removed.
        /// </summary>
        List<SelmevexFileLogger> createdLoggers = new List<SelmevexFileLogger>();

        public SelmevexFileLoggerProvider(string fileName, bool shared)
        {
            this.fileName = fileName;
            this.shared = shared;
        }

        public void Dispose()
        {
            // Closes every logger this provider made. Loggers that share a file name each open
            // their own stream.
            createdLoggers.ForEach(x => x.Dispose());
        }

        public ILogger CreateLogger(string categoryName)
        {
            SelmevexFileLogger logger = new SelmevexFileLogger(fileName, shared);
            createdLoggers.Add(logger);
            return logger;
        }
    }
}
