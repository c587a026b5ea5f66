using Selmevex.Core.Framework.Formats;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// For copier license, and license printing purposes.
    /// </summary>
    public static class FormatInfo
    {
        /// <summary>
        /// Create a list of formats that may save more than one output file.
        /// </summary>
        public static readonly FormatId[] FormatsThatSupportMultipleFiles = new FormatId[] { FormatIds.ImageImportFileFormat, FormatIds.Pdf2dFileFormat, FormatIds.GenericFileImportFileFormat };

        /// <summary>
        /// Formats grouped as advanced. Plain CatiaV5FileFormat is included, so membership does not
        /// depend on having "Advanced" in the name. Callers read this by reference and must not
        /// change its items.
        /// </summary>
        public static readonly FormatId[] AdvancedFormats = new FormatId[]
            {
                FormatIds.NXAdvancedFileFormat,
                FormatIds.ProEngineerAdvancedFileFormat,
                FormatIds.SolidWorksAdvancedFileFormat,
                FormatIds.InventorAdvancedFileFormat,
                FormatIds.CatiaIntegrationFormat,
                FormatIds.CatiaV5FileFormat
            };
    }
}
