/*
 * Arguments for getting a document's properties, naming both the source document and the output
 * file by file name.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface IGetDocumentPropertiesCmdArgs : ICadCommandArgs
    {
        #region Public Properties

        string DocumentFilename { get; set; }
        string OutputFilename { get; set; }
        #endregion
    }
}
