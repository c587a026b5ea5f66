/*
 * Sends log output as text lines over a local named pipe to PipedLogReceiver. Each message is two
 * lines, the numeric log level and then the text. A scope is a scope marker line followed by its
 * title, and a later endScope line closes it. Every level is reported as enabled, so filtering is
 * left to the logger factory.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Framework.TranslationLogging;

public class PipedLogClient : ILogger, IDisposable
{
    private NamedPipeClientStream pipeClient;
    private System.IO.StreamWriter pipeWriter;

    public PipedLogClient(string pipeName)
    {
        pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
        // Waits up to 5000 ms for the receiver's server end and throws if none appears, so the
        // receiver must already be listening.
        pipeClient.Connect(5000);
        pipeWriter = new StreamWriter(pipeClient);
        // AutoFlush sends each line at once, so the receiver sees messages as they are logged.
        pipeWriter.AutoFlush = true;
    }

    private class Scope : IDisposable
    {
        private System.IO.StreamWriter pipeWriter;
        private static string scopeStartSignal = "scope";
        private static string scopeEndSignal = "endScope";

        public Scope(StreamWriter pipeWriter, string title)
        {
            this.pipeWriter = pipeWriter;
            this.pipeWriter.WriteLine(scopeStartSignal);
            this.pipeWriter.WriteLine(title);
        }

        public void Dispose()
        {
            pipeWriter.WriteLine(scopeEndSignal);
        }
    }

    public IDisposable BeginScope<TState>(TState state)
    {
        // Nesting is kept on the receiving side because each endScope closes the most recently
        // opened scope.
        return new Scope(pipeWriter, OneLine(state.ToString()));
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return true;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        pipeWriter.WriteLine(((int)logLevel).ToString());
        pipeWriter.WriteLine(OneLine(formatter(state,exception)));
    }

    /// <summary>
    /// The receiver reads one line for each title or message, so line breaks become spaces.
    /// </summary>
    private static string OneLine(string text) => text?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');

    public void Close()
    {
        try
        {
            pipeWriter.Flush();
            pipeWriter.Close();
        }
        catch (IOException)
        {
            // The receiver may already have disconnected.
        }
        finally
        {
            pipeClient.Dispose();
        }
    }

    public void Dispose()
    {
        Close();
    }
}
