/*
 * Imports NX data into a CAD document by reading a JT file through the format that
 * CoreToolkitFactory returns for JTFileFormat, and by turning kernel part files into CAD parts
 * through ReadParasolidFileAndGenerateBrepData. The object also hosts itself as a WCF service for
 * an outside translator. After a read, the Populate methods visit only entities whose Id is above
 * the highest id recorded before the import. They key instances, PMI annotations and supplemental
 * geometry by a uint CAD id, taken from an imported attribute or parsed from SourceCadId. Later
 * steps use those maps, so the Populate calls must run first.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Globalization;
using System.Data;
using System.ServiceModel;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Component.Cad.Implementation.Toolkits;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Primitives;
using Microsoft.Extensions.Logging;
using FormatUtils = Selmevex.Core.Component.Cad.Implementation.FormatUtility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  [System.ServiceModel.ServiceBehavior(
    InstanceContextMode = System.ServiceModel.InstanceContextMode.Single, MaxItemsInObjectGraph = 2147483647)]
  public partial class NXAdvancedFormat : CadFileFormat, INXAdvancedFormatService
  {
    #region Private Data
    public string NXVersion { get; set; }

    /// <summary>
    /// Filled by PopulateCadIdToInstanceMap from the CAD id attribute of newly imported instances;
    /// PopulateMissingPmiIds, GetAssociatedCadPart and BindNxComponentAttributeData all read it, so
    /// it must be populated before them.
    /// </summary>
    private readonly Dictionary<uint, ICadInstance> cadIdToInstancesMap = new Dictionary<uint, ICadInstance>();
    /// <summary>
    /// Receives every new annotation that has a non-zero CAD id, plus the annotations that
    /// PopulateMissingPmiIds matches by index.
    /// </summary>
    private readonly ListMapping<uint, ICadGdtAnnotation> cadIdToPmiMap = new ListMapping<uint, ICadGdtAnnotation>();
    private Dictionary<uint, OneToManyMapping<string, NXViewHideShowInfo>> componentToViewsMap = new Dictionary<uint, OneToManyMapping<string, NXViewHideShowInfo>>();
    /// <summary>
    /// Static, so all instances share it; ReadSettingsFromConfigurationFile runs in every
    /// constructor and rewrites it from the config file, or from the newest matching install
    /// folder.
    /// </summary>
    private static string nxBaseDirectory = null;
    /// <summary>
    /// The folder that DeleteTempFolder removes, or moves aside when temporary directories are
    /// kept.
    /// </summary>
    private string tempProcessFolderPath;

    private Dictionary<Selmevex.Core.Framework.Documents.ICadPart, Dictionary<uint, int>> kernelEdgeMapCache = new Dictionary<ICadPart, Dictionary<uint, int>>();

    /// <summary>
    /// Assigned by StartRemoteTranslationService; it serves this same object, which is why the
    /// class is marked InstanceContextMode.Single.
    /// </summary>
    private System.ServiceModel.ServiceHost host;
    private Dictionary<uint, string> entityIdToOriginalName;
    private HashSet<uint> nonGeometricCadIds;

    /// <summary>
    /// Holds each supplemental geometry under its own CAD id and again under the EntityId of each
    /// of its primitive groups.
    /// </summary>
    private readonly OneToManyMapping<uint, ICadSupplementalGeometry> cadIdToSupplementalGeometryMap =
      new OneToManyMapping<uint, ICadSupplementalGeometry>();

    private NXAdvancedImportOptions nxAdvancedImportOptions = new NXAdvancedImportOptions();
    private HashSet<NXAssociatedEntityInfo> allAssociations;
    private Dictionary<uint, Dictionary<string, string>> pmiAttributesMap;
    private Dictionary<uint, Dictionary<string, string>> componentAttributesMap;
    private Dictionary<uint, Collection<DataTable>> componentToPartListsMap;
    private Dictionary<uint, NXCustomNameInfo> cadIdToCustomNameMap;
    private Dictionary<uint, List<NXWireFrameGeometryInfo>> componentIdToWireFrameGeometryMap;
    private Dictionary<uint, NXCutViewInfo> viewIdToCutViewsMap;
    private Dictionary<uint, NXViewXYClips> viewIdToXYClipsMap;
    private Dictionary<uint, List<NXPmiWithMissingIdInfo>> componentIdToMissingPmiIdsMap;
    private Dictionary<uint, Dictionary<string, CompositePMI>> componentIdToAnnotationNameToCompositeMap;
    private Dictionary<uint, Dictionary<string, string>> componentIdToViewNameToGlobalViewNameMap;
    private string assemblyLoadErrorMessage = null;
    private ILogger logger;
    private Stack<IDisposable> remoteLogScopes = new Stack<IDisposable>();

    #endregion

    public NXAdvancedFormat()
    {
      // Reason why I am creating JtFileFormat on object creation
      // is to ensure that the Jt Import Format is declared locally, so that it does not reference a GC'd Jt Import Format object.
      var tempFormat = CoreToolkitFactory.Instance.GetFormat(Selmevex.Core.Framework.Factory.EFactoryTypes.JTFileFormat);
      var jtFileFormat = tempFormat as IJtFileFormat;
      ReadSettingsFromConfigurationFile();
    }

    #region ICoreFormat Members

    public override FormatId Id
    {
      get { return Selmevex.Core.Framework.Utility.FormatIds.NXAdvancedFileFormat; }
    }

    public override bool IsReadyForUse()
    {
      // Readiness is exactly the license check result; no other condition is tested.
      if (!FormatHelpers.IsNXReadLicensed())
      {
        return false;
      }

      return true;
    }

    #endregion

  #region debug stuff
    static string processDebugFileName;

    const string debugFileSignal = @"C:\temp\debug_NXImport.txt";
    #endregion
    private static bool CreateTempFolder(string folderPath)
    {
      // An existing folder counts as success, so calling this twice on one path returns true both
      // times.
      if (!Directory.Exists(folderPath))
      {
        try
        {
          Directory.CreateDirectory(folderPath);
        }
        catch
        {
          // Any creation failure, such as a bad path or missing rights, turns into a false result
          // rather than an exception.
          return false;
        }
      }

      return true;
    }

    private void DeleteTempFolder()
    {
      try
      {
        if (!string.IsNullOrEmpty(tempProcessFolderPath) &&
            Directory.Exists(tempProcessFolderPath))
        {
          if (debugKeepTempDirectories)
          {
            // This name and the move target below both use the current counter value; the
            // post-increment in the second name raises the counter only after it is built, so the
            // next call picks a new suffix.
            string alternateTempFolder = tempFolderPath.Replace("NXTemp", 
              "NXTempDebugSave" + numReplacements.ToString(CultureInfo.InvariantCulture));
            if (!Directory.Exists(alternateTempFolder))
            {
              Directory.CreateDirectory(alternateTempFolder);
            }
            
            string newFolderLocation = tempProcessFolderPath.Replace("NXTemp",
              "NXTempDebugSave" + (numReplacements++).ToString(CultureInfo.InvariantCulture));
            
            // Moving the folder keeps its contents for inspection instead of deleting them.
            Directory.Move(tempProcessFolderPath, newFolderLocation);
          }
          else
            Directory.Delete(tempProcessFolderPath, true);
        }
      }
      catch { }
    }


    private NXAdvancedFileFormatImportPreferences nxAdvImportPrefs;

    #region User Option stuff

    static void ReadSettingsFromConfigurationFile()
    {
      var formatPath = CoreFileUtility.GetFormatPath();
      // Opens the configuration that belongs to the format DLL in the format path, not the host
      // executable's configuration.
      var configuration = ConfigurationManager.OpenExeConfiguration(Path.Combine(formatPath, "NXAdvancedFormat.dll"));
      foreach (string groupName in configuration.SectionGroups.Keys)
      {
        ConfigurationSectionGroup scg = configuration.SectionGroups[groupName];
        // Undeclared section groups are skipped so that only groups declared in the format's own
        // config file are scanned. Groups are looked up by name, since Mono enumerates the names
        // and not the groups; Mono also never marks a group as declared, so a settings group
        // counts as one.
        if (!scg.IsDeclared && !(scg is ApplicationSettingsGroup))
        {
          continue;
        }

         foreach (var sectionGroup in scg.Sections)
        {
          if (sectionGroup is ClientSettingsSection section)
          {
            foreach (SettingElement element in section.Settings)
            {
              var settingsValue = element.Value;
              if (element.Name == "NXBaseDirectory")
              {
                // If several sections define NXBaseDirectory, the last one found wins.
                nxBaseDirectory = settingsValue.ValueXml.InnerText;
              }
            }
          }
        }
      }

      // Version independent detection of NX base directory
      if (!Directory.Exists(nxBaseDirectory))
      {
        try
        {
          var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
          var siemensRoot  = Path.Combine(programFiles, "Siemens");

          // Keeps only folders whose name splits into exactly two tokens, the second a number, and
          // takes the highest number; for "NX 12.0" and "NX 2312" it picks "NX 2312", while "NX
          // 2312 Beta" has three tokens and is skipped.
          var nxDir = new FileSearcher()
                      .GetDirectories(siemensRoot, "NX *", recurseSubfolders: false, throwExceptionIfStartingFolderDoesNotExist: false)
                      .Select(d => new { d, tokens = d.Name.Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries) })
                      .Where(a => a.tokens.Length == 2)
                      .Select(a => new { a, ver = TryGetNumber(a.tokens[1]) })
                      .Where(a => a.ver.HasValue)
                      .OrderByDescending(a => a.ver)
                      .Select(a => a.a.d)
                      .FirstOrDefault();

          if (nxDir != null) nxBaseDirectory = nxDir.FullName;
        }
        catch (Exception ex)
        {
          // Detection failure is only reported; nxBaseDirectory keeps whatever value the config
          // gave, possibly null.
          Console.WriteLine("Unable to autodetect nxBaseDirectory:  " + ex.Message);
        }
      }
    }

    private static decimal? TryGetNumber(string token)
    {
      // Parses with the current culture and returns null instead of throwing, so the caller can
      // filter out folders without a version.
      return decimal.TryParse(token, out var v) ? v : (decimal?)null;
    }

    /// <summary>
    /// Replaces the JT import options' list of suppressed attribute names with a fixed set, so
    /// attributes with these names are left out of the imported document.
    /// </summary>
    static void AssignSuppressedAttributesForJtImport(ref IJtFileFormat jtFileFormat)
    {

      List<string> suppressedTypesList = new List<string>
      {
        "Angular",
        "Chordal",
        "JT_PROP_MEASUREMENT_UNITS",
        "PMI_TYPE_TABLE",
        "SegLength",
        "SUBNODE"
      };

      jtFileFormat.GetJtImportOptions().SuppressedAttributeNamesList = suppressedTypesList;
    }
    #endregion User Option stuff

    #region Jt Import Stuff
    /// <summary>
    /// Configures the shared JT format from the user's preferences and reads the file into
    /// cadDocument; Success stays false and ErrorMessage is set only when the factory gives no
    /// IJtFileFormat.
    /// </summary>
    static IOutputArgs ReadNXGeneratedJTFile(string jtFileName, ICadDocument cadDocument, int importActionId, NXAdvancedFileFormatImportPreferences importPreferences, ProgressTracker progressTracker)
    {
      IOutputArgs outputArgs = new CoreOutputArgs { Success = false };

      IJtFileFormat jtFileFormat = CoreToolkitFactory.Instance.GetFormat (EFactoryTypes.JTFileFormat) as IJtFileFormat;
      if (jtFileFormat != null)
      {
        JtImportOptions jtImportOptions = jtFileFormat.GetJtImportOptions ();
        jtImportOptions.ClientFormatType = EClientFormatType.NXAdvancedFormat;
        jtImportOptions.ImportPmiScope = importPreferences.PmiImportScope;
        jtImportOptions.ImportSupplementalGeometryScope = importPreferences.SupplementalGeometryImportScope;
        jtImportOptions.ImportAttributesScope = importPreferences.AttributeImportScope;
        // Marks persistent ids in the file as reliable, which the Populate methods depend on when
        // they key entities by CAD id.
        jtImportOptions.IsPidReliable = true;
        jtImportOptions.NXAdvancedMergeBodies = importPreferences.MergeBodies;

        if (importPreferences.HeavyWeightMeshSections)
        {
          jtImportOptions.NxAdvancedExpandInstancesAsCopies = true;
        }

        //Settings for optional filtering
        jtImportOptions.FilterShownInViews = importPreferences.ImportFilterShownInViews;

        // Clears any named options left on the shared format instance, so that only the typed
        // options set above apply.
        jtFileFormat.SetNamedOptions (new ListDictionary ());

        AssignSuppressedAttributesForJtImport(ref jtFileFormat);

        outputArgs = jtFileFormat.ReadDocument (jtFileName, ref cadDocument, importActionId, progressTracker);

        return outputArgs;
      }
      outputArgs.ErrorMessage = "Could not get temp file format.";
      return outputArgs;
    }
    #endregion
    #region Supporting Parasolid Stuff
    /// <summary>
    /// Returns a map from each part's stable id, read from the "UG2/LINK_INFORMATION" attribute, to
    /// the CAD part built from it; parts that fail to build are removed from the product and left
    /// out of the map.
    /// </summary>
    private IEnumerable<KeyValuePair<int, ICadPart>> ReadParasolidFileAndGenerateBrepData(ICadDocument cadDocument, string psFilePath)
    {
      IKernelAssembly rootAssembly = null;
      ICadKernel kernel = Toolkits.Kernel.GetSingletonCadKernelCreateIfNeeded();
      Dictionary<int, ICadPart> entityIdToCadPartMapping = new Dictionary<int, ICadPart>();

      try
      {
        ImportOptions psImportOptions = new ImportOptions
        {
          CombineDisjointBodies = false,
          IgnoreWireframes = true,
          ImportAttributesScope = EScope.All,
          ImportSupplementalGeometryScope = EScope.All
        };

        // Returns null when loading fails, in which case an empty map is returned.
        ArrayList partIds = ReadParasolidFile(psFilePath, kernel, out rootAssembly, psImportOptions);
        if (partIds != null)
        {
          foreach (int partId in partIds)
          {
            IKernelPart pkPart = kernel.GetFactory().CreateKernelPart(kernel, new KernelId(partId));
            int nxStablePartId = pkPart.GetIdAttributeFromPsTag(pkPart.BrepId, "UG2/LINK_INFORMATION");
            var cadPart = cadDocument.GetProduct().CreateCadPart();
            if (BuildCadPart(kernel, pkPart, cadPart, psImportOptions))
            {
              // A repeated stable id makes Add throw; the catch below logs it, and parts not yet
              // visited are skipped.
              entityIdToCadPartMapping.Add(nxStablePartId, cadPart);

            }
            else
            {
              cadDocument.GetProduct().RemovePart(cadPart);
            }
            // Each kernel part is deleted once its geometry has been copied or rejected, so the
            // kernel session does not keep it.
            kernel.DeleteEntity(partId);
          }
        }
      }
      catch (Exception)
      {
        // An exception ends the loop early, but the parts mapped so far are still returned.
        logger.Log(LogLevel.Warning, "An exception occurred while reading Parasolid data.");
      }
      finally
      {
        // The root assembly is released even after a failure, because the caller never receives
        // it.
        if (rootAssembly != null)
        {
          kernel.DeleteRootAssembly(rootAssembly);
        }
      }

      return entityIdToCadPartMapping;
    }

    /// <summary>
    /// Loads the file into the kernel and returns only the part ids; instance and assembly entities
    /// are deleted so that only bare parts stay in the session.
    /// </summary>
    private static ArrayList ReadParasolidFile(string psFilePath, ICadKernel kernel,
      out IKernelAssembly rootAssembly, ImportOptions psImportOptions)
    {
      var outputArgs = kernel.LoadFile(psFilePath, EInteropFormats.EParasolid, psImportOptions, out rootAssembly);
      if (rootAssembly == null || !outputArgs.Success)
      {
        return null;
      }

      // The part ids are gathered before anything is deleted, while the assembly still links to
      // them.
      var partIds = rootAssembly.GetAllPartIds();
      foreach (int attachedEntityId in rootAssembly.GetAllAssemblyInstanceIds())
      {
        kernel.DeleteEntity(attachedEntityId);
      }

      foreach (int attachedEntityId in rootAssembly.GetAllAssemblyIds())
      {
        kernel.DeleteEntity(attachedEntityId);
      }

      return partIds;
    }

    /// <summary>
    /// Copies the kernel part's geometry into cadPart; on any exception the part is tidied and
    /// quarantined and false tells the caller to drop it.
    /// </summary>
    static bool BuildCadPart(ICadKernel kernel, IKernelPart pkPart, ICadPart cadPart, ImportOptions psImportOptions)
    {
      try
      {
        FormatUtils.PsUtility.TransferPartGeometry(pkPart, cadPart, psImportOptions, true, false);
        return true;
      }
      catch (Exception e)
      {
        PsUtility.TidySessionAndQuarantinePart(cadPart, e, kernel);
        return false;
      }
    }
    #endregion

    #region WCF stuff

    /// <summary>
    /// Opens a WCF host on this object and returns false if setup or opening fails, after aborting
    /// the host.
    /// </summary>
    private bool StartRemoteTranslationService()
    {
      try
      {
        // Create an instance of the service class to reference.
        var tcpServiceBaseAddress = "net.pipe://localhost/NXAdvanced/" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture) + "/";

        Uri[] baseAddresses = { new Uri(tcpServiceBaseAddress) };

        host = new System.ServiceModel.ServiceHost(this, baseAddresses);

        var namedPipeBinding = new System.ServiceModel.NetNamedPipeBinding();

        namedPipeBinding.MaxReceivedMessageSize = Int32.MaxValue;
        namedPipeBinding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
        // Idle connections are dropped after ten minutes without a message.
        namedPipeBinding.ReceiveTimeout = new TimeSpan(0, 10, 0);
        namedPipeBinding.MaxBufferSize = Int32.MaxValue;

        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
          host.AddServiceEndpoint(typeof(INXAdvancedFormatService), namedPipeBinding, "CoreNXOpenTranslatorService");
        }
        else
        {
          // Mono's WCF client can't open the duplex named pipe, and a pipe listener's pending accept
          // outlives the host and can crash the process as it ends: here the service listens on a
          // free loopback TCP port instead, whose address the translator finds in SELMEVEX_NX_SERVICE_TCP.
          var freePort = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
          // Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
          // that the WCF host can bind that port.
          freePort.Start();
          var tcpServiceAddress = "net.tcp://localhost:" + ((System.Net.IPEndPoint)freePort.LocalEndpoint).Port + "/NXAdvanced/" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture) + "/CoreNXOpenTranslatorService";
          freePort.Stop();
          host.AddServiceEndpoint(typeof(INXAdvancedFormatService), new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None) { MaxReceivedMessageSize = Int32.MaxValue, MaxBufferSize = Int32.MaxValue, ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max, ReceiveTimeout = namedPipeBinding.ReceiveTimeout }, tcpServiceAddress);
          Environment.SetEnvironmentVariable("SELMEVEX_NX_SERVICE_TCP", tcpServiceAddress);
        }

        host.Open();
      }
      catch (Exception)
      {
        host.Abort();
        return false;
      }

      return true;
    }

    #endregion



    #region Cache Methods

    /// <summary>
    /// Only instances with Id above highestInstanceId were made by this import; their selmevex id
    /// attributes are stripped from them and from what they reference, and their CAD id attribute
    /// is moved into cadIdToInstancesMap.
    /// </summary>
    void PopulateCadIdToInstanceMap(ICadDocument cadDocument, DynamicAttributeId cadIdAttributeId, DynamicAttributeId selmevexIdAttributeId, int highestInstanceId)
    {
      foreach (var cadInstance in cadDocument.GetProduct().Instances.Where(s => s.Id > highestInstanceId))
      {
        cadInstance.RemoveImportedAttribute(selmevexIdAttributeId);
        object objectValue = cadInstance.GetImportedAttributeValue(cadIdAttributeId);
        cadInstance.RemoveImportedAttribute(cadIdAttributeId);

        if (cadInstance.ReferencedAssembly != null)
        {
          cadInstance.ReferencedAssembly.RemoveImportedAttribute(selmevexIdAttributeId);
        }

        if (cadInstance.ReferencedPart != null)
        {
          cadInstance.ReferencedPart.RemoveImportedAttribute(selmevexIdAttributeId);
        }

        if (objectValue != null)
        {
          // A later instance with the same CAD id replaces the earlier entry.
          cadIdToInstancesMap[(uint)objectValue] = cadInstance;
        }
      }
    }

    /// <summary>
    /// This method takes a string like "CadAssembly(pid)/CadPart(pid),3,32(pid)" and returns "32" in unit form.
    /// </summary>
    private static uint GetCadIdFromSourceCadId(string sourceCadId)
    {
      if (string.IsNullOrEmpty(sourceCadId))
      {
        // Zero stands for "no id" here and in every caller.
        return 0;
      }

      string idString;
      if (sourceCadId.Contains("("))
      {
        var lastCommaIndex = sourceCadId.LastIndexOf(',');
        // With no comma, LastIndexOf gives -1 and the search starts at 0, so "45(pid)" yields
        // "45"; when no "(pid)" follows the last comma, as in "A(pid),7", the result is 0.
        var pidIndex = sourceCadId.IndexOf("(pid)", lastCommaIndex + 1, StringComparison.InvariantCulture);
        if (pidIndex < 0)
        {
          return 0;
        }

        // For "CadAssembly(pid)/CadPart(pid),3,32(pid)" the last comma is before "32" and the
        // first "(pid)" after that comma is taken, so the id between them gives "32".
        idString = sourceCadId.Substring(lastCommaIndex + 1, pidIndex - (lastCommaIndex + 1));
      }
      else
      {
        // A string without "(" is parsed whole, so "CadPart,5" fails to parse and gives 0.
        idString = sourceCadId;
      }

      uint objectValue = 0;
      try
      {
        objectValue = UInt32.Parse(idString);
      }
      catch
      {
        // Non-numeric, negative or overflowing text all give 0 instead of throwing.
        objectValue = 0;
      }

      return objectValue;
    }

    /// <summary>
    /// Maps each new annotation to its CAD id and writes that id back as the "__CAD_STABLE_UID"
    /// attribute; the CAD id attribute is removed even when it is missing.
    /// </summary>
    void PopulateCadIdToPmiMap(ICadDocument cadDocument, DynamicAttributeId cadIdAttributeId, int highestGdtId)
    {
      var annotations = cadDocument.GetProduct().GdtAnnotations.Where(s => s.Id > highestGdtId);
      foreach (var gdt in annotations)
      {
        
        object objectValue = gdt.GetImportedAttributeValue(cadIdAttributeId);
        gdt.RemoveImportedAttribute(cadIdAttributeId);

        if (objectValue == null)
        {
          // The SourceCadId fallback is tried only for annotations that have a name; unnamed ones
          // without the attribute are skipped.
          if (String.IsNullOrEmpty(gdt.Name))
          {
            continue;
          }
          objectValue = GetCadIdFromSourceCadId(gdt.SourceCadId);
          // The fallback value is a boxed uint, so this cast is valid; a zero result means no id
          // could be found.
          if ((uint)objectValue == 0)
          {
            continue;
          }
        }

        var id = (uint)objectValue;

        cadIdToPmiMap.Add(id, gdt);
        gdt.AddImportedAttributeValue("__CAD_STABLE_UID", id);
      }
    }

    /// <summary>
    /// Gives ids to PMI that the translator reported without one, matching each to annotations by
    /// the index suffix in their name; components with no imported instance are skipped.
    /// </summary>
    private void PopulateMissingPmiIds(ICadDocument cadDocument, int highestPartId)
    {
      if (componentIdToMissingPmiIdsMap == null)
      {
        return;
      }

      foreach (var keyValue in componentIdToMissingPmiIdsMap)
      {
        if (cadIdToInstancesMap.TryGetValue(keyValue.Key, out var cadInstance))
        {
          ICadDagComponent associatedPart = cadInstance.ReferencedAssembly;
          if (associatedPart == null)
          {
            // Without a referenced assembly, the part is resolved as GetAssociatedCadPart does for
            // other lookups.
            associatedPart = GetAssociatedCadPart(cadDocument, highestPartId, keyValue.Key);
          }
          foreach (var pmiInfo in keyValue.Value)
          {
            // For index 3 the suffix is "(3)", which matches "Note(3)" but not "Note(13)", so only
            // the exact index matches.
            var stringToMatch = "(" + pmiInfo.pmiIndex + ")";
            foreach (var pmi in associatedPart.GdtAnnotations.Where(f => f.Name.EndsWith(stringToMatch)))
            {
              var id = pmiInfo.pmiId;
              cadIdToPmiMap.Add(id, pmi);
              pmi.AddImportedAttributeValue("__CAD_STABLE_UID", id);
            }
          }
        }
      }
    }

    /// <summary>
    /// Works like PopulateCadIdToPmiMap, but an item with no CAD id is still stored, under id 0,
    /// after a warning is logged.
    /// </summary>
    void PopulateCadIdToSupplGeomMap(ICadDocument cadDocument, DynamicAttributeId cadIdAttributeId, int highestSupplGeometryId)
    {
      foreach (var supplementalGeometry in cadDocument.GetProduct().SupplementalGeometry.Where(s => s.Id > highestSupplGeometryId))
      {

        object objectValue = supplementalGeometry.GetImportedAttributeValue(cadIdAttributeId);
        supplementalGeometry.RemoveImportedAttribute(cadIdAttributeId);
        uint nxCadId = 0;
        if (objectValue == null)
        {
          if (!string.IsNullOrEmpty(supplementalGeometry.SourceCadId))
          {
            nxCadId = GetCadIdFromSourceCadId(supplementalGeometry.SourceCadId);
          }
          else
          {
            logger.Log(LogLevel.Warning, supplementalGeometry.Name + " supplemental geometry does not have a CADID.");
          }
        }
        else
        {
          nxCadId = (uint)objectValue;
        }

        supplementalGeometry.AddImportedAttributeValue("__CAD_STABLE_UID", nxCadId);
        AddSupplementalGeometryToCache(nxCadId, supplementalGeometry);
      }
    }

    private void AddSupplementalGeometryToCache(uint cadId, ICadSupplementalGeometry supplementalGeometry)
    {
      cadIdToSupplementalGeometryMap.Add(cadId, supplementalGeometry);

      if (supplementalGeometry.VisualRepresentation != null)
      {
        foreach (var pg in supplementalGeometry.VisualRepresentation.PrimitiveGroups)
        {
          // The ids stored on the attribute matches the CADIDs from NX
          var entityId = pg.EntityId;
          cadIdToSupplementalGeometryMap.Add(entityId, supplementalGeometry);
        }
      }
    }

    private ICadPart GetAssociatedCadPart(ICadDocument cadDocument, int highestPartId, uint componentId)
    {
      // Parts with Id above highestPartId are the ones this import created.
      var contentFilteredParts = cadDocument.GetProduct().Parts.Where(s => s.Id > highestPartId);
      ICadPart associatedPart = null;
      // With one new part and no assembly import, that part is the answer whatever the component
      // id; otherwise the part is found through the component's instance.
      if (IsAssemblyImport || contentFilteredParts.Count() > 1)
      {
        // get the instance associated with the cad id
        if (!cadIdToInstancesMap.TryGetValue(componentId, out var cadInstance))
        {
          return null;
        }

        if (cadInstance.ReferencedAssembly != null)
        {
          var instances = cadInstance.ReferencedAssembly.Instances;
          if (instances == null)
          {
            return null;
          }

          // When bodies are merged, an assembly without exactly one child that references a part
          // falls back to the instance mapped under CAD id 0; this relies on nxAdvImportPrefs
          // having been assigned.
          if (nxAdvImportPrefs.MergeBodies)
          {
            if (instances.Count() != 1 || instances.First().ReferencedPart == null)
            {
              if (cadIdToInstancesMap.TryGetValue(0, out var singlePartInstance))
              {
                return singlePartInstance.ReferencedPart;
              }

              return null;
            }
          }

          associatedPart = instances.First().ReferencedPart;
        }
        else if (cadInstance.ReferencedPart != null)
        {
          associatedPart = cadInstance.ReferencedPart;
        }
      }
      else
      {
        // Single throws when no new part exists, for example when the import produced zero parts.
        associatedPart = contentFilteredParts.Single();
      }

      return associatedPart;
    }

    private IEnumerable<ICadSupplementalGeometry> GetAssociatedSupplementalGeometry(uint supplGeometryId)
    {
      // Returns every geometry stored under this id, whether it was keyed by its own CAD id or by
      // a primitive group's EntityId.
      return cadIdToSupplementalGeometryMap[supplGeometryId];
    }
    #endregion

    #region other helper functions

    /// <summary>
    /// Copies each translator attribute of the component onto the entity as an imported attribute;
    /// a component with no entry is reported on the console and left unchanged. The caller must
    /// ensure componentAttributesMap is not null.
    /// </summary>
    void MapComponentAttributeData(uint nxComponentId, ICadEntity dagEntity)
    {
      Dictionary<string, string> attributeData;

      var valueFound = componentAttributesMap.TryGetValue(nxComponentId, out attributeData);
      if (!valueFound)
      {
        Console.WriteLine("Key not found " + nxComponentId);
        return;
      }

      foreach (var keyValPair in attributeData)
      {
        dagEntity.AddImportedAttributeValue(keyValPair.Key, keyValPair.Value);
      }
    }

    /// <summary>
    /// Gives the instances this import made (ids above highestInstanceId) the attributes the
    /// translator sent for their NX components.
    /// </summary>
    void BindNxComponentAttributeData(ICadDocument cadDocument, int highestInstanceId, int importActionId)
    {
      // Nothing was received for component attributes, so there is nothing to bind.
      if (componentAttributesMap == null)
      {
        return;
      }

      // The Id filter keeps instances from earlier imports in the same document from being given
      // attributes again.
      foreach (var nxIdAndInstance in cadIdToInstancesMap.Where(pair => pair.Value.Id > highestInstanceId))
      {
        MapComponentAttributeData(nxIdAndInstance.Key, nxIdAndInstance.Value);
      }
    }

    #endregion
  }
}
