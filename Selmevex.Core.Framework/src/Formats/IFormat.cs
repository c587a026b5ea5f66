using System.Collections;

using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// IFormat provides a contract between an IDocument and an IKernel for saving and retrieving data in a common API.
	/// AccessType.Read into an IDocument or AccessType.Write from an IData object using the IDataConnector.
	/// </summary>
    public interface IFormat
    {
        /// <summary>
        /// Generic format ID for internal tracking of various formats.
        /// </summary>
		FormatId Id { get; }

        /// <summary>
        /// Returns whether or not this file format supports multi-file reading.
        /// </summary>
        /// <returns></returns>
        bool SupportsMultipleFiles();

		/// <summary>
		/// Gets the import supported file extensions.
		/// </summary>
		/// <returns></returns>
		string[] GetImportSupportedFileExtensions();

		/// <summary>
		/// Gets the export supported file extensions.
		/// </summary>
		/// <returns></returns>
		string[] GetExportSupportedFileExtensions();

	    /// <summary>
	    /// Gets the common name of the format (popularName).
	    /// </summary>
	    /// <returns></returns>
	    string GetPopularName();

		/// <summary>
		/// Returns a bit flag representing a series of group types a format belongs to.
		/// </summary>
		/// <returns>Flag represented of ORable format types (supports multiple FormatTypes)</returns>
		uint GetFormatGroupType();

		/// <summary>
		/// Triggers the kernel to save to an XML file the specified stream.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="dataConnector">XmlDataConnector is the current supported type</param>
		/// <param name="progressTracker"></param>
		bool SaveDocument(object obj, IDataConnector dataConnector, ProgressTracker progressTracker);

		/// <summary>
		/// Triggers the format to retrieve from an XML file a document.
		/// </summary>
		/// <remarks>
		/// The specified document will be read into wholly.
		/// </remarks>
		void RetrieveDocument(IDocument document, IDataConnector dataConnector);

		/// <summary>
		/// Triggers the format to retrieve from the specified dataConnector and return the results as an instance of an object.
		/// </summary>
		/// <param name="dataConnector">Data connector stream. XmlDataConnector is the current supported type.</param>
		/// <param name="errorMessage">Error message if one occurred entirely.</param>
		/// <returns>The first document. Use RetrieveDocuments with filters to retrieve multiple. </returns>
		object RetrieveDocument(IDataConnector dataConnector, out string errorMessage);

		/// <summary>
		/// Triggers the format to retrieve from the specified dataConnector and return the results as an instance of an IDocument.
		/// </summary>
		/// <param name="filters"></param>
		/// <param name="dataConnector"></param>
		/// <returns></returns>
		IDocument RetrieveDocument(Hashtable filters, IDataConnector dataConnector);

		/// <summary>
		/// Triggers the format to retrieve from the specified dataConnector and return the results as an array for multiple documents that match the filter(s).
		/// </summary>
		/// <param name="filters"></param>
		/// <param name="dataConnector"></param>
		/// <returns></returns>
		ArrayList RetrieveDocuments(Hashtable filters, IDataConnector dataConnector);

		/// <summary>
		/// Returns true if successful.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="dataConnector"></param>
		/// <returns></returns>
		bool DeleteDocument(IDocument document, IDataConnector dataConnector);

	    /// <summary>
		/// Gets the read bit.
		/// </summary>
		/// <value>The read bit.</value>
		int ReadBit { get; }

		/// <summary>
		/// Gets the write bit.
		/// </summary>
		/// <value>The write bit.</value>
		int WriteBit { get; }

		/// <summary>
		/// Gets a value indicating whether [read licensed].
		/// </summary>
		/// <value><c>true</c> if [read licensed]; otherwise, <c>false</c>.</value>
		bool ReadLicensed { get; }

		/// <summary>
		/// Gets a value indicating whether [write licensed].
		/// </summary>
		/// <value><c>true</c> if [write licensed]; otherwise, <c>false</c>.</value>
		bool WriteLicensed { get; }

		/// <summary>
		/// Gets a value indicating whether the format can be imported into selmevex.
		/// </summary>
		bool IsLicensedImportFormat { get; }

		/// <summary>
		/// Gets a value indicating whether the format can be exported by selmevex.
		/// </summary>
		bool IsLicensedExportFormat { get; }

	    /// <summary>
	    /// Settings that seed this format's import options.
	    /// </summary>
	    ICoreApplicationSettings ImportPreferences { get; }
	    /// <summary>
	    /// Settings that seed this format's export options.
	    /// </summary>
	    ICoreApplicationSettings ExportPreferences { get; }

	    /// <summary>
	    /// Determines whether the format will do a minimal read instead of a
	    /// full document read. This is necessary when importing directly at the
	    /// preview stage before a CadScriptDocument can be created
	    /// </summary>
	    bool PerformMinimalRead { get; set; }

        /// <summary>
        /// Determines if the file can be imported by this format. This is appropriate for import-only formats.
        /// </summary>
        /// <param name="fileName">The file to check.</param>
        /// <returns>true, if the file can be handled by this format, otherwise false.</returns>
        bool CanHandleImportFile(string fileName);

        /// <summary>
        /// Determines if the file can be handled by this format. This is used in CS to detect if the file can be
        /// exported from a CoreScript document.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        bool CanHandleExportFile(string fileName);
    }
}
