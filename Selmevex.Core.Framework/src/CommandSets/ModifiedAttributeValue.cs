/*
 * Holds the new value for one dynamic attribute, with its id and declared type. It can also keep
 * the value that was replaced.
 */
using System;

namespace Selmevex.Core.Framework.CommandSets
{
    public class ModifiedAttributeValue
    {
        /// <summary>
        /// This is kept apart from HasOriginalAttributeValue because null can be a real original
        /// value. The flag separates "never set" from "set to null".
        /// </summary>
        private object originalAttributeValue;

        public ModifiedAttributeValue(DynamicObjectModel.DynamicAttributeId attributeId, Type attributeType, object attributeValue)
        {
            AttributeId = attributeId;
            AttributeType = attributeType;
            AttributeValue = attributeValue;
        }

        public Type AttributeType { get; }

        public DynamicObjectModel.DynamicAttributeId AttributeId { get; }

        public object AttributeValue { get; set; }

        /// <summary>
        /// Returns null if SetOriginalAttributeValue was never called, so check
        /// HasOriginalAttributeValue first.
        /// </summary>
        public object GetOriginalAttributeValue()
        {
            return originalAttributeValue;
        }

        public bool HasOriginalAttributeValue { get; private set; }

        /// <summary>
        /// Once this is called, the flag stays true, because nothing here clears it.
        /// </summary>
        public void SetOriginalAttributeValue(object value)
        {
            originalAttributeValue = value;
            HasOriginalAttributeValue = true;
        }
    }
}
