/*
 * A data connector that also lists event logs as strings.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Connectors
{
    public interface IEventLogConnector : IDataConnector
    {
        IEnumerable<string> GetEventLogs();
    }
}
