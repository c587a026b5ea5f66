/*
 * Holds two sets of attribute edits for one object type; the wrapper below pairs each
 * DynamicObjectTypeId with one of these. The first set holds values to set, looked up and removed
 * by DynamicAttributeId. The second holds late-binding ids of attributes to delete, with a
 * DeleteAttributesMode beside them. Each set has its own count, add-or-update, remove and clear
 * members, and the whole can be cloned or read from and written to XML.
 */
using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Minimal interface for SetAttributesData.
    /// </summary>
    public interface ISetAttributesData : ICloneable
    {
        IEnumerable<ModifiedAttributeValue> AttributeValues { get; }
        int AttributeValueCount { get; }
        void AddOrUpdateAttributeValue(ModifiedAttributeValue modifiedAttributeValue);
        ModifiedAttributeValue GetAttributeValue(DynamicAttributeId attributeId);
        void RemoveAttributeValueById(DynamicAttributeId attributeId);
        void ClearAttributeValues();

        IEnumerable<LateBindingAttributeId> DeletedAttributes { get; }
        int DeletedAttributeCount { get; }
        AttributeDeleteMode DeleteAttributesMode { get; set; }
        void AddOrUpdateDeletedAttribute(LateBindingAttributeId lateBindingAttributeId);
        void RemoveDeletedAttribute(LateBindingAttributeId lateBindingAttributeId);
        void ClearDeletedAttributes();

        void ReadXml(System.Xml.XmlReader reader);
        void WriteXml(System.Xml.XmlWriter writer);
    }
}
