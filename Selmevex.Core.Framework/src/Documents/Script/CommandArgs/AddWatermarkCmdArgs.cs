/*
 * Holds a PDF document's filename and an ordered array of watermarks, each either text or file
 * based, along with its add parameters. Reading takes the filename from the action attribute. Each
 * PdfWatermark child element is turned into one watermark and appended, so the array keeps the
 * elements' order. Writing emits one PdfWatermark element per array entry, serializing the
 * parameter objects with XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// One "add watermarks" action: the PDF document and the watermarks to put on it.
    /// In a recipe: Action documentFilename="..." with one PdfWatermark child per watermark, each
    /// holding PdfWatermarkTextParams or PdfWatermarkFileParams, and PdfAddWatermarkParams.
    /// </summary>
    [Serializable]
    public class AddWatermarkCmdArgs : CadCommandArgs, IAddWatermarkCmdArgs
    {
        private const string WatermarkElementName = "PdfWatermark";

        /// <summary>
        /// The serializers are static so they are built once per parameter type and shared by every
        /// instance.
        /// </summary>
        private static readonly XmlSerializer TextParamsSerializer = new XmlSerializer(typeof(PdfWatermarkTextParams));
        private static readonly XmlSerializer FileParamsSerializer = new XmlSerializer(typeof(PdfWatermarkFileParams));
        private static readonly XmlSerializer AddParamsSerializer = new XmlSerializer(typeof(PdfAddWatermarkParams));

        public AddWatermarkCmdArgs(string commandName) : base(commandName)
        {
        }

        public string DocumentFilename { get; set; }

        public PdfWatermarkInformation[] PdfWatermarks { get; set; }

        public override ICommandArgs Clone()
        {
            var clone = (AddWatermarkCmdArgs)base.Clone();
            // Array.Clone copies the array but not the watermark objects, so the clone and the
            // original share entries; replacing an element in one array leaves the other
            // unchanged.
            clone.PdfWatermarks = (PdfWatermarkInformation[])PdfWatermarks?.Clone();
            return clone;
        }

        #region Xml

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            DocumentFilename = reader.GetAttribute("documentFilename");
        }

        protected override bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            if (reader.LocalName != WatermarkElementName)
                return false;

            PdfWatermarkTextParams textParams = null;
            PdfWatermarkFileParams fileParams = null;
            PdfAddWatermarkParams addParams = null;
            // An empty PdfWatermark element has no children, so all three parameter objects stay
            // null and a text watermark with null parameters is added.
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.ReadStartElement();
                // MoveToContent skips whitespace and comments; the loop ends at the closing tag.
                // Each Deserialize call consumes its whole child element, and unknown children are
                // skipped, so the loop always advances.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case nameof(PdfWatermarkTextParams):
                            textParams = (PdfWatermarkTextParams)TextParamsSerializer.Deserialize(reader);
                            break;
                        case nameof(PdfWatermarkFileParams):
                            fileParams = (PdfWatermarkFileParams)FileParamsSerializer.Deserialize(reader);
                            break;
                        case nameof(PdfAddWatermarkParams):
                            addParams = (PdfAddWatermarkParams)AddParamsSerializer.Deserialize(reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }

                // Consumes the closing PdfWatermark tag so the caller resumes at the next sibling.
                reader.ReadEndElement();
            }

            // File parameters take precedence: an element holding both text and file children
            // becomes a file watermark. Otherwise a text watermark is built, even when textParams
            // is null.
            PdfWatermarkInformation watermark = fileParams != null
                ? new PdfFileWatermarkInformation(fileParams, addParams)
                : (PdfWatermarkInformation)new PdfTextWatermarkInformation(textParams, addParams);
            // Builds a new array with the entry appended; for example, two PdfWatermark elements
            // yield an array of length 2, in document order.
            var watermarks = new List<PdfWatermarkInformation>(PdfWatermarks ?? new PdfWatermarkInformation[0]) { watermark };
            PdfWatermarks = watermarks.ToArray();
            return true;
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            if (DocumentFilename != null)
                writer.WriteAttributeString("documentFilename", DocumentFilename);

            // An empty namespace mapping stops the serializer from adding xsi and xsd namespace
            // declarations to each parameter element.
            var noNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            foreach (PdfWatermarkInformation watermark in PdfWatermarks ?? new PdfWatermarkInformation[0])
            {
                writer.WriteStartElement(WatermarkElementName);
                if (watermark is PdfFileWatermarkInformation fileWatermark)
                {
                    if (fileWatermark.FileParams != null)
                        FileParamsSerializer.Serialize(writer, fileWatermark.FileParams, noNamespaces);
                }
                else if (watermark is PdfTextWatermarkInformation textWatermark && textWatermark.TextParams != null)
                {
                    TextParamsSerializer.Serialize(writer, textWatermark.TextParams, noNamespaces);
                }

                // The add parameters are written after the type-specific element; the reader
                // matches children by name, so their order does not matter when read back.
                if (watermark.Params != null)
                    AddParamsSerializer.Serialize(writer, watermark.Params, noNamespaces);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
