/*
 * Arguments for removing watermarks from one document, which is named only by its file name.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface IDeleteWatermarkCmdArgs : ICadCommandArgs
    {
        #region Public Properties

        string DocumentFilename { get; set; }

        #endregion
    }
}
