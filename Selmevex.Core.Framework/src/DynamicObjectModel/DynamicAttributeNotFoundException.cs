/*
 * Exception that carries the attribute id that was not found and a text description of the object
 * searched. DynamicObject raises it with the wrapped object's ToString as that description.
 */
using System;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// An exception thrown when a DynamicAttributeId is not found on a DynamicObject.
    /// </summary>
    [Serializable]
    public class DynamicAttributeNotFoundException : Exception
    {
        public DynamicAttributeNotFoundException(string message, DynamicAttributeId sourceId, string sourceObjectDescription)
            : base(message)
        {
            SourceId = sourceId;
            SourceObjectDescription = sourceObjectDescription;
        }

        public string SourceObjectDescription { get; }

        public DynamicAttributeId SourceId { get; }
    }
}
