using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Selmevex.Core.Framework.Logging.Documents;

namespace Selmevex.Core.Framework.Connectors
{
    /// <summary>
    /// Writes log entries to the Windows Application event log under the source "Selmevex Core
    /// Log". Only SaveObject and GetEventLogs are implemented.
    /// </summary>
    public class CoreEventLogConnector : IEventLogConnector
    {
        #region IDataConnector Members
        public Stream DataStream
        {
            get { throw new NotImplementedException(); }
        }

        public string FilePath
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public DataConnectorType GetDataConnectorType()
        {
            return DataConnectorType.Object;
        }

        public bool OpenWriteStream()
        {
            throw new NotImplementedException();
        }

        public bool ReadStream()
        {
            throw new NotImplementedException();
        }

        public void CloseStream()
        {
            throw new NotImplementedException();
        }
        #endregion

        public void SaveObject(Object obj)
        {
            try
            {
                var logEntry = (LogEntry) obj;

                // Create an EventLog instance and assign its source.
                var log = new EventLog("Application", ".", "Selmevex Core Log");

                // Write an entry to the event log.
                var logEntryText = logEntry.SerializableFormat;
                // Event ids start at 101 and rise by one for each chunk, so a split entry's parts
                // can be put back in order.
                var key = 100;
                do
                {
                    // Each entry is limited to 31839 characters, and longer text is split across
                    // several entries.
                    var substringLength = Math.Min(logEntryText.Length, 31839);
                    log.WriteEntry(logEntryText.Substring(0, substringLength), logEntry.EventLogLevel, ++key);

                    logEntryText = logEntryText.Substring(substringLength);
                } while (logEntryText.Length > 0);
            }
            catch (System.Security.SecurityException)
            {
                // A SecurityException is ignored, so logging quietly does nothing where the
                // process may not write to the event log.
                ; //not allowed to write in the event log.  this is how its is even when things are marked as AllowPartiallyTrustedCallers
            }
            catch (Exception e)
            {
                // Other failures, including a cast failure for a non-LogEntry object, go only to
                // the console and are not thrown.
                Console.WriteLine(e.GetType());
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        public IEnumerable<string> GetEventLogs()
        {
            var entries = new List<string>();

            var eventLog = new EventLog("Application", ".");
            foreach (EventLogEntry entry in eventLog.Entries)
            {
                // Only this tool's source is returned. A chunked entry comes back as separate
                // messages.
                if (entry.Source != "Selmevex Core Log") continue;

                entries.Add(entry.Message);
            }

            return entries.ToArray();
        }
    }
}
