/*
 * Every logger this provider creates writes into the one report it was given. Each CreateLogger
 * call returns a new logger with its own scope stacks, and Dispose leaves the report alone.
 */
using Selmevex.Core.Framework.Documents;
using System;

namespace Selmevex.Core.Framework.TranslationLogging
{
    using Microsoft.Extensions.Logging;

    class SelmevexImportReportLoggerProvider : ILoggerProvider, IDisposable
    {
        ImportExportReport report;

        public SelmevexImportReportLoggerProvider(ImportExportReport report)
        {
            this.report = report;
        }

        public void Dispose()
        {
        }

        public ILogger CreateLogger(string categoryName)
        {
            return new SelmevexImportReportLogger(report);
        }
    }
}
