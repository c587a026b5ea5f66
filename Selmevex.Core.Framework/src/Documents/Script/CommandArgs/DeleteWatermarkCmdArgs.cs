/*
 * Keeps the document filename of a remove-watermarks action and carries it through the Action
 * element's documentFilename attribute, using the read and write hooks the base class calls while
 * handling that element.
 */
using System;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// One "remove watermarks" action: the PDF document to take the watermarks from.
    /// In a recipe: Action documentFilename="...".
    /// </summary>
    [Serializable]
    public class DeleteWatermarkCmdArgs : CadCommandArgs, IDeleteWatermarkCmdArgs
    {
        public DeleteWatermarkCmdArgs(string commandName) : base(commandName)
        {
        }

        public string DocumentFilename { get; set; }

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            // A missing attribute sets the filename to null, replacing any earlier value.
            DocumentFilename = reader.GetAttribute("documentFilename");
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            // A null filename writes no attribute, so reading the element back gives null again.
            if (DocumentFilename != null)
                writer.WriteAttributeString("documentFilename", DocumentFilename);
        }
    }
}
