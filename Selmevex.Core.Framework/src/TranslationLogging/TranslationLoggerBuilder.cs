/*
 * Collects a minimum level for each output through chained calls, then Build creates one logger
 * that writes to every enabled output. An output is enabled when its level is below LogLevel.None,
 * which is the default for all of them. The report output is the exception: it is enabled whenever
 * a report was given. Build hands the providers it created to the returned TranslationLogger,
 * which disposes them when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Selmevex.Core.Framework.Documents;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic.Logging;

namespace Selmevex.Core.Framework.TranslationLogging;

    public class TranslationLoggerBuilder
    {
        /// <summary>
        /// LogLevel.None is the highest level, so a field left at it keeps that output off.
        /// </summary>
        private LogLevel consoleLevel = LogLevel.None;
        private LogLevel debugLevel = LogLevel.None;
        private LogLevel loggingDocumentLevel = LogLevel.None;
        private LogLevel fileLevel = LogLevel.None;
        private LogLevel pipeLevel = LogLevel.None;
        private LogLevel reportLevel = LogLevel.None;
        
        private string fileName;
        private bool fileShared;
        private string pipeName;
        private ImportExportReport report;

        private List<ILoggerProvider> arbitraryOutputs = new List<ILoggerProvider>();

        public TranslationLoggerBuilder Console(LogLevel level)
        {
            consoleLevel = level;
            return this;
        }

        public TranslationLoggerBuilder Debug(LogLevel level)
        {
            debugLevel = level;
            return this;
        }

        /// <summary>
        /// If this is this log level, it will log into a document at the end of the translation process.
        /// </summary>
        /// <param name="level">Minimum level to log to this output</param>
        /// <returns></returns>
        public TranslationLoggerBuilder LoggingDocument(LogLevel level)
        {
            loggingDocumentLevel = level;
            return this;
        }

        public TranslationLoggerBuilder File(LogLevel level, string fileName, bool shared = false)
        {
            this.fileName = fileName;
            this.fileLevel = level;
            fileShared = shared;
            return this;
        }

        public TranslationLoggerBuilder Pipe(LogLevel level, string pipeName)
        {
            this.pipeName = pipeName;
            pipeLevel = level;
            return this;
        }

        public TranslationLoggerBuilder Report(LogLevel level, ImportExportReport report )
        {
            this.report = report;
            reportLevel = level;
            return this;
        }

        /// <summary>
        /// These providers get no level filter and are not added to the dispose list, so the caller
        /// keeps ownership of them.
        /// </summary>
        public TranslationLoggerBuilder ArbitraryOutput( ILoggerProvider provider)
        {
            arbitraryOutputs.Add(provider);
            return this;
        }

        /// <summary>
        /// Each call creates new providers from the current settings, so calling it twice opens a
        /// second file writer, pipe connection and so on.
        /// </summary>
        public TranslationLogger Build()
        {
            // Filled inside the configure callback, which LoggerFactory.Create runs before it
            // returns, so the list is complete when the TranslationLogger is built.
            List<IDisposable> disposeOnLogEnd = new List<IDisposable>();
            ILoggerFactory loggerFactory = LoggerFactory.Create(builder =>
            {
                if (consoleLevel < LogLevel.None)
                {
                    SelmevexConsoleLoggerProvider consoleOutputProvider = new SelmevexConsoleLoggerProvider();
                    disposeOnLogEnd.Add(consoleOutputProvider);
                    // The filter passes messages at or above the chosen level. For example, with
                    // Warning, Information is dropped while Warning, Error and Critical are
                    // written.
                    builder.AddProvider(consoleOutputProvider).AddFilter<SelmevexConsoleLoggerProvider>(level => level >= consoleLevel);
                }

                if (debugLevel < LogLevel.None)
                {
                    SelmevexDebugLoggerProvider debugProvider = new SelmevexDebugLoggerProvider();
                    disposeOnLogEnd.Add(debugProvider);
                    builder.AddProvider(debugProvider).AddFilter<SelmevexDebugLoggerProvider>(level => level >= debugLevel);
                }

                if (loggingDocumentLevel < LogLevel.None)
                {
                    LoggingDocumentProvider documentProvider = new LoggingDocumentProvider("translation");
                    disposeOnLogEnd.Add(documentProvider);
                    builder.AddProvider(documentProvider).AddFilter<LoggingDocumentProvider>(level => level >= loggingDocumentLevel);
                }

                if (fileLevel < LogLevel.None)
                {
                    SelmevexFileLoggerProvider fileProvider = new SelmevexFileLoggerProvider(fileName, fileShared);
                    disposeOnLogEnd.Add(fileProvider);
                    builder.AddProvider(fileProvider).AddFilter<SelmevexFileLoggerProvider>(level => level >= fileLevel);
                }

                if (pipeLevel < LogLevel.None)
                {
                    PipedLogClientProvider pipeProvider = new PipedLogClientProvider(pipeName);
                    disposeOnLogEnd.Add(pipeProvider);
                    builder.AddProvider(pipeProvider).AddFilter<PipedLogClientProvider>(level => level >= pipeLevel);
                }

                // Only the presence of a report decides this output, and reportLevel serves just
                // as its filter.
                if (report != null)
                {
                    SelmevexImportReportLoggerProvider reportProvider = new SelmevexImportReportLoggerProvider(report);
                    disposeOnLogEnd.Add(reportProvider);
                    builder.AddProvider(reportProvider).AddFilter<SelmevexImportReportLoggerProvider>(level => level >= reportLevel);
                }

                foreach (var provider in arbitraryOutputs)
                {
                    builder.AddProvider(provider);
                }

            });
            // Creating the logger asks each provider for its logger, so a configured pipe client
            // connects here and may block for up to five seconds waiting for a receiver.
            var nativeLogger = loggerFactory.CreateLogger<TranslationLogger>();
            // The factory is disposed right away, but the logger created from it is still used
            // afterwards. The providers are disposed later through the returned TranslationLogger.
            loggerFactory.Dispose();
            return new TranslationLogger(nativeLogger, disposeOnLogEnd);
        }
    }
