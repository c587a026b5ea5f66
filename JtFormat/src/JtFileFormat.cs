/*
 * Provides JT import and export on top of the CAD format base class. A read checks licences, opens
 * a logger, then either hands the file to a remote translation process or imports it in-process
 * into a fresh document, which is then merged into the caller's document. Either way, it ends by
 * applying any occurrence colours the import left shelved on the document. A write checks the
 * write licence, opens a logger and either starts a remote export process or exports in-process.
 * One import-options object and one export-options object live for the life of the format object;
 * SetNamedOptions updates them and every later read or write uses them. A marker file turns on
 * file debug logging, and an environment variable carries the resulting log file name.
 */
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using static Selmevex.Core.Component.Cad.Implementation.FormatUtility.FormatHelpers;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  #region JtFileFormat

  /// <summary>
  /// Real class that implements interface for JT CAD file format importer and exporter.
  /// </summary>
  public class JtFileFormat : CadFileFormat, IJtFileFormat
  {
    /// <summary>
    /// Static, so a single handle is shared by every instance; SetupLogging assigns it only when
    /// the debug marker file exists.
    /// </summary>
    private static FileStream fileStream;

    /// <summary>
    /// Set by the using blocks in OnReadDocument and OnWriteDocument and read through
    /// null-conditional calls in WriteDocumentSameProcess; after a block ends it still refers to
    /// the disposed logger.
    /// </summary>
    private IDisposableLogger logger;
    /// <summary>
    /// Always returns <see cref="FormatIds.JtFileFormat"/>.
    /// </summary>
    public override FormatId Id => FormatIds.JtFileFormat;

    /// <summary>
    /// Created once per format object and returned by both the base getters and the JT-typed
    /// getters, so a change made by SetNamedOptions is seen by every later read or write on this
    /// object.
    /// </summary>
    private readonly JtExportOptions exportOptions = new JtExportOptions();
    private readonly JtImportOptions importOptions = new JtImportOptions();

    /// <inheritdoc />
    public override ExportOptions GetExportOptions()
    {
      return exportOptions;
    }

    /// <inheritdoc />
    public override ImportOptions GetImportOptions()
    {
      return importOptions;
    }

    /// <inheritdoc />
    public Selmevex.Core.Framework.Formats.JtImportOptions GetJtImportOptions()
    {
      return importOptions;
    }

    /// <inheritdoc />
    public Selmevex.Core.Framework.Formats.JtExportOptions GetJtExportOptions()
    {
      return exportOptions;
    }

    /// <summary>
    /// RefreshOccurrenceTree runs first so that the breadcrumb paths in the shelved map resolve
    /// against the current product structure. If the unshelved data is not that dictionary type,
    /// including when it is null, no colours are applied.
    /// </summary>
    private void GetOccurrenceColorsFromTemporaryData(ICadDocument cadDocument)
    {
      // First, make sure the occurrences tree is ready and matches product structure.
      cadDocument.GetProduct().RefreshOccurrenceTree();

      if (cadDocument.UnshelveTemporaryData() is Dictionary<CadDocBreadCrumbPath, Color4f> colorMap)
      {
        cadDocument.GetProduct().ApplyOccurrenceOverrideColorMap(colorMap);
      }
    }
    /// <summary>
    /// The mere existence of this file enables file debug logging; its name is also the template
    /// for each per-run log file name.
    /// </summary>
    private const string baseDebugFileName = @"C:\temp\debug_JTFileFormat.txt";

    /// <summary>
    /// Both flags start out fixed by their initialisers and nothing in this class assigns them
    /// later. The first chooses an out-of-process translation over an in-process one. The second
    /// makes the same-process methods show a prompt to attach a debugger.
    /// </summary>
    private bool SPAWN_JT_PROCESS = true;
    private bool DEBUG_OUT_OF_PROCESS = false;

    /// <summary>
    /// Console logging at debug level is always added; a shared file sink is added only when the
    /// marker file exists, and otherwise the environment variable is set to a placeholder value.
    /// </summary>
    private IDisposableLogger SetupLogging(string inFileName)
    {
      TranslationLoggerBuilder loggerBuilder = new TranslationLoggerBuilder();
      loggerBuilder.Console(Microsoft.Extensions.Logging.LogLevel.Debug);

      if (File.Exists(baseDebugFileName))
      {
        var baseFilenamePortion = System.IO.Path.GetFileNameWithoutExtension(inFileName);

        
        // Example: with process id 1234 and input "gear.jt", the "JTFileFormat" part of the marker
        // name becomes "JTFileFormat_1234_gear", giving debug_JTFileFormat_1234_gear.txt in the
        // same folder as the marker.
        string newDebugFileName = baseDebugFileName
          .Replace("JTFileFormat",
                   "JTFileFormat_" 
                   + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture)
                   + "_" 
                   + baseFilenamePortion);

        // File debug logging is enabled by the existence 
        // of the base logging filename file.
        fileStream = File.OpenWrite(newDebugFileName);
        // Opening and closing at once leaves the file in place before the shared file sink opens
        // it.
        fileStream.Close();
         
        // This sets a process-level environment variable, which child processes started afterwards
        // inherit unless their start settings replace it.
        Environment.SetEnvironmentVariable("JTDebugFileName", newDebugFileName);
        loggerBuilder.File(Microsoft.Extensions.Logging.LogLevel.Debug,
                           newDebugFileName,
                           shared: true);
      }
      else
        Environment.SetEnvironmentVariable("JTDebugFileName", "noDebugFile" );

      return loggerBuilder.Build();
    }

    /// <summary>
    /// The new document's id counter starts at the caller's highest id, so ids allocated during a
    /// local import don't clash with the target document's ids when the result is appended.
    /// </summary>
    private static ICadDocument CreateCadDocument(int highestId)
    {
      CadDocument proxyDoc = new CadDocument();
      proxyDoc.SetHighestAllocatedId(highestId);
      return proxyDoc;
    }

    /// <summary>
    /// When the local document has no root assembly, nothing is copied, including its shelved data
    /// and its reports. Passing the local highest id lets the proxy's counter move past the ids
    /// used during the import.
    /// </summary>
    internal static void AppendLocalDataToProxyDocument(ICadDocument proxyDocument, ICadDocument localCadDocument)
    {
      if (localCadDocument.GetProduct().RootAssembly != null)
      {
        proxyDocument.AppendAssemblyToProduct(localCadDocument.GetProduct().RootAssembly, localCadDocument.HighestAllocatedId);
        // Moving the shelved colour map onto the proxy is what lets
        // GetOccurrenceColorsFromTemporaryData find it after an in-process read.
        proxyDocument.ShelveTemporaryData(localCadDocument.UnshelveTemporaryData());

        foreach (ImportExportReport report in localCadDocument.ImportExportReports)
          proxyDocument.AddImportExportReport(report);
      }
    }

    /// <summary>
    /// Reads the indicated document into CadDocument.
    /// </summary>
    /// <param name="fileName">file name</param>
    /// <param name="cadDocument">CadDocument to read file into</param>
    /// <param name="importActionId"></param>
    /// <returns><see cref="CoreOutputArgs"/></returns>
    protected IOutputArgs ReadJtFile(string fileName, ICadDocument cadDocument, int importActionId)
    {
      // Import options are keyed by format; null is passed in place of export options because an
      // import doesn't need them.
      var remoteTranslationProcessService = new RemoteTranslationProcessService(
        new Dictionary<EInteropFormats, ImportOptions>
        {
          { EInteropFormats.EJt, GetImportOptions() },
        },
        null);

      return remoteTranslationProcessService.StartNewProcessForImport(fileName, EInteropFormats.EJt, cadDocument, importActionId);
    }

    /// <inheritdoc/>
    protected override IOutputArgs OnReadDocument(string inFileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
    {
      // A failed licence check returns without logging.
      IOutputArgs outArgs = CheckReadLicense();
      // A null result means both licence checks passed.
      if (outArgs != null)
        return outArgs;

      // Assigning to the field lets the same-process methods log through this logger; it is
      // disposed when the block ends.
      using (logger = SetupLogging(inFileName))
      {
        if (SPAWN_JT_PROCESS)
        {
          // The process id is also embedded in the debug log file name, so logging it lets output
          // be matched to that file.
          int p2Id = Process.GetCurrentProcess().Id;
          logger.LogInformation("currentProcessId: " + p2Id.ToString());
          outArgs = ReadJtFile(inFileName, cadDocument, importActionId);
        }
        else
        {
          ICadDocument localCadDocument = CreateCadDocument(cadDocument.HighestAllocatedId);

          // Creating the report for this action id before the import gives the importer somewhere
          // to record results, and those reports are copied to the target document afterwards.
          localCadDocument.GetOrCreateImportExportReport(importActionId);
          outArgs = ReadDocumentSameProcess(inFileName,
                                            GetJtImportOptions(),
                                            localCadDocument,
                                            importActionId);
          AppendLocalDataToProxyDocument(cadDocument, localCadDocument);
        }
      }

      // This runs after the logger is disposed, on both paths, whether or not the read succeeded.
      GetOccurrenceColorsFromTemporaryData(cadDocument);

      return outArgs;
    }

    /// <inheritdoc/>
    public IOutputArgs CheckReadLicense()
    {
      // The NX package licence is checked before the JT read licence.
      if ( ! FormatHelpers.IsNXReadLicensed())
        return new CoreOutputArgs { Success = false, ErrorMessage = "The NX translation package is required to use this format. Please contact Selmevex sales to license this component." };

      // The package licence is checked first, so if both checks fail, only the package message is
      // returned.
      if (!this.ReadLicensed)
        return new CoreOutputArgs { Success = false, ErrorMessage = "Required license to read JT files could not be obtained." };

      return null;
    }

    /// <inheritdoc/>
    public IOutputArgs CheckWriteLicense()
    {
      // Returns null when writing is licensed, matching the null-on-success rule of
      // CheckReadLicense.
      return this.WriteLicensed ? null : new CoreOutputArgs { Success = false, ErrorMessage = "Required license to write JT files could not be obtained." };
    }

    /// <summary>
    /// This method will read the document into the specified cachemodel, this
    /// overload will allow the jt file to be read in process if desired by the user.
    /// </summary>
    /// <param name="inFileName"></param>
    /// <param name="inImportOptions"></param>
    /// <param name="cadDocument"></param>
    /// <param name="importActionId"></param>
    /// <returns></returns>
    public IOutputArgs ReadDocumentSameProcess(string inFileName, ImportOptions inImportOptions, ICadDocument cadDocument, int importActionId)
    {
      if (SPAWN_JT_PROCESS)
      {
        if (DEBUG_OUT_OF_PROCESS)
          MessageBox.Show("please attach to CoreTranslator process");
      }

      // Recorded before the import adds assemblies, so a default view is assigned only to a
      // document that was empty beforehand; merging into a populated document keeps its view.
      bool startedEmpty = cadDocument.GetProduct().AssemblyCount == 0;

      // The cast throws InvalidCastException if the caller passes options of another format.
      JtImportOptions importOptions = (JtImportOptions)inImportOptions;

      IOutputArgs result = JtOpen.ImportJtFile(inFileName, importOptions, cadDocument, importActionId);

      if (result.Success && startedEmpty)
      {
        cadDocument.GetProduct().AutoAssignDefaultView();
      }

      // The occurrence tree is rebuilt whenever the import leaves no root occurrence, whatever the
      // result's success flag.
      if (cadDocument.GetProduct().RootOccurrence == null)
      {
        cadDocument.GetProduct().RebuildOccurrenceTree();
      }

      return result;
    }

    /// <summary>
    /// Saves the specified CadDocument to JT file.
    /// </summary>
    /// <param name="fileName">file name</param>
    /// <param name="cadDocument">CadDocument to save into file</param>
    /// <param name="progressTracker"></param>
    /// <returns><see cref="CoreOutputArgs"/></returns>
    protected IOutputArgs WriteJtFile(string fileName, ICadDocument cadDocument, ProgressTracker progressTracker)
    {
      IOutputArgs outputArgs = new CoreOutputArgs();
      // The licence is checked again here. When it fails, GetPopularName builds the message
      // "Required license to write JT files could not be obtained."
      if (this.WriteLicensed)
      {
        // Null stands in for the import options map, since an export doesn't need import options.
        var remoteTranslationProcessService = new RemoteTranslationProcessService(null, GetExportOptions());
        outputArgs = remoteTranslationProcessService.StartNewProcessForExport(fileName, EInteropFormats.EJt, cadDocument, progressTracker);
      }
      else
      {
        outputArgs.Success = false;
        outputArgs.ErrorMessage = "Required license to write " + GetPopularName() + " files could not be obtained.";
      }
      return outputArgs;
    }

    /// <inheritdoc/>
    protected override IOutputArgs OnWriteDocument(string inFileName, ICadDocument cadDocument, ICoreApplicationSettings exportPreferences, int exportActionId, ProgressTracker progressTracker, out string documentId)
    {
      // No branch of this method assigns another value to the out parameter.
      documentId = null;

      IOutputArgs outputArgs = new CoreOutputArgs();

      if (this.WriteLicensed)
      {
        using (logger = SetupLogging(inFileName))
        {
          if (SPAWN_JT_PROCESS)
          {
            // Returning from inside the using block still disposes the logger before the caller
            // gets the result.
            return outputArgs = WriteJtFile(inFileName, cadDocument, progressTracker);
          }

          JtExportOptions options = GetJtExportOptions();
          logger?.LogDebug("calling WriteDocumentSameProcess, \n"
                          + $"exportOptions:{options} \n"
                          + $" cadDocument{cadDocument}"
                          + $"\n inFileName: {inFileName}"
                          + $"\n progressTracker:{progressTracker}");

          // The same document is passed as both the input and the proxy document.
          outputArgs = WriteDocumentSameProcess(inFileName, cadDocument, cadDocument, options, progressTracker);


          logger?.LogDebug("return value from WriteDocumentSameProcess: " + outputArgs);
        }
      }
      else
      {
        // WriteLicensed is false here, so the error arguments from CheckWriteLicense are returned
        // and no logger is set up.
        return CheckWriteLicense();
      }

      return outputArgs;
    }


    /// <summary>
    /// Performs the translation in-process. This is used by
    /// the ReadDocument and WriteDocument methods above.
    /// </summary>
    /// <param name="inFileName"></param>
    /// <param name="inCadDocument"></param>
    /// <param name="proxyDocument"></param>
    /// <param name="inExportOptions"></param>
    /// <param name="progressTracker"></param>
    /// <returns></returns>
    public IOutputArgs WriteDocumentSameProcess(string inFileName, ICadDocument inCadDocument, ICadDocument proxyDocument, ExportOptions inExportOptions, ProgressTracker progressTracker)
    {
      if (SPAWN_JT_PROCESS)
      {
        if (DEBUG_OUT_OF_PROCESS)
          MessageBox.Show("please attach to CoreTranslator process");
      }
      logger?.LogDebug("    inside WriteDocumentSameProcess");

      // Like the import path, this cast requires JT export options.
      IOutputArgs outArgs = JtOpen.ExportJtFile(inCadDocument, proxyDocument, (JtExportOptions)inExportOptions, inFileName, progressTracker);

      logger?.LogDebug("    Returned value from JtOpenExportJtFile: " + outArgs);
      logger?.LogDebug("    leaving WriteDocumentSameProcess");

      return outArgs;
    }
    #region IFormat Methods

    /// <summary>
    /// Gets an array of strings containing supported import file extensions.
    /// </summary>
    /// <returns>An array of strings containing supported import file extensions.</returns>
    public override string[] GetImportSupportedFileExtensions()
    {
      // Extensions are given in lower case with the leading dot.
      return new string[] { ".jt" };
    }

    /// <summary>
    /// Gets an array of strings containing supported export file extensions.
    /// </summary>
    /// <returns>An array of strings containing supported export file extensions.</returns>
    public override string[] GetExportSupportedFileExtensions()
    {
      return new string[] { ".jt" };
    }

    /// <summary>
    /// Gets the popular name of this format.
    /// </summary>
    /// <returns>Format popular name</returns>
    public override string GetPopularName()
    {
      return "JT";
    }

    #endregion

    #region ICadFileFormat Methods

    /// <summary>
    /// Gets the read bit of this format.
    /// </summary>
    /// <returns>Format's read bit</returns>
    public sealed override int ReadBit
    {
      // Read and write share the same bit, and the sealed override stops derived formats from
      // changing it.
      get { return 56; }
    }

    /// <summary>
    /// Gets the write bit of this format.
    /// </summary>
    /// <returns>Format's write bit</returns>
    public sealed override int WriteBit
    {
      get { return 56; }
    }

    /// <summary>
    /// Gets the format group type.
    /// </summary>
    /// <returns>Bit indicating format group type</returns>
    public override uint GetFormatGroupType()
    {
      return 24;
    }

    /// <summary>
    /// Set named options.
    /// </summary>
    /// <param name="optionSettings">object containing name-value pairs</param>
    /// <returns><see cref="CoreOutputArgs"/></returns>
    public override IOutputArgs SetNamedOptions(ListDictionary optionSettings)
    {
      // The base options are applied first; if they fail, the method returns before touching any
      // JT option.
      var result = base.SetNamedOptions(optionSettings);
      if (!result.Success)
        return result;
      // The "is object" test skips keys that are absent, because the ListDictionary indexer yields
      // null for a missing key. On a parse failure the error is recorded but the method goes on,
      // so a later failure overwrites the earlier message.
      if (optionSettings[JtFileFormatImportPreferences.LoadGeometryTypeKey] is object)
      {
        try
        {
          // Enum.Parse is case-sensitive and throws ArgumentException for an unknown name, which
          // is caught. A non-string value throws InvalidCastException from the string cast, which
          // is not caught.
          importOptions.LoadGeometryType = (Selmevex.Core.Framework.Formats.ELoadGeometryType)Enum.Parse(typeof(Selmevex.Core.Framework.Formats.ELoadGeometryType),
                                                                                                      (string)optionSettings[JtFileFormatImportPreferences.LoadGeometryTypeKey]);
        }
        catch (ArgumentException e)
        {
          result.Success = false;
          result.ErrorMessage = string.Format(CultureInfo.InvariantCulture,
                                                "{0} has bad setting: {1}",
                                                JtFileFormatImportPreferences.LoadGeometryTypeKey,
                                                e);
        }
      }

      if (optionSettings[JtFileFormatExportPreferences.ExportTypeKey] is object)
      {
        try
        {
          exportOptions.ExportType = (EJtExportType)Enum.Parse(typeof(EJtExportType), (string)optionSettings[JtFileFormatExportPreferences.ExportTypeKey]);
        }
        catch (ArgumentException e)
        {
          result.Success = false;
          result.ErrorMessage = string.Format(CultureInfo.InvariantCulture,
                                                "{0} has bad setting: {1}",
                                                JtFileFormatExportPreferences.ExportTypeKey,
                                                e);
        }
      }

      if (optionSettings[JtFileFormatImportPreferences.EClientFormatType] is object)
      {
        // This parse sits outside any try block, so an unknown name raises ArgumentException to
        // the caller and the result object is not returned.
        importOptions.ClientFormatType = (EClientFormatType)Enum.Parse(typeof(EClientFormatType),
                                                                        (string)optionSettings[JtFileFormatImportPreferences.EClientFormatType]);
      }

      if (optionSettings["Selmevex.Core.CadAdapter.Import.NXAdvancedMergeBodiesOn"] is object)
      {
        // The stored value must be a boxed bool; a string such as "true" fails the cast.
        importOptions.NXAdvancedMergeBodies = (bool)optionSettings["Selmevex.Core.CadAdapter.Import.NXAdvancedMergeBodiesOn"];
      }

      if (optionSettings[JtFileFormatImportPreferences.UsePartColorFromProductStructureKey] is object)
      {
        importOptions.UsePartColorFromProductStructure = (bool)optionSettings[JtFileFormatImportPreferences.UsePartColorFromProductStructureKey];
      }

      return result;
    }

    /// <summary>
    /// The base class calls these factories to obtain the JT-specific preference sets, whose keys
    /// SetNamedOptions reads.
    /// </summary>
    protected override ICoreApplicationSettings CreateImportPreferences()
    {
      return new JtFileFormatImportPreferences();
    }

    protected override ICoreApplicationSettings CreateExportPreferences()
    {
      return new JtFileFormatExportPreferences();
    }
    #endregion

    public override bool IsReadyForUse()
    {
      // Readiness depends only on the package licence check; the JT read and write licences are
      // not consulted here.
      bool ok = true;

      if ( ! FormatHelpers.IsNXReadLicensed())
        ok = false;
    
      return ok;
    }
  }
  #endregion
}
