/*
 * Saves one warning LogEntry through CoreLogEntryFormat to a file connector and reads the first
 * retrieved document back. It checks that the level, the topic and a message holding a CRLF break
 * and backslashes return unchanged.
 */
using System.Collections;
using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Logging.Formats;
using Xunit;

namespace Selmevex.Tests.Framework
{
    public class LogEntryFormatTests
    {
        [Fact]
        public void ALogEntrySavedToAFileReadsBackAsWritten()
        {
            using (var folder = new TestFolder())
            {
                var connector = new CoreFileConnector { FilePath = folder.File("core.log") };
                var format = new CoreLogEntryFormat();
                format.SaveDocument(new LogEntry { Level = LoggingLevel.Warn, Topic = "net:io", Message = "first line\r\nwrote C:\\new\\report.txt" }, connector, null);

                var entry = (LogEntry)format.RetrieveDocuments(new Hashtable(), connector)[0];
                // The connector's stream is closed once reading is done, before the test folder is
                // disposed.
                connector.CloseStream();

                Assert.Equal(LoggingLevel.Warn, entry.Level);
                Assert.Equal("net:io", entry.Topic);
                Assert.Equal("first line\r\nwrote C:\\new\\report.txt", entry.Message);
            }
        }
    }
}
