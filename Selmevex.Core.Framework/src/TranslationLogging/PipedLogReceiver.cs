/*
 * Runs the server end of the log pipe and replays what a PipedLogClient sends into a local
 * ILogger. The constructor starts an asynchronous wait for a connection, and once the client
 * connects, the callback starts a background task that reads lines until the pipe closes or
 * Dispose cancels. A number line sets the level for the messages after it. Scope and endScope
 * lines open and close scopes kept on a stack, and any other line is logged at the current level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Framework.TranslationLogging;

public class PipedLogReceiver: IDisposable
{
    private NamedPipeServerStream pipeServer;
    private StreamReader pipeReader;
    private Task runningTask;
    private CancellationTokenSource receiverCancellationToken;
    private ILogger logger;
    private IAsyncResult connectionResult;
    private Stack<IDisposable> logScopes = new Stack<IDisposable>();

    public PipedLogReceiver(ILogger logger, string pipeName)
    {
        this.logger = logger;
        receiverCancellationToken = new CancellationTokenSource();
        // Only one instance is allowed, so a single client connection is accepted. The log is read
        // line by line, so byte mode serves, and it is the mode Mono supports.
        pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        try
        {
            // Returns at once. BeginReceivingMessages runs when a client connects, and its catch
            // handles the pipe being disposed before a client arrived.
            connectionResult = pipeServer.BeginWaitForConnection(BeginReceivingMessages, null);
        }
        catch (ObjectDisposedException e)
        {
            Console.WriteLine(e.Message);
        }
    }
    
    private void BeginReceivingMessages(IAsyncResult asyncResult)
    {
        try
        {
            pipeServer.EndWaitForConnection(asyncResult);
            runningTask = Task.Run(() => { ReceiveLogMessages(logger, receiverCancellationToken.Token); });
        }
        catch (ObjectDisposedException e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async void ReceiveLogMessages(ILogger logger, CancellationToken cancellationToken)
    {
        using (pipeReader = new StreamReader(pipeServer))
        {
            // Messages that arrive before any level line are logged at Debug.
            LogLevel logLevel = LogLevel.Debug;
            try
            {
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested || !pipeServer.IsConnected)
                    {
                        break;
                    }

                    var line = await pipeReader.ReadLineAsync();
                    if (line == null)
                    {
                        // A null line means end of stream; the loop returns to the connection and
                        // cancellation checks, which end it once the client has gone.
                        continue;
                    }

                    if (int.TryParse(line, out int result))
                    {
                        logLevel = (LogLevel)result;
                    }
                    else if (line.StartsWith("scope"))
                    {
                        // The scope title is the line right after the marker.
                        string scopeTitle = await pipeReader.ReadLineAsync();
                        logScopes.Push(logger.BeginScope(scopeTitle));
                    }
                    else if(line.StartsWith("endScope"))
                    {
                        // Closes the innermost open scope, matching the order the client opened
                        // them in.
                        logScopes.Pop().Dispose();
                    }
                    else
                    {
                        logger.Log(logLevel, line);
                    }
                }
            }
            catch (ObjectDisposedException e)
            {
                Console.WriteLine(e.Message);
                return;
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message);
                return;
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine(e.Message);
                return;
            }


        }
    }

    public void Dispose()
    {
        // Once the pipe is closed, the read loop ends, either through its connection check or
        // through one of the exceptions it catches.
        pipeServer.Close();
        pipeServer.Dispose();
        pipeReader?.Dispose();
        receiverCancellationToken.Cancel();
      
    }
}
