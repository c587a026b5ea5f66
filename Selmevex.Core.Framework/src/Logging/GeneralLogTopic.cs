/*
 * Fixed topic strings that suit the string topic parameter of ILoggingDocument.Log and
 * ILoggingTransport.TransportLogMessage, and the Topic of ILoggingPolicyEntry.
 */
namespace Selmevex.Core.Framework.Logging
{
    /// <summary>
    /// General topics used when writing log entries.
    /// </summary>
    public static class GeneralLogTopic
    {
        /// <summary>
        /// Being const, each value is copied into every assembly that uses it, so changing one
        /// needs those assemblies rebuilt.
        /// </summary>
        public const string Debug = "debug";
        public const string Error = "error";
        public const string Fatal = "fatal";
        public const string Info = "info";
        public const string HealthCheck = "health check";
        public const string EnvironmentInformation = "environment information";
        public const string ProcessCommunication = "process communication";
        public const string ActionBeingPerformed = "action being performed";
        public const string Licensing = "licensing";
        public const string Messaging = "messaging";
        public const string Preferences = "preferences";
        public const string Kernel = "kernel";
        public const string AssigningRuns = "assigning runs";
        public const string StartingProcess = "starting process";
        public const string Translation = "translation";
    }
}
