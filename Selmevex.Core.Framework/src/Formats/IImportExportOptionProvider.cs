using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// Defines the options of a format.
	/// </summary>
	public interface IImportExportOptionProvider
    {
		/// <summary>
		/// Sets the import options given the application settings.
		/// </summary>
		/// <param name="importArgs">The import args.</param>
		/// <param name="applicationSettings">The application settings.</param>
		void SetImportOptionsFromApplicationSettings(IArgsWithOptions importArgs, ICoreApplicationSettings applicationSettings);

		/// <summary>
		/// Sets the export options given the application settings.
		/// </summary>
		/// <param name="exportArgs">The export args.</param>
		/// <param name="applicationSettings">The application settings.</param>
		void SetExportOptionsFromApplicationSettings(IArgsWithOptions exportArgs, ICoreApplicationSettings applicationSettings);

        /// <summary>
        /// Retrieves the information from the import options specified in this file format.
        /// </summary>
        /// <param name="importArgs">The current import options that need to be updated with updated facts.</param>
        /// <returns>Returns the established copy of the arguments, adding or changing information.</returns>
		ICoreApplicationSettings GetApplicationSettingsFromImportOptions(IArgsWithOptions importArgs);

        /// <summary>
        /// Retrieves the information from the export options specified in this file format.
        /// </summary>
        /// <param name="exportArgs">The current export options that need to be updated with updated facts.</param>
        /// <returns>Returns the established copy of the arguments, adding or changing information.</returns>
		ICoreApplicationSettings GetApplicationSettingsFromExportOptions(IArgsWithOptions exportArgs);
	}
}
