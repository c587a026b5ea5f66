using System;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// One plug-in action: the SDK plug-in to run, by id, and the name it was shown with.
    /// In a recipe: Action plugInId="guid" plugInDisplayName="...". The loaded plug-in object is
    /// found again when the action runs and is not written.
    /// </summary>
    [Serializable]
    public class ExecutePlugInCmdArgs : CadCommandArgs, IExecutePlugInCmdArgs
    {
        public ExecutePlugInCmdArgs(string commandName) : base(commandName)
        {
        }

        public Guid PlugInId { get; set; }

        public string PlugInDisplayName { get; set; }

        [NonSerialized]
        private object plugIn;

        public object PlugIn
        {
            get => plugIn;
            set => plugIn = value;
        }

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            PlugInId = new Guid(reader.GetAttribute("plugInId"));
            PlugInDisplayName = reader.GetAttribute("plugInDisplayName");
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            writer.WriteAttributeString("plugInId", PlugInId.ToString());
            if (PlugInDisplayName != null)
                writer.WriteAttributeString("plugInDisplayName", PlugInDisplayName);
        }
    }
}
