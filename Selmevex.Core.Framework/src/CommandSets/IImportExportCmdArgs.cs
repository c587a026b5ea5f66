/*
 * Declares the arguments that import and export commands read and write: a chosen format, a file
 * name, and a set of suppressed attributes. The suppressed attributes can be enumerated whole,
 * cleared, added one at a time, or narrowed to the strings for one dynamic object type. A second
 * interface runs an export from such arguments.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Utility;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// IImportExportCmdArgs defines the external API for arguments to the ImportExportAction.
    /// See the implementation class for the descriptive comments.
    /// </summary>
    public interface IImportExportCmdArgs : ICadCommandArgs, IActionIdAuthority, Formats.IArgsWithOptions
    {
        FormatId SpecifiedFormatId { get; set; }
        string Filename { get; set; }
        string Description { get; }

        IEnumerable<SuppressedAttributeRecipeInfo> SuppressedAttributes { get; }
        void ClearSuppressedAttributes();
        void AddSuppressedAttribute(SuppressedAttributeRecipeInfo suppressedAttribute);
        IList<string> GetSuppressedAttributes(Selmevex.Core.Framework.DynamicObjectModel.DynamicObjectTypeId objectTypeId);
    }

    public interface IImportExportFileHelpers
    {
        /// <summary>
        /// Returns output args and also hands back a document id through the out parameter, so one
        /// call yields both; progress goes to the given tracker.
        /// </summary>
        IOutputArgs ExportFile(IImportExportCmdArgs exportCmdArgs, Documents.ProgressTracker progressTracker, out string documentId);
    }
}
