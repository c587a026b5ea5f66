/*
 * Adds reading and writing of CAD documents to the general format contract. Each read or write
 * takes an import or export action id and a progress tracker, and returns output args.
 */
using System.Collections.Specialized;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// A file format that reads and writes CAD documents.
	/// </summary>
	public interface ICadFileFormat : IFormat, IImportExportOptionProvider
	{
		/// <summary>
		/// cadDocument is passed by ref, so a reader can supply or replace the caller's document
		/// instance.
		/// </summary>
		IOutputArgs ReadDocument(string inFileName, ref ICadDocument cadDocument, int importActionId, ProgressTracker progressTracker);

		IOutputArgs WriteDocument(string inFileName, ICadDocument cadDocument, int exportActionId, ProgressTracker progressTracker);

		IOutputArgs WriteDocument(string fileName, ICadDocument cadDocument, int exportActionId, ProgressTracker progressTracker, out string documentId);

		IOutputArgs SetNamedOptions(ListDictionary optionSettings);

		ImportOptions GetImportOptions();

		bool IsReadyForUse();

		ICommandOptions OptionsToCopyBackToCommandArgs { get; }
	}
}
