namespace Selmevex.Core.Framework.Logging
{
    /// <summary>
    /// Severities of an entry in the log.
    /// </summary>
    public enum LoggingLevel
    {
        /// <summary>
        /// Ordered by severity, from 0 to 4, so level comparisons work. None is placed at 1000, far
        /// above every real level.
        /// </summary>
        Debug = 0,
        Info,
        Warn,
        Error,
        Fatal,
        Undefined,

        /// <summary>
        /// The Workstation's name for a fatal entry; it is logged as Fatal.
        /// </summary>
        MessageFatal = Fatal,
        None = 1000
    }
}
