using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.CoreTranslator
{
  /// <summary>
  /// What the translation process serves to its caller: a read or a write through the format asked
  /// for, behind that format's own licence checks, loaded by the toolkit factory from the program's Formats folder. Documents cross as bytes
  /// of their serialized form, so that everything in them (primitives too) crosses by value; the
  /// options cross as themselves, and the caller's progress tracker as a reference to it.
  /// </summary>
  public class TranslationService : System.MarshalByRefObject
  {
    public const string ServiceName = "CoreTranslator";

    private static readonly Dictionary<EInteropFormats, FormatId> formatIds = new Dictionary<EInteropFormats, FormatId>
    {
      { EInteropFormats.EJt, FormatIds.JtFileFormat },
    };

    /// <summary>
    /// Reads the file into a document of its own, whose ids continue above the caller's highest,
    /// with the report of the import action already in it, and hands that document back.
    /// </summary>
    public IOutputArgs Import(EInteropFormats format, string fileName, ImportOptions options, int highestAllocatedId, int importActionId, out byte[] document)
    {
      document = null;
      IJtFileFormat translator = GetFormat(format);
      if (translator == null)
        return NoFormat(format);
      IOutputArgs refused = translator.CheckReadLicense();
      if (refused != null)
        return refused;

      var localDocument = new CadDocument();
      localDocument.SetHighestAllocatedId(highestAllocatedId);
      localDocument.GetOrCreateImportExportReport(importActionId);
      IOutputArgs result = translator.ReadDocumentSameProcess(fileName, options, localDocument, importActionId);
      document = Pack(localDocument);
      return result;
    }

    /// <summary>
    /// Writes the caller's document to the file, telling the caller's progress tracker.
    /// </summary>
    public IOutputArgs Export(EInteropFormats format, string fileName, byte[] document, ExportOptions options, ProgressTracker progressTracker)
    {
      IJtFileFormat translator = GetFormat(format);
      if (translator == null)
        return NoFormat(format);
      IOutputArgs refused = translator.CheckWriteLicense();
      if (refused != null)
        return refused;

      // Under Mono a call the format makes without a virtual dispatch (tracker?.Init(...)) runs on
      // the remoting proxy itself instead of going through it, so the format gets a tracker of
      // this process, whose progress is passed on to the caller's in percent.
      ProgressTracker tracker = null;
      if (progressTracker != null)
      {
        progressTracker.Init(100);
        tracker = new ProgressTracker { ProgressChangeCallback = (status, percent) => progressTracker.SetNumberOfItemsFinished((long)System.Math.Round(percent)) };
      }
      var cadDocument = Unpack(document);
      return translator.WriteDocumentSameProcess(fileName, cadDocument, cadDocument, options, tracker);
    }

    /// <summary>
    /// The service lives as long as the process.
    /// </summary>
    public override object InitializeLifetimeService() => null;

    private static IJtFileFormat GetFormat(EInteropFormats format)
    {
      return formatIds.TryGetValue(format, out FormatId formatId) ? CoreToolkitFactory.Instance.GetFormat(formatId) as IJtFileFormat : null;
    }

    private static IOutputArgs NoFormat(EInteropFormats format)
    {
      return CoreOutputArgs.Fail("The translator process has no format for " + format + " in " + CoreFileUtility.GetFormatPath() + ".");
    }

    /// <summary>
    /// The channel of either end: it listens on the port (the caller's end takes the calls to its
    /// progress tracker there) and lets object references cross.
    /// </summary>
    public static IChannel CreateChannel(string portName)
    {
      var properties = new Hashtable { ["portName"] = portName, ["name"] = portName };
      return new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full });
    }

    public static string GetUrl(string portName) => "ipc://" + portName + "/" + ServiceName;

    public static byte[] Pack(ICadDocument cadDocument)
    {
      using (var stream = new MemoryStream())
      {
        new BinaryFormatter().Serialize(stream, cadDocument);
        return stream.ToArray();
      }
    }

    public static ICadDocument Unpack(byte[] document)
    {
      using (var stream = new MemoryStream(document))
        return (ICadDocument)new BinaryFormatter().Deserialize(stream);
    }
  }
}
