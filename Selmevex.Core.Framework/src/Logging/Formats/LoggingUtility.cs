/*
 * Converts logging levels to and from their names, using the same spellings in both directions so
 * a written level reads back as itself.
 */
using Selmevex.Core.Framework.Logging.Documents;

namespace Selmevex.Core.Framework.Logging.Formats
{
    public static class LoggingUtility
    {
        public static string ConvertLogLevel(LoggingLevel level)
        {
            switch (level)
            {
                case LoggingLevel.Debug:
                    return "Debug";
                case LoggingLevel.Error:
                    return "Error";
                case LoggingLevel.Fatal:
                    return "Fatal";
                case LoggingLevel.Info:
                    return "Info";
                case LoggingLevel.Warn:
                    return "Warn";
                case LoggingLevel.None:
                    return "None";
            }
            // Any other value, such as Undefined, becomes this text, which the string overload
            // maps back to Undefined.
            return "Undefined Logging Level";
        }
        public static LoggingLevel ConvertLogLevel(string level)
        {
            // Matching is exact and case-sensitive: Info gives Info, but info gives Undefined.
            switch (level)
            {
                case "Debug":
                    return LoggingLevel.Debug;
                case "Error":
                    return LoggingLevel.Error;
                case "Fatal":
                    return LoggingLevel.Fatal;
                case "Info":
                    return LoggingLevel.Info;
                case "Warn":
                    return LoggingLevel.Warn;
                case "None":
                    return LoggingLevel.None;
            }
            // Callers treat Undefined as no match, so SetPreferences keeps its current level.
            return LoggingLevel.Undefined;
        }
    }
}
