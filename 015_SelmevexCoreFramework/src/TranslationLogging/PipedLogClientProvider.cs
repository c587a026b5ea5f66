using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Framework.TranslationLogging;

/// <summary>
/// Each call to CreateLogger opens its own pipe connection, and all of them are closed together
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
        var logger = new PipedLogClient(pipeName);
        createdClients.Add(logger);
        return logger;
    }

    public void Dispose()
    {
        foreach (var client in createdClients)
        {
            client.Dispose();
        }
    }
}
