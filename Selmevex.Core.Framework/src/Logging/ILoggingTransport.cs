/*
 * Delivery hook for a log entry; ILoggingDocument.SetLoggingTransport takes one.
 */
namespace Selmevex.Core.Framework.Logging
{
    public interface ILoggingTransport
    {
        void TransportLogMessage(LoggingLevel level, string topic, string message);
    }
}
