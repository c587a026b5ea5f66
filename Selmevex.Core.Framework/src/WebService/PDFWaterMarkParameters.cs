/*
 * Data contract for a PDF watermark request: the PDF location, run id, metadata and priority, plus
 * three parameter objects for text, file and add-watermark settings.
 */
namespace Selmevex.Core.Framework.WebService
{
    using System;
    using System.Runtime.Serialization;
    using Selmevex.Core.Framework.Utility;

    [DataContract]
    public class PDFWaterMarkParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PDFWaterMarkParameters" /> class.
        /// </summary>
        public PDFWaterMarkParameters()
        {
            // The string members start empty and RunId starts as Guid.Empty.
            this.PdfFileLocation = string.Empty;
            this.RunId = Guid.Empty;
            this.RunMetaData = string.Empty;
            // The three watermark parameter objects start null, so the caller assigns whichever
            // settings the request needs.
            this.PdfWatermarkTextParams = null;
            this.PdfWatermarkFileParams = null;
            this.PdfAddWatermarkParams = null;
            this.RunPriority = string.Empty;
        }

        [DataMember]
        public string PdfFileLocation { get; set; }

        [DataMember]
        public Guid RunId { get; set; }

        [DataMember]
        public string RunMetaData { get; set; }

        [DataMember]
        public string RunPriority { get; set; }

        [DataMember]
        public PdfWatermarkTextParams PdfWatermarkTextParams { get; set; }

        [DataMember]
        public PdfWatermarkFileParams PdfWatermarkFileParams { get; set; }

        [DataMember]
        public PdfAddWatermarkParams PdfAddWatermarkParams { get; set; }
    }
}
