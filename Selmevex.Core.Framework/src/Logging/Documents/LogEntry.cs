/*
 * Holds one log record whose setters each mark the document dirty through SetDirty, so
 * CoreLogEntryFormat can tell whether it needs writing. The date is kept in UTC and offered both
 * as local and as UTC time. The level is also exposed as an event-log entry type.
 */
using System;
using System.Diagnostics;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.Logging.Documents
{
	public class LogEntry : CoreDatabaseAnonymousDocument
	{
		public const string FormatIdentifier = "Selmevex Core Log";

		/// <summary>
		/// The run identifier
		/// </summary>
		private Guid runId;

		public Guid RunId
		{
			get => runId;
			set {
				SetDirty();
				runId = value;
			}
		}

		private string message = "";

		public string Topic
		{
			get => topic;
			set {
				SetDirty();
				topic = value;
			}
		}


		public string Message
		{
			get => message;
			set {
				SetDirty();
				message = value;
			}
		}

		private string topic = "";
		/// <summary>
		/// Defaults to the creation time, stored in UTC.
		/// </summary>
		private DateTime logDate = DateTime.Now.ToUniversalTime();

		public DateTime LogDate
		{
			// A local value set through LogDate is stored as UTC and read back as local.
			// LogDateUTC reads and writes the stored value unchanged.
			get => logDate.ToLocalTime();
			set {
				SetDirty();
				logDate = value.ToUniversalTime();
			}
		}

		public DateTime LogDateUTC
		{
			get => logDate;
			set {
				SetDirty();
				logDate = value;
			}
		}

		private LoggingLevel level = LoggingLevel.Error;

		public LoggingLevel Level
		{
			get => level;
			set {
				SetDirty();
				level = value;
			}
		}

        public EventLogEntryType EventLogLevel
        {
            get
            {
                var result = EventLogEntryType.Error;
                switch (level)
                {
                    case LoggingLevel.Debug:
                    case LoggingLevel.Info:
                        result = EventLogEntryType.Information;
                        break;
                    case LoggingLevel.Error:
                    case LoggingLevel.Fatal:
                        result = EventLogEntryType.Error;
                        break;
                    case LoggingLevel.Warn:
                        result = EventLogEntryType.Warning;
                        break;
                    default:
                        break;
                }

                return result;
            }
            set
            {
                SetDirty();
                // Unknown types leave the level at Error. Information maps back to Debug, so an
                // Info entry read out as Information comes back as Debug.
                level = LoggingLevel.Error;
                switch (value)
                {
                    case EventLogEntryType.Information:
                        level = LoggingLevel.Debug;
                        break;
                    case EventLogEntryType.Error:
                        level = LoggingLevel.Error;
                        break;
                    case EventLogEntryType.Warning:
                        level = LoggingLevel.Warn;
                        break;
                }
            }
        }

        /// <summary>
        /// This property is not dirty-tracked. CoreLogEntryFormat fills it with Message just before
        /// an event-log save.
        /// </summary>
        public string SerializableFormat { get; set; }
    }
}
