namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// Specifies the status of an attribute data connector.
    /// </summary>
    public class AttributeDataConnectorStatus
    {
        /// <summary>
        /// The message is empty for the Normal state and holds the reason for the Offline state.
        /// </summary>
        public AttributeDataConnectorStatus(AttributeDataConnectorState state, string message)
        {
            State = state;
            Message = message;
        }

        public AttributeDataConnectorState State { get; }

        public string Message { get; }
    }
}
