/*
 * Arguments for a watermark action on one document, which is named by its file name, carrying the
 * PDF watermark information.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface IAddWatermarkCmdArgs : ICadCommandArgs
    {
        #region Public Properties

        string DocumentFilename { get; set; }

        /// <summary> Gets and Sets the PdfWatermarkInformation </summary>
        PdfWatermarkInformation[] PdfWatermarks { get; set; }

        #endregion
    }
}
