using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Threading;
using Selmevex.Core.CoreTranslator;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  /// <summary>
  /// Runs a translation in a translator process of its own: starts CoreTranslator.exe (beside the
  /// program, or in its Formats folder) with the name of an IPC port, connects to the
  /// TranslationService it publishes there over .NET Remoting, hands it the request and waits.
  /// The process ends when its standard input is closed after the request.
  /// </summary>
  public class RemoteTranslationProcessService
  {
    private const string TranslatorFileName = "CoreTranslator.exe";

    /// <summary>
    /// This process's own channel, on which the translator calls back (the progress tracker);
    /// opened with the first translation.
    /// </summary>
    private static IChannel callbackChannel;
    private static readonly object channelSync = new object();

    private readonly Dictionary<EInteropFormats, ImportOptions> importOptions;
    private readonly ExportOptions exportOptions;

    public RemoteTranslationProcessService(Dictionary<EInteropFormats, ImportOptions> importOptions, ExportOptions exportOptions)
    {
      this.importOptions = importOptions;
      this.exportOptions = exportOptions;
    }

    /// <summary>
    /// The translator reads the file into a document of its own; its root, colours and reports are
    /// then appended to the caller's document.
    /// </summary>
    public IOutputArgs StartNewProcessForImport(string fileName, EInteropFormats format, ICadDocument cadDocument, int importActionId)
    {
      byte[] localDocument = null;
      IOutputArgs result = Translate(translator => translator.Import(format, fileName, importOptions[format], cadDocument.HighestAllocatedId, importActionId, out localDocument));
      if (localDocument != null)
        JtFileFormat.AppendLocalDataToProxyDocument(cadDocument, TranslationService.Unpack(localDocument));
      return result;
    }

    public IOutputArgs StartNewProcessForExport(string fileName, EInteropFormats format, ICadDocument cadDocument, ProgressTracker progressTracker)
    {
      byte[] document = TranslationService.Pack(cadDocument);
      return Translate(translator => translator.Export(format, fileName, document, exportOptions, progressTracker));
    }

    private static IOutputArgs Translate(Func<TranslationService, IOutputArgs> request)
    {
      string program = new[] { CoreFileUtility.GetRootPath(), CoreFileUtility.GetFormatPath() }
        .Select(folder => Path.Combine(folder, TranslatorFileName)).FirstOrDefault(File.Exists);
      if (program == null)
        return CoreOutputArgs.Fail("The translator program " + TranslatorFileName + " is neither beside the program nor in its Formats folder (" + CoreFileUtility.GetRootPath() + ").");

      lock (channelSync)
      {
        if (callbackChannel == null)
        {
          callbackChannel = TranslationService.CreateChannel("CoreTranslatorCaller-" + Process.GetCurrentProcess().Id);
          ChannelServices.RegisterChannel(callbackChannel, false);
        }
      }

      string portName = "CoreTranslator-" + Guid.NewGuid().ToString("N");
      string url = TranslationService.GetUrl(portName);
      var start = new ProcessStartInfo(program, portName)
      {
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardInput = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
      };
      Process process;
      try
      {
        process = Process.Start(start);
      }
      catch (Win32Exception e)
      {
        return CoreOutputArgs.Fail("The translator process " + program + " could not be started: " + e.Message);
      }

      using (process)
      {
        // The translator writes its URL once it listens; anything else it writes is kept for the
        // message of a failure.
        var output = new StringBuilder();
        var answered = new ManualResetEvent(false);
        bool listening = false;
        process.OutputDataReceived += (sender, e) =>
        {
          if (e.Data == url)
            listening = true;
          else if (e.Data != null)
          {
            lock (output) output.AppendLine(e.Data);
            return;
          }
          answered.Set();
        };
        process.ErrorDataReceived += (sender, e) =>
        {
          if (e.Data != null)
            lock (output) output.AppendLine(e.Data);
        };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        answered.WaitOne();

        IOutputArgs result = null;
        string failure = "ended before it took the request";
        if (listening)
        {
          try
          {
            result = request((TranslationService)Activator.GetObject(typeof(TranslationService), url));
            failure = null;
          }
          catch (Exception e)
          {
            failure = "failed: " + e.Message;
          }
        }
        process.StandardInput.Close();
        process.WaitForExit();
        if (failure == null)
          return result;

        string message = "The translator process " + failure;
        if (process.ExitCode != 0)
          message += " (exit code " + process.ExitCode + ")";
        return CoreOutputArgs.Fail(output.Length == 0 ? message : message + ": " + output.ToString().Trim());
      }
    }
  }
}
