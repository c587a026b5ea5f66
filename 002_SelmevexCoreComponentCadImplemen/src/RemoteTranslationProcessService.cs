using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  /// <summary>
  /// Runs a translation in a translator process of its own (CoreTranslator). Only what
  /// JtFileFormat calls, kept to compile: the translator process is not part of this build yet,
  /// so each translation ends with a failed result saying so.
  /// </summary>
  public class RemoteTranslationProcessService
  {
    private const string NotBuilt = "The translator process (CoreTranslator) is not part of this build.";

    private readonly Dictionary<EInteropFormats, ImportOptions> importOptions;
    private readonly ExportOptions exportOptions;

    public RemoteTranslationProcessService(Dictionary<EInteropFormats, ImportOptions> importOptions, ExportOptions exportOptions)
    {
      this.importOptions = importOptions;
      this.exportOptions = exportOptions;
    }

    public IOutputArgs StartNewProcessForImport(string fileName, EInteropFormats format, ICadDocument cadDocument, int importActionId)
    {
      return CoreOutputArgs.Fail(NotBuilt);
    }

    public IOutputArgs StartNewProcessForExport(string fileName, EInteropFormats format, ICadDocument cadDocument, ProgressTracker progressTracker)
    {
      return CoreOutputArgs.Fail(NotBuilt);
    }
  }
}
