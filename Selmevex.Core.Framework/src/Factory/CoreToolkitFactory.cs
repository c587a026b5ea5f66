/*
 * Process-wide singleton that creates format, attribute-data-connector and SDK plug-in objects by
 * reflection, and holds session state: the active CAD document, preprocessor variables and
 * temporary paths deleted when the instance is finalized. The constructor fills two lookup tables
 * that chain a FormatId to an EFactoryTypes value and that value to a full type name. The type
 * loader is filled lazily by the first member that needs types. Public members take the one static
 * Sync lock, and because C# locks are reentrant, members that call each other under it do not
 * deadlock. Each GetAllFormats or GetAllAttributeDataConnectors call builds new objects, filtered
 * by TypeShouldAutoLoad.
 */
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using System;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Logging;
using System.Collections.Generic;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Formats;
using System.Reflection;
using System.IO;
using System.Linq;
using Selmevex.Core.Framework.Logging.Documents;

namespace Selmevex.Core.Framework.Factory
{
    /// <summary>
    /// Toolkit Factory for QIP, containing the methods that returns
    /// concrete instances of Tools and Toolkits as needed.
    /// This class builds a type cache at construction.
    /// </summary>
    public sealed class CoreToolkitFactory : IToolkitFactory, ISelmevexFormatProvider, ICommandSetProvider
    {
        /// <summary>
        /// Created lazily by Instance and replaced wholesale by ClearInstance.
        /// </summary>
        private static CoreToolkitFactory instance = null;
        /// <summary>
        /// Set once LoadAllTypes returns, whether or not that call caught an exception, so
        /// EnsureTypesAreLoaded starts the load at most once per instance.
        /// </summary>
        private bool loadedTypes = false;
        /// <summary>
        /// Stays null until LoadAllTypes runs, so members that read it call EnsureTypesAreLoaded
        /// first.
        /// </summary>
        private ITypeLoader typeLoader;
        private IDocument activeDocument = null;
        /// <summary>
        /// Second step of a GetFormat(FormatId) lookup: turns the enum value into the full type
        /// name handed to the type loader.
        /// </summary>
        private readonly Dictionary<EFactoryTypes, string> factoryTypeToTypeNameMap = new Dictionary<EFactoryTypes, string>();
        /// <summary>
        /// First step of a GetFormat(FormatId) lookup. Ids missing from this table fall back to
        /// scanning every loaded format.
        /// </summary>
        private readonly Dictionary<FormatId, EFactoryTypes> formatIdToFactoryTypeMap = new Dictionary<FormatId, EFactoryTypes>();
        /// <summary>
        /// One value per name. A later SetPreprocessorVariable call with the same name overwrites
        /// the earlier value.
        /// </summary>
        private readonly Dictionary<string, string> preprocessorVariables = new Dictionary<string, string>();
        /// <summary>
        /// Deleted by RemoveTempPaths when this instance is finalized. ClearInstance moves the
        /// entries to the next instance first.
        /// </summary>
        private readonly List<String> tempPathsToCleanupAtEndOfSession = new List<string>();

        /// <summary>
        /// Static, so the old and new instance around ClearInstance, and the finalizer thread, all
        /// contend on the same monitor.
        /// </summary>
        private static readonly object Sync = new object();

		// Private Constructors are used because only one instance 
		// of the ToolkitFactory can be instantiated.
        private CoreToolkitFactory()
        {
            // Read once here, so the property keeps the value seen at construction unless it is
            // set later.
            this.IsQipEnabled = ApplicationInfo.IsQipEnabled;

            // Runs on every construction, so ClearInstance repeats it too.
            new DynamicThirdPartyPathUpdater().Update();

            // Builds only the two name tables. Loading the types themselves waits for the first
            // member that needs them.
            this.CreateTypeCacheForFastLookUp();
        }

        public static IToolkitFactory Instance
        {
            get
            {
                //This does a double-lock check so that it doesn't lock multiple threads
                if (instance == null)
                {
                    // The first null check avoids taking the lock on every read once the instance
                    // exists. The second check inside the lock stops two racing threads from each
                    // building an instance.
                    lock (Sync)
                    {
                        //This can occur if the lock occurred after another thread has already created an object instance.
                        if (instance == null)
                        {
                            // The constructor takes Sync again in CreateTypeCacheForFastLookUp.
                            // The lock is reentrant, so that nested take succeeds on this thread.
                            instance = new CoreToolkitFactory();
                        }
                    }
                }

                return instance;
            }
        }

        public object CadKernel { get; set; }

        /// <summary>
        /// Builds a fresh factory under the lock, carrying over pending temp paths so they are
        /// still deleted; the old instance's list is then emptied, so its finalizer later runs on
        /// an empty list.
        /// </summary>
        public static void ClearInstance()
        {
            lock (Sync)
            {
                // Entries are copied one by one onto the new instance, then the old instance's
                // list is emptied so its finalizer does not delete paths still in use.
                var tempPaths = instance == null ? new List<string>() : instance.tempPathsToCleanupAtEndOfSession;
                instance = new CoreToolkitFactory();
                foreach (var path in tempPaths)
                {
                    // Each copy takes Sync again, which the reentrant lock allows.
                    instance.AddTempPathToCleanupAtEndOfSession(path);
                }

                tempPaths.Clear();
            }
        }

        /// <summary>
        /// Runs on the finalizer thread during garbage collection. Taking Sync keeps it from
        /// emptying the list while ClearInstance is copying from it.
        /// </summary>
        ~CoreToolkitFactory()
        {
            lock (Sync)
            {
                RemoveTempPaths();
            }
        }

        /// <summary>
        /// Takes no lock of its own. Every caller already holds Sync.
        /// </summary>
        private void EnsureTypesAreLoaded()
        {
            if (!this.loadedTypes)
            {
                this.LoadAllTypes();
                this.loadedTypes = true;
            }
        }

        public event EventHandler<EventArgs> CadDocumentChanged;

        public IDocument GetCadDocument()
        {
            lock (Sync)
            {
                return this.activeDocument;
            }
        }

        /// <summary>
        /// The handler runs while Sync is held. A handler may call back into the factory on this
        /// thread, but other threads block until all handlers return. The event fires even when the
        /// same document is set again.
        /// </summary>
        public void SetCadDocument(IDocument inDoc)
        {
            lock (Sync)
            {
                this.activeDocument = inDoc;
                // Copying the delegate to a local keeps the null check and the invoke on the same
                // handler list.
                var handler = this.CadDocumentChanged;
                handler?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Each path gets its own try, so one failed delete does not stop the rest. A failed path
        /// is printed to the console and still dropped by the final Clear.
        /// </summary>
        private void RemoveTempPaths()
        {
            foreach (string tempPath in this.tempPathsToCleanupAtEndOfSession)
            {
                try
                {
                    CoreFileUtility.DeleteTemporaryDirectoryWithRetry(tempPath);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Unable to delete temp path '{tempPath}'. {ex.Message}");
                }
            }

            this.tempPathsToCleanupAtEndOfSession.Clear();
        }

        public bool IsQipEnabled { get; set; }

        public object RenderToolkit { get; set; }

        public void SetPreprocessorVariable(string variableName, string variableValue)
        {
            lock (Sync)
            {
                // The indexer adds a missing name or overwrites an existing one. A null name
                // throws ArgumentNullException.
                this.preprocessorVariables[variableName] = variableValue;
            }
        }

        public IDictionary<string, string> PreprocessorVariables
        {
            get
            {
                lock (Sync)
                {
                    // Hands out the live dictionary, not a copy. The lock covers only the return,
                    // so later reads and writes by the caller happen outside Sync.
                    return this.preprocessorVariables;
                }
            }
        }

        public void AddTempPathToCleanupAtEndOfSession(string path)
        {
            lock (Sync)
            {
                // Duplicates are kept, so a path added twice is deleted twice.
                this.tempPathsToCleanupAtEndOfSession.Add(path);
            }
        }

        public bool Is3DDataAvailableForPublishing { get; set; } = true;

        public bool IsNon3dDataAvailableForPublishing { get; set; } = true;

        /// <summary>
        /// Built by the first GetCommandSet call and reused for the lifetime of this instance.
        /// </summary>
        private ICommandSet commandSet;

        /// <summary>
        /// The commands a recipe can hold: the [CoreCommandSetMember] commands of the framework
        /// and of the assemblies in the PlugIns folder, found on first use.
        /// </summary>
        public ICommandSet GetCommandSet()
        {
            lock (Sync)
            {
                if (this.commandSet == null)
                {
                    var set = new CoreCommandSet();
                    var provider = new CommandInformationProvider();
                    // Commands come from two sources, framework assembly first, then the SDK
                    // plug-in folder, and are added to the set in that order.
                    foreach (ICommandInformation information in provider.GetAllCommandInformation(typeof(CoreToolkitFactory).Assembly.Location)
                                 .Concat(provider.GetAllCommandInformation(CoreFileUtility.GetSdkPlugInPath())))
                    {
                        set.AddCommandInfo(information);
                    }

                    this.commandSet = set;
                }

                return this.commandSet;
            }
        }

        /// <summary>
        /// A mapped id goes through both name tables to one type and builds a single object. For
        /// example, FormatIds.StepFileFormat becomes EFactoryTypes.StepFileFormat, then the
        /// StepFileFormat type name, then a new instance. An unmapped id builds every format and
        /// returns the first whose Id matches, or null.
        /// </summary>
        public IFormat GetFormat(FormatId formatId)
        {
            lock (Sync)
            {
                this.EnsureTypesAreLoaded();

                if (this.formatIdToFactoryTypeMap.ContainsKey(formatId))
                {
                    // A mapped id whose type is missing or filtered out returns null here; it does
                    // not fall back to the scan below.
                    return this.GetFormat(this.formatIdToFactoryTypeMap[formatId]);
                }
                else
                {
                    // Builds a new instance of every auto-loadable format on each call before
                    // comparing ids.
                    return this.GetAllFormats().FirstOrDefault((format) => format.Id == formatId);
                }
            }
        }

        public IFormat GetFormat(EFactoryTypes inType)
        {
            lock (Sync)
            {
                // Null arguments make Activator use the parameterless constructor.
                return this.GetFormat(inType, null);
            }
        }

        private IFormat GetFormat(EFactoryTypes inType, object[] inArgs)
        {
            this.EnsureTypesAreLoaded();

            return this.InstantiateType<IFormat>(inType, TypeNames.FormatType, inArgs);
        }

        public void LoadAllTypes()
        {
            lock (Sync)
            {
                try
                {
                    // The resolve handler is attached only for the length of the load, so
                    // dependencies the runtime cannot find during type loading are looked up in
                    // the PATH directories.
                    AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                    // A new loader on each call replaces the previous one along with the types it
                    // found.
                    this.typeLoader = new CoreTypeLoader();
                    this.typeLoader.LoadAllTypes();
                    AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.ToString());
                }
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Assuming args.Name is a file name, resolve it with directories in the environment path.

            string assemblyPath;
            if (FindAssembly(args.Name.Split(',')[0] + ".dll", out assemblyPath))
            {
                return Assembly.LoadFile(assemblyPath);
            }

            return null;
        }

        /// <summary>
        /// Walks the PATH entries in order, splitting on ';' and skipping folders that do not
        /// exist. It accepts the first folder tree that holds exactly one file with the wanted
        /// name.
        /// </summary>
        private static bool FindAssembly(string inAssemblyName, out string assemblyPath)
        {
            assemblyPath = null;

            // Environment variable names are case-insensitive on Windows, so "path" reads PATH
            // there.
            string environmentPath = System.Environment.GetEnvironmentVariable("path");
            if (environmentPath != null)
            {
                foreach (string directoryPath in environmentPath.Split(';'))
                {
                    if (!Directory.Exists(directoryPath))
                        continue;

                    try
                    {
                        // Searches subfolders too, so a match anywhere below a PATH entry counts.
                        string[] potentialAccessibleAssemblyPath = Directory.GetFiles(directoryPath, inAssemblyName, SearchOption.AllDirectories);

                        // For example, two copies in different subfolders give a length of 2, and
                        // that entry is passed over for the next one.
                        if (potentialAccessibleAssemblyPath.Length == 1)
                        {
                            assemblyPath = potentialAccessibleAssemblyPath[0];
                            return true;
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // some directories can't be enumerated due to being in Windows directory.
                    }
                }
            }

            // Also returned when PATH is not set.
            return false;
        }

        public System.Collections.Generic.ICollection<IFormat> GetAllFormats()
        {
            lock (Sync)
            {
                this.EnsureTypesAreLoaded();
                // Order follows the type loader's dictionary values. No sorting is done here.
                return InstantiateTypes<IFormat>(this.typeLoader.GetFormatTypes());
            }
        }

        public IList<IAttributeDataConnector> GetAllAttributeDataConnectors()
        {
            lock (Sync)
            {
                this.EnsureTypesAreLoaded();

                // Each connector type needs a constructor that takes the current
                // DataConnectorModel. Types without a matching constructor are skipped by
                // InstantiateTypes.
                return InstantiateTypes<IAttributeDataConnector>(this.typeLoader.GetAttributeDataConnectorTypes(), this.DataConnectorModel);
            }
        }

        public IEnumerable<SdkPlugInInfo> GetAllSdkPlugIns()
        {
            lock (Sync)
            {
                this.EnsureTypesAreLoaded();

                IList<object> plugIns = InstantiateTypes<object>(this.typeLoader.GetSdkPlugInTypes());
                List<SdkPlugInInfo> result = new List<SdkPlugInInfo>();
                foreach (object plugIn in plugIns)
                {
                    Type plugInType = plugIn.GetType();

                    PropertyInfo[] plugInProperties = plugInType.GetProperties();
                    // Needs an exact match on both name and type. For example, an Id property of
                    // type string is not found, and the plug-in is logged and left out.
                    var idPi = plugInProperties.FirstOrDefault(pi => pi.PropertyType == typeof(Guid) && pi.Name == "Id");
                    if (idPi != null)
                    {
                        var id = (Guid)idPi.GetValue(plugIn, null);

                        var displayNamePi = plugInProperties.FirstOrDefault(pi => pi.PropertyType == typeof(string) && pi.Name == "DisplayName");
                        if (displayNamePi != null)
                        {
                            var displayName = (string)displayNamePi.GetValue(plugIn, null);

                            // Only plug-ins with both a Guid Id and a string DisplayName reach the
                            // result.
                            result.Add(new SdkPlugInInfo(id, displayName, plugIn));
                        }
                        else
                        {
                            LoggingDocument.LogError("Found type in PlugIns directory with no DisplayName property: " + plugInType.FullName);
                        }
                    }
                    else
                    {
                        LoggingDocument.LogError("Found type in PlugIns directory with no Id property: " + plugInType.FullName);
                    }
                }

                return result;
            }
        }

        [field: NonSerialized]
        public AttributeDataConnectorModel DataConnectorModel { get; set; }

        public bool EnableMeshOptimizationCache { get; set; }

        public IAttributeDataConnector GetAttributeDataConnector(AttributeDataConnectorId attributeDataConnectorId)
        {
            lock (Sync)
            {
                // Builds every connector on each call and returns the first with a matching id, or
                // null.
                return this.GetAllAttributeDataConnectors().FirstOrDefault((connector) => connector.Id == attributeDataConnectorId);
            }
        }

        /// <summary>
        /// A null dictionary yields an empty list. Objects that are not a T are silently dropped.
        /// Only MissingMethodException is caught and printed; any other exception from construction
        /// propagates to the caller.
        /// </summary>
        private static IList<T> InstantiateTypes<T>(IDictionary<string, Type> types, params object[] args) where T : class
        {
            if (null == types)
            {
                return new List<T>(0);
            }

            List<T> instantiatedObjects = new List<T>(types.Count);

            foreach (Type type in types.Values)
            {
                if (TypeShouldAutoLoad(type))
                {
                    try
                    {
                        T instantiatedObject = Activator.CreateInstance(type, args) as T;

                        if (instantiatedObject != null)
                        {
                            instantiatedObjects.Add(instantiatedObject);
                        }
                    }
                    catch (MissingMethodException ex)
                    {
                        Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Exception in CoreToolkitFactory.InstantiateTypes: {0}", ex));
                    }
                }
            }

            return instantiatedObjects;
        }

        /// <summary>
        /// Three checks in order: abstract types never load, types marked NoAutoLoad never load,
        /// and types with AutoLoadWithEnvironmentVariableOnly load only when that variable is
        /// defined. Attributes are read without inheritance, so a subclass of a NoAutoLoad class is
        /// still loaded.
        /// </summary>
        public static bool TypeShouldAutoLoad(Type type)
        {
            lock (Sync)
            {
                if (type.IsAbstract)
                {
                    return false;
                }

                if (type.GetCustomAttributes(typeof(NoAutoLoadAttribute), false).Length != 0)
                {
                    return false;
                }

                object[] autoLoadsWithEnvironmentVariableOnlyAttrs = type.GetCustomAttributes(typeof(AutoLoadWithEnvironmentVariableOnly), false);
                if (autoLoadsWithEnvironmentVariableOnlyAttrs.Length == 0)
                {
                    return true;
                }

                // If the attribute appears more than once, only the first is used.
                AutoLoadWithEnvironmentVariableOnly attribute = (AutoLoadWithEnvironmentVariableOnly)autoLoadsWithEnvironmentVariableOnlyAttrs[0];
                try
                {
                    // Only checks that the variable is defined. Any value, even an empty one,
                    // allows loading.
                    return (Environment.GetEnvironmentVariable(attribute.EnvironmentVariableName) != null);
                }
                catch
                {
                    // Insufficient security permissions or something similar like a filename that was too
                    // long for the environment variables.  We can just return false because we tried the 
                    // best we could.
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns null when the type is not found, is filtered out, fails to construct, or is not
        /// a T. Construction errors go to the logging document and the console.
        /// </summary>
        private T InstantiateType<T>(EFactoryTypes inType, TypeNames typeName, object[] inArgs) where T : class
        {
            lock (Sync)
            {
                T instantiatedObject = null;
                Type loadedType = this.GetTypeFromTypeLoader(inType, typeName);

                if (loadedType != null && TypeShouldAutoLoad(loadedType))
                {
                    try
                    {
                        instantiatedObject = Activator.CreateInstance(loadedType, inArgs) as T;
                    }
                    catch (Exception ex)
                    {
                        LoggingDocument.Instance.Log(LoggingLevel.Error, "error", string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Exception in CoreToolkitFactory.InstantiateType: {0}", ex));

                        Console.WriteLine(ex.ToString());
                    }
                }

                return instantiatedObject;
            }
        }

        private Type GetTypeFromTypeLoader(EFactoryTypes factoryType, TypeNames category)
        {
            // The indexer throws KeyNotFoundException for an enum value missing from the table
            // rather than returning null.
            string typeName = this.factoryTypeToTypeNameMap[factoryType];

            // Only an entry explicitly mapped to null takes the null path.
            if (typeName != null)
            {
                return this.typeLoader.GetType(typeName, category);
            }

            return null;
        }

        private void CreateFactoryTypeToTypeNameMap()
        {
            // Clearing first lets this method run again without Add throwing on duplicate keys.
            this.factoryTypeToTypeNameMap.Clear();
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.ColladaFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.ColladaFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.StepFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.StepFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.IgesFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.IgesFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.CatiaV4FileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.CatiaV4FileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.CatiaV5FileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.CatiaV5FileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.UnigraphicsFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.UnigraphicsFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.ProEngineerFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.ProEngineerFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.VdaFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.VdaFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.XtFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.XtFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.SolidWorksFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.SolidWorksFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.InventorFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.InventorFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.CaxFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.CaxFileFormat");
            // Cax and Cpx have entries here but no FormatId mapping below, so only
            // GetFormat(EFactoryTypes) reaches them.
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.CpxFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.CpxFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.CgxFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.CgxFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.DwgFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.DwgFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.PdfFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.PdfFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.PrcFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.PrcFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.JTFileFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.JtFileFormat");
            this.factoryTypeToTypeNameMap.Add(EFactoryTypes.SpatialStepFormat, @"Selmevex.Core.Component.Cad.Implementation.Formats.SpatialStepFormat");
        }

        private void CreateFormatIdToTypeNameMap()
        {
            // Nothing is cleared first, so this must run only once per instance. A second call
            // would throw ArgumentException on the first duplicate key.
            this.formatIdToFactoryTypeMap.Add(FormatIds.ColladaFileFormat, EFactoryTypes.ColladaFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.CgxFileFormat, EFactoryTypes.CgxFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.DwgFileFormat, EFactoryTypes.DwgFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.CatiaV4FileFormat, EFactoryTypes.CatiaV4FileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.CatiaV5FileFormat, EFactoryTypes.CatiaV5FileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.SpatialStepFormat, EFactoryTypes.SpatialStepFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.IgesFileFormat, EFactoryTypes.IgesFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.InventorFileFormat, EFactoryTypes.InventorFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.ProEngineerFileFormat, EFactoryTypes.ProEngineerFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.SolidWorksFileFormat, EFactoryTypes.SolidWorksFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.StepFileFormat, EFactoryTypes.StepFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.UnigraphicsFileFormat, EFactoryTypes.UnigraphicsFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.VdaFileFormat, EFactoryTypes.VdaFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.JtFileFormat, EFactoryTypes.JTFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.XtFileFormat, EFactoryTypes.XtFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.PdfFileFormat, EFactoryTypes.PdfFileFormat);
            this.formatIdToFactoryTypeMap.Add(FormatIds.PrcFileFormat, EFactoryTypes.PrcFileFormat);
        }

        private void CreateTypeCacheForFastLookUp()
        {
            lock (Sync)
            {
                this.CreateFactoryTypeToTypeNameMap();
                this.CreateFormatIdToTypeNameMap();
            }
        }

        /// <summary>
        /// Retrieves a sorted collection of PreferencesItems for loaded adapters and formats
        /// </summary>
        public IEnumerable<PreferencesItem> GetPreferenceItems()
        {
            // Added this lock to try to reduce exceptions being thrown from the preferences page.
            lock (Sync)
            {
                // Connectors come first, sorted by DisplayName, then formats sorted by popular
                // name. Each format adds up to two entries.
                List<PreferencesItem> items = new List<PreferencesItem>();

                foreach (IAttributeDataConnector adapter in this.GetAllAttributeDataConnectors().OrderBy(c => c.DisplayName))
                {
                    items.Add(new PreferencesItem("Data Connectors", adapter.DisplayName, adapter.Preferences));
                }

                foreach (IFormat format in this.GetAllFormats().OrderBy(f => f.GetPopularName()))
                {
                    string popularName = format.GetPopularName();

                    // For example, a format named "STEP" licensed both ways yields "STEP Import"
                    // under Import Formats and "STEP Export" under Export Formats. An unlicensed
                    // format adds nothing.
                    if (format.IsLicensedImportFormat)
                    {
                        items.Add(new PreferencesItem("Import Formats", $"{popularName} Import", format.ImportPreferences));
                    }
                    if (format.IsLicensedExportFormat)
                    {
                        items.Add(new PreferencesItem("Export Formats", $"{popularName} Export", format.ExportPreferences));
                    }
                }

                // The read-only wrapper lets callers enumerate the items but not add or remove
                // them.
                return items.AsReadOnly();
            }
        }
    }
}
