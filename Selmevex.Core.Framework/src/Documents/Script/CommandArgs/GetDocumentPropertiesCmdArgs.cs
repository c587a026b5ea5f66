using System;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// One "get document properties" action: the document to read and the file to write its
    /// properties to. In a recipe: Action documentFilename="..." outputFilename="...".
    /// </summary>
    [Serializable]
    public class GetDocumentPropertiesCmdArgs : CadCommandArgs, IGetDocumentPropertiesCmdArgs
    {
        public GetDocumentPropertiesCmdArgs(string commandName) : base(commandName)
        {
        }

        public string DocumentFilename { get; set; }

        public string OutputFilename { get; set; }

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            DocumentFilename = reader.GetAttribute("documentFilename");
            OutputFilename = reader.GetAttribute("outputFilename");
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            if (DocumentFilename != null)
                writer.WriteAttributeString("documentFilename", DocumentFilename);
            if (OutputFilename != null)
                writer.WriteAttributeString("outputFilename", OutputFilename);
        }
    }
}
