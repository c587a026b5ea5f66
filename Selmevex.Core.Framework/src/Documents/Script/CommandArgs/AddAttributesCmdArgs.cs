/*
 * Holds one data connector action: the connector id, the options kept by the base class, and a
 * list of attribute records kept unique by attribute id. Records always arrive through
 * AddAttribute, from code or from Attribute elements in a recipe, so a later record for the same
 * attribute replaces the earlier one. GetDataConnector copies the options into a fetched
 * connector's preferences, and AcceptVisitor copies the visited preferences back into the options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// One data connector action: the connector by id, its preferences (such as the XML
    /// connector's file) as the action's options, and the attributes it adds to each object type.
    /// In a recipe: Action dataConnectorId="guid (name)" with Option children and
    /// Attribute id="guid (name)" dataType="..." children, each holding ObjectType id="guid (name)"
    /// children.
    /// </summary>
    [Serializable]
    public class AddAttributesCmdArgs : CadCommandArgsWithOptions, IAddAttributesCmdArgs
    {
        /// <summary>
        /// Holds at most one record per attribute id, as long as records are added only through
        /// AddAttribute.
        /// </summary>
        private List<AttributeSettingsRecord> attributeRecords = new List<AttributeSettingsRecord>();

        public AddAttributesCmdArgs(string commandName) : base(commandName)
        {
            // InvalidId also keeps the dataConnectorId attribute out of the written XML.
            DataConnectorId = AttributeDataConnectorId.InvalidId;
        }

        public AttributeDataConnectorId DataConnectorId { get; set; }

        /// <summary>
        /// A read-only wrapper over the live list, so callers see later changes but must add or
        /// remove through the methods below.
        /// </summary>
        public IList<AttributeSettingsRecord> AttributeRecords => attributeRecords.AsReadOnly();

        /// <summary>
        /// Flattens every record's tuples into a new list built at the time of the call.
        /// </summary>
        public IEnumerable<DynamicObjectTypeAttributeIdTuple> AttributeTuples => attributeRecords.SelectMany(r => r.ToTuples()).ToList();

        public override ICommandArgs Clone()
        {
            var clone = (AddAttributesCmdArgs)base.Clone();
            // Gives the clone its own list of copied records, so adding or removing on one
            // instance leaves the other's list alone.
            clone.attributeRecords = attributeRecords.Select(r => r.DeepCopy()).ToList();
            return clone;
        }

        /// <summary>
        /// Adds the record, in place of one held for the same attribute.
        /// </summary>
        public void AddAttribute(AttributeSettingsRecord record)
        {
            // Removing first keeps ids unique; for example, adding a second record for an
            // attribute drops the first, and the new one goes to the end of the list.
            RemoveAttribute(record.AttributeId);
            attributeRecords.Add(record);
        }

        public void RemoveAttribute(DynamicAttributeId attributeId)
        {
            attributeRecords.RemoveAll(r => r.AttributeId == attributeId);
        }

        public void RemoveObjectType(DynamicObjectTypeAttributeIdTuple tuple)
        {
            // Does nothing when no record has the tuple's attribute id.
            attributeRecords.FirstOrDefault(r => r.AttributeId == tuple.AttributeId)?.RemoveTuple(tuple);
        }

        /// <summary>
        /// A new instance of the connector, from the connectors the program loaded, set up with
        /// the action's options; null when no loaded connector has the id.
        /// </summary>
        public IAttributeDataConnector GetDataConnector()
        {
            IAttributeDataConnector connector = CoreToolkitFactory.Instance.GetAttributeDataConnector(DataConnectorId);
            // When the connector was found and has preferences, they are set from the options;
            // otherwise it is returned as fetched, or as null.
            if (connector?.Preferences != null)
                PreferenceOptionMapper.SetPreferencesFromOptions(this, connector.Preferences);
            return connector;
        }

        /// <summary>
        /// Shows the visitor the connector's preferences; what it changes becomes the action's
        /// options.
        /// </summary>
        public override void AcceptVisitor(IRecipeVisitor visitor)
        {
            IAttributeDataConnector connector = GetDataConnector();
            if (connector?.Preferences == null)
                return;
            connector.Preferences.AcceptVisitor(ActionInfo, FormatId.InvalidId, visitor);
            // Copying back after the visit keeps the visitor's edits, since the connector itself
            // is not kept.
            PreferenceOptionMapper.SetOptionsFromPreferences(this, connector.Preferences);
        }

        #region Xml

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            string dataConnectorId = reader.GetAttribute("dataConnectorId");
            // A missing or empty attribute reads as InvalidId, matching the write side, which
            // omits it.
            DataConnectorId = string.IsNullOrEmpty(dataConnectorId) ? AttributeDataConnectorId.InvalidId : new AttributeDataConnectorId(dataConnectorId);
        }

        protected override bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            if (reader.LocalName != "Attribute")
                return base.ReadXmlElement(reader, scriptVersion, fingerprintCatalog);

            var attributeId = new DynamicAttributeId(reader.GetAttribute("id"));
            string dataType = reader.GetAttribute("dataType");
            var objectTypeIds = new List<DynamicObjectTypeId>();
            if (reader.IsEmptyElement)
            {
                // An empty Attribute has no children, so Read steps past it and the record gets no
                // object types.
                reader.Read();
            }
            else
            {
                reader.ReadStartElement();
                // MoveToContent passes over whitespace and comments, and the loop ends at the
                // Attribute end tag; Skip moves past every child, so children other than
                // ObjectType are ignored.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.LocalName == "ObjectType")
                        objectTypeIds.Add(new DynamicObjectTypeId(reader.GetAttribute("id")));
                    reader.Skip();
                }

                reader.ReadEndElement();
            }

            // With false, Type.GetType returns null for a name it cannot resolve, so an unknown
            // data type becomes null and is not written again. A repeated Attribute id in the
            // recipe keeps only the last record.
            AddAttribute(new AttributeSettingsRecord(attributeId, dataType == null ? null : Type.GetType(dataType, false), objectTypeIds.ToArray()));
            return true;
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            // Written before base.WriteXmlContent and the loop because XML attributes must come
            // before any child element.
            if (DataConnectorId != AttributeDataConnectorId.InvalidId)
                writer.WriteAttributeString("dataConnectorId", DataConnectorId.ToString());

            base.WriteXmlContent(writer, fingerprintCatalog);
            foreach (AttributeSettingsRecord record in attributeRecords)
            {
                writer.WriteStartElement("Attribute");
                writer.WriteAttributeString("id", record.AttributeId.ToString());
                if (record.DataType != null)
                    writer.WriteAttributeString("dataType", TypeName(record.DataType));
                foreach (DynamicObjectTypeAttributeIdTuple tuple in record.ToTuples())
                {
                    writer.WriteStartElement("ObjectType");
                    writer.WriteAttributeString("id", tuple.ObjectTypeId.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
