/*
 * Imports a native part file by running an external translator process that writes a JT file into
 * a per-process temp folder, then reading that JT file back into the CAD document. ReadNXDocument
 * prepares a per-run log folder in UGII_TMP_DIR, adjusts the import preferences, calls
 * TranslateNXFile and retries it once with a relaxed option, then hands the JT path to
 * ReadJTFileAndPostProcess. StartNXOpenApplication sets the UGII_ variables and PATH, starts the
 * host executable, and waits for it to exit. The Add* service methods receive side data such as
 * names, PMI, views and attributes, and store it in fields for later post-processing. Environment
 * variables are process-wide, so every setting made here is inherited by the child processes.
 */
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using static Selmevex.Core.Component.Cad.Implementation.FormatUtility.FormatHelpers;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public partial class NXAdvancedFormat : CadFileFormat, INXAdvancedFormatService
    {
        /// <summary>
        /// Returns the translation result. Success is false when the temp folder cannot be made,
        /// when both attempts fail, or when any exception inside the try is caught. The two throws
        /// before the try, such as the missing TMP case, reach the caller instead. The finally
        /// block runs even for the early return of a failed translation. It deletes the temp
        /// folder, cleans up the translation service and restores UGII_TMP_DIR.
        /// </summary>
        protected IOutputArgs ReadNXDocument(string fileName, ref ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
        {
            // Plain concatenation, so tempFolderPath must already end with a separator. For
            // example "C:\T\" and pid 4120 give "C:\T\4120\". StartNXOpenApplication also uses
            // this field as the child's working directory.
            tempProcessFolderPath = tempFolderPath + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture) + Path.DirectorySeparatorChar;
            // The folder keeps the input's extension, so "part.prt" gives "C:\T\4120\part.prt".
            string folderPath = tempProcessFolderPath + Path.GetFileName(fileName);
            // The JT file the translator is expected to write, for example
            // "C:\T\4120\part.prt\part.jt". ReadJTFileAndPostProcess reads it afterwards.
            string folderWithExtensionPath = folderPath + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileName) + ".jt";
            string logFileName = Path.GetFileNameWithoutExtension(fileName);

            // Kept so the finally block can restore it. It is restored only if it was non-empty,
            // so an unset variable keeps pointing at the per-run log folder after this call.
            string savedTmpDirName = Environment.GetEnvironmentVariable("UGII_TMP_DIR");
            string curTmpDirName = savedTmpDirName;

            // Set before any child process is started so that they inherit it.
            Environment.SetEnvironmentVariable("UGII_ALLOW_NGC_IN_UGOPEN", "yes");

            if (string.IsNullOrEmpty(curTmpDirName) || !Directory.Exists(curTmpDirName))
            {
                logger.LogInformation("UGII_TMP_DIR was undefined or did not exist -- using TMP directory " + curTmpDirName + " instead");
                // TMP names the user's temp folder on Windows; elsewhere the system's stands in.
                curTmpDirName = Environment.GetEnvironmentVariable("TMP") ?? Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
            }

            // Reached when TMP is also unset or missing. The throw happens outside the try, so no
            // cleanup runs.
            if (string.IsNullOrEmpty(curTmpDirName) || !Directory.Exists(curTmpDirName))
            {
                logger.LogCritical("Failed to find TMP - cannot rename " + logFileName + ".log");
                throw new Exception("both TMP and UGII_TMP_DIR are undefined -- nowhere to store NX logfile");
            }

            // Per-run log folder under the temp directory. For example "C:\Tmp", "part.prt" and
            // pid 4120 give "C:\Tmp\part_4120_LOG".
            string newTmpDirName = curTmpDirName + Path.DirectorySeparatorChar + logFileName + "_" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture) + "_LOG";

            // The numbering loop is entered only when a file, not a folder, has this name. Inside
            // the loop both are checked, and counting starts at 1, giving "part_4120_1_LOG". If a
            // folder of the unnumbered name already exists, CreateDirectory leaves it in place and
            // that folder is reused.
            if (File.Exists(newTmpDirName))
            {
                numDuplicateFilenames = 0;

                while (File.Exists(newTmpDirName) || Directory.Exists(newTmpDirName))
                {
                    numDuplicateFilenames++;
                    newTmpDirName = curTmpDirName + Path.DirectorySeparatorChar + logFileName + "_" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture) + "_" + numDuplicateFilenames.ToString(CultureInfo.InvariantCulture) + "_LOG";
                }
            }

            logger.LogDebug("Setting UGII_TMP_DIR to " + newTmpDirName);
            Directory.CreateDirectory(newTmpDirName);
            // Points the external runtime's temp and log output at the per-run folder, for this
            // process and its children.
            Environment.SetEnvironmentVariable("UGII_TMP_DIR", newTmpDirName);

            logger.LogDebug("allowDebugPrint: " + ShouldWriteToDebugFile());

            // Starts as a failure, so an early return reports failure with only the message set
            // below.
            IOutputArgs outInfo = new CoreOutputArgs { Success = false };
            if (!CreateTempFolder(folderPath))
            {
                outInfo.ErrorMessage = "Could not create storage for temp files";
                return outInfo;
            }

            // The as-cast yields null for any other preference type. In that case every preference
            // adjustment and the retry are skipped.
            nxAdvImportPrefs = importPreferences as NXAdvancedFileFormatImportPreferences;
            try
            {
                string licenseServer = Environment.GetEnvironmentVariable("SPLM_LICENSE_SERVER");
                logger.LogInformation("Current license server: " + licenseServer);

                if (nxAdvImportPrefs != null)
                {
                    // When tables and legacy PMI stay enabled but no supplemental geometry scope
                    // was chosen, the PMI scope is used for it. The flag records that this
                    // geometry was added only for composite PMI creation, so it is deleted
                    // afterwards. Both the preferences and the options object returned by
                    // GetNXAdvancedImportOptions are updated, so the two stay in step.
                    if (!nxAdvImportPrefs.DisableTablesAndLegacyPMI && nxAdvImportPrefs.SupplementalGeometryImportScope == EScope.None)
                    {
                        nxAdvImportPrefs.SupplementalGeometryImportScope = nxAdvImportPrefs.PmiImportScope;
                        nxAdvancedImportOptions.SupplementalGeometryImportScope = nxAdvImportPrefs.PmiImportScope;
                        needToDeleteSupplementalGeometryAfterCompositePMIsAreCreated = true;
                    }

                    // Cut views turn off body merging in both objects.
                    if (nxAdvImportPrefs.ImportCutViews)
                    {
                        nxAdvImportPrefs.MergeBodies = false;
                        nxAdvancedImportOptions.MergeBodies = false;
                    }

                    // The first attempt removes components whose reference sets are empty. The
                    // retry below sets this back to false.
                    logger.LogDebug("setting DeleteComponentsWithEmptyReferenceSets to true");
                    nxAdvImportPrefs.DeleteComponentsWithEmptyReferenceSets = true;
                    nxAdvancedImportOptions.DeleteComponentsWithEmptyReferenceSets = true;
                }

                logger.LogInformation("File to translate: " + fileName + " Exists? " + File.Exists(fileName));
                progressTracker.SetStatus("Reading NX data...");
                logger.LogInformation("Attempting first Translation");
                outInfo = TranslateNXFile(Path.GetFullPath(fileName), folderPath, folderWithExtensionPath);

                // Before the retry, the temp folder is rebuilt and the translation service reset,
                // so nothing from the first attempt leaks into the second. The result of
                // CreateTempFolder is not checked here.
                if (!outInfo.Success && nxAdvImportPrefs != null)
                {
                    logger.LogWarning("Failed Translation once.");
                    DeleteTempFolder();
                    CreateTempFolder(folderPath);
                    CleanUpTranslationService();

                    logger.LogInformation("setting DeleteComponentsWithEmptyReferenceSets to false");
                    nxAdvImportPrefs.DeleteComponentsWithEmptyReferenceSets = false;
                    nxAdvancedImportOptions.DeleteComponentsWithEmptyReferenceSets = false;

                    logger.LogInformation("Attempting Second Translation");
                    outInfo = TranslateNXFile(Path.GetFullPath(fileName), folderPath, folderWithExtensionPath);
                    if (!outInfo.Success)
                    {
                        logger.LogError("Failed Translation twice.");
                    }
                }

                if (!outInfo.Success)
                {
                    // Replaces two recognised translator messages with user-facing guidance. Any
                    // other message is returned unchanged.
                    if (outInfo.ErrorMessage.Contains("Update undo happened."))
                    {
                        outInfo.ErrorMessage = "\nYour model appears to contain parts which are out of date.\n" +
                        "We recommend that the model be loaded into NX " +
                        "after setting NX's \"load fully\" option to ensure that the entire model is loaded and save the model.  " +
                        "Re-load the saved model into NX and verify that there are no \"Parent feature failed to update\" errors during load.\n\n" +
                        "Once this has been achieved, try loading the model into Core Workstation again";
                    }
                    else if (outInfo.ErrorMessage.Contains("NX License Error:  License server system does not support this feature. [ -18 ]"))
                    {
                        outInfo.ErrorMessage = "NX License Error:  The license appears to be in use.";
                    }
                    return outInfo;
                }

                // This report is fetched before post-processing. Each line of the log from the
                // report fetched afterwards is appended to it, then the later report is removed
                // and this one added back. Splitting on '\n' alone leaves any '\r' on each line.
                var importExportReport = cadDocument.GetImportExportReport(importActionId);
                progressTracker.SetStatus("Processing NX data...");
                outInfo = ReadJTFileAndPostProcess(cadDocument, folderWithExtensionPath, importActionId, nxAdvImportPrefs, progressTracker);
                progressTracker.SetStatus("Finishing up...");

                var importExportReportUpdated = cadDocument.GetImportExportReport(importActionId);
                cadDocument.RemoveImportExportReport(importExportReportUpdated);
                var lines = importExportReportUpdated.Log.Split('\n');
                foreach (var line in lines)
                {
                    importExportReport.AddLogLine(line);
                }
                cadDocument.AddImportExportReport(importExportReport);
            }
            catch (Exception e)
            {
                // Checklist appended to the exception message so the user can diagnose the part in
                // its native application.
                string pmiHealthCheckHintStr =
                    "The following checklist may be useful for using NX to determine what went wrong:\n" +
                    "\t* Are there any bad PMI associations?(i.e. 'Update Geometry, Expressions and PMI')\n" +
                    "\t* Can the model be regenerated (i.e. 'Update All') without errors?\n" +
                    "\t* Run 'Examine Geometry' command to check for geometry errors \n" +
                    "\t   (look at the info report once it runs; use appropriate 'highlight' to locate bad geometry)";

                outInfo.Success = false;
                outInfo.ErrorMessage = "\nWhile reading the above NX file, the following exception occurred: " + e.Message + " \n\n" + pmiHealthCheckHintStr;
                logger.LogCritical(outInfo.ErrorMessage);
                logger.LogCritical(e.StackTrace);
            }
            finally
            {
                // Runs on success, on failure and after the caught exception alike.
                DeleteTempFolder();
                CleanUpTranslationService();
                if (!string.IsNullOrEmpty(savedTmpDirName))
                {
                    logger.LogDebug("Resetting UGII_TMP_DIR to " + savedTmpDirName);
                    Environment.SetEnvironmentVariable("UGII_TMP_DIR", savedTmpDirName);
                    string curr_UGII_TMP_DIR = Environment.GetEnvironmentVariable("UGII_TMP_DIR");
                    logger.LogDebug("Check: curr_UGII_TMP_DIR = " + curr_UGII_TMP_DIR);
                }
            }

            return outInfo;
        }

        /// <summary>
        /// Sets the UGII_ variables that the external runtime reads, and prepends its root folder
        /// to PATH. Returns the previous PATH so the caller can restore it. The root is UGII under
        /// the base folder if it holds run_managed.exe. Otherwise it is NXBIN if that holds
        /// run_managed.exe or run_dotnet_nxopen.exe, and if neither does the method throws. For
        /// example "D:\NX" gives "D:\NX\UGII" or "D:\NX\NXBIN".
        /// </summary>
        private string SetupUGEnvironmentVariables(string jtFolderPath)
        {
            Environment.SetEnvironmentVariable("UGII_BASE_DIR", nxBaseDirectory);
            string nxRootDir = Path.Combine(
                nxBaseDirectory, "UGII");
            if (!File.Exists(Path.Combine(nxRootDir, "run_managed.exe")))
            {
                nxRootDir = Path.Combine(
                    nxBaseDirectory, "NXBIN");
                if (!File.Exists(Path.Combine(nxRootDir, "run_managed.exe")) &&
                    !File.Exists(Path.Combine(nxRootDir, "run_dotnet_nxopen.exe")))
                    throw new Exception("Couldn't set up nxRootDir");
            }
            Environment.SetEnvironmentVariable("UGII_ROOT_DIR", nxRootDir);
            // Reads back the value just set, so the logged value is what children will see.
            nxRootDir = Environment.GetEnvironmentVariable("UGII_ROOT_DIR");

            logger.LogDebug("UGII_ROOT_DIR: " + nxRootDir);

            Environment.SetEnvironmentVariable("UGII_PV_TRANS_MODEL_ANN", "1");
            // The tessellation config and load options are expected inside jtFolderPath.
            Environment.SetEnvironmentVariable("UGII_PV_TESS_CONFIG_FILE", Path.Combine(jtFolderPath, "tessUG.config"));
Environment.SetEnvironmentVariable("JTK_XLATR_ENABLE_PERSISTED_PMI_ID", "1");
            Environment.SetEnvironmentVariable("UGII_LOAD_OPTIONS", Path.Combine(jtFolderPath, "load_options.def"));
            Environment.SetEnvironmentVariable("UGII_ENABLE_NATIVE_MULTICAD", "1");
            Environment.SetEnvironmentVariable("UGII_CREATE_JT_BASE_PARTS", "YES");

            string PATH = Environment.GetEnvironmentVariable("PATH");
            // Root folder first, so its executables and libraries win. On Windows this gives, for
            // example, "D:\NX\NXBIN;C:\Windows".
            string newPath = string.Format(CultureInfo.CurrentCulture, "{0}{1}{2}", nxRootDir, Path.PathSeparator, PATH);
            Environment.SetEnvironmentVariable("PATH", newPath);

            return PATH;
        }

        /// <summary>
        /// Runs the translator inside the host executable and blocks until it exits. There is no
        /// timeout. Any exception becomes Success false with a message. The finally block kills
        /// child processes of pid and restores PATH. If the process never started, pid stays -1,
        /// and the unchecked cast passes 4294967295.
        /// </summary>
        private IOutputArgs StartNXOpenApplication(string nxFileLocation, string jtFolderPath)
        {
            using (logger.BeginScope("StartNXOpenApplication"))
            {
                var old_PATH = SetupUGEnvironmentVariables(jtFolderPath);
                string native_tmp_dir = Environment.GetEnvironmentVariable("UGII_TMP_DIR");
                logger.LogDebug(native_tmp_dir);

                IOutputArgs outputArgs = new CoreOutputArgs { Success = true };

                int pid = -1;
                try
                {
                    string translatorExeName = "CoreNXOpenTranslator.exe";
                    string translatorExeLocation = nxTranslatorExeLocation;
                    // Lookup order: UGII\run_managed.exe, then NXBIN\run_managed.exe, then
                    // NXBIN\run_dotnet_nxopen.exe.
                    string executablePath = Path.Combine(nxBaseDirectory, "UGII", "run_managed.exe");
                    Path.Combine(nxBaseDirectory, "UGII", "managed");
                    if (!File.Exists(executablePath))
                    {
                        executablePath = Path.Combine(nxBaseDirectory, "NXBIN", "run_managed.exe");
                        Path.Combine(nxBaseDirectory, "NXBIN", "managed");
                        if (!File.Exists(executablePath))
                        {
                            executablePath = Path.Combine(nxBaseDirectory, "NXBIN", "run_dotnet_nxopen.exe");
                            if (!File.Exists(executablePath))
                                throw new Exception("Couldn't find NX executable");
                        }

                        const int MinimumVersion = 11;
                        float nxVerFloat;
                        if (!float.TryParse(FileVersionInfo.GetVersionInfo(executablePath).FileVersion.Split('.')[0], out nxVerFloat) || nxVerFloat < MinimumVersion)
                        {
                            logger.LogInformation("NX Version Number: " + nxVerFloat);
                            throw new Exception("Selmevex no longer supports versions of NX earlier than NX" + MinimumVersion + ".");
                        }

                        logger.LogInformation("NX Version Number: " + nxVerFloat);

                        translatorExeName = "CoreNXOpenTranslator.exe";
                        translatorExeLocation = nxTranslatorExeLocation;
                    }
                    // Plain concatenation, so nxTranslatorExeLocation must end with a separator.
                    string translatorExePath = translatorExeLocation + translatorExeName;
                    logger.LogInformation("TranslatorExeName: " + translatorExeName);
                    if (!File.Exists(translatorExePath))
                    {
                        logger.LogCritical("Translator executable couldn't be found!!");
                        throw new Exception("Couldn't find translator executable");
                    }
                    // The host executable receives the translator path first, then the input file,
                    // the output folder, the base folder, this process's id, the executing
                    // assembly's version and the debug file name.
                    string translatorProcessArgs = string.Format("\"{0}\" -i \"{1}\" -o \"{2}\" -p \"{3}\" -pid {4} -version {5} -debugFileName {6}",
                                                    translatorExePath,
                                                    nxFileLocation,
                                                    jtFolderPath,
                                                    nxBaseDirectory,
                                                    Process.GetCurrentProcess().Id,
                                                    Assembly.GetExecutingAssembly().GetName().Version,
                                                    processDebugFileName);
                    logger.LogDebug(" defining translatorProcess " + translatorProcessArgs + " executablePath: " + executablePath);

                    // UseShellExecute false starts the child directly. It inherits the UGII_
                    // variables and PATH set above, and runs in the per-process temp folder.
                    Process translatorProcess = new Process
                    {
                        StartInfo = {
                            CreateNoWindow = true,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            Arguments = translatorProcessArgs,
                            UseShellExecute = false,
                            FileName = executablePath,
                            WorkingDirectory = tempProcessFolderPath
                        }
                    };

                    logger.LogDebug(" Start translatorProcess");
                    translatorProcess.Start();
                    pid = translatorProcess.Id;
                    logger.LogDebug("TranslatorProcessId: " + pid);

                    translatorProcess.WaitForExit();
                    logger.LogDebug(" exit translatorProcess");
                }
                catch (Exception e)
                {
                    logger.LogError("translatorProcess error: " + e.Message);

                    outputArgs.Success = false;
                    outputArgs.ErrorMessage = "An error occurred when starting NXOpen application. " + e.Message;
                }
                finally
                {
                    // Runs even when Start failed, which is when pid is still -1.
                    ProcessUtility.KillChildProcessesIfRunning((uint)pid);

                    if (!string.IsNullOrEmpty(old_PATH))
                    {
                        // Restored only if PATH was non-empty before the call.
                        Environment.SetEnvironmentVariable("PATH", old_PATH);
                    }
                }

                return outputArgs;
            }
        }

        /// <summary>
        /// Only ".prt" files are offered to this format.
        /// </summary>
        public override string[] GetImportSupportedFileExtensions() { return new string[] { ".prt" }; }
        public override string GetPopularName() { return "NX Advanced MBD"; }
        public sealed override int ReadBit { get { return 56; } }
        public sealed override int WriteBit { get { return 512; } }

        /// <summary>
        /// Reads only the first line. Returns false when that line is at least four characters long
        /// and starts with "#UGC", and true otherwise. For example "#UGC 1" gives false, while
        /// "#UG" and an empty file give true. File.OpenText throws if the file is missing.
        /// </summary>
        protected override bool OnCanHandleImportFile(String fileName)
        {
            bool retVal = false;
            using (StreamReader sr = File.OpenText(fileName))
            {
                string s = sr.ReadLine();
                if (s != null && s.Length > 3)
                {
                    retVal = s[0] == '#' && s[1] == 'U' && s[2] == 'G' && s[3] == 'C';
                }
            }
            return !retVal; // this is not UG file
        }

        protected override ICoreApplicationSettings CreateImportPreferences()
        {
            return new NXAdvancedFileFormatImportPreferences();
        }

        public NXAdvancedImportOptions GetNXAdvancedImportOptions()
        {
            // Written to the console rather than the logger.
            Console.WriteLine("In GetNXAdvancedImportOptions :: DeleteComponentsWithEmptyReferenceSets = " + nxAdvancedImportOptions.DeleteComponentsWithEmptyReferenceSets.ToString());
            // Returns the same field that ReadNXDocument adjusts, so the values set before each
            // translation attempt are what callers receive.
            return nxAdvancedImportOptions;
        }

        public override ImportOptions GetImportOptions()
        {
            return GetNXAdvancedImportOptions();
        }

        public void AddCustomNames(Dictionary<uint, NXCustomNameInfo> customNamesMap)
        {
            // Each of these Add* callbacks replaces the whole field with a new dictionary or set
            // built from the argument. Later changes to the caller's outer collection do not show.
            // Inner lists and dictionaries are still the caller's objects. A null argument throws:
            // here at Count, and elsewhere in the copy constructor.
            logger.LogTrace("AddCustomNames " + customNamesMap.Count);
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            cadIdToCustomNameMap = new Dictionary<uint, NXCustomNameInfo>(customNamesMap);
        }

        public void AddWireFrameGeometry(Dictionary<uint, List<NXWireFrameGeometryInfo>> componentIdToWireFrameMap)
        {
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            componentIdToWireFrameGeometryMap = new Dictionary<uint, List<NXWireFrameGeometryInfo>>(componentIdToWireFrameMap);
        }

        public void AddCutViewInfo(Dictionary<uint, NXCutViewInfo> cutViewsMap)
        {
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            viewIdToCutViewsMap = new Dictionary<uint, NXCutViewInfo>(cutViewsMap);
        }
		
		public void AddViewXYClips(Dictionary<uint, NXViewXYClips> viewsMap)	
        {
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            viewIdToXYClipsMap = new Dictionary<uint, NXViewXYClips>(viewsMap);
        }

        public void AddPmiAssociations(HashSet<NXAssociatedEntityInfo> associationInfo)
        {
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            allAssociations = new HashSet<NXAssociatedEntityInfo>(associationInfo);
        }

        public void AddPmiAttributes(Dictionary<uint, Dictionary<string, string>> pmiAttributesInfoMap)
        {
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            pmiAttributesMap = new Dictionary<uint, Dictionary<string, string>>(pmiAttributesInfoMap);
        }

        public void AddComponentAttributes(Dictionary<uint, Dictionary<string, string>> compAttributesMap)
        {
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            componentAttributesMap = new Dictionary<uint, Dictionary<string, string>>(compAttributesMap);
        }

        public void AddPartLists(Dictionary<uint, Collection<DataTable>> componentIdToPartListsMap)
        {
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            componentToPartListsMap = new Dictionary<uint, Collection<DataTable>>(componentIdToPartListsMap);
        }

        public void AddArrayOfHideShowStatesForViews(uint componentId, string viewName, NXViewHideShowInfo[] visibleEntities)
        {
            // Unlike the replacing callbacks, this accumulates. The per-component mapping is
            // created on first use, and each view name collects entries across calls, because
            // nothing here clears it.
            componentToViewsMap.GetOrAdd(componentId, () => new OneToManyMapping<string, NXViewHideShowInfo>()).Add(viewName, visibleEntities);
        }

        public void AddHideShowStatesForViews(uint componentId, string viewName, NXViewHideShowInfo visibleEntityInfo)
        {
            componentToViewsMap.GetOrAdd(componentId, () => new OneToManyMapping<string, NXViewHideShowInfo>()).Add(viewName, visibleEntityInfo);
        }

        public void AddComponentIdToViewNameToGlobalViewNameMap(Dictionary<uint, Dictionary<string, string>> componentIdToViewIdToGlobalViewName)
        {
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            componentIdToViewNameToGlobalViewNameMap = new Dictionary<uint, Dictionary<string, string>>(componentIdToViewIdToGlobalViewName);
        }

        public void ReportImportErrors(string importErrorMessage)
        {
            // Keeps only the most recent message. Each call overwrites the previous one.
            assemblyLoadErrorMessage = importErrorMessage;
        }

        public NXAdvancedImportOptions GetImportPreferences()
        {
            return GetNXAdvancedImportOptions();
        }

        /// <summary>
        /// Exists so a caller can make a call without side effects, and it does nothing.
        /// </summary>
        public void KeepSessionAlive()
        {
            // do nothing
        }

        public void ReportNXVersion(string nxVersion)
        {
            // Upper-cased before it is stored. A null argument throws.
            NXVersion = nxVersion.ToUpper();
            logger.LogInformation("NX version: " + NXVersion);
        }

        public void AddMissingPmiIds(Dictionary<uint, List<NXPmiWithMissingIdInfo>> componentIdToMissingPmiIdMap)
        {
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            componentIdToMissingPmiIdsMap = new Dictionary<uint, List<NXPmiWithMissingIdInfo>>(componentIdToMissingPmiIdMap);
        }

        public void AddCompositePMIs(Dictionary<uint, Dictionary<string, CompositePMI>> componentIdToCompositeNameAndCompositeMap)
        {
            // according to documentation these operations are atomic.
            // so our member is safe to reassign without locking.
            componentIdToAnnotationNameToCompositeMap = new Dictionary<uint, Dictionary<string, CompositePMI>>(componentIdToCompositeNameAndCompositeMap);
        }

        public void AddEntityIdToOriginalName(Dictionary<uint, string> entityIdToOriginalNameDictionary)
        {
            // Copied like the other maps, and the count is logged so it can be checked against the
            // caller's.
            entityIdToOriginalName = new Dictionary<uint, string>(entityIdToOriginalNameDictionary);
            logger.LogTrace("entityIdToOriginalName has " + entityIdToOriginalName.Count + " entries");
        }

        public void AddNonGeometricComponentIds(HashSet<uint> nonGeometricComponentIds)
        {
            nonGeometricCadIds = new HashSet<uint>(nonGeometricComponentIds);
        }

        /// <summary>
        /// Writes one "name = value" line, which is false only for EScope.None. For example ("PMI",
        /// EScope.None) gives "PMI = false".
        /// </summary>
        private static void UpdatePmiPreference(StringBuilder sb, string pmiName, EScope pmiScope)
        {
            sb.AppendFormat("{0} = {1}", pmiName, pmiScope == EScope.None ? "false" : "true");
            sb.AppendLine();
        }

        /// <summary>
        /// Writes one "name = value" line from the bool. For example ("Merge", true) gives "Merge =
        /// true".
        /// </summary>
        private static void UpdateMergePreference(StringBuilder sb, string mergeOptionName, bool mergeOption)
        {
            sb.AppendFormat("{0} = {1}", mergeOptionName, mergeOption ? "true" : "false");
            sb.AppendLine();
        }
    }
}
