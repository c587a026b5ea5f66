/*
 * Reads Creo part and assembly files by running an external toolkit translator process, which
 * writes a STEP file and an XML file into a temporary folder, and then loads those files into the
 * CAD document. OnReadDocument stores the document, import action id and preferences in instance
 * fields. It resolves the newest numbered file and checks the license, the configuration and the
 * translator executable. It then usually takes a named mutex before calling ReadCreoFile.
 * ReadCreoFile prepares the folder, logger and log pipe, runs StartProToolkitApplication (command
 * line, credentials on standard input, exit-code mapping), reads the outputs, and always clears
 * the shared collections and deletes the folder. The install path and parametric.exe path are
 * static, so values loaded from the configuration file once are kept for every later read in the
 * process.
 */
namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
    using Selmevex.Core.Framework.Documents;
    using Selmevex.Core.Framework.Factory;
    using Selmevex.Core.Framework.Formats;
    using Selmevex.Core.Framework.Kernel;
    using Selmevex.Core.Framework.Logging.Documents;
    using Selmevex.Core.Framework.Preferences;
    using Selmevex.Core.Framework.Primitives;
    using Selmevex.Core.Framework.TranslationLogging;
    using Selmevex.Core.Framework.Utility;
    using Selmevex.Core.Framework.Utility.Math;

    /// <summary>
    /// ProEngineer file format support
    /// </summary>
    public partial class ProEngineerAdvancedFileFormat : CadFileFormat
    {
        /// <summary>
        /// Gets or sets the location of the Pro/Engineer executable
        /// </summary>
        public static string ParametricExePath { get; set; }

        /// <summary>
        /// Gets or sets the pro engineer install path.
        /// </summary>
        /// <value>The pro engineer install path.</value>
        public static string ProEngineerInstallPath { get; set; }

        /// <summary>
        /// Gets the pro engineer version number from install path.
        /// </summary>
        /// <returns></returns>
        public static int GetProEngineerVersionNumberFromInstallPath()
        {
            // The install path is split on backslashes only, so a path written with forward
            // slashes stays one segment and its "Creo " folder is only found if that whole string
            // parses.
            string proEngineerInstallPath = ProEngineerInstallPath;

            if (proEngineerInstallPath != null)
            {
                string[] splitResultValues = new string[] { "\\" };

                foreach (string value in proEngineerInstallPath.Split(splitResultValues, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (value.Contains("Creo "))
                    {
                        int lengthOfStringToCopy = value.IndexOf('.') - 5;
                        if (int.TryParse(value.Substring(5, lengthOfStringToCopy), out int firstDigitAfterPRO_E))
                        {
                            return firstDigitAfterPRO_E;
                        }
                    }
                }
            }

            // Reached when the path is null or no segment yields a number, so callers get an
            // exception rather than a default version.
            throw new Exception("Could not find ProToolkitTranslator executable.");
        }

        /// <summary>
        /// Gets the array of import supported file extensions.
        /// </summary>
        /// <returns>A string array of supported file extensions for import</returns>
        public override string[] GetImportSupportedFileExtensions()
        {
            // The same array is passed to FormatHelpers.GetLatestProEVersion in OnReadDocument
            // when the file to read is picked, so both patterns affect which file on disk is
            // chosen.
            return new string[] { ".prt*", ".asm*" };
        }

        /// <summary>
        /// Gets the pop name.
        /// </summary>
        /// <returns>A string containing the formats common or popular name</returns>
        public override string GetPopularName()
        {
            return "Creo Parametric Advanced MBD";
        }

        /// <summary>
        /// Gets the read bits for this format.
        /// </summary>
        /// <value>The read bits.</value>
        public sealed override int ReadBit
        {
            get
            {
                return 56;
            }
        }

        /// <summary>
        /// Gets the write bits for this format.
        /// </summary>
        /// <value>The write bits.</value>
        public sealed override int WriteBit
        {
            get
            {
                return 512;
            }
        }

        /// <summary>
        /// Called when a file is opened.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="inCadDocument">The document.</param>
        /// <param name="importAId">Id of the import action associated with this translation.</param>
        /// <param name="importPrefs">Import preferences used by the file format when importing the file.</param>
        /// <param name="progressTracker">The progress tracker.</param>
        /// <returns>
        ///   <c>true</c> if the file is opened; otherwise, <c>false</c>.
        /// </returns>
        protected override IOutputArgs OnReadDocument(
            string fileName,
            ICadDocument inCadDocument,
            int importAId,
            ICoreApplicationSettings importPrefs,
            ProgressTracker progressTracker)
        {
            // The cast requires the preferences created by CreateImportPreferences; any other
            // settings type throws InvalidCastException here. These three fields are read later by
            // ReadCreoFile and StartProToolkitApplication, so they must be set before either runs.
            this.importPreferences = (ProEngineerAdvancedFileFormatImportPreferences)importPrefs;
            this.importActionId = importAId;
            this.cadDocument = inCadDocument;
            string proeFilename = FormatHelpers.GetLatestProEVersion(fileName, this.GetImportSupportedFileExtensions());
            // The path is made absolute because the translator's working directory is the
            // temporary folder, where a relative input path would resolve to the wrong place.
            proeFilename = Path.GetFullPath(proeFilename);

            // If the latest is copied into the temp folder then keep it there so the readers can work with it.
            IOutputArgs result = new CoreOutputArgs { Success = true };
            // The license is checked before any configuration or file-system lookups, so an
            // unlicensed read fails fast with only this message.
            if (!this.ReadLicensed)
            {
                result.Success = false;
                result.ErrorMessage = "Required license to read " + this.GetPopularName() + " files could not be obtained";
                return result;
            }

            // If we haven't loaded settings from the config file we should do that now
            if (string.IsNullOrEmpty(ProEngineerInstallPath) ||
                string.IsNullOrEmpty(ProEngineerInstallPath))
            {
                // Settings are loaded lazily from the format's configuration file into static
                // properties, so later reads in the same process skip this step once a path is
                // known.
                ReadSettingsFromConfigurationFile();
            }

            // The translator executable must sit in ToolkitExeLocation under the name from
            // GetProToolkitTranslatorName. The same combination is used to build the executable
            // path in StartProToolkitApplication.
            if (!File.Exists(Path.Combine(this.ToolkitExeLocation, this.GetProToolkitTranslatorName())))
            {
                result.Success = false;
                result.ErrorMessage = "Could not locate the Creo Parametric Toolkit application '" + this.GetProToolkitTranslatorName() + "' to translate Creo Parametric files."
                    + " Please contact Selmevex sales to license this component.";
                return result;
            }

            if (this.CreoInstalledVersion == null)
            {
                result.Success = false;
                result.ErrorMessage = "Could not locate or determine the version of the Creo Parametric installation. "
                    + "Please check the "
                    + "\"ProEInstallPath\" setting in the configuration file.";
                return result;
            }

            // A configured but missing folder appends the path to the message. An empty setting
            // leaves only the generic text.
            if (string.IsNullOrEmpty(ProEngineerInstallPath) || !Directory.Exists(ProEngineerInstallPath))
            {
                result.Success = false;
                result.ErrorMessage = "Invalid Creo Parametric install path";
                if (!string.IsNullOrEmpty(ProEngineerInstallPath))
                {
                    result.ErrorMessage += ": " + ProEngineerInstallPath;
                }

                return result;
            }

            // parametric.exe is passed to the translator with -e, so it must exist before the
            // process is started.
            if (string.IsNullOrEmpty(ParametricExePath) || !File.Exists(ParametricExePath))
            {
                result.Success = false;
                result.ErrorMessage = "Invalid Creo Parametric parametric.exe path";
                if (!string.IsNullOrEmpty(ParametricExePath))
                {
                    result.ErrorMessage += ": " + ParametricExePath;
                }

                return result;
            }

            if (CoreFileUtility.IsFileBlocked(this.ToolkitExeLocation + Path.DirectorySeparatorChar + this.GetProToolkitTranslatorName()))
            {
                result.Success = false;
                result.ErrorMessage =
                    "\r\nCreo Advanced MBD Adapter file is blocked." +
                    "\r\nPlease consult with an administrator for help with unblocking the file from its Properties menu. More information may be available in the relevant Installation Guide.";
            }

            // The option lookup happens before the mutex is taken and is passed down to
            // StartProToolkitApplication, where it decides whether -familyInstanceName is added.
            bool familyTableOptionPresent = base.IsOptionPresent("Selmevex.Core.CadAdapter.ProEngineerAdvanced.FamilyInstanceName");

            // We want to lock the process here so only one process can start Pro/E at the same time.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AKPERF")))
            {
                // The mutex is created unowned with a fixed name, so every process in the same
                // session that uses this name competes for it. This allows only one translator
                // launch at a time.
                using (var proAppMutex = new Mutex(false, "Selmevex ProToolkit Application"))
                {
                    try
                    {
                        // Waits up to three seconds. If another holder keeps the mutex longer, the
                        // read fails with a message and the translator is never started.
                        if (!proAppMutex.WaitOne(TimeSpan.FromSeconds(3), false))
                        {
                            result.Success = false;
                            result.ErrorMessage = "Advanced Format instance already running. Could not obtain license.";
                            return result;
                        }
                    }
                    catch (AbandonedMutexException ex)
                    {
                        // An AbandonedMutexException means the previous owner ended without
                        // releasing. The wait still grants ownership to this thread, so the read
                        // continues and the ReleaseMutex in the finally block is valid.
                        this.logger.LogError(ex, "ProAppMutex was abandoned! {}", ex.Message);
                    }

                    // The read runs inside the using block, so the mutex is held until the read
                    // completes, and is then released.
                    try
                    {
                        return this.ReadCreoFile(progressTracker, proeFilename, result, familyTableOptionPresent);
                    }
                    finally
                    {
                        // The release runs on the same thread that acquired the mutex, because
                        // ReadCreoFile runs synchronously. It also runs before the using block
                        // disposes the handle, whether the read returns or throws.
                        proAppMutex.ReleaseMutex();
                    }
                }
            }
            else
            {
                // With the AKPERF environment variable set, no mutex is taken, so concurrent reads
                // are not serialized.
                return this.ReadCreoFile(progressTracker, proeFilename, result, familyTableOptionPresent);
            }
        }

        /// <summary>
        /// Runs the translator, or reuses an existing output folder, and then reads its outputs.
        /// Every path out of the method, including exceptions, goes through the finally block that
        /// logs, clears state and deletes the folder.
        /// </summary>
        private IOutputArgs ReadCreoFile(ProgressTracker progressTracker, string proeFilename, IOutputArgs result, bool isFamilyTableOptionPresent)
        {
            bool reusingTempDir = false;
            // When SELMEVEX_CREO_REUSE_TEMP_DIR is set, the translator is not run. The existing
            // STEP and XML files in that folder are read instead.
            string reuseTempDir = Environment.GetEnvironmentVariable("SELMEVEX_CREO_REUSE_TEMP_DIR");
            if (string.IsNullOrEmpty(reuseTempDir))
            {
                // Each read normally gets a new, randomly named subfolder, so parallel reads of
                // the same file do not share outputs.
                this.tempDirectoryPath = this.MakeTemporaryFolderPath(proeFilename);
            }
            else
            {
                this.tempDirectoryPath = reuseTempDir;
                reusingTempDir = true;
            }

            // Both output names drop only the last extension. For "bracket.prt.3" the files are
            // "bracket.prt.xml" and "bracket.prt.stp". Only the STEP path is passed to the
            // translator with -o, and the XML file is expected beside it.
            string xmlFilePath = Path.Combine(
                    this.tempDirectoryPath,
                    Path.GetFileNameWithoutExtension(proeFilename) + ".xml");
            string stepFilePath = Path.Combine(
                    this.tempDirectoryPath,
                    Path.GetFileNameWithoutExtension(proeFilename) + ".stp");

            // On failure this returns before the logger and pipe exist, so nothing is written to
            // the translation log.
            if (!CreateTempFolder(this.tempDirectoryPath))
            {
                result.Success = false;
                result.ErrorMessage = "Could not create storage for temp files";
                return result;
            }

            if (!reusingTempDir)
            {
                // The STEP configuration file is copied only into a new folder; a reused folder is
                // read as it already stands.
                this.CopyStepConfigFile(this.tempDirectoryPath);
            }

            // The logger's Report sink writes Information and above into this report, and its Log
            // is forwarded to LoggingDocument in the finally block.
            ImportExportReport report = this.cadDocument.GetOrCreateImportExportReport(this.importActionId);

            // For "bracket.prt.3" the log file is "bracket.prt_Selmevex.log" inside the temporary
            // folder.
            var proLogFileName = this.GetLogFileName(this.tempDirectoryPath, proeFilename);

            // Use process and thread id to ensure the name doesn't conflict with other translator instances
            // or builds running in different threads
            var proLogPipeName = $"creoLogPipe-{Process.GetCurrentProcess().Id}-{Thread.CurrentThread.ManagedThreadId}";

            // This assigns the shared logger field, so GetWindchillCredentials and LogEndState
            // write to the console, file and report sinks during the read. The pipe receiver is
            // built with the same logger and the pipe name that the translator gets through
            // -logpipe.
            using (logger = new TranslationLoggerBuilder()
                .Console(LogLevel.Debug)
                .File(LogLevel.Debug, proLogFileName, false)
                .Report(LogLevel.Information, report)
                .Build())
            using (var receiver = new PipedLogReceiver(logger, proLogPipeName))
            {
                // Writes a start entry with the current time, the input path and the temporary
                // folder.
                logger.LogInformation("Advanced MBD translation started on {}\nAdvanced MBD translation\n{}\n{}\n", DateTime.Now, proeFilename, this.tempDirectoryPath);

                try
                {
                    if (!reusingTempDir)
                    {
                        // The translator's result replaces the object created in OnReadDocument,
                        // so its Success flag and message decide whether the outputs are read.
                        result = this.StartProToolkitApplication(proeFilename, this.ToolkitExeLocation, stepFilePath, isFamilyTableOptionPresent, proLogPipeName);
                    }
                    else
                    {
                        // In reuse mode the translator is skipped and the existing files are
                        // treated as its output.
                        result.Success = true;
                    }

                    // A failed translation returns here without touching the outputs. The finally
                    // block still logs its error message.
                    if (!result.Success)
                    {
                        return result;
                    }

                    result.Success = true;

                    // The reader's result becomes the final result. A default view is assigned
                    // only when reading succeeded.
                    result = this.ReadProEngineerGeneratedFiles(xmlFilePath, stepFilePath, progressTracker);
                    if (result.Success)
                    {
                        this.cadDocument.GetProduct().AutoAssignDefaultView();
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    // Any exception becomes a failed result whose message carries the exception
                    // text, so callers never see the exception itself.
                    result.Success = false;
                    result.ErrorMessage = "An exception occurred while reading Creo Parametric file: " + ex.Message;
                    return result;
                }
                finally
                {
                    // The final result is logged while the logger is still open. Then the per-read
                    // collections are cleared and the report log is forwarded, and the temporary
                    // folder is deleted last, after everything that may use it.
                    this.LogEndState(proeFilename, result);

                    this.CleanUpDataStructures();

                    LoggingDocument.LogInfo(report.Log);

                    this.DeleteTempFolder();
                }
            }
        }

        private string MakeTemporaryFolderPath(string proeFilename)
        {
            // For "bracket.prt.3" this gives a folder such as "bracket.prt.3_x1b4kq0d.w2m" under
            // TempFolderPath. Path.GetRandomFileName supplies the random part.
            return Path.Combine(this.TempFolderPath, Path.GetFileName(proeFilename) + "_" + Path.GetRandomFileName());
        }

        private void LogEndState(string proeFilename, IOutputArgs result)
        {
            // The stored error message is logged only for failures, while the end marker is logged
            // on every path.
            if (!result.Success)
            {
                logger.Log(LogLevel.Error, result.ErrorMessage);
            }

            logger.Log(LogLevel.Information, "Advanced MBD translation ended.");
        }

        private void CleanUpDataStructures()
        {
            // These collections live on the format instance. They are cleared after every read,
            // successful or not, so data from one file never leaks into the next read on the same
            // instance.
            this.AllCreatedComponents.Clear();
            this.Annotation2Gtols.Clear();
            this.Annotation2ViewsMap.Clear();
            this.BlankNamedLayers.Clear();
            this.BulkItems.Clear();
            this.CandidateCosmeticTextLines.Clear();
            this.ComponentId2CurveId2SuppGeomCurveMap.Clear();
            this.ComponentId2GeomPlusGdtBboxDictionary.Clear();
            this.ComponentId2GeometryBboxDictionary.Clear();
            this.ComponentId2QuiltId2SuppGeomMap.Clear();
            this.CurvesEmbeddedInEnvelope.Clear();
            this.ExplodeLines.Clear();
            this.ExplodeNameDictionary.Clear();
            this.Instance2FeatureIdMap.Clear();
            this.OwnerNameToComponentsMap.Clear();
            this.PartBodyFacePidOffsets.Clear();
            this.PtcFeatureId2SuppGeomMap.Clear();
            this.PtcFeatureIdPath2ToInstancesMap.Clear();
            this.QuiltFacePid2SuppGeomMap.Clear();
            this.SupplementalGeometryIsHidden.Clear();
            this.Table2NoteIds.Clear();
        }

        /// <summary>
        /// Opens the configuration belonging to ProEngineerAdvancedFormat.dll in the format folder
        /// rather than the host executable's configuration. Any setting may appear in more than one
        /// section; the last one read wins.
        /// </summary>
        private static void ReadSettingsFromConfigurationFile()
        {
            // Read the file
            Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine(CoreFileUtility.GetFormatPath(), "ProEngineerAdvancedFormat.dll"));
            // Only declared section groups are scanned. Only client settings sections are handled,
            // and unknown setting names are ignored. Groups are looked up by name, since Mono
            // enumerates the names and not the groups; Mono also never marks a group as declared,
            // so a settings group counts as one.
            foreach (string groupName in config.SectionGroups.Keys)
            {
                ConfigurationSectionGroup group = config.SectionGroups[groupName];
                if (group.IsDeclared || group is ApplicationSettingsGroup)
                {
                    foreach (ConfigurationSection section in group.Sections)
                    {
                        // try and handle client settings
                        if (section is ClientSettingsSection clientSettings)
                        {
                            foreach (SettingElement settingElement in clientSettings.Settings)
                            {
                                // The raw inner text of the value XML is used as-is, so
                                // surrounding whitespace in the file becomes part of the path.
                                string settingValue = settingElement.Value.ValueXml.InnerText;
                                switch (settingElement.Name)
                                {
                                    case "ProEInstallPath":
                                        ProEngineerInstallPath = settingValue;
                                        break;
                                    case "ParametricExePath":
                                        ParametricExePath = settingValue;
                                        break;
                                    case "PreserveTempFiles":
                                        // bool.TryParse writes false when the text does not parse,
                                        // so an invalid PreserveTempFiles value turns preservation
                                        // off.
                                        bool.TryParse(settingValue, out preserveTempFiles);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the pro engineer application.
        /// </summary>
        private IOutputArgs StartProToolkitApplication(string inFileName, string exeFolder, string stepFilePath, bool isFamilyTableOptionPresent, string logPipeName)
        {
            // Starts as success and is changed only by a nonzero exit code or an exception.
            IOutputArgs outputArgs = new CoreOutputArgs { Success = true };
            // Stays -1 if the process never starts. KillXTopProcess in the finally block still
            // receives it and casts it to uint.
            int translatorProcessId = -1;
            // The original PATH is saved before it is changed, so the finally block can put it
            // back.
            string systemPath = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // Update the system path to point to all the right libraries..
                string newPath = string.Format(CultureInfo.CurrentCulture, "{0}{1}{2}", Path.Combine(ProEngineerInstallPath, "x86e_win64", "lib"), Path.PathSeparator, systemPath);
                Environment.SetEnvironmentVariable("PATH", newPath);

                string exeFileLocation = string.Format("{0}{1}{2}", exeFolder, Path.DirectorySeparatorChar, this.GetProToolkitTranslatorName());
                // Paths go through QuoteArgument so spaces and quotes survive as single arguments.
                // Mesh values use the invariant culture, so 0.05 is never written as "0,05".
                // ImportQuilts becomes "true" or "false".
                string parameters = " -logpipe " + logPipeName +
                                    " -i " + QuoteArgument(inFileName) +
                                    " -o " + QuoteArgument(stepFilePath) +
                                    " -e " + QuoteArgument(ParametricExePath) +
                                    " -p " + QuoteArgument(ProEngineerInstallPath) +
                                    " -meshChordHeightInMm " + importPreferences.MeshChordHeight.ToString(CultureInfo.InvariantCulture) +
                                    " -meshAngleControl " + importPreferences.MeshAngleControl.ToString(CultureInfo.InvariantCulture) +
                                    string.Format(CultureInfo.CurrentCulture, " -attribLevel {0}", importPreferences.AttributeImportScope) +
                                    string.Format(CultureInfo.CurrentCulture, " -gdtLevel {0}", importPreferences.PmiImportScope) +
                                    string.Format(CultureInfo.CurrentCulture, " -suppGeomLevel {0}", importPreferences.SupplementalGeometryImportScope) +
                                    " -appVersion " + ApplicationInfo.AppVersionText +
                                    " -importQuilts " + importPreferences.ImportQuilts.ToString(CultureInfo.InvariantCulture).ToLowerInvariant();

                if (isFamilyTableOptionPresent)
                {
                    // string.IsNullOrEmpty here allows for legacy support of the kebab app
                    // and ensures the instance is applied when its custom parameter is provided.
                    if (!string.IsNullOrEmpty(importPreferences.FamilyInstanceName) || !ApplicationInfo.IsServer())
                    {
                        parameters += " -familyInstanceName " + QuoteArgument(importPreferences.FamilyInstanceName);
                    }
                }

                // A null name also passes this check and is sent as an empty quoted argument.
                if (importPreferences.SimplifiedRepName != "")
                {
                    parameters += " -simplifiedRepName " + QuoteArgument(importPreferences.SimplifiedRepName);
                }

                if (CoreToolkitFactory.Instance.IsQipEnabled == true)
                {
                    parameters += " -qip";
                }

                // Standard input is redirected so the credentials can be written after start. The
                // working directory is the temporary folder, so relative files the translator
                // writes land there.
                Process xtop = new Process
                {
                    StartInfo =
                    {
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = parameters,
                        RedirectStandardInput = true,
                        UseShellExecute = false,
                        FileName = exeFileLocation,
                        WorkingDirectory = this.tempDirectoryPath
                    }
                };

                // Both values stay empty unless a Windchill marker file sits beside the input
                // file.
                string wcUser = "";
                string wcPassword = "";
                if (this.IsWindchillImport(inFileName))
                {
                    this.GetWindchillCredentials(out wcUser, out wcPassword);
                }

                // Two lines are always written and flushed, empty ones when this is not a
                // Windchill import, so the user name and password arrive as separate lines.
                xtop.Start();
                xtop.StandardInput.WriteLine(wcUser);
                xtop.StandardInput.Flush();
                xtop.StandardInput.WriteLine(wcPassword);
                xtop.StandardInput.Flush();

                // The id is recorded before the wait, so the finally block can clean up child
                // processes even if WaitForExit throws.
                translatorProcessId = xtop.Id;
                // The wait has no timeout; the call blocks until the translator exits.
                xtop.WaitForExit();
                // Unix keeps only the low byte of an exit status, so there the toolkit's codes
                // (PRO_TK_*, -99 to 0) come back as signed bytes.
                int exitCode = Environment.OSVersion.Platform == PlatformID.Unix ? (sbyte)xtop.ExitCode : xtop.ExitCode;
                // On Unix, an exit status of 164 becomes (sbyte)164 = -92. Codes -92 and -40,
                // named PRO_TK_APP_NO_LICENSE and PRO_TK_NO_LICENSE in GetProError, both map to
                // the license message. Any other code is shown with its name, for example "-24
                // PRO_TK_CANT_OPEN", or with nothing after it if unknown.
                if (exitCode != 0)
                {
                    outputArgs.Success = false;
                    if (exitCode == -92 || exitCode == -40)
                    {
                        outputArgs.ErrorMessage = "Creo Parametric Toolkit application could not obtain Creo Parametric license.";
                    }
                    else if (exitCode == 999)
                    {
                        outputArgs.ErrorMessage = "User cancel";
                    }
                    else if (exitCode == 778)
                    {
                        outputArgs.ErrorMessage = "Mismatch in CoreProToolkitTranslator version. Please install CoreProToolkitTranslator version: " + ApplicationInfo.AppVersion + ".";
                    }
                    else
                    {
                        outputArgs.ErrorMessage = "Creo Parametric Toolkit application exited with an error: " + exitCode + " " + this.GetProError(exitCode);
                    }
                }
            }
            catch (Exception oException)
            {
                // Exceptions from starting the process, writing to it or reading credentials, such
                // as a missing credentials file, all end up here as a failed result.
                outputArgs.Success = false;
                outputArgs.ErrorMessage = "An error occurred when starting Creo Parametric Toolkit application:  " + oException.Message;
            }
            finally
            {
                // It didn't come from the variable, so we need to put the variable back (it might be used by other process)..
                if (!string.IsNullOrEmpty(systemPath))
                {
                    Environment.SetEnvironmentVariable("PATH", systemPath);
                }

                // Runs after PATH is restored and on every path, including failures to start.
                this.KillXTopProcess(translatorProcessId);
            }

            return outputArgs;
        }

        /// <summary>
        /// Wraps a value in double quotes so that it is passed to the translator as a single argument.
        /// </summary>
        /// <param name="value">The argument value.</param>
        /// <returns>The quoted argument.</returns>
        private static string QuoteArgument(string value)
        {
            // Follows the Windows argument rules: backslashes are literal unless they come before
            // a quote. Null or empty gives "". The input C:\a b\ becomes "C:\a b\\", and a\"b
            // becomes "a\\\"b".
            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // A run of backslashes before an ordinary character is copied as it is. Before a
                // quote the run is doubled and one more backslash escapes the quote: one backslash
                // then a quote gives three backslashes and the quote.
                builder.Append('\\', c == '"' ? (backslashes * 2) + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }

            // A trailing run is doubled so the closing quote is not read as escaped.
            builder.Append('\\', backslashes * 2);
            return builder.Append('"').ToString();
        }

        private bool IsWindchillImport(string fileName)
        {
            // The marker file is looked for in the input file's own folder, which is absolute
            // because OnReadDocument called GetFullPath.
            return File.Exists(Path.Combine(Path.GetDirectoryName(fileName), SELMEVEX_WC_FILE_NAME));
        }

        /// <summary>
        /// Decrypts the Windchill credentials from the credentials file and returns them through output arguments
        /// </summary>
        /// <param name="wcUser"></param>
        /// <param name="wcPassword"></param>
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Not needed in this function")]
        private void GetWindchillCredentials(out string wcUser, out string wcPassword)
        {
            // Both outputs start empty, so the early connector return below leaves blank
            // credentials for the translator.
            wcUser = "";
            wcPassword = "";

            this.logger.LogInformation("Recognized as Windchill import");

            string wcCredentialsInputFile = Environment.GetEnvironmentVariable(SELMEVEX_WC_CREDENTIAL_INPUT_FILE_ENV_NAME);
            // When the credentials file variable is unset, a set connector variable means blank
            // credentials are sent. Otherwise the read fails, and StartProToolkitApplication turns
            // the exception into an error message.
            if (string.IsNullOrWhiteSpace(wcCredentialsInputFile))
            {
                if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(SELMEVEX_CORE_WC_CONNECTOR_ENV_NAME)))
                {
                    return;
                }

                throw new Exception("Windchill login credentials configuration environment variable not set.\n" +
                    "\n" + "Please set environment variable SELMEVEX_WC_CREDENTIALS_INPUT_FILE");
            }

            if (!File.Exists(wcCredentialsInputFile))
            {
                throw new FileNotFoundException("Can't find Windchill login credential file " + wcCredentialsInputFile +
                    "\n" + "\n" +
                    "Environment variable SELMEVEX_WC_CREDENTIALS_INPUT_FILE may need to be corrected.");
            }

            byte[] encryptedWcPassword;
            string certSubjectName;
            // The file holds three lines: the user name, the Base64 password ciphertext and the
            // certificate subject distinguished name. A missing second line gives null, which
            // FromBase64String rejects. Text that is not valid Base64 throws a FormatException.
            using (var inputStream = File.OpenText(wcCredentialsInputFile))
            {
                wcUser = inputStream.ReadLine();
                encryptedWcPassword = Convert.FromBase64String(inputStream.ReadLine());
                certSubjectName = inputStream.ReadLine();
            }

            // Log all three readings as success/failure (but leave out the contents of the readings)
            this.logger.Log(LogLevel.Information, string.IsNullOrWhiteSpace(wcUser) ? "Windchill user failed to be read." : "Windchill user read successfully.");
            this.logger.Log(LogLevel.Information, encryptedWcPassword == null || encryptedWcPassword.Count() < 1 ? "Encrypted Windchill password failed to be read." : "Encrypted Windchill password read successfully.");
            this.logger.Log(LogLevel.Information, string.IsNullOrWhiteSpace(certSubjectName) ? "Certificate subject name failed to be read." : "Certificate subject name read successfully.");

            // The current user's personal store is searched first. The machine store is tried only
            // when that search does not return exactly one certificate.
            X509Certificate2 clientCertificate =
                this.GetClientCertificate(StoreLocation.CurrentUser, certSubjectName) ??
                this.GetClientCertificate(StoreLocation.LocalMachine, certSubjectName);

            if (clientCertificate == null)
            {
                throw new Exception("Certificate not found with subject " + certSubjectName);
            }

            // The password is decrypted with the certificate's RSA private key using OAEP with
            // SHA-256 and decoded as UTF-8. The ciphertext must have been produced with the
            // matching public key and padding.
            using (RSA privateKey = clientCertificate.GetRSAPrivateKey())
            {
                wcPassword = Encoding.UTF8.GetString(privateKey.Decrypt(encryptedWcPassword, RSAEncryptionPadding.OaepSHA256));
            }
        }

        private X509Certificate2 GetClientCertificate(StoreLocation storeLocation, string certSubjectName)
        {
            X509Store x509Store = null;
            X509Certificate2Collection certificateCollection;
            try
            {
                // Opens the personal ("My") store of the given location read-only.
                x509Store = new X509Store(StoreName.My, storeLocation);
                x509Store.Open(OpenFlags.ReadOnly);

                // The subject must match the full distinguished name exactly. validOnly excludes
                // certificates that fail chain validation, such as expired or untrusted ones.
                certificateCollection = x509Store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, certSubjectName, validOnly: true);
            }
            finally
            {
                // The store is closed in every case. The certificates already found stay usable
                // after it is closed.
                x509Store?.Close();
            }

            // Zero or several matches both give null, so an ambiguous subject is treated like a
            // missing one.
            if (certificateCollection.Count != 1)
            {
                return null;
            }

            return certificateCollection[0];
        }

        /// <summary>
        /// Settings are loaded lazily here as well. Null means no usable install folder, no
        /// xtop.exe under x86e_win64\obj, or a product version that is not a valid Version.
        /// </summary>
        private static Version GetInstalledVersionOfCreo()
        {
            if (string.IsNullOrEmpty(ProEngineerInstallPath) ||
                string.IsNullOrEmpty(ProEngineerInstallPath))
            {
                ReadSettingsFromConfigurationFile();
            }

            if (ProEngineerInstallPath == null || !Directory.Exists(ProEngineerInstallPath))
            {
                return null;
            }

            var xtopPath = Path.Combine(ProEngineerInstallPath, "x86e_win64", "obj", "xtop.exe");
            if (File.Exists(xtopPath) &&
                Version.TryParse(FileVersionInfo.GetVersionInfo(xtopPath).ProductVersion, out var xtopProductVersion))
            {
                return xtopProductVersion;
            }

            return null;
        }

        private string GetLogFileName(string tempPath, string proeFileName)
        {
            return Path.Combine(tempPath, Path.GetFileNameWithoutExtension(proeFileName) + "_Selmevex.log");
        }

        /// <summary>
        /// Reports lingering xtop processes and kills the child processes of the translator process.
        /// </summary>
        /// <param name="translatorProcessId">The ID of the process we created..</param>
        private void KillXTopProcess(int translatorProcessId)
        {
            // Lingering xtop processes are only reported on the console; they are not terminated
            // here.
            foreach (var p in Process.GetProcessesByName("xtop"))
            {
                Console.WriteLine("Found lingering xtop process: " + p.Id);
            }

            // Only the descendants of the translator process are targeted. For -1, the cast gives
            // 4294967295.
            ProcessUtility.KillChildProcessesIfRunning((uint)translatorProcessId);
        }

        private string GetProError(int value)
        {
            // Maps toolkit status codes to their names for the exit-code message. Codes not
            // listed, including every positive code, give an empty string.
            switch (value)
            {
                case 0:
                    return "PRO_TK_NO_ERROR";
                case -1:
                    return "PRO_TK_GENERAL_ERROR";
                case -2:
                    return "PRO_TK_BAD_INPUTS";
                case -3:
                    return "PRO_TK_USER_ABORT";
                case -4:
                    return "PRO_TK_E_NOT_FOUND";
                case -5:
                    return "PRO_TK_E_FOUND";
                case -6:
                    return "PRO_TK_LINE_TOO_LONG";
                case -7:
                    return "PRO_TK_CONTINUE";
                case -8:
                    return "PRO_TK_BAD_CONTEXT";
                case -9:
                    return "PRO_TK_NOT_IMPLEMENTED";
                case -10:
                    return "PRO_TK_OUT_OF_MEMORY";
                case -11:
                    return "PRO_TK_COMM_ERROR";
                case -12:
                    return "PRO_TK_NO_CHANGE";
                case -13:
                    return "PRO_TK_SUPP_PARENTS";
                case -14:
                    return "PRO_TK_PICK_ABOVE";
                case -15:
                    return "PRO_TK_INVALID_DIR";
                case -16:
                    return "PRO_TK_INVALID_FILE";
                case -17:
                    return "PRO_TK_CANT_WRITE";
                case -18:
                    return "PRO_TK_INVALID_TYPE";
                case -19:
                    return "PRO_TK_INVALID_PTR";
                case -20:
                    return "PRO_TK_UNAV_SEC";
                case -21:
                    return "PRO_TK_INVALID_MATRIX";
                case -22:
                    return "PRO_TK_INVALID_NAME";
                case -23:
                    return "PRO_TK_NOT_EXIST";
                case -24:
                    return "PRO_TK_CANT_OPEN";
                case -25:
                    return "PRO_TK_ABORT";
                case -26:
                    return "PRO_TK_NOT_VALID";
                case -27:
                    return "PRO_TK_INVALID_ITEM";
                case -28:
                    return "PRO_TK_MSG_NOT_FOUND";
                case -29:
                    return "PRO_TK_MSG_NO_TRANS";
                case -30:
                    return "PRO_TK_MSG_FMT_ERROR";
                case -31:
                    return "PRO_TK_MSG_USER_QUIT";
                case -32:
                    return "PRO_TK_MSG_TOO_LONG";
                case -33:
                    return "PRO_TK_CANT_ACCESS";
                case -34:
                    return "PRO_TK_OBSOLETE_FUNC";
                case -35:
                    return "PRO_TK_NO_COORD_SYSTEM";
                case -36:
                    return "PRO_TK_E_AMBIGUOUS";
                case -37:
                    return "PRO_TK_E_DEADLOCK";
                case -38:
                    return "PRO_TK_E_BUSY";
                case -39:
                    return "PRO_TK_E_IN_USE";
                case -40:
                    return "PRO_TK_NO_LICENSE";
                case -41:
                    return "PRO_TK_BSPL_UNSUITABLE_DEGREE";
                case -42:
                    return "PRO_TK_BSPL_NON_STD_END_KNOTS";
                case -43:
                    return "PRO_TK_BSPL_MULTI_INNER_KNOTS";
                case -44:
                    return "PRO_TK_BAD_SRF_CRV";
                case -45:
                    return "PRO_TK_EMPTY";
                case -46:
                    return "PRO_TK_BAD_DIM_ATTACH";
                case -47:
                    return "PRO_TK_NOT_DISPLAYED";
                case -48:
                    return "PRO_TK_CANT_MODIFY";
                case -49:
                    return "PRO_TK_CHECKOUT_CONFLICT";
                case -50:
                    return "PRO_TK_CRE_VIEW_BAD_SHEET";
                case -51:
                    return "PRO_TK_CRE_VIEW_BAD_MODEL";
                case -52:
                    return "PRO_TK_CRE_VIEW_BAD_PARENT";
                case -53:
                    return "PRO_TK_CRE_VIEW_BAD_TYPE";
                case -54:
                    return "PRO_TK_CRE_VIEW_BAD_EXPLODE";
                case -55:
                    return "PRO_TK_UNATTACHED_FEATS";
                case -56:
                    return "PRO_TK_REGEN_AGAIN";
                case -57:
                    return "PRO_TK_DWGCREATE_ERRORS";
                case -58:
                    return "PRO_TK_UNSUPPORTED";
                case -59:
                    return "PRO_TK_NO_PERMISSION";
                case -60:
                    return "PRO_TK_AUTHENTICATION_FAILURE";
                case -61:
                    return "PRO_TK_OUTDATED";
                case -62:
                    return "PRO_TK_INCOMPLETE";
                case -63:
                    return "PRO_TK_CHECK_OMITTED";
                case -64:
                    return "PRO_TK_MAX_LIMIT_REACHED";
                case -65:
                    return "PRO_TK_OUT_OF_RANGE";
                case -88:
                    return "PRO_TK_APP_CREO_BARRED";
                case -89:
                    return "PRO_TK_APP_TOO_OLD";
                case -90:
                    return "PRO_TK_APP_BAD_DATAPATH";
                case -91:
                    return "PRO_TK_APP_BAD_ENCODING";
                case -92:
                    return "PRO_TK_APP_NO_LICENSE";
                case -93:
                    return "PRO_TK_APP_XS_CALLBACKS";
                case -94:
                    return "PRO_TK_APP_STARTUP_FAIL";
                case -95:
                    return "PRO_TK_APP_INIT_FAIL";
                case -96:
                    return "PRO_TK_APP_VERSION_MISMATCH";
                case -97:
                    return "PRO_TK_APP_COMM_FAILURE";
                case -98:
                    return "PRO_TK_APP_NEW_VERSION";
                case -99:
                    return "PRO_TK_APP_UNLOCK";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Determines whether this instance [can handle the import file] the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// <c>true</c> if this instance [can handle the import file] the specified file name; otherwise, <c>false</c>.
        /// </returns>
        protected override bool OnCanHandleImportFile(string fileName)
        {
            // The file is recognized by its content, not its extension.
            return this.IsProE(fileName);
        }

        private bool IsProE(string fileName)
        {
            try
            {
                using (StreamReader r = File.OpenText(fileName))
                {
                    string line = r.ReadLine();
                    // The first line must begin with "#UGC". An empty file gives a null line and
                    // is rejected.
                    return line != null && line.StartsWith("#UGC");
                }
            }
            catch (Exception e)
            {
                // Open or read failures, such as a missing or locked file, are logged and reported
                // as "cannot handle".
                this.logger.LogError(e, "Could not open {}", fileName);
            }

            return false;
        }

        /// <summary>
        /// Creates import preferences specific to the format.
        /// </summary>
        /// <returns>A preferences instance.</returns>
        protected override ICoreApplicationSettings CreateImportPreferences()
        {
            // OnReadDocument casts the import preferences back to this type, so this factory must
            // return it.
            return new ProEngineerAdvancedFileFormatImportPreferences();
        }

        /// <summary>
        /// Sets the named options.
        /// </summary>
        /// <param name="optionSettings">The option settings.</param>
        /// <returns>
        /// Indicates whether the input was parsed correctly.
        /// </returns>
        public override IOutputArgs SetNamedOptions(ListDictionary optionSettings)
        {
            // Base options are parsed first. A base failure returns before any mesh option is
            // read.
            IOutputArgs parsingResult = base.SetNamedOptions(optionSettings);
            if (!parsingResult.Success)
            {
                return parsingResult;
            }

            ImportOptions opts = this.GetImportOptions();

            if (optionSettings["Selmevex.Core.CadAdapter.ProEngineerAdvanced.MeshChordHeight"] != null)
            {
                // The dictionary value must be a boxed double. A boxed int or a string makes this
                // unboxing cast throw.
                opts.MeshChordHeightInMm = (double)optionSettings["Selmevex.Core.CadAdapter.ProEngineerAdvanced.MeshChordHeight"];
                parsingResult.Success = true;
            }

            if (optionSettings["Selmevex.Core.CadAdapter.ProEngineerAdvanced.MeshAngleControl"] != null)
            {
                opts.MeshAngleControl = (double)optionSettings["Selmevex.Core.CadAdapter.ProEngineerAdvanced.MeshAngleControl"];
                parsingResult.Success = true;
            }

            return parsingResult;
        }

        /// <summary>
        /// Immutable pair of a component path string and its 4x4 transform.
        /// </summary>
        private struct CompTransform
        {
            public string Compath { get; }

            public Matrix4x4 Transform { get; }

            public CompTransform(string path, Matrix4x4 matrix)
            {
                this.Compath = path;
                this.Transform = matrix;
            }
        }

        /// <summary>
        /// Mutable holder with public fields: a list of supplemental geometry lines, two end
        /// coordinates and a consumed flag.
        /// </summary>
        private class CandidateLineGroup
        {
            public List<ICadSupplementalGeometry> lines;
            public ImmutablePrimitiveCoord end1;
            public ImmutablePrimitiveCoord end2;
            public bool consumed;
        }
    }
}
