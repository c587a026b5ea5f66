/*
 * Base class for loggers that write each entry as one text line: the time, the level padded to 11
 * characters with a colon, tabs for scope depth, then the message. Subclasses choose where each
 * line goes by overriding WriteLine. Scopes are printed lazily: BeginScope only pushes a title
 * onto PendingScope. Just before the next entry, headers for pending scopes are written and the
 * titles move to ResolvedScope. A scope opened and closed with no entry in between prints nothing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.TranslationLogging
{
    abstract class SelmevexFormattedLogger : ILogger
    {
        /// <summary>
        /// PendingScope holds scope titles not yet printed, and ResolvedScope holds those whose
        /// headers are written. Both are instance state, so each logger indents on its own.
        /// </summary>
        public Stack<string> PendingScope = new Stack<string>();
        public Stack<string> ResolvedScope = new Stack<string>();

        /// <summary>
        /// The current indent. Depth zero still gets one tab.
        /// </summary>
        public string tabs = "\t";
        /// <summary>
        /// A row of dashes as long as a formatted time ("hh:mm:ss.fff" gives 12 characters). Header
        /// lines use it so their columns line up with entries.
        /// </summary>
        string emptyDateTime = EmptyDateTimeString();

        protected abstract void WriteLine(string line);

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // "Information" is the longest level name, at 11 characters, so "Warning" gets four
            // trailing spaces. An exception is added on a new line in its ToString form.
            ResolveScope();
            WriteLine(
                DateTimeToString(DateTime.UtcNow) + "\t"
                                                  + logLevel.ToString().PadRight(11)
                                                  + ":" + tabs
                                                  + formatter(state, exception)
                                                  + (exception != null ? Environment.NewLine + exception : ""));
        }

        static string DateTimeToString(DateTime dateTime)
        {
            // "hh" is a 12-hour hour with no AM/PM marker. The caller passes UTC.
            return dateTime.ToString("hh:mm:ss.fff");
        }

        private void ResolveScope()
        {
            // The indent is rebuilt from the resolved depth. For example, with one resolved scope
            // and pending "A" then "B", Reverse gives push order. "A" prints with two tabs and "B"
            // with three, and the entry that follows gets four.
            tabs = new string('\t', 1 + ResolvedScope.Count);
            foreach (String scopeName in PendingScope.Reverse())
            {
                WriteLine(emptyDateTime + "\t------------" + tabs + scopeName);
                ResolvedScope.Push(scopeName);
                tabs += "\t";
            }
            PendingScope.Clear();
        }

        static string EmptyDateTimeString()
        {
            string dateTimeString = DateTimeToString(DateTime.UtcNow);
            return new string('-', dateTimeString.Length);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Every level is accepted, so this class does no filtering.
            return true;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return new SelmevexFormattedLoggerScope(this, state.ToString());
        }

        public void PushScope(string title)
        {
            PendingScope.Push(title);
        }

        /// <summary>
        /// Closing a scope whose header was never printed only drops it from PendingScope.
        /// Otherwise the innermost printed scope is removed. The indent is recomputed on the next
        /// Log call, not here.
        /// </summary>
        public void PopScope()
        {
            if (PendingScope.Count > 0)
            {
                PendingScope.Pop();
            }
            else
            {
                if (ResolvedScope.Count > 0)
                {
                    ResolvedScope.Pop();
                }
                else
                {
                    // not balanced with pushes and pops
                }
            }
        }

        /// <summary>
        /// Pushes its title when created and pops a scope when disposed. Disposing it twice pops
        /// twice.
        /// </summary>
        class SelmevexFormattedLoggerScope : IDisposable
        {
            SelmevexFormattedLogger logger;

            public SelmevexFormattedLoggerScope(SelmevexFormattedLogger logger, string message)
            {
                this.logger = logger;
                logger.PushScope(message);
            }

            public void Dispose()
            {
                logger.PopScope();
            }
        }
    }
}
