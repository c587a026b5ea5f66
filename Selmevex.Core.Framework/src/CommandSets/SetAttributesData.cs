using System;
using System.Collections.Generic;
using System.Xml;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.CommandSets;

/// <summary>
/// A wrapper for an object defnition's attributes.  To use this class, set attribute values using AddOrUpdateAttributeValue.
/// </summary>
public class SetAttributesData : ISetAttributesData, ICloneable
{
    private readonly Dictionary<DynamicAttributeId, ModifiedAttributeValue> attributeValues = new();
    private readonly Dictionary<LateBindingAttributeId, LateBindingAttributeId> deletedAttributes = new();

    /// <summary>
    /// The modified attribute values in the object.
    /// </summary>
    public IEnumerable<ModifiedAttributeValue> AttributeValues => attributeValues.Values;

    /// <summary>
    /// The number of AttributeValues in the object.
    /// </summary>
    public int AttributeValueCount => attributeValues.Count;

    /// <summary>
    /// Clears the DeletedAttributes
    /// </summary>
    public void ClearDeletedAttributes()
    {
        deletedAttributes.Clear();
    }

    public void ReadXml(XmlReader reader)
    {
        if (reader.Name != "ModifiedAttributeValues")
        {
            reader.ReadToFollowing("ModifiedAttributeValues");
        }

        // The V attribute marks the format that also has a DeletedAttributes section; without it
        // that section is not read.
        bool deletedAttributesPresent = reader.GetAttribute("V") != null;
        if (reader.ReadToDescendant("ModifiedAttributeValue"))
        {
            do
            {
                DynamicAttributeId attributeId = new DynamicAttributeId(reader.GetAttribute("AttributeId"));
                Type attributeType = AttributeXmlHelpers.GetTypeFromOptimizedString(reader.GetAttribute("AttributeType"));

                reader.ReadToFollowing("AttributeValue");
                string isNullCheck = reader.GetAttribute("IsNull");
                bool isNull = isNullCheck != null && bool.Parse(isNullCheck);
                object value = AttributeXmlHelpers.ConvertValueFromXml(reader, attributeType, isNull);

                ModifiedAttributeValue modVal = new ModifiedAttributeValue(attributeId, attributeType, value);

                // Skips forward to an optional original value, stopping at the value's end element
                // if there is none.
                while (reader.Name != "OriginalAttributeValue" && reader.NodeType != XmlNodeType.EndElement)
                {
                    reader.Read();
                }

                if (reader.Name == "OriginalAttributeValue")
                {
                    // Here IsNull is required; a missing attribute makes bool.Parse throw, unlike
                    // the current value's optional flag.
                    isNull = bool.Parse(reader.GetAttribute("IsNull"));
                    object originalValue = AttributeXmlHelpers.ConvertValueFromXml(reader, attributeType, isNull);
                    modVal.SetOriginalAttributeValue(originalValue);
                }

                // A repeated attribute id updates only the value of the first entry and keeps its
                // original value.
                AddOrUpdateAttributeValue(modVal);
                reader.ReadEndElement(); // read till end of attribute value
            }
            while (reader.ReadToNextSibling("ModifiedAttributeValue"));
        }

        if (deletedAttributesPresent)
        {
            if (reader.Name != "DeletedAttributes")
            {
                reader.ReadToFollowing("DeletedAttributes");
            }
            DeleteAttributesMode = (AttributeDeleteMode)Enum.Parse(typeof(AttributeDeleteMode), reader.GetAttribute("Mode"));
            if (reader.ReadToDescendant("DeletedAttribute"))
            {
                do
                {
                    AddOrUpdateDeletedAttribute(new LateBindingAttributeId(reader.GetAttribute("lbaid")));
                }
                while (reader.ReadToNextSibling("DeletedAttribute"));
            }
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement("ModifiedAttributeValues");
        // Always writes V so ReadXml knows to look for the DeletedAttributes section.
        writer.WriteAttributeString("V", "1");
        foreach (ModifiedAttributeValue modAttrVal in attributeValues.Values)
        {
            writer.WriteStartElement("ModifiedAttributeValue");
            writer.WriteAttributeString("AttributeId", modAttrVal.AttributeId.ToCompressedString());
            writer.WriteAttributeString("AttributeType", AttributeXmlHelpers.GetOptimizedTypeString(modAttrVal.AttributeType));
            writer.WriteStartElement("AttributeValue");
            // IsNull is written only when true; ReadXml treats a missing flag as false.
            if (AttributeXmlHelpers.IsNull(modAttrVal.AttributeValue))
            {
                writer.WriteAttributeString("IsNull", true.ToString());
            }
            AttributeXmlHelpers.ConvertValueToXmlAndWriteString(writer, modAttrVal.AttributeType, modAttrVal.AttributeValue);
            writer.WriteEndElement();
            if (modAttrVal.HasOriginalAttributeValue)
            {
                object originalValue = modAttrVal.GetOriginalAttributeValue();
                writer.WriteStartElement("OriginalAttributeValue");
                writer.WriteAttributeString("IsNull", AttributeXmlHelpers.IsNull(originalValue).ToString());
                AttributeXmlHelpers.ConvertValueToXmlAndWriteString(writer, modAttrVal.AttributeType, originalValue);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
        writer.WriteStartElement("DeletedAttributes");
        writer.WriteAttributeString("Mode", DeleteAttributesMode.ToString());
        foreach (LateBindingAttributeId lbaId in deletedAttributes.Keys)
        {
            writer.WriteStartElement("DeletedAttribute");
            writer.WriteAttributeString("lbaid", lbaId.ToString());
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Adds or sets an attribute's value on the object definition for the commit.
    /// </summary>
    public void AddOrUpdateAttributeValue(ModifiedAttributeValue modifiedAttributeValue)
    {
        // Updating copies just the new value into the existing entry, keeping its original value.
        attributeValues.TryGetValue(modifiedAttributeValue.AttributeId, out var attr);
        if (attr != null)
        {
            attr.AttributeValue = modifiedAttributeValue.AttributeValue;
        }
        else
        {
            attributeValues.Add(modifiedAttributeValue.AttributeId, modifiedAttributeValue);
        }
    }

    /// <summary>
    /// Gets the value for the attribute with the given ID.  Returns null if the attribute is not present in the object.
    /// </summary>
    public ModifiedAttributeValue GetAttributeValue(DynamicAttributeId attributeId)
    {
        attributeValues.TryGetValue(attributeId, out var value);
        return value;
    }

    /// <summary>
    /// Remove the specified attribute value
    /// </summary>
    public void RemoveAttributeValueById(DynamicAttributeId attributeId)
    {
        attributeValues.Remove(attributeId);
    }

    /// <summary>
    /// Remove all attribute values.
    /// </summary>
    public void ClearAttributeValues()
    {
        attributeValues.Clear();
    }

    /// <summary>
    /// The attribute ids of the attributes that will be deleted when the object is committed.  By default, this is empty.
    /// </summary>
    public IEnumerable<LateBindingAttributeId> DeletedAttributes => deletedAttributes.Keys;

    /// <summary>
    /// The number of the deleted attributes in the object.
    /// </summary>
    public int DeletedAttributeCount => deletedAttributes.Count;

    /// <summary>
    /// Determines which attributes should be deleted when the object is committed.
    /// </summary>
    public AttributeDeleteMode DeleteAttributesMode { get; set; }

    /// <summary>
    /// Adds an attribute to be deleted when the object is committed.
    /// </summary>
    public void AddOrUpdateDeletedAttribute(LateBindingAttributeId lateBindingAttributeId)
    {
        // Keyed by itself so that adding the same id twice is harmless.
        deletedAttributes[lateBindingAttributeId] = lateBindingAttributeId;
    }

    /// <summary>
    /// Remove a deleted attribute so the attribute will not be deleted
    /// </summary>
    public void RemoveDeletedAttribute(LateBindingAttributeId lateBindingAttributeId)
    {
        deletedAttributes.Remove(lateBindingAttributeId);
    }

    /// <summary>
    /// Create a deep-copy of the AttributesData object
    /// </summary>
    public object Clone()
    {
        var newAttributesData = new SetAttributesData();

        foreach (var modifiedAttributeValue in attributeValues.Values)
        {
            // Entries are rebuilt, but the attribute values themselves are passed by reference,
            // not duplicated.
            var newModifiedAttributeValue = new ModifiedAttributeValue(
                modifiedAttributeValue.AttributeId,
                modifiedAttributeValue.AttributeType,
                modifiedAttributeValue.AttributeValue);

            // The original value is copied only when present so the clone keeps the same
            // HasOriginalAttributeValue state.
            if (modifiedAttributeValue.HasOriginalAttributeValue)
            {
                newModifiedAttributeValue.SetOriginalAttributeValue(modifiedAttributeValue.GetOriginalAttributeValue());
            }
            newAttributesData.AddOrUpdateAttributeValue(newModifiedAttributeValue);
        }

        newAttributesData.DeleteAttributesMode = DeleteAttributesMode;
        foreach (LateBindingAttributeId lbaid in deletedAttributes.Keys)
        {
            newAttributesData.AddOrUpdateDeletedAttribute(lbaid);
        }

        return newAttributesData;
    }
}
