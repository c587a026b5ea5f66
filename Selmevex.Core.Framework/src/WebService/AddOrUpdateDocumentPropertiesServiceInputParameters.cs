/*
 * Data contract for a request that adds or updates properties on one named document, tagged with a
 * run id, run metadata and priority.
 */
namespace Selmevex.Core.Framework.WebService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class AddOrUpdateDocumentPropertiesServiceInputParameters
    {
        public AddOrUpdateDocumentPropertiesServiceInputParameters()
        {
            // The run fields and filename start as empty values, but Properties is left null,
            // unlike the other members.
            this.RunId = Guid.Empty;
            this.RunMetaData = string.Empty;
            this.RunPriority = string.Empty;
            this.DocumentFilename = string.Empty;
        }

        [DataMember]
        public Guid RunId { get; set; }

        [DataMember]
        public string RunMetaData { get; set; }

        [DataMember]
        public string RunPriority { get; set; }

        [DataMember]
        public string DocumentFilename { get; set; }

        [DataMember]
        public List<DocumentProperty> Properties { get; set; }
    }
}
