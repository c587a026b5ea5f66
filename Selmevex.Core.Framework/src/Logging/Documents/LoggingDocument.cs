/*
 * Routes log messages to a sink chosen from a table of policies. The process-wide Instance is
 * configured through the Set methods with connectors, the entry format, the application type, an
 * optional transport, and preferences that add policies, a minimum level and a log directory. Log
 * builds a LogEntry, picks a sink from the application type, topic and level, and hands the entry
 * to logEntryFormat with the matching connector, or to the console or the transport. Logging runs
 * under one lock, and exceptions inside it go to the console instead of the caller.
 */
using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Logging.Formats;
using Selmevex.Core.Framework.Preferences;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Selmevex.Core.Framework.Logging.Documents
{
    public class LoggingDocument : ILoggingDocument
    {
        public static LoggingDocument Instance { get; } = new LoggingDocument();

        /// <summary>
        /// A key is the application type, optionally followed by a dash and the topic, the level,
        /// or the level then the topic, for example Run, Run-error, Run-Error and Run-Error-error.
        /// Lookups are case-sensitive.
        /// </summary>
        private readonly Hashtable loggingPolicies = new Hashtable();

        private LoggingApplicationType applicationType;
        private ILoggingTransport transporter;
        private string loggingDirectory;

        private IFormat logEntryFormat;
        private IEventLogConnector eventLogConnector;
        private IDataConnector fileLogConnector;
        private IDatabaseConnector databaseConnector;

        /// <summary>
        /// Serialises every call to the four-argument Log.
        /// </summary>
        private readonly object locker;

        protected LoggingDocument()
        {
            locker = new object();
            SetUpDefaultPolicy();
        }

        private void SetUpDefaultPolicy()
        {
            //Log to database by default it has been set
            var entry = new LoggingPolicyEntry {ApplicationType = LoggingApplicationType.Run, SinkType = LoggingSinkType.Database};
            // Without later preferences, entries with a run id go to the database, a spawned
            // process uses the transport, and every other application type falls back to the event
            // log.
            loggingPolicies.Add(entry.ApplicationType.ToString(), entry);


            //if the spawned process is a User Interface program. It transports by default
            entry = new LoggingPolicyEntry {ApplicationType = LoggingApplicationType.SpawnedProcess, SinkType = LoggingSinkType.Transport};
            loggingPolicies.Add(entry.ApplicationType.ToString(), entry);
        }

        public void SetPreferences(IPreferences preferences)
        {
            var entries = preferences.PreferenceEntries;

            if (entries == null) return;
            foreach (var entry in entries)
            {
                // Keys are matched by prefix, ignoring case, so several preference keys can each
                // add a policy.
                if (entry.Key.StartsWith("Selmevex.Logging.Preference", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // A value that is not an ILoggingPolicyEntry throws here and is logged as
                        // an error instead of stopping the loop.
                        var logEntry = (ILoggingPolicyEntry) entry.Value;
                        AddLoggingPolicy(logEntry);
                    }
                    catch (Exception e)
                    {
                        Log(LoggingLevel.Error, "preferences", string.Format(CultureInfo.InvariantCulture, "Problem loading preferences in CoreIde: {0}", e));
                    }
                }
                else if (entry.Key.StartsWith("Selmevex.Logging.Level", StringComparison.OrdinalIgnoreCase))
                {
                    var logLevel = LoggingUtility.ConvertLogLevel((string)entry.Value);
                    // An unrecognised level string leaves the current minimum level unchanged.
                    if (logLevel != LoggingLevel.Undefined)
                    {
                        LoggingLevel = logLevel;
                    }
                }
                else if (entry.Key.StartsWith("Selmevex.Logging.Directory", StringComparison.OrdinalIgnoreCase))
                {
                    loggingDirectory = (string) entry.Value;
                    // A trailing backslash is added so the file name can be appended directly:
                    // C:\logs becomes C:\logs\ and then C:\logs\<ticks>.log.
                    if (!loggingDirectory.EndsWith(@"\", StringComparison.Ordinal))
                    {
                        loggingDirectory = loggingDirectory + @"\";
                    }

                    // The directory and the file connector may arrive in either order, and
                    // whichever comes second sets the file path, here or in SetFileLogConnector.
                    if (fileLogConnector != null)
                    {
                        var logPath = loggingDirectory + DateTime.Now.Ticks + ".log";
                        fileLogConnector.FilePath = logPath;
                    }
                }
            }
        }

        private void AddLoggingPolicy(ILoggingPolicyEntry loggingEntry)
        {
            // The key shape depends on which fields are set: level and topic, level only, topic
            // only, or neither.
            if (loggingEntry.Level != LoggingLevel.Undefined && loggingEntry.Topic.Length > 0)
            {
                // Hashtable.Add throws on a duplicate key, so an existing entry under the same key
                // is removed first and the newest policy wins.
                if (loggingPolicies[loggingEntry.ApplicationType + "-" + loggingEntry.Level + "-" + loggingEntry.Topic] != null)
                {
                    loggingPolicies.Remove(loggingEntry.ApplicationType + "-" + loggingEntry.Level + "-" + loggingEntry.Topic);
                }

                loggingPolicies.Add(loggingEntry.ApplicationType + "-" + loggingEntry.Level + "-" + loggingEntry.Topic, loggingEntry);
                return;
            }

            if (loggingEntry.Level != LoggingLevel.Undefined)
            {
                if (loggingPolicies[loggingEntry.ApplicationType + "-" + loggingEntry.Level] != null)
                {
                    loggingPolicies.Remove(loggingEntry.ApplicationType + "-" + loggingEntry.Level);
                }

                loggingPolicies.Add(loggingEntry.ApplicationType + "-" + loggingEntry.Level, loggingEntry);
                return;
            }

            if (loggingEntry.Topic.Length > 0)
            {
                if (loggingPolicies[loggingEntry.ApplicationType + "-" + loggingEntry.Topic] != null)
                {
                    loggingPolicies.Remove(loggingEntry.ApplicationType + "-" + loggingEntry.Topic);
                }

                loggingPolicies.Add(loggingEntry.ApplicationType + "-" + loggingEntry.Topic, loggingEntry);
                return;
            }

            // With neither level nor topic set, the policy replaces the application type's entry,
            // such as the Run default set up in the constructor.
            if (loggingPolicies[loggingEntry.ApplicationType.ToString()] != null)
            {
                loggingPolicies.Remove(loggingEntry.ApplicationType.ToString());
            }

            loggingPolicies.Add(loggingEntry.ApplicationType.ToString(), loggingEntry);
        }


        public void SetEventLogConnector(IEventLogConnector connector)
        {
            eventLogConnector = connector;
        }

        public void SetFileLogConnector(IDataConnector connector)
        {
            fileLogConnector = connector;
            if (loggingDirectory != null)
            {
                var logPath = loggingDirectory + DateTime.Now.Ticks + ".log";
                connector.FilePath = logPath;
            }
        }

        public void SetDatabaseConnector(IDatabaseConnector connector)
        {
            databaseConnector = connector;
        }

        public void SetLogEntryFormat(IFormat format)
        {
            logEntryFormat = format;
        }

        public LoggingLevel LoggingLevel { get; set; }

        public void SetApplicationType(LoggingApplicationType loggingApplicationType)
        {
            applicationType = loggingApplicationType;
        }

        public void SetLoggingTransport(ILoggingTransport transport)
        {
            transporter = transport;
        }

        public static void LogError(string message)
        {
            Instance.Log(LoggingLevel.Error, "error", message);
        }

        public static void LogInfo(string message)
        {
            Instance.Log(LoggingLevel.Info, "info", message);
        }

        public void Log(LoggingLevel level, string topic, string message)
        {
            try
            {
                Log(level, Guid.Empty, topic, message);
            }
            catch (Exception e)
            {
                // Exceptions from the four-argument Log, including those raised before its lock,
                // end here on the console.
                Console.Out.WriteLine(e);
            }
        }

        private static string AssemblyVersion
        {
            // Gives the version of the assembly that holds this class.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public void Log(LoggingLevel level, Guid runId, string topic, string message)
        {
            var version = "v" + AssemblyVersion + ", ";
            if (!message.StartsWith(version))
                message = version + message;

            lock (locker)
            {
                try
                {
                    // Entries whose level compares below the LoggingLevel property are dropped
                    // before any sink is chosen.
                    if (level < LoggingLevel)
                    {
                        return;
                    }

                    var applicationType = this.applicationType;

                    var logEntry = new LogEntry
                        {
                            Level = level,
                            Message = message,
                            Topic = topic
                        };

                    // A run id switches the lookup to the Run application type, whatever type was
                    // set.
                    if (runId != Guid.Empty)
                    {
                        applicationType = LoggingApplicationType.Run;
                        logEntry.RunId = runId;
                    }

                    // Precedence, from lowest to highest, is event log, application-type policy,
                    // level policy, topic policy, then level-and-topic policy. Example: type Run,
                    // level Error, topic db, with Run set to Database and Run-db set to LogFile,
                    // sends the entry to the file connector.
                    var sink = LoggingSinkType.EventLog;

                    if (loggingPolicies[applicationType.ToString()] != null)
                        sink = ((ILoggingPolicyEntry) loggingPolicies[applicationType.ToString()]).SinkType;

                    if (loggingPolicies[applicationType + "-" + logEntry.Topic] != null)
                        sink = ((ILoggingPolicyEntry) loggingPolicies[applicationType + "-" + logEntry.Topic]).SinkType;
                    else if (loggingPolicies[applicationType + "-" + logEntry.Level] != null)
                        sink = ((ILoggingPolicyEntry) loggingPolicies[applicationType + "-" + logEntry.Level]).SinkType;

                    if (loggingPolicies[applicationType + "-" + logEntry.Level + "-" + logEntry.Topic] != null)
                        sink = ((ILoggingPolicyEntry) loggingPolicies[applicationType + "-" + logEntry.Level + "-" + logEntry.Topic]).SinkType;

                    if (sink == LoggingSinkType.Console)
                    {
                        Console.WriteLine(logEntry.Message);
                    }
                    else if (sink == LoggingSinkType.Database)
                    {
                        // With no format set, the database, event-log and file sinks write
                        // nothing.
                        logEntryFormat?.SaveDocument(logEntry, databaseConnector, null);
                    }
                    else if (sink == LoggingSinkType.EventLog)
                    {
                        logEntryFormat?.SaveDocument(logEntry, eventLogConnector, null);
                    }
                    else if (sink == LoggingSinkType.LogFile)
                    {
                        logEntryFormat?.SaveDocument(logEntry, fileLogConnector, null);
                    }
                    else if (sink == LoggingSinkType.Transport)
                    {
                        // Without a transport, the message goes to the event log through
                        // LogToEventLog.
                        if (transporter != null)
                            transporter.TransportLogMessage(level, topic, message);
                        else
                            LogToEventLog(level, topic, message, runId);
                    }
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Builds a fresh entry from the same values and saves it straight to the event-log
        /// connector, without consulting the policy table.
        /// </summary>
        private void LogToEventLog(LoggingLevel level, string topic, string message, Guid runId)
        {
            var logEntry = new LogEntry
                {
                    Level = level,
                    Message = message,
                    Topic = topic
                };

            if (runId != Guid.Empty)
                logEntry.RunId = runId;

            logEntryFormat.SaveDocument(logEntry, eventLogConnector, null);
        }

        /// <summary>
        /// Doubled braces are literal braces in string.Format, so FormatDocumentInfo(3, pdf, x1)
        /// gives publishedContentInfo: { actionId: 3, target: 'pdf', contentId: 'x1' }.
        /// </summary>
        public static string FormatDocumentInfo(int exportActionId, string targetFormatName, string documentId)
        {
            return string.Format("publishedContentInfo: {{ actionId: {0}, target: '{1}', contentId: '{2}' }}", exportActionId, targetFormatName, documentId);
        }
    }
}
