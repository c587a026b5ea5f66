/*
 * Reads and writes LogEntry documents through the connector it is given: a database table, an
 * event log, or a text file with one entry per line. SaveDocument inserts a row, passes the entry
 * to the event-log connector, or appends a line built by ConvertToSavableString. The retrieve
 * methods read entries back, parsing file and event-log text with RecoverFromSavableString. The
 * escaping helpers keep returns, backslashes and topic colons from breaking the line format, and
 * undo that escaping on reading.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Logging.Documents;

namespace Selmevex.Core.Framework.Logging.Formats
{
	public class CoreLogEntryFormat : CoreFormat
	{
		/// <summary>
		/// This column order fixes row[0], row[1] and row[2] in the retrieve methods as run id,
		/// message and date.
		/// </summary>
		private const string LOGENTRIES_COLS = "run_fk, message, log_date";

		/// <summary>
		/// READUNCOMMITTED reads without waiting on row locks, so rows from open transactions may
		/// show.
		/// </summary>
		const string SQL_SELECTLOGENTRIES =
			"SELECT " + LOGENTRIES_COLS + " " +
			 "FROM log_entries WITH (READUNCOMMITTED)";

		const string SQL_SELECTLOGENTRIESBYPARENT =
			 "SELECT " + LOGENTRIES_COLS + " " +
			 "FROM log_entries WITH (READUNCOMMITTED) " +
			 "WHERE run_fk=@parent_pk ORDER BY log_date ASC";

		const string SQL_INSERTLOGENTRY =
			"INSERT INTO log_entries (run_fk, message, log_date ) " +
				"VALUES (@run_fk, @message, @log_date)";

		#region properties

		#region IFormat properties
		public override FormatId Id => new FormatId(new Guid("86A4AFAB-7FBF-4bb3-B7F6-433C3B7407D6"), nameof(CoreLogEntryFormat));

        public override string GetPopularName()
		{
			return nameof(CoreLogEntryFormat);
		}

		public override uint GetFormatGroupType()
		{
			return 2;
		}

		#endregion IFormat properties

		#endregion properties

		#region IMethods
		public override bool SaveDocument(object document, IDataConnector dataConnector, ProgressTracker progressTracker)
		{
			var result = 0;
			var rowsAffected = true;

			if (document is LogEntry)
			{
				var logEntry = (LogEntry)document;
				if (dataConnector.GetDataConnectorType() == DataConnectorType.Database)
				{
					var hashTableToSaveLogEntry = new Hashtable
					{
						{ "@run_fk", logEntry.RunId },
						{ "@message", logEntry.Message },
						{ "@log_date", logEntry.LogDateUTC }
					};

					// Only new or changed entries are written, always as an insert. Either way the
					// entry is then marked clean and persisted.
					if (!logEntry.IsPersisted || logEntry.IsDirty)
						result = ((IDatabaseConnector) dataConnector).NonQuery(SQL_INSERTLOGENTRY, hashTableToSaveLogEntry);
					else
						rowsAffected = false;

					logEntry.IsDirty = false;
					logEntry.IsPersisted = true;
				}
				else if (dataConnector is CoreEventLogConnector)
				{
					// SerializableFormat is filled with the message alone before the entry goes to
					// the event-log connector.
					logEntry.SerializableFormat = logEntry.Message;
					((CoreEventLogConnector)dataConnector).SaveObject(logEntry);
				}
				else if (dataConnector.GetDataConnectorType() == DataConnectorType.File)
				{
					// Convert to a savable string
					var savableString = ConvertToSavableString(logEntry);

					dataConnector.OpenWriteStream();
					var stream = dataConnector.DataStream;
					// Seeking to the end appends the new line after earlier entries.
					stream.Seek(0, System.IO.SeekOrigin.End);

					var bytes = System.Text.Encoding.UTF8.GetBytes(savableString);

					stream.Write(bytes, 0, bytes.Length);

					// Close the stream
					stream.Close();
				}
				else
				{
					throw new NotImplementedException();
				}
			}
			else
				throw new Exception("Can only use LogEntry documents when saving using the Batch format.");

			// This parses as ((result == 0) & rowsAffected) ? false : true. Event-log and file
			// saves leave 0 and true, so they return false. An insert affecting one row returns
			// true, and a skipped insert, with rowsAffected false, also returns true.
			return result == 0 & rowsAffected ? false : true;
		}

		public override ArrayList RetrieveDocuments(System.Collections.Hashtable filters, IDataConnector dataConnector)
		{
			var result = new ArrayList();
			if (dataConnector.GetDataConnectorType() == DataConnectorType.Database)
			{
				var parameters = new Hashtable();
				var query = SQL_SELECTLOGENTRIES;

				// With a parent filter, only that run's entries are read, oldest first.
				if (filters[FilterHashKeys.ParentGuid] != null)
				{
					query = SQL_SELECTLOGENTRIESBYPARENT;
					parameters.Add("@parent_pk", filters[FilterHashKeys.ParentGuid]);
				}

				foreach (Hashtable row in ((IDatabaseConnector) dataConnector).Query(query, parameters))
				{
					var logEntry = new LogEntry
					{
						RunId = (Guid) row[0],
						Message = (string) row[1],
						LogDateUTC = (DateTime) row[2],
						IsDirty = false,
						IsPersisted = true
					};
                    result.Add(logEntry);
				}
			}
			else if (dataConnector is IEventLogConnector)
			{
				var connector = (IEventLogConnector) dataConnector;

				// Event-log text is parsed the same way as file lines.
				foreach (var str in connector.GetEventLogs())
				{
					var logEntry = RecoverFromSavableString(str);
					result.Add(logEntry);
				}
			}
			else if (dataConnector.GetDataConnectorType() == DataConnectorType.File)
			{
				// Open the stream
				dataConnector.ReadStream();

				var reader = new System.IO.StreamReader(dataConnector.DataStream);
				var line = reader.ReadLine();

				while (line != null)
				{
					var logEntry = RecoverFromSavableString(line);
					result.Add(logEntry);
					line = reader.ReadLine();
				}
			}
			else
			{
				throw new NotImplementedException();
			}
			return result;
		}

		/// <summary>
		/// Each row overwrites the previous result, so the last row is returned, or null when none
		/// match.
		/// </summary>
		public override IDocument RetrieveDocument(Hashtable filters, IDataConnector dataConnector)
		{
			LogEntry result = null;
			if (dataConnector.GetDataConnectorType() == DataConnectorType.Database)
			{
				var parameters = new Hashtable();
				var query = SQL_SELECTLOGENTRIES;

				if (filters[FilterHashKeys.Guid] != null)
				{
					parameters.Add("@guid", filters[FilterHashKeys.Guid]);
					// Without a Guid filter, the plain select runs with no WHERE clause.
					query = query + " where log_entry_pk = @guid";
				}

				foreach (Hashtable row in ((IDatabaseConnector) dataConnector).Query(query, parameters))
				{
					result = new LogEntry
					{
						RunId = (Guid) row[0],
						Message = (string) row[1],
						LogDateUTC = (DateTime) row[2],
						IsDirty = false, IsPersisted = true
					};
                }
			}
			else
			{
				throw new NotImplementedException();
			}

			return result;
		}

		public override bool DeleteDocument(IDocument document, IDataConnector dataConnector)
		{
			throw new NotImplementedException("Can not delete log entries.");
		}

		#region overrides

		public sealed override int ReadBit => 0;
        public sealed override int WriteBit => 0;

        #endregion overrides

		#endregion IMethods

		/// <summary>
		/// Produces one line: run id, the persisted flag in parentheses, UTC ticks, then level,
		/// topic and message separated by colons, ended by CR LF. A topic db:x becomes
		/// db&amp;colon;x, and returns in the message become the two-character texts \r and \n, so
		/// the entry stays on one line.
		/// </summary>
		private static string ConvertToSavableString(LogEntry logEntry)
		{
			// Convert any returns that might be in the contents to be savable
			var contents = ConvertReturns(logEntry.Message);
			var logLevel = LoggingUtility.ConvertLogLevel(logEntry.Level);
			var topic = ConvertColons(ConvertReturns(logEntry.Topic));
			return logEntry.RunId + "(" + logEntry.IsPersisted + ")" + logEntry.LogDateUTC.Ticks + ":" + logLevel + ":" + topic + ":" + contents + "\r\n";
		}

		/// <summary>
		/// Falls back to an entry holding only the raw line as Message when a delimiter is missing
		/// or any part fails to parse, because fields are assigned only after every part has
		/// parsed.
		/// </summary>
		private static LogEntry RecoverFromSavableString(string str)
        {
            var result = new LogEntry();

			//message is created first that way there is something to log even if an exception is thrown.
			result.Message = str;

            try
            {
                // Parse out the pieces
                var idx = str.IndexOf("(", StringComparison.Ordinal);

                if (idx == -1)
                    return result;

                var runId = str.Substring(0, idx);

                var id = new Guid(runId);
                str = str.Substring(idx + 1);
                idx = str.IndexOf(")", StringComparison.Ordinal);

                if (idx == -1)
                    return result;

                var persisted = bool.Parse(str.Substring(0, idx));
                str = str.Substring(idx + 1);
                idx = str.IndexOf(":", StringComparison.Ordinal);

                if (idx == -1)
                    return result;

                var ticks = str.Substring(0, idx);
                // Ticks are read as an invariant-culture number and become the stored UTC date.
                var date = new DateTime(long.Parse(ticks, CultureInfo.InvariantCulture));
                str = str.Substring(idx + 1);
                idx = str.IndexOf(":", StringComparison.Ordinal);

                if (idx == -1)
                    return result;

                var logLevelAsString = str.Substring(0, idx);
                var logLevel = LoggingUtility.ConvertLogLevel(logLevelAsString);
                str = str.Substring(idx + 1);
                idx = str.IndexOf(":", StringComparison.Ordinal);

                if (idx == -1)
                    return result;

                var topic = str.Substring(0, idx);

                // Undoes what ConvertToSavableString escaped: "&colon;" and the returns.
                topic = RestoreReturns(topic.Replace("&colon;", ":"));
                // The message is the rest of the line, so colons in it need no escaping. Only the
                // topic must be free of colons.
                var contents = str.Substring(idx + 1);

                contents = RestoreReturns(contents);

                // Fill in the log entry
                result.RunId = id;
                result.IsPersisted = persisted;
                result.LogDateUTC = date;
                result.Level = logLevel;
                result.Topic = topic;
                result.Message = contents;
            }
            catch (Exception)
            {
                // do nothing
            }
			return result;
		}

		private static string ConvertReturns(string stringToConvert)
		{
			// The backslash is escaped too, so that a path such as C:\new does not read back with a return.
			stringToConvert = stringToConvert.Replace("\\", "\\\\");
			// "\r\n" is replaced before "\r" and "\n" so that it becomes one escape and not two separate ones.
			stringToConvert = stringToConvert.Replace("\r\n", "\\r\\n");
			stringToConvert = stringToConvert.Replace("\r", "\\r");
			stringToConvert = stringToConvert.Replace("\n", "\\n");
			return stringToConvert;
		}

		/// <summary>
		/// The regex takes backslash pairs from left to right, so the text backslash, backslash, n
		/// becomes a backslash then n, not a return.
		/// </summary>
		private static string RestoreReturns(string stringToConvert)
		{
			// One pass, so that an escaped backslash followed by "r" or "n" stays as it was.
			return Regex.Replace(stringToConvert, @"\\[\\rn]", m => m.Value == "\\r" ? "\r" : m.Value == "\\n" ? "\n" : "\\");
		}

		/// <summary>
		/// Applied to the topic only, after ConvertReturns, and RecoverFromSavableString turns
		/// &amp;colon; back into a colon.
		/// </summary>
		private static string ConvertColons(string stringToConvert)
		{
			//convert : to &colon;
			stringToConvert = stringToConvert.Replace(":", "&colon;");
			return stringToConvert;
		}
	}
}
