/*
 * Groups several unrelated helpers: a comparer that orders CAD entities by nesting depth under a
 * root assembly, a dictionary that maps each key to a container of values, a static manager that
 * starts and kills an external browser process for a test port, entity name lookup, a bindable
 * name/value list with an XML form and a recipe callback, a per-action sequence counter, and file
 * hash helpers. Only the browser process manager has shared state: static dictionaries keyed by
 * the current process id. For any given process, BrowserExternalProcessSetUp must run before
 * GetBrowserExternalProcessPort or BrowserExternalProcessTearDown, because both index that
 * dictionary directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Preferences;
using System.Globalization;
using System.Linq;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Depths are computed once, in the constructor, so later changes to the assembly tree are not
    /// reflected. Entities are ordered by depth first and by Id when depths tie or either entity
    /// was never reached.
    /// </summary>
    public class CadEntityDepthComparer : IComparer<ICadEntity>
    {
        /// <summary>
        /// Entity Id to depth below the root, where the root is 0 and each assembly level adds 1.
        /// </summary>
        private Dictionary<int, int> entityDepthsById = new Dictionary<int, int>();

        public CadEntityDepthComparer(ICadAssembly root)
        {
            TraverseEntities(root, 0);
        }

        public int Compare(ICadEntity x, ICadEntity y)
        {
            int xDepth, yDepth;
            // Both depths must be known and differ for depth to decide. Example: x at depth 1 with
            // Id 7 and y at depth 2 with Id 3 gives a negative result, so x sorts first; at equal
            // depths, Ids 7 and 3 give a positive result.
            if (entityDepthsById.TryGetValue(x.Id, out xDepth) && entityDepthsById.TryGetValue(y.Id, out yDepth) &&
                xDepth != yDepth)
            {
                return xDepth.CompareTo(yDepth);
            }
            else
            {
                return x.Id.CompareTo(y.Id);
            }
        }

        /// <summary>
        /// Depth-first walk. An assembly pushes its instances one level deeper, while an instance
        /// hands its referenced entity the instance's own depth. The ContainsKey check means an
        /// entity referenced by several instances is walked only once, keeping the depth from the
        /// first instance that reached it.
        /// </summary>
        private void TraverseEntities(ICadEntity current, int currentDepth)
        {
            // Assignment rather than Add, so reaching an Id again through another assembly
            // overwrites its earlier depth instead of throwing.
            entityDepthsById[current.Id] = currentDepth;

            // An entity that is an assembly takes only this branch; the instance branch below runs
            // only for non-assemblies.
            var asAssembly = current as ICadAssembly;
            if (asAssembly != null)
            {
                foreach (var child in asAssembly.Instances)
                {
                    TraverseEntities(child, currentDepth + 1);
                }
            }
            else
            {
                var asInstance = current as ICadInstance;
                if (asInstance != null && !entityDepthsById.ContainsKey(asInstance.ReferencedEntity.Id))
                {
                    TraverseEntities(asInstance.ReferencedEntity, currentDepth);
                }
            }
        }
    }
    
    /// <summary>
    /// Each key owns one TContainer, created the first time a value is added for that key. The
    /// container type sets the semantics: a HashSet drops duplicate values, and a List keeps
    /// duplicates and insertion order. The class is both a dictionary of collections and a flat
    /// collection of key/value pairs.
    /// </summary>
    public class MultiMapping<TKey, TValue, TContainer> : IDictionary<TKey, ICollection<TValue>>, ICollection<KeyValuePair<TKey, TValue>> where TContainer : ICollection<TValue>, new()
    {
        Dictionary<TKey, TContainer> mapping;

        public MultiMapping()
        {
            mapping = new Dictionary<TKey, TContainer>();
        }

        /// <summary>
        /// Flat view yielding one pair per stored value, so a key whose container is empty yields
        /// nothing here.
        /// </summary>
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            foreach (var pair in mapping)
            {
                foreach (var value in pair.Value)
                {
                    yield return new KeyValuePair<TKey, TValue>(pair.Key, value);
                }
            }
        }

        /// <summary>
        /// Grouped view yielding one entry per key, with the stored container as the value.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, ICollection<TValue>>> GetEnumerator()
        {
            foreach (var pair in mapping)
            {
                yield return new KeyValuePair<TKey, ICollection<TValue>>(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Non-generic enumeration follows the grouped form, not the flat one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Clear()
        {
            mapping.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            if (mapping.ContainsKey(item.Key))
            {
                return mapping[item.Key].Contains(item.Value);
            }

            return false;
        }

        /// <summary>
        /// Compares element by element in enumeration order, so the supplied collection must list
        /// its values in the same order that the stored container enumerates them.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, ICollection<TValue>> item)
        {
            return mapping.ContainsKey(item.Key) && mapping[item.Key].SequenceEqual(item.Value);
        }

        public bool ContainsKey(TKey key)
        {
            return mapping.ContainsKey(key);
        }

        /// <summary>
        /// Writes one slot per value, so the array needs room for the total number of values, which
        /// can exceed Count.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (var pair in (IEnumerable<KeyValuePair<TKey, TValue>>)this)
            {
                array[arrayIndex++] = pair;
            }
        }

        /// <summary>
        /// Writes one slot per key.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, ICollection<TValue>>[] array, int arrayIndex)
        {
            foreach (var pair in this)
            {
                array[arrayIndex++] = pair;
            }
        }

        public int Count
        {
            // Counts keys, not values, and a key stays counted after its container has been
            // emptied by Remove.
            get { return mapping.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(KeyValuePair<TKey, ICollection<TValue>> item)
        {
            Add(item.Key, item.Value);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Appends to the key's container, creating it if needed; for a HashSet container a
        /// duplicate value is silently ignored.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            TContainer values;

            if (!mapping.TryGetValue(key, out values))
            {
                values = new TContainer();
                mapping[key] = values;
            }

            values.Add(value);
        }

        /// <summary>
        /// Appends to any values already stored for the key, unlike the indexer setter, which
        /// replaces them.
        /// </summary>
        public void Add(TKey key, ICollection<TValue> value)
        {
            TContainer values;

            if (!mapping.TryGetValue(key, out values))
            {
                values = new TContainer();
                mapping[key] = values;
            }

            foreach (var entry in value)
            {
                values.Add(entry);
            }
        }

        public void Add(TKey key, IEnumerable<TValue> value)
        {
            TContainer values;

            if (!mapping.TryGetValue(key, out values))
            {
                values = new TContainer();
                mapping[key] = values;
            }

            foreach (var entry in value)
            {
                values.Add(entry);
            }
        }

        /// <summary>
        /// The key remains even if its container becomes empty, so ContainsKey stays true while
        /// TryGetValue reports false.
        /// </summary>
        public bool Remove(TKey key, TValue value)
        {
            if (mapping.ContainsKey(key))
            {
                return mapping[key].Remove(value);
            }

            return false;
        }

        public bool Remove(TKey key)
        {
            // Drops the key together with all its values.
            return mapping.Remove(key);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (mapping.ContainsKey(item.Key))
            {
                return mapping[item.Key].Remove(item.Value);
            }

            return false;
        }

        public bool Remove(KeyValuePair<TKey, ICollection<TValue>> item)
        {
            // Every value is attempted, because Remove runs before the && test; the result is true
            // only if all values were found. Example: for values {a, b} where a is missing, the
            // result is false, but b is still removed.
            var removed = true;

            foreach (var value in item.Value)
            {
                removed = Remove(item.Key, value) && removed;
            }

            return removed;
        }

        /// <summary>
        /// Returns false both for a missing key and for a key whose container is empty.
        /// </summary>
        public bool TryGetValue(TKey key, out ICollection<TValue> value)
        {
            TContainer container;
            if (mapping.TryGetValue(key, out container))
            {
                value = container;
                return container.Count != 0;
            }
            else
            {
                // Missing key: the empty container handed out is not stored, so anything added to
                // it is not reflected in the mapping.
                value = new TContainer();
                return false;
            }
        }

        public ICollection<TValue> this[TKey key]
        {
            // Never yields null; a missing key gives a fresh, detached, empty container.
            get
            {
                ICollection<TValue> result;
                TryGetValue(key, out result);
                return result;
            }
            set
            {
                // Replaces the key's container with a new one filled from the given collection.
                mapping[key] = new TContainer();
                foreach (var v in value)
                {
                    mapping[key].Add(v);
                }
            }
        }

        public ICollection<TKey> Keys
        {
            get { return mapping.Keys; }
        }

        public ICollection<ICollection<TValue>> Values
        {
            // Builds a new list on each call; the list is a snapshot, but its elements are the
            // stored containers.
            get { return mapping.Values.Cast<ICollection<TValue>>().ToList(); }
        }
    }

    /// <summary>
    /// Set semantics: each key holds distinct values in no guaranteed order.
    /// </summary>
    public class OneToManyMapping<TKey, TValue> : MultiMapping<TKey, TValue, HashSet<TValue>>
    {
    }

    /// <summary>
    /// Keeps values per key in insertion order, duplicates included.
    /// </summary>
    public class ListMapping<TKey, TValue> : MultiMapping<TKey, TValue, List<TValue>>
    {
    }

    /// <summary>
    /// Runs one external browser process per test host process. The port number is passed as the
    /// process's command-line argument, and the child's PID is stored in the registry so that
    /// KillBrowserExternalProcess can find it later by port alone.
    /// </summary>
    public static class TestBrowserExternalProcessManager
    {
        /// <summary>
        /// Key under the current user; value names join REGISTRY_PROCESS and the port number, for
        /// example Port6565 for ImageCompareTest.
        /// </summary>
        private const string TEST_SUITE_BROWSER_EXTERNAL_PROCESS_REGISTRY = @"HKEY_CURRENT_USER\SOFTWARE\SelmevexTestSuitePortProcessId";
        private const string REGISTRY_PROCESS = "Port";

        /// <summary>
        /// Each fixture has its own port; the numeric value is both the process argument and the
        /// suffix of the registry value name.
        /// </summary>
        public enum BrowserExternalProcessPort
        {
            ImageCompareTest = 6565,
            WinAppIntegrationTest = 6566,
            AdobePdfTest = 6567,
            AppControllerTest = 6568,
            CachingDocumentTest = 6569,
            CachingFormatTest = 6570,
            CachingManagerTest = 6571,
            CadRefreshControllerTest = 6572,
            CrossSectionCappingTests = 6573,
            HtmlFormatTest = 6574,
            ImportExportTest = 6575,
            ImportExportTest2 = 6576,
            MBEWebFormatTest = 6577,
            MainWindowSpecialTests = 6578,
            ProcessPlanningTest = 6579,
            RestructureProductRefreshTest = 6580,
            SdkApiTest = 6581,
            SdkPlugInTest = 6582,
            TessellationControllerTest = 6583,
            ImportExportTestCatia = 6584,
            NXAdvancedDataTest = 6585,
            NXAdvancedWinAppTest = 6586,
            SolidWorksAdvancedTest = 6587,
            InspectionPlanningTest = 6588,
            ImportExportCadFormatTest = 6589,
        }

        public static void SetTestBrowserExternalProcessRenderView(
            ITestBrowserExternalProcessRenderView
                testBrowserExternalProcessRenderView)
        {
            // Views are stored per host process id, and a later call replaces the earlier view.
            int processId = Process.GetCurrentProcess().Id;
            if (TestBrowserExternalProcessManager.testBrowserExternalProcessRenderView.ContainsKey(processId))
                TestBrowserExternalProcessManager.testBrowserExternalProcessRenderView.Remove(processId);
            TestBrowserExternalProcessManager.testBrowserExternalProcessRenderView[processId] = testBrowserExternalProcessRenderView;
        }

        public static void SetTestBrowserExternalProcessRenderTarget(
            ITestBrowserExternalProcessRenderTarget
                testBrowserExternalProcessRenderTarget)
        {
            // Same per-process replacement as for the render view.
            int processId = Process.GetCurrentProcess().Id;
            if (TestBrowserExternalProcessManager.testBrowserExternalProcessRenderTarget.ContainsKey(processId))
                TestBrowserExternalProcessManager.testBrowserExternalProcessRenderTarget.Remove(processId);
            TestBrowserExternalProcessManager.testBrowserExternalProcessRenderTarget[processId] = testBrowserExternalProcessRenderTarget;
        }

        /// <summary>
        /// Starts at most one process per host process: if a port is already recorded for this
        /// process id, the call does nothing, even when a different port is passed.
        /// </summary>
        public static void BrowserExternalProcessSetUp(BrowserExternalProcessPort port)
        {
            int id = Process.GetCurrentProcess().Id;

            if (!testFixtureProcessIdPort.ContainsKey(id))
            {
                // The port is recorded before the start attempt, so if starting throws, the entry
                // remains and further SetUp calls in this process do nothing until teardown.
                testFixtureProcessIdPort.Add(id, port);
                StartBrowserExternalProcess(port);
            }

        }
        static void StartBrowserExternalProcess(BrowserExternalProcessPort port)
        {
            try
            {
                // The executable is resolved from the application base directory. Its name comes
                // from GetBrowserExternalProcessName, which must give the same answer at kill time
                // for the name check there to match. Standard output is redirected and read
                // asynchronously.
                var process = new Process
                {
                    StartInfo =
                    {
                        FileName = AppDomain.CurrentDomain.BaseDirectory + GetBrowserExternalProcessExeName(),
                        Arguments = ((int)port).ToString(),
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    }
                };
                process.Start();
                process.BeginOutputReadLine();

                // The PID is written only after a successful start; Registry.SetValue creates the
                // key if it does not exist.
                Registry.SetValue(TEST_SUITE_BROWSER_EXTERNAL_PROCESS_REGISTRY,
                    REGISTRY_PROCESS + ((int)port).ToString(), process.Id);
            }
            catch (Exception e)
            {
                // Rethrown as a plain Exception that carries only the original message text.
                throw new Exception("Start browser as an external process failed with error: " + e.Message);
            }
        }

        /// <summary>
        /// A missing registry value means nothing is killed. The process name check prevents
        /// killing an unrelated process that has reused the stored PID. Failures, such as
        /// GetProcessById throwing when no process has that id, are logged to the console and not
        /// rethrown. The registry value is left in place.
        /// </summary>
        public static void KillBrowserExternalProcess(BrowserExternalProcessPort port)
        {
            var valueObj = Registry.GetValue(TEST_SUITE_BROWSER_EXTERNAL_PROCESS_REGISTRY,
                REGISTRY_PROCESS + ((int)port).ToString(), null);

            if (valueObj != null)
            {
                // Unboxes as int, which matches the int written by StartBrowserExternalProcess.
                var id = (int)valueObj;
                try
                {
                    var process = Process.GetProcessById(id);
                    if (process != null && process.ProcessName == GetBrowserExternalProcessName())
                    {
                        Console.WriteLine($"Killing BrowserExternalProcess (PID: {id})");
                        process.Kill();

                        // Blocks until the process has exited, so teardown returns only after it
                        // is gone.
                        process.WaitForExit();

                        Console.WriteLine($"Successfully killed BrowserExternalProcess (PID: {id})");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("KillBrowserExternalProcess: " + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Requires a prior SetUp in this process; otherwise GetBrowserExternalProcessPort throws
        /// KeyNotFoundException before anything is killed. The port is queued on both delete lists,
        /// and removing the mapping lets the next SetUp start a fresh process.
        /// </summary>
        public static void BrowserExternalProcessTearDown()
        {
            var testFixtureProcessId = Process.GetCurrentProcess().Id;
            KillBrowserExternalProcess(GetBrowserExternalProcessPort());
            BrowserProcessPortsToDelete.Add(testFixtureProcessIdPort[testFixtureProcessId]);
            RenderTargetPortsToDelete.Add(testFixtureProcessIdPort[testFixtureProcessId]);
            testFixtureProcessIdPort.Remove(testFixtureProcessId);
        }

        public static BrowserExternalProcessPort GetBrowserExternalProcessPort()
        {
            // Throws KeyNotFoundException when no SetUp ran in this process.
            return testFixtureProcessIdPort[Process.GetCurrentProcess().Id];
        }

        static string GetBrowserExternalProcessName()
        {
            // The default depends on whether a debugger is attached. The environment variable
            // overrides it only when it is exactly "on" or "off" (case-sensitive); any other value
            // keeps the default. Example: with a debugger attached and the variable set to "off",
            // the result is BrowserExternalProcessOffScreen.
            string testRenderScreenEnvVariable = Environment.GetEnvironmentVariable("SELMEVEX_CEF_TEST_RENDER_SCREEN");
            string browserExternalProcessName =
                Debugger.IsAttached ? "BrowserExternalProcessOnScreen" : "BrowserExternalProcessOffScreen";
            if (testRenderScreenEnvVariable != null)
            {
                if (testRenderScreenEnvVariable == "on")
                {
                    browserExternalProcessName = "BrowserExternalProcessOnScreen";
                }
                else if (testRenderScreenEnvVariable == "off")
                {
                    browserExternalProcessName = "BrowserExternalProcessOffScreen";
                }
            }
            return browserExternalProcessName;
        }

        static string GetBrowserExternalProcessExeName()
        {
            return GetBrowserExternalProcessName() + ".exe";
        }

        /// <summary>
        /// Host process id to the port started for it; filled by SetUp and cleared by TearDown.
        /// </summary>
        private static readonly Dictionary<int, BrowserExternalProcessPort> testFixtureProcessIdPort =
            new Dictionary<int, BrowserExternalProcessPort>();
        public static Dictionary<int, ITestBrowserExternalProcessRenderView> testBrowserExternalProcessRenderView = new Dictionary<int, ITestBrowserExternalProcessRenderView>();
        public static Dictionary<int, ITestBrowserExternalProcessRenderTarget> testBrowserExternalProcessRenderTarget = new Dictionary<int, ITestBrowserExternalProcessRenderTarget>();
        /// <summary>
        /// Both lists are only appended to here, once per teardown, so a port torn down repeatedly
        /// appears repeatedly.
        /// </summary>
        public static List<BrowserExternalProcessPort> BrowserProcessPortsToDelete =
            new List<BrowserExternalProcessPort>();
        public static List<BrowserExternalProcessPort> RenderTargetPortsToDelete = new List<BrowserExternalProcessPort>();
    }
    
    public static class EntityHelpers
    {
        /// <summary>
        /// Named views take their own path. Other entities use the first attribute present among
        /// PublishedName, OccurrenceName and SupplementalName. A present but deleted attribute
        /// returns an empty string without falling through. Example: PublishedName present but
        /// deleted and OccurrenceName "Bolt" gives "", not "Bolt".
        /// </summary>
        public static string GetEntityName(IDynamicObject entity, Dictionary<string, bool> existingViewNames)
        {
            var namedView = entity as INamedView;
            if (namedView != null)
            {
                // Deletion is checked on ViewName, while the text used is PublishedName, passed
                // with existingViewNames to the sanitizer.
                if (namedView.IsAttributeDeleted(StandardAttributeIds.ViewName))
                {
                    return string.Empty;
                }
                else
                {
                    return CoreFileUtility.SanitizeViewName(existingViewNames, namedView.PublishedName);
                }
            }

            if (entity.HasAttribute(StandardAttributeIds.PublishedName))
            {
                if (entity.IsAttributeDeleted(StandardAttributeIds.PublishedName))
                {
                    return string.Empty;
                }
                else
                {
                    return entity.GetAttributeValueAsText(StandardAttributeIds.PublishedName);
                }
            }
            else if (entity.HasAttribute(StandardAttributeIds.OccurrenceName))
            {
                if (entity.IsAttributeDeleted(StandardAttributeIds.OccurrenceName))
                {
                    return string.Empty;
                }
                else
                {
                    return entity.GetAttributeValueAsText(StandardAttributeIds.OccurrenceName);
                }
            }
            else if (entity.HasAttribute(StandardAttributeIds.SupplementalName))
            {
                if (entity.IsAttributeDeleted(StandardAttributeIds.SupplementalName))
                {
                    return string.Empty;
                }
                else
                {
                    return entity.GetAttributeValueAsText(StandardAttributeIds.SupplementalName);
                }
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Setters raise PropertyChanged only when the value actually differs. IsRequired and DataType
    /// are fixed at construction, which is why ReadXml below passes them to the constructor.
    /// </summary>
    [Serializable]
    public class NameValuePair : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        string name = "";
        string value = "";
        string displayName = "";
        BindingList<string> enumeratedValues = new BindingList<string>();

        public NameValuePair()
        {
            IsRequired = false;
            DataType = "";
        }

        public NameValuePair(bool isRequired, string dataType)
        {
            IsRequired = isRequired;
            DataType = dataType;
        }
        void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }

            set
            {
                if (displayName != value)
                {
                    displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        public string Value
        {
            get
            {
                return value;
            }

            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Compares by reference, so only replacing the whole list raises PropertyChanged. WriteXml
        /// and ReadXml carry only the name, display name, value, type and required flag.
        /// </summary>
        public BindingList<string> EnumeratedValues
        {
            get
            {
                return enumeratedValues;
            }

            set
            {
                if (enumeratedValues != value)
                {
                    enumeratedValues = value;
                    OnPropertyChanged("EnumeratedValues");
                }
            }
        }

        public bool IsRequired { get; }

        public string DataType  { get; }
    }

    /// <summary>
    /// Ordered list of pairs whose XML form is a Pairs element containing one P element per pair,
    /// with attributes N, D, V, T and R.
    /// </summary>
    [Serializable]
    public class NameValuePairs : IEnumerable<NameValuePair>, IXmlSerializable
    {
        List<NameValuePair> settings = new List<NameValuePair>();

        public IEnumerator<NameValuePair> GetEnumerator()
        {
            return settings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Clear()
        {
            settings.Clear();
        }

        public void Add(NameValuePair pair)
        {
            settings.Add(pair);
        }

        public int Count
        {
            get
            {
                return settings.Count;
            }
        }

        public override string ToString()
        {
            // Example: pairs a=1 and b=2 give "a=1; b=2"; an empty list gives "".
            return settings.Aggregate("", (prev, current) => (string.IsNullOrEmpty(prev) ? "" : prev + "; ") + current.Name + "=" + current.Value);
        }

        public XmlSchema GetSchema()
        {
            // No schema is supplied, following the IXmlSerializable convention.
            return null;
        }

        /// <summary>
        /// Appends to the existing pairs rather than replacing them. Missing D or T reads as "",
        /// and missing R as false; R must parse with bool.Parse, which accepts the True or False
        /// written by WriteXml.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ReadToFollowing("Pairs");
            if (reader.ReadToDescendant("P"))
            {
                do
                {
                    string name = reader.GetAttribute("N");
                    string display= reader.GetAttribute("D") ?? "";
                    string value = reader.GetAttribute("V");
                    string type = reader.GetAttribute("T") ?? "";
                    bool required= bool.Parse(reader.GetAttribute("R")??"false");
                    this.settings.Add(new NameValuePair(required,type) { Name = name, DisplayName = display, Value = value});
                } while (reader.ReadToNextSibling("P"));
            }
            // Steps past the Pairs element. If the next content node is an end tag, such as the
            // end of an element wrapping this object, it is consumed so the caller's reader
            // continues after it.
            reader.Read();
            reader.MoveToContent();
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Pairs");

            foreach (var pair in this.settings)
            {
                writer.WriteStartElement("P");
                writer.WriteAttributeString("N", pair.Name);
                writer.WriteAttributeString("D", pair.DisplayName);
                writer.WriteAttributeString("V", pair.Value);
                writer.WriteAttributeString("T", pair.DataType);
                // Invariant culture keeps the flag as True or False, which bool.Parse in ReadXml
                // reads back.
                writer.WriteAttributeString("R", pair.IsRequired.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public void AcceptVisitor(ActionInfo actionInfo, FormatId formatId, IRecipeVisitor visitor,
            PreferenceKeyAttribute key)
        {
            // Presents each pair as an escaped "name,value" line and supplies a callback that
            // replaces the whole list. A single empty line means clear to empty. Example: lines
            // "a,1" and "b,2" produce two pairs, each with IsRequired false and DataType "".
            visitor.VisitArrayPreference(actionInfo, formatId, key, this.Select(dp => CsvLite.Escape(dp.Name) + "," + CsvLite.Escape(dp.Value)), newItems =>
                    {
                        // Clearing comes first, so an invalid line throws after earlier valid
                        // lines were already re-added, leaving a partial list.
                        Clear();
                        // Materialised once, so the sequence is not enumerated twice.
                        var newItemsArray = newItems as string[] ?? newItems.ToArray();
                        if (newItemsArray.Length == 1 && newItemsArray[0] == "")
                        {
                            return;
                        }
                        foreach (var newItem in newItemsArray)
                        {
                            string[] columns = null;

                            try
                            {
                                columns = CsvLite.ParseLine(newItem);
                            }
                            catch (Exception)
                            {
                            }
                            
                            // A parse exception and a wrong column count produce the same logged
                            // and thrown format error.
                            if (columns == null || columns.Length != 2)
                            {
                                var errorMsg = "Specifying a recipe update for name value pairs must be done in the format 'name,value'. Provided value was '" + newItem + "', which is invalid.";
                                LoggingDocument.LogError(errorMsg);
                                throw new System.Exception(errorMsg);
                            }

                            Add(new NameValuePair(false, "") { Name = columns[0], Value = columns[1] });
                        }
                    }
            );
        }
    }
    
    /// <summary>
    /// Numbers each distinct actionId within an (action type, format) pair from 1, in first-seen
    /// order; a repeated id gets its earlier number. Example: ids 10, 20, 10 for one pair give 1,
    /// 2, 1, and a different format restarts at 1.
    /// </summary>
    class ActionSequenceNumberTracker
    {
        readonly Dictionary<ActionKey, List<int>> actionSequenceNumberMap = new ();
        /// <summary>
        /// Dictionary key; Equals and GetHashCode both use the same two fields, keeping equal keys
        /// in the same hash bucket.
        /// </summary>
        class ActionKey
        {
            ECadCommandType ActionType { get; }
            FormatId FormatId { get; }

            public ActionKey(ECadCommandType actionType, FormatId formatId)
            {
                ActionType = actionType;
                FormatId = formatId;
            }

            public override bool Equals(object obj)
            {
                var key = (ActionKey) obj;
                if (ActionType == key.ActionType)
                {
                    return FormatId.Equals(key.FormatId);
                }
                return false;
            }

            public override int GetHashCode()
            {
                return (int) ActionType * 397 ^ FormatId.GetHashCode();
            }

            public override string ToString()
            {
                return $"ActionType={ActionType} FormatId={FormatId}";
            }
        }

        public int StoreAndGetSequenceNumber(ECadCommandType actionType, FormatId formatId, int actionId)
        {
            // This case always returns 1 and is never recorded.
            if (actionType == ECadCommandType.AddAttributes && formatId == FormatId.InvalidId)
            {
                // Add attributes at root case
                return 1;
            }
            
            var key = new ActionKey(actionType, formatId);
            if (!actionSequenceNumberMap.ContainsKey(key))
            {
                // The new list is seeded with actionId, so the IndexOf below finds it at 0 and
                // returns 1.
                actionSequenceNumberMap.Add(key, new List<int> {actionId});
            }

            var itemList = actionSequenceNumberMap[key];

            var valueIndex = itemList.IndexOf(actionId);
            // Unseen id: it is appended, and its 1-based position becomes its number.
            if (valueIndex == -1)
            {
                itemList.Add(actionId);
                valueIndex = itemList.Count - 1;
            }

            return valueIndex + 1;
        }
    }

    #region CryptoHelpers
    /// <summary>
    /// Each helper streams the whole file through the hash and returns lowercase hex without
    /// separators: 32 characters for MD5 and 40 for SHA-1. File.OpenRead throws when the file
    /// cannot be opened.
    /// </summary>
    public static class CryptoHelpers
    {
        public static string CalculateMd5FileHash(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                using (var sut = System.Security.Cryptography.MD5.Create())
                {
                    // BitConverter yields dash-separated uppercase pairs such as "AB-CD"; removing
                    // the dashes and lowercasing gives "abcd".
                    return BitConverter.ToString(sut.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        public static string CalculateSha1FileHash(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                using (var sut = new System.Security.Cryptography.SHA1Managed())
                {
                    return BitConverter.ToString(sut.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
        }
    }
    #endregion
}
