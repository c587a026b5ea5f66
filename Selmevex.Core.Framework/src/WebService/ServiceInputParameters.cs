/*
 * Data contracts for a service run request. It names a CAD file, recipe id, PDF template and
 * output location, and lists files to attach, to embed and for data connectors. It also carries a
 * run id, metadata and priority, format options as key and value pairs, and extra output files
 * that each carry their own options.
 */
namespace Selmevex.Core.Framework.WebService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ServiceInputParameters
    {
        /// <summary>
        /// Every string starts empty, both Guids start as Guid.Empty, and every list starts empty
        /// rather than null, so a new instance can be filled with Add. DataContractSerializer does
        /// not run constructors, so these defaults hold for instances built in code, not for
        /// members missing from deserialized input.
        /// </summary>
        public ServiceInputParameters()
        {
            this.CadFileLocation = string.Empty;
            this.RecipeId = Guid.Empty;
            this.PdfTemplateLocation = string.Empty;
            this.Attachments = new List<string>();
            this.PdfFilesToEmbed = new List<string>();
            this.PdfFileLocation = string.Empty;
            this.DataConnectorFiles = new List<string>();
            this.RunId = Guid.Empty;
            this.RunMetaData = string.Empty;
            this.FormatOptions = new List<FormatOption>();
            this.RunPriority = string.Empty;
            this.MiscOutputFileInfos = new List<MiscOutputFileInfo>();
        }

        [DataMember]
        public string CadFileLocation { get; set; }

        [DataMember]
        public Guid RecipeId { get; set; }

        [DataMember]
        public string PdfTemplateLocation { get; set; }

        [DataMember]
        public List<string> Attachments { get; set; }

        [DataMember]
        public List<string> PdfFilesToEmbed { get; set; }

        [DataMember]
        public string PdfFileLocation { get; set; }

        [DataMember]
        public List<string> DataConnectorFiles { get; set; }

        [DataMember]
        public Guid RunId { get; set; }

        [DataMember]
        public string RunMetaData { get; set; }

        [DataMember]
        public List<FormatOption> FormatOptions { get; set; }

        [DataMember]
        public string RunPriority { get; set; }

        [DataMember]
        public List<MiscOutputFileInfo> MiscOutputFileInfos { get; set; }
    }

    /// <summary>
    /// A key and value string pair, used both for the whole run and for each MiscOutputFileInfo.
    /// </summary>
    [DataContract]
    public struct FormatOption
    {
        [DataMember] public string OptionKey { get; set; }
        [DataMember] public string OptionValue { get; set; }
    }

    /// <summary>
    /// As a struct, a default MiscOutputFileInfo has a null FormatOptions list, not an empty one.
    /// </summary>
    [DataContract]
    public struct MiscOutputFileInfo
    {
        [DataMember] public string FilePath { get; set; }
        [DataMember] public List<FormatOption> FormatOptions { get; set; }
    }
}
