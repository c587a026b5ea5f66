/*
 * Covers TranslationLogger as built by TranslationLoggerBuilder. The tests check a file sink that
 * filters by level, a file that each logger starts over unless it is opened as shared, and a named
 * pipe that carries messages from a sender logger to a PipedLogReceiver feeding another logger.
 * CollectingLoggerProvider is that other logger's output; it keeps each formatted message in a
 * concurrent queue that the test polls.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Microsoft.Extensions.Logging;
using Selmevex.Core.Framework.TranslationLogging;
using Xunit;

namespace Selmevex.Tests.Framework
{
    public class TranslationLoggingTests
    {
        [Fact]
        public void AFileLogKeepsTheMessagesAtOrAboveItsLevel()
        {
            using (var folder = new TestFolder())
            {
                string file = folder.File("translation.log");
                using (TranslationLogger logger = new TranslationLoggerBuilder().File(LogLevel.Information, file).Build())
                {
                    // Debug is below the Information level and is dropped; Warning and Error are
                    // at or above it and are kept.
                    logger.LogDebug("not kept");
                    logger.LogWarning("kept warning");
                    logger.Log(LogLevel.Error, "kept error");
                }

                string text = File.ReadAllText(file);
                Assert.Contains("kept warning", text);
                Assert.Contains("kept error", text);
                Assert.DoesNotContain("not kept", text);
            }
        }

        [Fact]
        public void AFileLogStartsEmptyAndASharedOneIsAppendedToByEveryLogger()
        {
            using (var folder = new TestFolder())
            {
                string file = folder.File("translation.log");
                // Without the shared flag, each logger starts the file afresh, so the longer first
                // message is gone after the second run.
                foreach (string message in new[] { "a longer first run", "second" })
                {
                    using (TranslationLogger logger = new TranslationLoggerBuilder().File(LogLevel.Information, file).Build())
                        logger.LogWarning(message);
                }

                // Passing true opens the file as shared: both loggers append after "second", in
                // the order they log. That gives 1 + 2 = 3 lines.
                using (TranslationLogger first = new TranslationLoggerBuilder().File(LogLevel.Information, file, true).Build())
                using (TranslationLogger other = new TranslationLoggerBuilder().File(LogLevel.Information, file, true).Build())
                {
                    first.LogWarning("from the first");
                    other.LogWarning("from the other");
                }

                string[] lines = File.ReadAllLines(file);
                Assert.Equal(3, lines.Length);
                Assert.EndsWith("second", lines[0]);
                Assert.EndsWith("from the first", lines[1]);
                Assert.EndsWith("from the other", lines[2]);
            }
        }

        [Fact]
        public void APipedLogReachesTheReceiversLogger()
        {
            // The "N" format gives 32 hex digits without hyphens, so each run uses a pipe name of
            // its own.
            string pipeName = "selmevex-test-" + Guid.NewGuid().ToString("N");
            var received = new CollectingLoggerProvider();
            using (TranslationLogger receiver = new TranslationLoggerBuilder().ArbitraryOutput(received).Build())
            using (new PipedLogReceiver(receiver, pipeName))
            {
                // The sender logs at Information, so only the warning is sent; disposing it ends
                // the sending before the wait starts.
                using (TranslationLogger sender = new TranslationLoggerBuilder().Pipe(LogLevel.Information, pipeName).Build())
                {
                    sender.LogDebug("below the pipe's level");
                    sender.LogWarning("sent through the pipe");
                }

                // Polls up to 50 × 100 ms, 5 seconds in all, stopping as soon as the first message
                // has arrived.
                for (int i = 0; i < 50 && received.Messages.IsEmpty; i++)
                    Thread.Sleep(100);
            }

            Assert.Equal(new[] { "sent through the pipe" }, received.Messages);
        }

        /// <summary>Keeps the messages logged to it.</summary>
        private sealed class CollectingLoggerProvider : ILoggerProvider, ILogger
        {
            public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

            /// <summary>
            /// Returns itself for every category, so all messages land in the one queue.
            /// </summary>
            public ILogger CreateLogger(string categoryName) => this;

            /// <summary>
            /// The formatter turns the state and exception into the text that is kept.
            /// </summary>
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
                => Messages.Enqueue(formatter(state, exception));

            /// <summary>
            /// Every level is enabled here, so the only filtering the pipe test sees is the
            /// sender's level.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => true;

            public IDisposable BeginScope<TState>(TState state) => null;

            public void Dispose()
            {
            }
        }
    }
}
