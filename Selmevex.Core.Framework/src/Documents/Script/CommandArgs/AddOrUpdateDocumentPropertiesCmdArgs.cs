/*
 * Holds the target document's filename and a name-to-value map of properties, and moves both to
 * and from recipe XML. ReadXmlAttributes takes the filename from the action element, and
 * ReadXmlElement consumes Property children, returning false for any other element. Each property
 * read goes through AddProperty, so a name that appears twice keeps its last value.
 * WriteXmlContent writes the filename attribute first, then one Property element per map entry.
 * Clone gives the copy its own map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// One "set document properties" action: the document and the properties to set on it.
    /// In a recipe: Action documentFilename="..." with one Property name="..." value="..." child
    /// per property.
    /// </summary>
    [Serializable]
    public class AddOrUpdateDocumentPropertiesCmdArgs : CadCommandArgs, IAddOrUpdateDocumentPropertiesCmdArgs
    {
        private const string PropertyElementName = "Property";

        private Dictionary<string, string> properties = new Dictionary<string, string>();

        public AddOrUpdateDocumentPropertiesCmdArgs(string commandName) : base(commandName)
        {
        }

        public string DocumentFilename { get; set; }

        /// <summary>
        /// Builds a new read-only wrapper on each get; the wrapper views the live dictionary, so it
        /// shows later AddProperty calls.
        /// </summary>
        public ReadOnlyDictionary<string, string> Properties => new ReadOnlyDictionary<string, string>(properties);

        /// <summary>
        /// Adds the property, or replaces the value of a property of that name.
        /// </summary>
        public void AddProperty(string propertyName, string propertyValue)
        {
            // The indexer is used instead of Add, so a repeated name overwrites rather than
            // throwing; a null name is rejected by the dictionary with ArgumentNullException.
            properties[propertyName] = propertyValue;
        }

        public override ICommandArgs Clone()
        {
            var clone = (AddOrUpdateDocumentPropertiesCmdArgs)base.Clone();
            // A fresh dictionary keeps AddProperty on the clone from changing the original's
            // properties, and the reverse.
            clone.properties = new Dictionary<string, string>(properties);
            return clone;
        }

        #region Xml

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            DocumentFilename = reader.GetAttribute("documentFilename");
        }

        protected override bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            if (reader.LocalName != PropertyElementName)
                return false;
            AddProperty(reader.GetAttribute("name"), reader.GetAttribute("value"));
            // Skip moves past the whole Property element, including any content, so reading
            // continues at its next sibling.
            reader.Skip();
            return true;
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            if (DocumentFilename != null)
                writer.WriteAttributeString("documentFilename", DocumentFilename);
            foreach (KeyValuePair<string, string> property in properties)
            {
                writer.WriteStartElement(PropertyElementName);
                writer.WriteAttributeString("name", property.Key);
                // A null value is written as an empty attribute, so it reads back as an empty
                // string rather than null.
                writer.WriteAttributeString("value", property.Value ?? string.Empty);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
