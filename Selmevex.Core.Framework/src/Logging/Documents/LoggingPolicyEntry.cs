/*
 * Holds one logging policy: which sink to use for an application type, optionally narrowed by
 * level and topic.
 */
using System;

namespace Selmevex.Core.Framework.Logging.Documents
{
	/// <summary>
	/// This class is used to hold setings for logging policies.
	/// </summary>
	[Serializable]
	public class LoggingPolicyEntry : ILoggingPolicyEntry
	{
		private LoggingApplicationType applicationType = LoggingApplicationType.Unspecified;
		LoggingSinkType sinkType;
		/// <summary>
		/// The level defaults to Undefined and the topic to empty, so AddLoggingPolicy keys such an
		/// entry by application type alone.
		/// </summary>
		private LoggingLevel level = LoggingLevel.Undefined;
		private string topic = "";

		#region properties
		public LoggingApplicationType ApplicationType
		{
			get => applicationType;
            set => applicationType = value;
        }

		public LoggingSinkType SinkType
		{
			get => sinkType;
            set => sinkType = value;
        }

		public LoggingLevel Level
		{
			get => level;
            set => level = value;
        }

		public string Topic
		{
			get => topic;
            set => topic = value;
        }

        #endregion properties
	}
}
