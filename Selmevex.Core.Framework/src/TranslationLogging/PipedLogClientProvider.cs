using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Framework.TranslationLogging;

/// <summary>
/// All calls to CreateLogger share a single pipe connection, which is closed
/// when the provider is disposed.
/// </summary>
public class PipedLogClientProvider : ILoggerProvider
{
    private string pipeName;
    private List<PipedLogClient> createdClients = new List<PipedLogClient>();

    public PipedLogClientProvider(string pipeName)
    {
        this.pipeName = pipeName;

    }
    
    public ILogger CreateLogger(string categoryName)
    {
        lock (createdClients)
        {
            if (createdClients.Count > 0)
            {
                return createdClients[0];
            }
            var logger = new PipedLogClient(pipeName);
            createdClients.Add(logger);
            return logger;
        }
    }

    public void Dispose()
    {
        foreach (var client in createdClients)
        {
            client.Dispose();
        }
    }
}
