using Selmevex.Core.Framework.Formats;

namespace CatiaV5AdvancedMbdFormat
{
    /// <summary>
    /// Implementations expose the settings they use when reading design files, through the general
    /// CAD format contract.
    /// </summary>
    public interface ICatiaIntegrationFormat : ICadFileFormat
    {
        /// <summary>
        /// Get V5 Import Options
        /// </summary>
        /// <returns>CatiaIntegrationImportOptions</returns>
        CatiaIntegrationImportOptions GetV5ImportOptions();
    }
}
