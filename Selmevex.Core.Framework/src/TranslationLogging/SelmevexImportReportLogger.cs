/*
 * Appends each formatted line, including scope headers, to an ImportExportReport through
 * AddLogLine.
 */
using Selmevex.Core.Framework.Documents;
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Framework.TranslationLogging
{
    class SelmevexImportReportLogger : SelmevexFormattedLogger
    {
        ImportExportReport report;

        public SelmevexImportReportLogger(ImportExportReport report) : base()
        {
            this.report = report;
        }

        protected override void WriteLine(string line)
        {
            report.AddLogLine(line);
        }
    }
}
