/*
 * Runs a command-line client that turns its arguments into one REST call against a server's
 * coreservice API and reports the outcome as the process exit code. Main parses the arguments into
 * static fields, reads server name, protocol and credentials from the executable's settings file,
 * then Execute dispatches on the single selected action to a method that builds its request from
 * those same fields. Every method writes its messages into one shared StringBuilder, which is
 * echoed to the console only while isWaitUntilDoneMode is set and saved to the -logfile path at
 * the end. Actions that start a server run can then poll its status until it leaves the queued,
 * accepted or in-progress states.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;



namespace Selmevex.Core.Client.CoreSOAClient
{
    /// <summary>
    /// Implementation of a CLI client tool that invokes ACS REST API calls, sending
    /// in any input parameters specified at the command line, that were not already 
    /// been specified and read in from the ACSCLI.exe.config file.  
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Collects every message produced during one invocation. AddToErrorLog also echoes to the
        /// console when isWaitUntilDoneMode is set, and WriteLogsToFile copies the whole buffer to
        /// the -logfile path before exit. Main creates it first, because ParseArgs may already
        /// append to it.
        /// </summary>
        private static StringBuilder errorBuilder;

        // Recipe 
        private static Guid recipeId = Guid.Empty;
        /// <summary>
        /// Set by -recipename. RunRecipe and the recipe commands require it to be non-empty and
        /// place it directly into the request path or query string.
        /// </summary>
        private static String recipeName = String.Empty;
        /// <summary>
        /// Path given with -caxfile. DeployRecipe reads the recipe XML from it, and FetchRecipe
        /// overwrites it with the server copy.
        /// </summary>
        private static String caxFile = String.Empty;

        // Run output
        private static Guid runId = Guid.Empty;
        /// <summary>
        /// Also serves as the PDF location for the watermark, attachment, comment and field
        /// commands, which all send it as pdflocation. ParseArgs requires it for those commands.
        /// </summary>
        private static String cadFilePath = String.Empty; // Compressed CAD Data Format file
        /// <summary>
        /// Only GeneratePdf sends this; -pdftemplate and -template both set it.
        /// </summary>
        private static String templatePath = String.Empty; // Template for PDF generatation
        /// <summary>
        /// Output path from -outpdf, sent only by GeneratePdf.
        /// </summary>
        private static String outPdfPath = String.Empty;
        /// <summary>
        /// Path from -logfile. ParseArgs checks that its directory exists, Execute uses its
        /// presence to decide console echo for -log, and WriteLogsToFile writes the buffer there.
        /// </summary>
        private static String logFilePath = string.Empty;
        /// <summary>
        /// Semicolon-separated list. GeneratePdf splits it into a list, while AssemblePdf sends the
        /// raw string as the attachments query value and requires it to be non-empty.
        /// </summary>
        private static String fileAttachments = string.Empty;
        /// <summary>
        /// Semicolon-separated PDF paths, split by GeneratePdf the same way as the attachments.
        /// </summary>
        private static String pdfFilesToEmbed = string.Empty;
        /// <summary>
        /// Semicolon-separated paths from -importdata, sent by GeneratePdf as DataConnectorFiles.
        /// </summary>
        private static String dataConnectorFiles = string.Empty;
        /// <summary>
        /// Free text attached to new runs, and also the search key for -getrunsbymeta, which
        /// rejects an empty value.
        /// </summary>
        private static String runMetaData = String.Empty;
        /// <summary>
        /// Optional filter text from -runstatus, passed as given to the runs query. It is unrelated
        /// to the ReturnCodes local of the same name in WaitUntilDone.
        /// </summary>
        private static String runStatus = String.Empty;
        /// <summary>
        /// Lowercased on parse. For run-starting and PDF commands, ParseArgs accepts only empty,
        /// high, normal or low.
        /// </summary>
        private static String runPriority = String.Empty;


        /// <summary>
        /// The single action chosen by the last action option on the command line. If it is still
        /// None after parsing, ParseArgs returns IncorrectArgs.
        /// </summary>
        private static InvokeReason invokeReason = InvokeReason.None;

        // Settings from config file
        private static String serverName = String.Empty;
        /// <summary>
        /// Must be http or https, compared without case. The Protocol setting in the config file
        /// replaces any scheme taken from a -servername URI.
        /// </summary>
        private static String protocol = String.Empty;
        /// <summary>
        /// Issuer distinguished name used to find the client certificate when
        /// UseX509ClientCertificate is true.
        /// </summary>
        private static String x509FilterString = String.Empty;

        // User input arguments
        private static string formatOptions = String.Empty;
        /// <summary>
        /// Target folder from -outfolder for DisAssemblePdf; it is required unless -delete true is
        /// given.
        /// </summary>
        private static string saveAttachmentsFolderPath = String.Empty;
        /// <summary>
        /// Output path from -outcsv or -output. It is sent as csvLocation for PDF comments and
        /// fields, and as outputFilename for document properties.
        /// </summary>
        private static string csvLocation = String.Empty;
        /// <summary>
        /// Extra output files for GeneratePdf, written as path|key:value?key:value with entries
        /// separated by semicolons.
        /// </summary>
        private static string miscOutputs = String.Empty;
        /// <summary>
        /// Filled from repeated -recipeupdate options or from one -recipeupdatefile; ParseArgs lets
        /// only one of the two sources be used. RunRecipe sends the list only when it has entries.
        /// </summary>
        private static readonly List<RecipeUpdateSetting> RecipeUpdates = new List<RecipeUpdateSetting>();
        /// <summary>
        /// Each -property option adds one entry. SetDocumentProperties sends the list only when it
        /// is non-empty.
        /// </summary>
        private static readonly List<DocumentProperty> PropertyUpdates = new List<DocumentProperty>();
        /// <summary>
        /// Read from the config file. When true, every request needs a client certificate, and
        /// failing to find one makes the request method return ExceptionThrown.
        /// </summary>
        private static bool useX509Certificate = false;
        /// <summary>
        /// Basic credentials come only from the config file. They are applied only when both the
        /// login and the password are non-empty.
        /// </summary>
        private static String userLogin = string.Empty;
        private static String password = string.Empty;
        private static bool deleteAttachments = false;
        /// <summary>
        /// Besides enabling polling after run-starting commands, this flag decides whether
        /// AddToErrorLog echoes to the console. It also stops Main printing the bare return code,
        /// so many read-only commands set it just to show their output.
        /// </summary>
        private static bool isWaitUntilDoneMode = false;
        /// <summary>
        /// Polling limit in minutes from -waituntildone. Reaching it makes WaitUntilDone kill the
        /// run.
        /// </summary>
        private static int maxRunTimeInMinutes = 60;
        /// <summary>
        /// Suppresses progress messages. Main turns it back off for actions outside its fixed list,
        /// such as -status, -kill or -log.
        /// </summary>
        private static bool isQuietMode = false;
        /// <summary>
        /// Set when ParseOptionalRunIdArg had to generate a GUID, so Main can print it for later
        /// -status, -log or -kill calls.
        /// </summary>
        private static bool createdRunId = false;
        /// <summary>
        /// Watermark text settings, filled piecemeal by -txt, -font, -fontsize, -txtalign and
        /// -txtcolor. Options that are not given keep the object's defaults.
        /// </summary>
        private static readonly PdfWatermarkTextParams TextParams = new PdfWatermarkTextParams();
        /// <summary>
        /// Placement and page-range settings for the watermark. They are filled by the options in
        /// the WATERMARK_PARAMS region and sent unchanged by WaterMarkPdf.
        /// </summary>
        private static readonly PdfAddWatermarkParams WatermarkParams = new PdfAddWatermarkParams();
        /// <summary>
        /// Left null unless -contentid or -componentid is given; only RunRecipe sends these two.
        /// </summary>
        private static string contentId = null;
        private static string componentId = null;
        /// <summary>
        /// File name from -document, used by both document property commands. Only
        /// GetDocumentProperties refuses a missing value.
        /// </summary>
        private static string document = null;

        /// <summary>
        /// Runs the whole invocation in order: parse, read settings, execute, flush the log, and
        /// return the ReturnCodes value as the exit code. What reaches the console depends on the
        /// mode flags as they stand at the end, not as they were at the start.
        /// </summary>
        private static int Main(string[] args)
        {
            errorBuilder = new StringBuilder();

            ReturnCodes returnCode = ParseArgs(args);

            // A generated run id is printed before anything else, so a caller can track or kill
            // the run even if later steps fail.
            if (createdRunId && !isQuietMode)
            {
                Console.WriteLine($"Created runId '{runId}'.");
            }

            if (returnCode != ReturnCodes.Success)
            {
                // Forcing the flag here makes the following AddToErrorLog calls echo to the
                // console as well as the buffer. It also keeps Main from printing the code a
                // second time at the end.
                isWaitUntilDoneMode = true;
                AddToErrorLog("Some of the input parameters are incorrect.");
                AddToErrorLog($"Return code: {returnCode}");
                ProgramUsageConstants.WriteProgramUsage(invokeReason);
            }
            else
            {
                // Quiet mode is honoured only for the actions listed here. For Kill, Log, Status,
                // GetRun, GetRunsByMetaData and the attachment, comment and field commands it is
                // switched off, so their messages and final return code are still shown.
                if (isQuietMode && invokeReason != InvokeReason.GeneratePdf && invokeReason != InvokeReason.RunRecipe
                    && invokeReason != InvokeReason.GetRecipeInfo && invokeReason != InvokeReason.GetRecipeInfoJson
                    && invokeReason != InvokeReason.DeleteRecipe && invokeReason != InvokeReason.DeployRecipe
                    && invokeReason != InvokeReason.FetchRecipe && invokeReason != InvokeReason.ListRecipes
                    && invokeReason != InvokeReason.GetDocumentProperties && invokeReason != InvokeReason.SetDocumentProperties
                    && invokeReason != InvokeReason.WaterMarkPdf && invokeReason != InvokeReason.RemoveWatermark
                )
                {
                    isQuietMode = false;
                }

                // Config values are read after parsing, so a -servername given on the command line
                // stops the ServerName setting from being applied. An invalid server name or
                // protocol skips Execute entirely.
                returnCode = ReadSettingsFromConfigurationFile();
                if (returnCode == ReturnCodes.Success)
                {
                    returnCode = Execute(returnCode);
                }

                // Execute can also return IncorrectArgs, for example for GetDocumentProperties
                // without -document. In that case the usage text for the chosen action is printed.
                if (returnCode == ReturnCodes.IncorrectArgs)
                {
                    ProgramUsageConstants.WriteProgramUsage(invokeReason);
                }

            }
            // The log file is written on every path, success or failure, so messages gathered
            // during parsing are kept too.
            WriteLogsToFile();
            // Wait mode has already echoed its messages and quiet mode prints nothing, so only the
            // remaining cases print the enum name of the result, for example Success or
            // InvalidRunId.
            if (!isWaitUntilDoneMode && !isQuietMode)
            {
                Console.WriteLine(returnCode);
            }

            // The enum value becomes the process exit code, which lets scripts tell run states
            // such as RunCompleted apart from request failures.
            return (int)returnCode;
        }

        /// <summary>
        /// Dispatches to the handler for invokeReason and returns its code; the incoming returnCode
        /// is returned only if no case matches. For run-starting commands given -waituntildone,
        /// WaitUntilDone is called afterwards whatever the submit call returned. Its result does
        /// not change the value returned.
        /// </summary>
        private static ReturnCodes Execute(ReturnCodes returnCode)
        {
            switch (invokeReason)
            {
                case InvokeReason.GeneratePdf:
                    returnCode = GeneratePdf();
                    if (isWaitUntilDoneMode)
                    {
                        WaitUntilDone();
                    }

                    break;
                case InvokeReason.RunRecipe:
                    returnCode = RunRecipe();
                    if (isWaitUntilDoneMode)
                    {
                        WaitUntilDone();
                    }

                    break;
                case InvokeReason.GetRecipeInfo:
                    returnCode = GetRecipeInfo();
                    break;

                case InvokeReason.GetRecipeInfoJson:
                    returnCode = GetRecipeInfoJson();
                    break;

                case InvokeReason.DeployRecipe:
                    returnCode = DeployRecipe();
                    break;

                case InvokeReason.FetchRecipe:
                    returnCode = FetchRecipe();
                    break;

                case InvokeReason.ListRecipes:
                    returnCode = ListRecipes();
                    break;

                case InvokeReason.DeleteRecipe:
                    returnCode = DeleteRecipe();
                    break;
				
                case InvokeReason.GetDocumentProperties:
                    returnCode = GetDocumentProperties();
                    if (isWaitUntilDoneMode)
                    {
                        WaitUntilDone();
                    }
                    break;

                case InvokeReason.SetDocumentProperties:
                    returnCode = SetDocumentProperties();
                    if (isWaitUntilDoneMode)
                    {
                        WaitUntilDone();
                    }
                    break;

                case InvokeReason.Kill:
                    returnCode = KillRun();
                    break;

                case InvokeReason.Log:
                    // Without a log file the log lines would only reach the buffer, so wait mode
                    // is forced on to echo them to the console.
                    if (string.IsNullOrEmpty(logFilePath))
                    {
                        isWaitUntilDoneMode = true;
                    }
                    returnCode = GetRunLog();
                    break;

                case InvokeReason.Status:
                    // The exit code is the run's state, such as RunQueued or RunCompleted, as
                    // produced by ConvertRunStatusToReturnCode.
                    returnCode = GetRunStatus();
                    break;

                case InvokeReason.GetRun:
                    // Forced on so that the report lines from ParseRun appear on the console.
                    isWaitUntilDoneMode = true;
                    returnCode = GetRun();
                    break;
                case InvokeReason.GetRunsByMetaData:
                    isWaitUntilDoneMode = true;
                    returnCode = GetRunsByMetaData();
                    break;

                case InvokeReason.WaterMarkPdf:
                    returnCode = WaterMarkPdf();
                    if (isWaitUntilDoneMode)
                    {
                        WaitUntilDone();
                    }
                    break;

                case InvokeReason.DisAssemblePdf:
                    returnCode = DisAssemblePdf();
                    break;

                case InvokeReason.AssemblePdf:
                    returnCode = AssemblePdf();
                    break;
                
                case InvokeReason.RemoveWatermark:
                    returnCode = RemoveWatermark();
                    if (isWaitUntilDoneMode)
                    {
                        WaitUntilDone();
                    }
                    break;

                case InvokeReason.GetPdfComments:
                    returnCode = GetPdfComments();
                    break;
                case InvokeReason.GetPdfFields:
                    returnCode = GetPdfFields();
                    break;
            }

            return returnCode;
        }

        /// <summary>
        /// Polls the run's status every two seconds until it leaves RunQueued, RunAccepted and
        /// RunInProgress or the time limit passes, then appends the server's run log to the buffer.
        /// Any other code, including a failed status request, ends the loop at once. Example: with
        /// -waituntildone 5 and a run that stays queued, the loop stops after about five minutes
        /// and the run is killed. With -waituntildone 0 the loop never runs, and the kill follows
        /// the first status check.
        /// </summary>
        private static void WaitUntilDone()
        {
            if (!isQuietMode)
            {
                AddToErrorLog($"{DateTime.Now}   Waiting a maximum of {maxRunTimeInMinutes} minutes for the run to finish.");
            }

            DateTime waitStart = DateTime.Now;

            // GetRunStatus never returns Success, so starting from it makes the first pass through
            // the loop always log the current status.
            ReturnCodes prevRunStatus = ReturnCodes.Success;
            ReturnCodes runStatus = GetRunStatus();
            TimeSpan sleepTime = TimeSpan.FromSeconds(2.0);
            while ((runStatus == ReturnCodes.RunQueued
                    || runStatus == ReturnCodes.RunAccepted
                    || runStatus == ReturnCodes.RunInProgress) &&
                   (DateTime.Now - waitStart).TotalMinutes < maxRunTimeInMinutes)
            {
                // Only changes of status are logged, so a run that stays queued for many polls
                // produces one line rather than one per poll.
                if (prevRunStatus != runStatus && !isQuietMode)
                {
                    AddToErrorLog($"{DateTime.Now}   Server run status:  {runStatus}");
                }
                System.Threading.Thread.Sleep(sleepTime);
                prevRunStatus = runStatus;
                runStatus = GetRunStatus();
            }

            TimeSpan elapsed = DateTime.Now - waitStart;
            // The limit is checked on the elapsed time after the loop. A run still pending at the
            // limit is killed, while a run that ended earlier just has its final status logged.
            if (elapsed.TotalMinutes >= maxRunTimeInMinutes)
            {
                AddToErrorLog($"{DateTime.Now}   Wait timeout exceeded - killing the run now.");
                KillRun();
            }
            else if (!isQuietMode)
            {
                AddToErrorLog($"{DateTime.Now}   Run ended with status:  {runStatus}");
            }

            if (!isQuietMode)
            {
                AddToErrorLog($"Total ACSCLI waiting time in seconds:  {(int)elapsed.TotalSeconds}");
            }

            // The run log is fetched in every case, including after a kill, so the server messages
            // end up in the log file and, in wait mode, on the console.
            GetRunLog();
        }

        /// <summary>
        /// Reads the client settings groups of the executable's config file into the static
        /// connection fields, then validates the server name and protocol. Any exception, such as a
        /// UseX509ClientCertificate value that bool.Parse rejects, returns Error without logging a
        /// message.
        /// </summary>
        private static ReturnCodes ReadSettingsFromConfigurationFile()
        {
            try
            {
                // The config is opened for the running assembly's own path, so the settings come
                // from the file beside the executable.
                Configuration configFile = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

                // Groups are looked up by name, since Mono enumerates the names and not the groups.
                // Mono also never marks a group as declared, so a settings group counts as one.
                foreach (string groupName in configFile.SectionGroups.Keys)
                {
                    ConfigurationSectionGroup csg = configFile.SectionGroups[groupName];
                    if (!csg.IsDeclared && !(csg is ApplicationSettingsGroup))
                    {
                        continue;
                    }

                    // Only ClientSettingsSection sections hold setting elements; any other section
                    // in the group is skipped.
                    foreach (ConfigurationSection cs in csg.Sections)
                    {
                        ClientSettingsSection css = cs as ClientSettingsSection;
                        if (css == null)
                        {
                            continue;
                        }

                        foreach (SettingElement setting in css.Settings)
                        {
                            SettingValueElement setValue = setting.Value;
                            // The empty check lets a -servername argument take precedence over the
                            // config value.
                            if (setting.Name == "ServerName" && serverName == "")
                            {
                                serverName = setValue.ValueXml.InnerText;
                            }

                            // Unlike ServerName, these settings are applied unconditionally, so a
                            // Protocol entry overrides the scheme taken from a -servername URI.
                            // The certificate and credential settings can come only from this
                            // file.
                            if (setting.Name == "Protocol")
                            {
                                protocol = setValue.ValueXml.InnerText;
                            }

                            if (setting.Name == "UseX509ClientCertificate")
                            {
                                useX509Certificate = bool.Parse(setValue.ValueXml.InnerText);
                            }

                            if (setting.Name == "X509IssuerName")
                            {
                                x509FilterString = setValue.ValueXml.InnerText;
                            }

                            if (setting.Name == "UserLogin")
                            {
                                userLogin = setValue.ValueXml.InnerText;
                            }

                            if (setting.Name == "Password")
                            {
                                password = setValue.ValueXml.InnerText;
                            }
                        }
                    }
                }

                if (String.IsNullOrEmpty(serverName))
                {
                    // server name should not be allowed to be empty
                    AddToErrorLog("Invalid server name specified in the ACSCLI.exe.config file.");
                    return ReturnCodes.InvalidServerName;
                }

                // Anything other than http or https, ignoring case, is rejected, because the value
                // is joined with :// to form the base address of every request.
                if (String.IsNullOrEmpty(protocol) || String.Compare(protocol, "http", StringComparison.OrdinalIgnoreCase) != 0 && String.Compare(protocol, "https", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // we must have a protocol
                    AddToErrorLog("Invalid protocol specified in the ACSCLI.exe.config file.");
                    return ReturnCodes.InvalidProtocol;
                }

                return ReturnCodes.Success;
            }
            catch
            {
                return ReturnCodes.Error;
            }
        }

        /// <summary>
        /// Copies the message buffer to the -logfile path; without -logfile nothing is written. A
        /// write failure is reported on standard error and does not change the exit code.
        /// </summary>
        private static void WriteLogsToFile()
        {
            // No point in writing to file if there is nothing to be written
            if (isQuietMode && errorBuilder.Length == 0)
                return;
            try
            {
                if (!String.IsNullOrEmpty(logFilePath))
                {
                    // WriteAllText overwrites rather than appends, so each invocation leaves only
                    // its own messages. Outside quiet mode an empty buffer still produces an empty
                    // file.
                    File.WriteAllText(logFilePath, errorBuilder.ToString());
                }
            }
            catch (Exception fileExcp)
            {
                Console.Error.WriteLine("Unable to write logs to file:  " + fileExcp.Message);
            }
        }

        /// <summary>
        /// Maps top, bottom or center, in any case, to the vertical alignment enum. Any other or
        /// empty value throws, which ParseArgs reports as ExceptionThrown.
        /// </summary>
        private static PdfVertAlign GetPdfVertAlignEnum(string alignment)
        {
            if (string.IsNullOrEmpty(alignment))
            {
                throw new Exception("Incorrect alignment parameter.");
            }
            switch (alignment.ToLower())
            {
                case "top":
                    return PdfVertAlign.kPDVertTop;
                case "bottom":
                    return PdfVertAlign.kPDVertBottom;
                case "center":
                    return PdfVertAlign.kPDVertCenter;
                default:
                    throw new Exception("Incorrect alignment parameter.");
            }
        }

        /// <summary>
        /// Horizontal counterpart used by both -txtalign and -halign: it accepts left, right or
        /// center in any case and throws on anything else.
        /// </summary>
        private static PdfHorizAlign GetPdfHorizAlignEnum(string alignment)
        {
            if (string.IsNullOrEmpty(alignment))
            {
                throw new Exception("Incorrect alignment parameter.");
            }
            switch (alignment.ToLower())
            {
                case "left":
                    return PdfHorizAlign.kPDHorizLeft;
                case "right":
                    return PdfHorizAlign.kPDHorizRight;
                case "center":
                    return PdfHorizAlign.kPDHorizCenter;
                default:
                    throw new Exception("Incorrect alignment parameter.");
            }
        }

        /// <summary>
        /// Maps the -pagesubset values all, even or odd to the page spec enum. Any other value
        /// throws and ends parsing with ExceptionThrown.
        /// </summary>
        private static PdfPageSpec GetPdfPageSpecEnum(string pageSpec)
        {
            if (string.IsNullOrEmpty(pageSpec))
            {
                throw new Exception("Incorrect PDF page spec parameter.");
            }
            switch (pageSpec.ToLower())
            {
                case "all":
                    return PdfPageSpec.kPDAllPages;
                case "even":
                    return PdfPageSpec.kPDEvenPagesOnly;
                case "odd":
                    return PdfPageSpec.kPDOddPagesOnly;
                default:
                    throw new Exception("Incorrect PDF page spec parameter.");
            }
        }

        /// <summary>
        /// Walks the arguments once, storing each option in its static field, then checks that the
        /// options the chosen action needs are present and returns the first failing code. Option
        /// names are matched in lower case, and values are kept as typed except for -runpriority.
        /// An option that takes a value consumes the next argument with ++nIndex, so a missing
        /// value or a malformed GUID, number or boolean throws, and the catch turns that into
        /// ExceptionThrown.
        /// </summary>
        private static ReturnCodes ParseArgs(string[] args)
        {
            // Both flags are checked in both cases, so -recipeupdate and -recipeupdatefile are
            // rejected together whichever of them comes first.
            bool recipeUpdateParametersArePresent = false;
            bool recipeUpdateFileParameterIsPresent = false;
            try
            {
                for (int nIndex = 0; nIndex < args.Length; nIndex++)
                {
                    var argLower = args[nIndex].ToLower();

                    switch (argLower)
                    {
                        case "-generatepdf":
                            invokeReason = InvokeReason.GeneratePdf;
                            // Actions that start a server run may be followed by an existing run
                            // id. The helper returns the index of the last consumed argument, so
                            // the loop's increment moves past it.
                            nIndex = ParseOptionalRunIdArg(args, nIndex);
                            break;
                        case "-runrecipe":
                            invokeReason = InvokeReason.RunRecipe;
                            nIndex = ParseOptionalRunIdArg(args, nIndex);
                            break;
                        case "-getrecipeinfo":
                            invokeReason = InvokeReason.GetRecipeInfo;
                            break;
                        case "-getrecipeinfojson":
                            invokeReason = InvokeReason.GetRecipeInfoJson;
                            break;
                        case "-deployrecipe":
                            invokeReason = InvokeReason.DeployRecipe;
                            break;
                        case "-fetchrecipe":
                            invokeReason = InvokeReason.FetchRecipe;
                            break;
                        case "-listrecipes":
                            invokeReason = InvokeReason.ListRecipes;
                            break;
                        case "-deleterecipe":
                            invokeReason = InvokeReason.DeleteRecipe;
                            break;
                        case "-getdocumentproperties":
                            invokeReason = InvokeReason.GetDocumentProperties;
                            nIndex = ParseOptionalRunIdArg(args, nIndex);
                            break;
                        case "-setdocumentproperties":
                            invokeReason = InvokeReason.SetDocumentProperties;
                            nIndex = ParseOptionalRunIdArg(args, nIndex);
                            break;
                        case "-kill":
                            invokeReason = InvokeReason.Kill;
                            // These actions act on an existing run, so the GUID is mandatory and
                            // parsed immediately; a malformed value throws FormatException.
                            runId = new Guid(args[++nIndex]);
                            break;
                        case "-status":
                            invokeReason = InvokeReason.Status;
                            runId = new Guid(args[++nIndex]);
                            break;
                        case "-getrun":
                            invokeReason = InvokeReason.GetRun;
                            runId = new Guid(args[++nIndex]);
                            break;
                        case "-getrunsbymeta":
                            invokeReason = InvokeReason.GetRunsByMetaData;
                            runMetaData = args[++nIndex];
                            break;
                        case "-runstatus":
                            runStatus = args[++nIndex];
                            break;
                        case "-log":
                            invokeReason = InvokeReason.Log;
                            runId = new Guid(args[++nIndex]);
                            break;
                        case "-watermarkpdf":
                            invokeReason = InvokeReason.WaterMarkPdf;
                            nIndex = ParseOptionalRunIdArg(args, nIndex);
                            break;
                        case "-removepdfwatermark":
                            invokeReason = InvokeReason.RemoveWatermark;
                            nIndex = ParseOptionalRunIdArg(args, nIndex);
                            break;
                        case "-disassemblepdf":
                            invokeReason = InvokeReason.DisAssemblePdf;
                            nIndex = ParseOptionalRunIdArg(args, nIndex);
                            break;
                        case "-assemblepdf":
                            invokeReason = InvokeReason.AssemblePdf;
                            nIndex = ParseOptionalRunIdArg(args, nIndex);
                            break;

                        case "-getpdfcomments":
                            invokeReason = InvokeReason.GetPdfComments;
                            nIndex = ParseOptionalRunIdArg(args, nIndex);
                            break;
                        case "-getpdffields":
                            invokeReason = InvokeReason.GetPdfFields;
                            nIndex = ParseOptionalRunIdArg(args, nIndex);
                            break;
                        case "-logfile":
                            logFilePath = args[++nIndex];
                            break;
                        case "-runmetadata":
                            runMetaData = args[++nIndex];
                            break;
                        case "-runpriority":
                            // Lowered here so the later check against high, normal and low ignores
                            // case.
                            runPriority = args[++nIndex].ToLower();
                            break;
                        case "-recipeid":
                            recipeId = new Guid(args[++nIndex]);
                            break;
                        case "-recipename":
                            recipeName = args[++nIndex];
                            break;
                        case "-cadfile":
                            cadFilePath = args[++nIndex];
                            break;
                        case "-caxfile":
                            caxFile = args[++nIndex];
                            break;
                        case "-outpdf":
                            outPdfPath = args[++nIndex];
                            break;
                        case "-pdftemplate":
                        case "-template":
                            templatePath = args[++nIndex];
                            break;
                        case "-attachfiles":
                            fileAttachments = args[++nIndex];
                            break;
                        case "-embedpdf":
                            pdfFilesToEmbed = args[++nIndex];
                            break;
                        case "-importdata":
                            dataConnectorFiles = args[++nIndex];
                            break;
                        case "-formatoptions":
                            formatOptions = args[++nIndex];
                            break;


                        #region TEXT_PARAMS

                        case "-txt":
                            TextParams.srcText = args[++nIndex];
                            break;
                        case "-font":
                            TextParams.fontName = args[++nIndex];
                            break;
                        case "-fontsize":
                            TextParams.fontSize = float.Parse(args[++nIndex], System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "-txtalign":
                            TextParams.textAlign = GetPdfHorizAlignEnum(args[++nIndex]);
                            break;
                        case "-txtcolor":
                            string color = args[++nIndex];
                            // Components may be separated by semicolons or commas, depending on
                            // whether any semicolon appears. Example: 255;128;0 and 255,128,0 both
                            // give red 255, green 128 and blue 0 with full alpha. Extra components
                            // are ignored, while fewer than three, or values outside 0 to 255,
                            // throw.
                            string[] lastIndex = color.Split(color.Contains(";") ? ';' : ',');
                            TextParams.color = Color.FromArgb(Int32.Parse(lastIndex[0]), Int32.Parse(lastIndex[1]), Int32.Parse(lastIndex[2]));
                            break;

                        #endregion //TEXT_PARAMS

                        #region WATERMARK_PARAMS

                        case "-rot":
                            // Numeric watermark values are parsed with the invariant culture, so
                            // the decimal separator is always a dot, as in 45.5, whatever the
                            // machine's locale.
                            WatermarkParams.rotation = float.Parse(args[++nIndex], CultureInfo.InvariantCulture);
                            break;
                        case "-hdist":
                            WatermarkParams.horizValue = float.Parse(args[++nIndex], CultureInfo.InvariantCulture);
                            break;
                        case "-halign":
                            WatermarkParams.horizAlign = GetPdfHorizAlignEnum(args[++nIndex]);
                            break;
                        case "-vdist":
                            WatermarkParams.vertValue = float.Parse(args[++nIndex], CultureInfo.InvariantCulture);
                            break;
                        case "-valign":
                            WatermarkParams.vertAlign = GetPdfVertAlignEnum(args[++nIndex]);
                            break;

                        case "-startpage":
                            // -startpage, -endpage and -pagesubset all fill the same target range
                            // object inside the watermark settings.
                            WatermarkParams.targetRange.startPage = Int32.Parse(args[++nIndex]);
                            break;
                        case "-endpage":
                            WatermarkParams.targetRange.endPage = Int32.Parse(args[++nIndex]);
                            break;
                        case "-pagesubset":
                            WatermarkParams.targetRange.pageSpec = GetPdfPageSpecEnum(args[++nIndex]);
                            break;
                        case "-scale":
                            WatermarkParams.scale = float.Parse(args[++nIndex], CultureInfo.InvariantCulture);
                            break;
                        case "-opacity":
                            WatermarkParams.opacity = float.Parse(args[++nIndex], CultureInfo.InvariantCulture);
                            break;
                        case "-percentagevals":
                            WatermarkParams.percentageVals = bool.Parse(args[++nIndex]);
                            break;
                        case "-showonscreen":
                            WatermarkParams.showOnScreen = bool.Parse(args[++nIndex]);
                            break;
                        case "-showonprint":
                            WatermarkParams.showOnPrint = bool.Parse(args[++nIndex]);
                            break;
                        case "-fixedprint":
                            WatermarkParams.fixedPrint = bool.Parse(args[++nIndex]);
                            break;
                        case "-zordertop":
                            WatermarkParams.zOrderTop = bool.Parse(args[++nIndex]);
                            break;

                            #endregion //WATERMARK_PARAMS
                        case "-outfolder":
                            saveAttachmentsFolderPath = args[++nIndex];
                            break;
                        case "-delete":
                            // With -delete true, DisAssemblePdf sends DELETE instead of GET, and
                            // no output folder is required.
                            deleteAttachments = bool.Parse(args[++nIndex]);
                            break;
                        case "-outcsv":
                        case "-output":
                            csvLocation = args[++nIndex];
                            break;
                        case "-miscoutputs":
                            miscOutputs = args[++nIndex];
                            break;
                        // Each occurrence appends one parsed setting, so several -recipeupdate
                        // options accumulate in command-line order.
                        case "-recipeupdate":
                            recipeUpdateParametersArePresent = true;
                            if (recipeUpdateFileParameterIsPresent)
                            {
                                throw new Exception("Cannot specify both recipeupdate and recipeupdatefile parameters.");
                            }
                            RecipeUpdates.Add(RecipeUpdateSettingParser.ParseRecipeUpdateSetting(args[++nIndex]));
                            break;
                        case "-recipeupdatefile":
                            recipeUpdateFileParameterIsPresent = true;
                            if (recipeUpdateParametersArePresent)
                            {
                                throw new Exception("Cannot specify both recipeupdate and recipeupdatefile parameters.");
                            }
                            string recipeUpdatefilePath = "";
                            string contents;
                            try
                            {
                                // Reading the path inside the try also turns a missing path
                                // argument into the same descriptive exception, with an empty file
                                // name in the message.
                                recipeUpdatefilePath = args[++nIndex];
                                contents = File.ReadAllText(recipeUpdatefilePath);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Unable to read recipeupdatefile '" + recipeUpdatefilePath + "'! " + ex.Message);
                            }
                            // Only the third element of the parser's result tuple, the list of
                            // settings, is used here.
                            RecipeUpdates.AddRange(RecipeUpdateSettingParser.ParseRecipeUpdateJson(contents).Item3);
                            break;
                        case "-property":
                            PropertyUpdates.Add(RecipeUpdateSettingParser.ParsePropertyUpdateSetting(args[++nIndex]));
                            break;
                        case "-document":
                            document = args[++nIndex];
                            break;
                        case "-waituntildone":
                            isWaitUntilDoneMode = true;
                            // Enables polling and sets its limit in whole minutes; a non-integer
                            // value ends parsing with ExceptionThrown.
                            maxRunTimeInMinutes = Int32.Parse(args[++nIndex]);
                            break;
                        case "-quiet":
                            isQuietMode = true;
                            break;
                        case "-servername":
                            serverName = args[++nIndex];
                            try
                            {
                                // When the value parses as an absolute URI, its authority (the
                                // host plus any non-default port) becomes the server name and its
                                // scheme becomes the protocol. Example: a URI with scheme https,
                                // host h and port 8443 gives serverName h:8443 and protocol https.
                                // A value that is not a URI stays as typed, and the config file's
                                // Protocol setting can still replace the scheme.
                                var uri = new Uri(serverName);
                                serverName = uri.Authority;
                                protocol = uri.Scheme;
                            }
                            catch { }
                            break;
                        case "-contentid":
                            contentId = args[++nIndex];
                            break;
                        case "-componentid":
                            componentId = args[++nIndex];
                            break;
                        // Any unknown argument aborts parsing with IncorrectArgs. This includes a
                        // stray value after an option that takes none, such as true after -quiet.
                        default:
                            Console.WriteLine("Unrecognized argument:  " + argLower);
                            return ReturnCodes.IncorrectArgs;
                    }
                }

                if (invokeReason == InvokeReason.None)
                {
                    return ReturnCodes.IncorrectArgs;
                }

                // Every other action needs a run id. The actions that go through
                // ParseOptionalRunIdArg always have one, so in practice this rejects Kill, Status,
                // GetRun or Log when the parsed id equals Guid.Empty.
                if (runId == Guid.Empty &&
                    invokeReason != InvokeReason.GetRecipeInfo &&
                    invokeReason != InvokeReason.GetRecipeInfoJson &&
                    invokeReason != InvokeReason.DeployRecipe &&
                    invokeReason != InvokeReason.FetchRecipe &&
                    invokeReason != InvokeReason.ListRecipes &&
                    invokeReason != InvokeReason.DeleteRecipe &&
                    invokeReason != InvokeReason.GetRunsByMetaData)
                {
                    return ReturnCodes.InvalidRunId;
                }

                // Checks shared by the PDF and run-starting actions. A CAD or PDF path is
                // required, except for RunRecipe and the document property commands, and a
                // priority, when given, must be high, normal or low.
                if (invokeReason == InvokeReason.RemoveWatermark || invokeReason == InvokeReason.WaterMarkPdf ||
                    invokeReason == InvokeReason.GetPdfComments || invokeReason == InvokeReason.GetPdfFields ||
                    invokeReason == InvokeReason.DisAssemblePdf || invokeReason == InvokeReason.AssemblePdf ||
                    invokeReason == InvokeReason.GeneratePdf || invokeReason == InvokeReason.RunRecipe ||
                    invokeReason == InvokeReason.GetDocumentProperties || invokeReason == InvokeReason.SetDocumentProperties)
                {
                    if (String.IsNullOrEmpty(cadFilePath) &&
                        invokeReason != InvokeReason.RunRecipe &&
                        invokeReason != InvokeReason.GetDocumentProperties &&
                        invokeReason != InvokeReason.SetDocumentProperties)
                    {
                        return ReturnCodes.InvalidCadLocation;
                    }

                    if (!string.IsNullOrEmpty(runPriority) && runPriority != "high" && runPriority != "normal" && runPriority != "low")
                    {
                        return ReturnCodes.InvalidRunPriority;
                    }
                }

                // Rejects an empty metadata value for the metadata search, since that value is the
                // only query key.
                if (invokeReason == InvokeReason.GetRunsByMetaData &&
                    string.IsNullOrEmpty(runMetaData))
                {
                    return ReturnCodes.InvalidRunMetaData;
                }

                // GeneratePdf identifies its recipe by GUID, unlike RunRecipe and the recipe
                // commands, which use the name.
                if (invokeReason == InvokeReason.GeneratePdf && recipeId == Guid.Empty)
                {
                    return ReturnCodes.InvalidRecipeId;
                }

                if (invokeReason == InvokeReason.RunRecipe
                    || invokeReason == InvokeReason.GetRecipeInfo
                    || invokeReason == InvokeReason.GetRecipeInfoJson
                    || invokeReason == InvokeReason.FetchRecipe
                    || invokeReason == InvokeReason.DeleteRecipe
                    || invokeReason == InvokeReason.DeployRecipe)
                {
                    if (recipeName == "")
                    {
                        return ReturnCodes.InvalidRecipeName;
                    }
                }

                // Watermarking needs -txt; all other text and placement options may stay at their
                // defaults.
                if (invokeReason == InvokeReason.WaterMarkPdf && String.IsNullOrEmpty(TextParams.srcText))
                {
                    return ReturnCodes.NoWaterMarkTextSpecified;
                }

                if (invokeReason == InvokeReason.DisAssemblePdf)
                {
                    if (!deleteAttachments && String.IsNullOrEmpty(saveAttachmentsFolderPath))
                    {
                        return ReturnCodes.IncorrectArgs;
                    }
                }

                if (invokeReason == InvokeReason.AssemblePdf)
                {
                    if (String.IsNullOrEmpty(fileAttachments))
                    {
                        return ReturnCodes.IncorrectArgs;
                    }
                }

                // A log path must name a file inside an existing directory, and this is checked
                // before any request is sent. Example: logs/ has no file name, and missing/out.log
                // fails when the missing folder does not exist; both give InvalidLogFile.
                if (!string.IsNullOrEmpty(logFilePath))
                {
                    if (string.IsNullOrEmpty(Path.GetFileName(logFilePath)) || !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(logFilePath))))
                    {
                        return ReturnCodes.InvalidLogFile;
                    }
                }
            }
            catch (Exception exc)
            {
                // Written directly rather than through AddToErrorLog, because wait mode may not be
                // set yet and the message must reach the console either way.
                Console.WriteLine("An exception occurred when parsing arguments : " + exc.Message);
                errorBuilder.AppendLine("An exception occurred when parsing arguments : " + exc.Message);
                return ReturnCodes.ExceptionThrown;
            }
            return ReturnCodes.Success;
        }

        /// <summary>
        /// Looks at the argument after an action option. If it parses as a GUID it becomes runId
        /// and is consumed; otherwise a new GUID is generated and the argument is left for the main
        /// loop. Example: -runrecipe -recipename R generates a run id, while -runrecipe followed by
        /// a GUID reuses that GUID. Returns the index the main loop continues from.
        /// </summary>
        private static int ParseOptionalRunIdArg(string[] args, int argsCount)
        {
            // Read runId if provided, else create a new one.
            bool parsedRunId = false;
            try
            {
                runId = new Guid(args[argsCount + 1]);
                parsedRunId = true;
            }
            catch (FormatException) { }
            catch (OverflowException) { }

            if (!parsedRunId)
            {
                runId = Guid.NewGuid();
                createdRunId = true;
            }
            else
            {
                // Advancing the index makes the main loop skip the GUID on its next increment.
                argsCount++;
            }

            return argsCount;
        }

        /// <summary>
        /// Appends a non-empty message to the shared buffer and, in wait mode, also writes it to
        /// standard output. Null or empty messages are dropped.
        /// </summary>
        private static void AddToErrorLog(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                errorBuilder.AppendLine(message);
                if (isWaitUntilDoneMode)
                {
                    Console.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Buffer-only variant used by GetRunStatus, so the repeated status polls in WaitUntilDone
        /// fill the log file but not the console.
        /// </summary>
        private static void AddToErrorLogWithNoConsoleOutput(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                errorBuilder.AppendLine(message);
            }
        }

        /// <summary>
        /// Maps a failure code extracted from a server error message to the matching ReturnCodes
        /// value, using exact, case-sensitive comparison. An unknown code gives ExceptionThrown.
        /// </summary>
        private static ReturnCodes GetReturnCodeFromFailureCode(string failureCode)
        {
            switch (failureCode)
            {
                case "RecipeCannotBeRetrievedFromDatabase":
                    return ReturnCodes.RecipeCannotBeRetreivedFromDatabase;
                case "RecipeIsNotValid":
                    return ReturnCodes.RecipeIsNotValid;
                case "RecipeContainsNoOrMoreThanOneImportAction":
                    return ReturnCodes.RecipeContainsNoOrMoreThanOneImportAction;
                case "RecipeContainsNoOrMoreThanOneExportAction":
                    return ReturnCodes.RecipeContainsNoOrMoreThanOneExportAction;
                case "RecipeImportCommandModificationError":
                    return ReturnCodes.RecipeImportCommandModificationError;
                case "RecipeExportCommandModificationError":
                    return ReturnCodes.RecipeExportCommandModificationError;
                case "RecipeIsMissingTheSpecifiedConnector":
                    return ReturnCodes.RecipeIsMissingTheSpecifiedConnector;
                case "RecipeConnectorModificationError":
                    return ReturnCodes.RecipeConnectorModificationError;
                case "RecipeCannotBeSaved":
                    return ReturnCodes.RecipeCannotBeSaved;
                case "AutomationProcessPathCannotBeObtained":
                    return ReturnCodes.AutomationProcessPathCannotBeObtained;
                case "AutomationProcessPathCannotBeStarted":
                    // The server code and the enum name differ here; matching is done on the
                    // string shown, not on the enum's spelling.
                    return ReturnCodes.AutomationProcessCannotBeStarted;
                case "ProcessDoesNotExist":
                    return ReturnCodes.ProcessDoesNotExist;
                case "FormatOptionNotFound":
                    return ReturnCodes.FormatOptionNotFound;
                default:
                    return ReturnCodes.ExceptionThrown;
            }
        }

        /// <summary>
        /// Writes three lines: the header, the code name and the message, for example Return code:
        /// RecipeIsNotValid on the second line.
        /// </summary>
        private static void AddExceptionToLogs(string header, ReturnCodes returnCode, string exceptionMessage)
        {
            AddToErrorLog(header);
            AddToErrorLog($"Return code: {returnCode}");
            AddToErrorLog("Error Message: " + exceptionMessage);
        }

        /// <summary>
        /// Configures a request handler before its HttpClient is created. It adds Basic credentials
        /// when both login and password are set, and a client certificate when
        /// UseX509ClientCertificate is true; the two are independent and may both apply. A missing
        /// certificate throws, and every caller's catch turns that into ExceptionThrown.
        /// </summary>
        private static void AddAuthenticationIfNeeded(WebRequestHandler requestHandler)
        {
            if (requestHandler == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(userLogin) && !string.IsNullOrEmpty(password))
            {
                var credentials = new NetworkCredential(userLogin, password);
                var uri = new Uri(protocol + "://" + serverName + "/coreservice");
                var filetCedentials = credentials.GetCredential(uri, "Basic");
                requestHandler.Credentials = filetCedentials;
                requestHandler.PreAuthenticate = true;
            }

            if (!useX509Certificate)
            {
                return;
            }

            // The current user's store is searched first, and the machine store only when that
            // search finds no single match.
            var clientCertificate = GetClientCertificate(StoreLocation.CurrentUser) ?? GetClientCertificate(StoreLocation.LocalMachine);
            if (clientCertificate == null)
            {
                throw new ApplicationException("X509 client certificate could not be located.");
            }

            requestHandler.ClientCertificates.Add(clientCertificate);
        }

        /// <summary>
        /// Searches the personal (My) store at the given location for currently valid certificates
        /// whose issuer distinguished name matches x509FilterString. Zero matches and several
        /// matches both return null, so an ambiguous store falls through to the next location or to
        /// the error in AddAuthenticationIfNeeded.
        /// </summary>
        private static X509Certificate2 GetClientCertificate(StoreLocation storeLocation)
        {
            X509Store x509Store = null;
            X509Certificate2Collection x509Collection;
            try
            {
                x509Store = new X509Store(StoreName.My, storeLocation);
                x509Store.Open(OpenFlags.ReadOnly);

                x509Collection = x509Store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName,
                    x509FilterString, true);
            }
            finally
            {
                // Closing in finally releases the store even if the search throws; in that case
                // the exception still propagates to the caller.
                x509Store?.Close();
            }

            if (x509Collection.Count != 1)
            {
                return null;
            }

            return x509Collection[0];
        }

        /// <summary>
        ///  Returns message without status code if it exists. For now the code is in format: <RecipeCannotBeSaved>
        /// and it is part of the message itself, it will be improved in the next version of the accompany.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        private static string GetMessageAndStatusCode(string message, out string code)
        {
            // The pattern needs the whole text to end with Error Code: <code>. Example: Save
            // failed. Error Code: <RecipeCannotBeSaved> gives the message 'Save failed. ' and the
            // code RecipeCannotBeSaved. Because . does not match a newline, text with line breaks
            // does not match; then null is returned and the code is null.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^(?<message>.*)Error Code: <(?<code>.*)>$");
            var match = regex.Match(message);
            code = null;
            if (match.Success)
            {
                code = match.Groups["code"].Value;
                return match.Groups["message"].Value;
            }

            return null;
        }

        /// <summary>
        /// Builds a ServiceInputParameters from the parsed fields and posts it as JSON to
        /// coreservice/api/pdf, blocking until the response arrives. Unlike DoHttpPost, an error
        /// response without a recognisable error code returns ExceptionThrown rather than Error.
        /// </summary>
        private static ReturnCodes GeneratePdf()
        {
            HttpClient client = null;
            try
            {
                var serviceInput = new ServiceInputParameters();
                serviceInput.CadFileLocation = cadFilePath;
                serviceInput.PdfTemplateLocation = templatePath;
                serviceInput.RecipeId = recipeId;
                serviceInput.PdfFileLocation = outPdfPath;

                // Lists are split on semicolons with empty entries dropped. Example: a.pdf;;b.pdf;
                // becomes a.pdf and b.pdf. Only the whole string is trimmed, so spaces around
                // individual entries are kept, and an unset option sends an empty list rather than
                // null.
                serviceInput.Attachments = !string.IsNullOrEmpty(fileAttachments)
                    ? new List<string>(
                        fileAttachments.Trim().Split(new []{ ';' }, StringSplitOptions.RemoveEmptyEntries))
                    : new List<string>();

                serviceInput.PdfFilesToEmbed = !string.IsNullOrEmpty(pdfFilesToEmbed)
                    ? new List<string>(
                        pdfFilesToEmbed.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    : new List<string>();

                serviceInput.RunId = runId;
                serviceInput.RunMetaData = runMetaData;
                serviceInput.RunPriority = runPriority;

                serviceInput.DataConnectorFiles = !string.IsNullOrEmpty(dataConnectorFiles)
                    ? new List<string>(
                        dataConnectorFiles.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    : new List<string>();

                // Format options arrive as entries separated by $, each holding a key and a value
                // separated by spaces. Example: Units mm$Scale 2 gives Units=mm and Scale=2. Only
                // the first two words are used, and an entry with a single word throws, ending in
                // ExceptionThrown.
                if (!string.IsNullOrEmpty(formatOptions))
                {
                    List<FormatOption> serviceFormatOptions = new List<FormatOption>();
                    foreach (string formatOption in formatOptions.Trim().Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] pieces = formatOption.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        var option = new FormatOption() { OptionKey = pieces[0].Trim(), OptionValue = pieces[1].Trim() };
                        serviceFormatOptions.Add(option);
                    }
                    serviceInput.FormatOptions = serviceFormatOptions;
                }

                if (!string.IsNullOrEmpty(miscOutputs))
                {
                    List<MiscOutputFileInfo> miscOutputFileInfos = new List<MiscOutputFileInfo>();
                    foreach (string fileInfo in miscOutputs.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Each misc output is written as path|options, with options separated by ?
                        // and each key separated from its value by a colon. Example:
                        // out.step|Units:mm?Ver:2 gives file out.step with Units=mm and Ver=2. An
                        // entry without | has no file-specific options.
                        string[] fileInfoParts = fileInfo.Trim().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        var mofi = new MiscOutputFileInfo() { FilePath = fileInfoParts[0] };
                        if (fileInfoParts.Length > 1)
                        {
                            List<FormatOption> fileSpecificFormatOptions = new List<FormatOption>();
                            foreach (string formatOption in fileInfoParts[1].Trim().Split(new[] { '?' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                string[] pieces = formatOption.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                                var option = new FormatOption() { OptionKey = pieces[0].Trim(), OptionValue = pieces[1].Trim() };
                                fileSpecificFormatOptions.Add(option);
                            }

                            mofi.FormatOptions = fileSpecificFormatOptions;
                        }
                        miscOutputFileInfos.Add(mofi);
                    }
                    serviceInput.MiscOutputFileInfos = miscOutputFileInfos;
                }

                // Each request gets a new handler and client, with credentials set on the handler
                // before the client is built. Disposing the client in finally also disposes this
                // handler.
                WebRequestHandler requestHandler = new WebRequestHandler();
                AddAuthenticationIfNeeded(requestHandler);
                client = new HttpClient(requestHandler) { BaseAddress = new System.Uri(protocol + "://" + serverName) };
                
                var responseTask = client.PostAsJsonAsync<ServiceInputParameters>("coreservice/api/pdf", serviceInput);
                try
                {
                    // Wait blocks this single-threaded tool until the request completes. Transport
                    // failures surface as an AggregateException, whose inner exceptions are all
                    // logged and marked handled.
                    responseTask.Wait();
                }
                catch (AggregateException ex)
                {
                    ex.Handle((x) =>
                    {
                        AddToErrorLog("An error occurred when calling GeneratePDF web service : " + x.Message);
                        if (x.InnerException != null)
                        {
                            AddToErrorLog(x.InnerException.Message);
                        }

                        return true;
                    });
                    return ReturnCodes.ExceptionThrown;
                }

                var response = responseTask.Result;
                // For a non-success status the body is searched for a server error code, and a
                // recognised code becomes the exit code. Example: a body ending Error Code:
                // <RecipeIsNotValid> returns RecipeIsNotValid.
                if (!response.IsSuccessStatusCode)
                {
                    var failureMessage = response.Content.ReadAsStringAsync().Result;
                    var message = GetMessageAndStatusCode(failureMessage, out string statusCode);
                    if (message != null && statusCode != null)
                    {
                        var returnCode = GetReturnCodeFromFailureCode(statusCode);
                        AddExceptionToLogs(
                            $"An error occurred when calling GeneratePDF web service with run id {runId} on server {serverName}:",
                            returnCode, message);
                        return returnCode;
                    }

                    AddExceptionToLogs(
                        $"An error occurred when calling GeneratePDF web service with run id {runId} on server {serverName}:",
                        ReturnCodes.ExceptionThrown, failureMessage);
                    return ReturnCodes.ExceptionThrown;

                }
            }
            catch (Exception ex)
            {
                AddExceptionToLogs($"An error occurred when calling GeneratePDF web service with run id {runId} on server {serverName}:",
                    ReturnCodes.ExceptionThrown, ex.Message);
                return ReturnCodes.ExceptionThrown;
            }
            finally
            {
                client?.Dispose();
            }

            // The success line only goes through AddToErrorLog, so it shows on the console only in
            // wait mode and otherwise only in a log file.
            if (!isQuietMode)
            {
                AddToErrorLog($"GeneratePDF web service invoked successfully with run id {runId} on server {serverName}.");
            }

            return ReturnCodes.Success;
        }

        /// <summary>
        /// Posts the recipe name, the run identifiers and any recipe updates to
        /// coreservice/api/Recipes through DoHttpPost. The recipe is given by name here, not by
        /// GUID.
        /// </summary>
        private static ReturnCodes RunRecipe()
        {
            var inputParams = new RunRecipeServiceInputParameters()
            {
                RecipeName = recipeName,
                RunId = runId,
                RunMetaData = runMetaData,
                RunPriority = runPriority,
                ContentId = contentId,
                ComponentId = componentId
            };

            // The list is attached only when it is non-empty; otherwise the property keeps its
            // default from the parameters type.
            if (RecipeUpdates.Count > 0)
            {
                inputParams.RecipeUpdates = RecipeUpdates;
            }

            return DoHttpPost(inputParams, "Recipes");
        }

        /// <summary>
        /// Posts the document name and the collected -property updates to
        /// coreservice/api/DocumentProperties under the current run id. The document name is not
        /// checked here.
        /// </summary>
        private static ReturnCodes SetDocumentProperties()
        {
            var inputParams = new AddOrUpdateDocumentPropertiesServiceInputParameters()
            {
                RunId = runId,
                RunMetaData = runMetaData,
                RunPriority = runPriority,
                DocumentFilename = document
            };

            if (PropertyUpdates.Count > 0)
            {
                inputParams.Properties = PropertyUpdates;
            }

            return DoHttpPost(inputParams, "DocumentProperties");
        }

        /// <summary>
        /// Reads document properties through a GET whose query carries the run fields, the document
        /// and the output file name. The response body is passed to AddToErrorLog, so it lands in
        /// the log exactly as returned.
        /// </summary>
        private static ReturnCodes GetDocumentProperties()
        {
            if (string.IsNullOrEmpty(document))
            {
                AddToErrorLog("Document file name must be specified.");
                return ReturnCodes.IncorrectArgs;
            }

            return DoHttpGet($"coreservice/api/DocumentProperties?runId={runId}&runMetaData={runMetaData}&runPriority={runPriority}&documentFilename={document}&outputFilename={csvLocation}",
                serviceName: "DocumentProperties", AddToErrorLog);
        }

        /// <summary>
        /// Shared POST path for RunRecipe and SetDocumentProperties: it serializes the parameters
        /// as JSON to coreservice/api/{serviceName} and waits synchronously. Transport failures and
        /// thrown exceptions give ExceptionThrown. An error response gives the code named in its
        /// body, or Error when no code is found.
        /// </summary>
        private static ReturnCodes DoHttpPost<TServiceParameters>(TServiceParameters serviceParameters, string serviceName)
        {
            HttpClient client = null;
            try
            {
                WebRequestHandler requestHandler = new WebRequestHandler();
                AddAuthenticationIfNeeded(requestHandler);
                client = new HttpClient(requestHandler) { BaseAddress = new Uri(protocol + "://" + serverName) };
                var responseTask = client.PostAsJsonAsync($"coreservice/api/{serviceName}", serviceParameters);

                try
                {
                    responseTask.Wait();
                }
                catch (AggregateException ex)
                {
                    ex.Handle(x =>
                    {
                        AddToErrorLog("An error occurred when calling " + serviceName + " web service : " + x.Message);
                        if (x.InnerException != null)
                        {
                            AddToErrorLog(x.InnerException.Message);
                        }

                        return true;
                    });
                    return ReturnCodes.ExceptionThrown;
                }

                var response = responseTask.Result;

                if (!response.IsSuccessStatusCode)
                {
                    var failureMessage = response.Content.ReadAsStringAsync().Result;
                    var message = GetMessageAndStatusCode(failureMessage, out string statusCode);
                    if (message != null && statusCode != null)
                    {
                        var returnCode = GetReturnCodeFromFailureCode(statusCode);
                        AddExceptionToLogs(
                            $"An error occurred when calling {serviceName} web service with run id {runId} on server {serverName}:",
                            returnCode, message);
                        return returnCode;
                    }

                    // Here the fallback is Error, whereas GeneratePdf falls back to
                    // ExceptionThrown in the same situation.
                    var defaultIfCodeNotFound = ReturnCodes.Error;
                    AddExceptionToLogs(
                        $"An error occurred when calling {serviceName} web service with run id {runId} on server {serverName}:",
                        defaultIfCodeNotFound, failureMessage);
                    return defaultIfCodeNotFound;

                }
            }
            catch (Exception ex)
            {
                AddExceptionToLogs($"An error occurred when calling {serviceName} web service with run id {runId} on server {serverName}:", 
                    ReturnCodes.ExceptionThrown, ex.Message);
                return ReturnCodes.ExceptionThrown;
            }
            finally
            {
                client?.Dispose();
            }

            if (!isQuietMode)
            {
                AddToErrorLog($"{serviceName} web service invoked successfully with run id {runId} on server {serverName}.");
            }

            return ReturnCodes.Success;
        }

        /// <summary>
        /// Lists the overridable settings of a recipe, one log line per array entry that has a
        /// SequenceNumber. The sequence number is printed only when it is not 1; example: an entry
        /// with sequence 2 prints sequenceNumber='2' between formatId and optionKey. A missing
        /// ActionId, ActionType, FormatId, SettingName or SettingValue throws inside DoHttpGet and
        /// yields ExceptionThrown.
        /// </summary>
        private static ReturnCodes GetRecipeInfo()
        {
            Action<string> ParseAction = (string httpGetContent) =>
            {
                AddToErrorLog("Recipe '" + recipeName + "' contains the following settings that can be overridden:");
                using (JsonDocument doc = JsonDocument.Parse(httpGetContent))
                {
                    JsonElement root = doc.RootElement;

                    foreach (var arrayElement in root.EnumerateArray())
                    {
                        if(arrayElement.TryGetProperty("SequenceNumber", out JsonElement thisScope))
                        {
                            int seqNum = thisScope.GetInt32();
                            AddToErrorLog(String.Format("   actionId='{0}' actionType='{1}' formatId='{2}' {3}optionKey='{4}' optionValue='{5}'",
                                arrayElement.GetProperty("ActionId").GetInt32(),
                                arrayElement.GetProperty("ActionType").GetString(),
                                arrayElement.GetProperty("FormatId").GetString(),
                                seqNum == 1 ? "" : "sequenceNumber='" + seqNum + "' ",
                                arrayElement.GetProperty("SettingName").GetString(),
                                arrayElement.GetProperty("SettingValue").GetString()));
                        }
                    }
                }
            };
            isWaitUntilDoneMode = true;  // By making it wait until done, will causes processBegin/processEnd to disappear
            return DoHttpGet($"coreservice/api/recipes?recipeName={recipeName}", serviceName: "Recipes", ParseAction);
        }

        /// <summary>
        /// Prints the same recipe settings as a JSON array of objects with actionType, an optional
        /// formatId, an optional sequenceNumber, optionKey and replacementOptionValue. Entries
        /// without a SettingName, with a null one, or named Item or File Item are left out.
        /// </summary>
        private static ReturnCodes GetRecipeInfoJson()
        {
            Action<string> ParseAction = (string httpGetContent) =>
            {
                // The array is built as text around individually serialized objects, so each
                // object sits on its own line, indented two spaces, with a comma before every
                // object after the first. With no kept entries, the output is an opening and a
                // closing bracket separated by an empty line.
                string jsonText = "[" + Environment.NewLine;
                using (JsonDocument doc = JsonDocument.Parse(httpGetContent))
                {
                    JsonElement root = doc.RootElement;
                    int i = 0;
                    foreach (var arrayElement in root.EnumerateArray())
                    {
                        if(arrayElement.TryGetProperty("SettingName", out JsonElement thisScope))
                        {
                            string settingName = thisScope.GetString();
                            if( (settingName != null) && (settingName != "File Item") && (settingName != "Item"))
                            {
                                var ms = new MemoryStream();
                                var writer = new Utf8JsonWriter(ms);
                                writer.WriteStartObject();

                                writer.WriteString("actionType", arrayElement.GetProperty("ActionType").GetString());

                                // formatId is written only when it is present and non-empty, and
                                // sequenceNumber only when it differs from 1.
                                if(arrayElement.TryGetProperty("FormatId", out JsonElement formatElement))
                                {
                                    string fmt = formatElement.GetString();
                                    if(string.IsNullOrEmpty(fmt) == false)
                                        writer.WriteString("formatId", fmt);
                                }

                                var seqNum = arrayElement.GetProperty("SequenceNumber").GetInt32();
                                if( seqNum != 1 )
                                    writer.WriteNumber("sequenceNumber", seqNum);

                                writer.WriteString("optionKey", settingName);
                                writer.WriteString("replacementOptionValue", arrayElement.GetProperty("SettingValue").GetString());
                                writer.WriteEndObject();
                                writer.Flush();

                                if (i++ > 0)
                                    jsonText += "," + Environment.NewLine;
                                jsonText += "  " + Encoding.UTF8.GetString(ms.ToArray());
                            }
                        }
                    }
                }
                jsonText += Environment.NewLine + "]";
                AddToErrorLog(jsonText);
            };
            isWaitUntilDoneMode = true;  // By making it wait until done, will causes processBegin/processEnd to disappear
            return DoHttpGet($"coreservice/api/recipes?recipeName={recipeName}", serviceName: "Recipes", ParseAction);
        }


        /// <summary>
        /// Gets all deployed recipes and logs the Name of each array entry in double quotes;
        /// entries without a Name are skipped.
        /// </summary>
        private static ReturnCodes ListRecipes()
        {
            Action<string> ParseAction = (string httpGetContent) =>
            {
                AddToErrorLog("The following recipes have been deployed to server '" + serverName + "':");
                using (JsonDocument doc = JsonDocument.Parse(httpGetContent))
                {
                    JsonElement root = doc.RootElement;

                    foreach (var arrayElement in root.EnumerateArray())
                    {
                        if (arrayElement.TryGetProperty("Name", out JsonElement thisScope))
                        {
                            AddToErrorLog("   \"" + thisScope.GetString() + "\"");
                        }
                    }
                }
            };
            isWaitUntilDoneMode = true;  // By making it wait until done, will causes processBegin/processEnd to disappear
            return DoHttpGet($"coreservice/api/recipes", serviceName: "Recipes", ParseAction);
        }

        /// <summary>
        /// Sends DELETE to coreservice/api/recipes/{name}. runId is normally still empty for recipe
        /// commands, so DoHttpDelete logs no success line, and only the exit code reports success.
        /// </summary>
        private static ReturnCodes DeleteRecipe()
        {
            isWaitUntilDoneMode = true;  // By making it wait until done, will causes processBegin/processEnd to disappear

            if ( String.IsNullOrEmpty(recipeName))
            {
                AddToErrorLog("Recipe name must be specified.");
                return ReturnCodes.InvalidRecipeName;
            }

            return DoHttpDelete($"coreservice/api/recipes/{recipeName}", serviceName: "Recipes");
        }

        /// <summary>
        /// Uploads a recipe from a CAX file by PUT to coreservice/api/recipes/{name}, with the file
        /// text wrapped in a JSON object's StringData property. A missing -caxfile also returns
        /// InvalidRecipeName, and an unreadable file returns Error before any request is made.
        /// </summary>
        private static ReturnCodes DeployRecipe()
        {
            isWaitUntilDoneMode = true;  // By making it wait until done, will causes processBegin/processEnd to disappear

            if ( String.IsNullOrEmpty(recipeName))
            {
                AddToErrorLog("Recipe name must be specified.");
                return ReturnCodes.InvalidRecipeName;
            }
            if (String.IsNullOrEmpty(caxFile))
            {
                AddToErrorLog("Recipe CAX filename must be specified.");
                return ReturnCodes.InvalidRecipeName;
            }

            string xmlcontents;
            try
            {
                xmlcontents = System.IO.File.ReadAllText(caxFile);
            }
            catch( Exception ex)
            {
                AddToErrorLog("Unable to read cax file '" + caxFile + "':  " + ex.Message);
                return ReturnCodes.Error;
            } 
           
            // The CaxFileFormat element name is replaced by CoreXmlFragment as plain text, so
            // every occurrence anywhere in the file is renamed. FetchRecipe applies the reverse
            // replacement.
            xmlcontents = xmlcontents.Replace("<CaxFileFormat", "<CoreXmlFragment");
            xmlcontents = xmlcontents.Replace("</CaxFileFormat>", "</CoreXmlFragment>");

            var bodyContent = new { StringData=xmlcontents };

            return DoHttpPut($"coreservice/api/recipes/{recipeName}", serviceName: "Recipes", 
	      bodyContent);
        }
       
        /// <summary>
        /// Downloads a recipe, renames CoreXmlFragment back to CaxFileFormat, and writes the
        /// Contents to the -caxfile path. The write happens inside the GET callback, so a write
        /// failure is carried out through writeResult. A failed GET's code takes priority;
        /// otherwise the write result is returned.
        /// </summary>
        private static ReturnCodes FetchRecipe()
        {
            isWaitUntilDoneMode = true;  // By making it wait until done, will causes processBegin/processEnd to disappear

            if ( String.IsNullOrEmpty(recipeName))
            {
                AddToErrorLog("Recipe name must be specified.");
                return ReturnCodes.InvalidRecipeName;
            }
            if (String.IsNullOrEmpty(caxFile))
            {
                AddToErrorLog("Recipe CAX filename must be specified.");
                return ReturnCodes.InvalidRecipeName;
            }

            ReturnCodes writeResult = ReturnCodes.Success;
            ReturnCodes returnVal = DoHttpGet($"coreservice/api/recipes/{recipeName}", serviceName: "Recipes", (string httpGetContent) =>
            {
                JsonElement root = JsonDocument.Parse(httpGetContent).RootElement;
                string contents = null;
                if( root.TryGetProperty("Contents", out JsonElement thisScope))
                {
                    contents = thisScope.GetString();

                    if (!String.IsNullOrEmpty(contents))
                    {
                        contents = contents.Replace("<CoreXmlFragment", "<CaxFileFormat");
                        contents = contents.Replace("</CoreXmlFragment>", "</CaxFileFormat>");
                    }
                }

                try
                {
                    // Encoding.Unicode writes UTF-16 little-endian text with a byte order mark.
                    System.IO.File.WriteAllText(caxFile, contents, System.Text.Encoding.Unicode);
                }
                catch( Exception ex)
                {
                    AddToErrorLog("Unable to write cax file '" + caxFile + "':  " + ex.Message);
                    writeResult = ReturnCodes.Error;
                }
            });
            return returnVal == ReturnCodes.Success ? writeResult : returnVal;
        }

		/// <summary>
		/// Shared GET helper: requests JSON from the given relative URI, and on a success status
		/// hands the body to parseAction and returns Success. Any exception thrown by parseAction
		/// is caught below and becomes ExceptionThrown. An error status logs the body and also
		/// returns ExceptionThrown, without looking for a server error code.
		/// </summary>
		private static ReturnCodes DoHttpGet(string uri, string serviceName, Action<string> parseAction)
        {
            HttpClient client = null;
            try
            {
                WebRequestHandler requestHandler = new WebRequestHandler();
                AddAuthenticationIfNeeded(requestHandler);
                client = new HttpClient(requestHandler) { BaseAddress = new Uri(protocol + "://" + serverName) };
                // Clearing first leaves application/json as the only media type the request
                // accepts.
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var responseTask = client.GetAsync(uri);
                try
                {
                    responseTask.Wait();
                }
                catch (AggregateException ex)
                {
                    AddToErrorLog("An error occurred when calling " + serviceName + " web service on server " + serverName + ":");
                    ex.Handle(x =>
                    {
                        AddToErrorLog(x.Message);
                        if (x.InnerException != null)
                        {
                            AddToErrorLog(x.InnerException.Message);
                        }

                        return true;
                    });
                    return ReturnCodes.ExceptionThrown;
                }

                var response = responseTask.Result;

                if( response.IsSuccessStatusCode )
                { 
                    var httpGetContent = response.Content.ReadAsStringAsync().Result;
                    parseAction.Invoke(httpGetContent);
                    return ReturnCodes.Success;
                }

                var failureMessage = response.Content.ReadAsStringAsync().Result;
                AddExceptionToLogs(
                  $"An error occurred when calling {serviceName} web service on server {serverName}:",
                    ReturnCodes.ExceptionThrown, failureMessage);
                return ReturnCodes.ExceptionThrown;
            } // try
            catch (Exception ex)
            {
                AddExceptionToLogs($"An error occurred when calling {serviceName} web service on server {serverName}:", ReturnCodes.ExceptionThrown, ex.Message);
                return ReturnCodes.ExceptionThrown;
            }
            finally
            {
                client?.Dispose();
            }
        }

        /// <summary>
        /// Shared PUT helper used by DeployRecipe and KillRun. It serializes bodyData as JSON,
        /// returns Success or ExceptionThrown, and logs the success line only when a run id is set.
        /// </summary>
        private static ReturnCodes DoHttpPut<T>(string uri, string serviceName, T bodyData)
        {
            HttpClient client = null;
            try
            {
                WebRequestHandler requestHandler = new WebRequestHandler();
                AddAuthenticationIfNeeded(requestHandler);
                client = new HttpClient(requestHandler) { BaseAddress = new Uri(protocol + "://" + serverName) };

                var responseTask = client.PutAsJsonAsync(uri, bodyData);
                try
                {
                    responseTask.Wait();
                }
                catch (AggregateException ex)
                {
                    AddToErrorLog("An error occurred when calling " + serviceName + " web service on server " + serverName + ":");
                    ex.Handle(x =>
                    {
                        AddToErrorLog(x.Message);
                        if (x.InnerException != null)
                        {
                            AddToErrorLog(x.InnerException.Message);
                        }

                        return true;
                    });
                    return ReturnCodes.ExceptionThrown;
                }

                var response = responseTask.Result;
                if (response.IsSuccessStatusCode)
                { 
                    if (!isQuietMode && runId != Guid.Empty)
                    {
                        AddToErrorLog($"{serviceName} web service invoked successfully with run id {runId} on server {serverName}.");
                    }

                    return ReturnCodes.Success;
                }

                var failureMessage = response.Content.ReadAsStringAsync().Result;
                AddExceptionToLogs(
                  $"An error occurred when calling {serviceName} web service on server {serverName}:",
                    ReturnCodes.ExceptionThrown, failureMessage);
                return ReturnCodes.ExceptionThrown;

            }
            catch (Exception ex)
            {
                AddExceptionToLogs($"An error occurred when calling {serviceName} web service on server {serverName}:", ReturnCodes.ExceptionThrown, ex.Message);
                return ReturnCodes.ExceptionThrown;
            }
            finally
            {
                client?.Dispose();
            }
        }
        /// <summary>
        /// Shared DELETE helper for DeleteRecipe and RemoveWatermark, with the same result and
        /// logging rules as DoHttpPut.
        /// </summary>
        private static ReturnCodes DoHttpDelete(string uri, string serviceName)
        {
            HttpClient client = null;
            try
            {
                WebRequestHandler requestHandler = new WebRequestHandler();
                AddAuthenticationIfNeeded(requestHandler);
                client = new HttpClient(requestHandler) { BaseAddress = new Uri(protocol + "://" + serverName) };

                var responseTask = client.DeleteAsync(uri);
                try
                {
                    responseTask.Wait();
                }
                catch (AggregateException ex)
                {
                    AddToErrorLog("An error occurred when calling " + serviceName + " web service on server " + serverName + ":");
                    ex.Handle(x =>
                    {
                        AddToErrorLog(x.Message);
                        if (x.InnerException != null)
                        {
                            AddToErrorLog(x.InnerException.Message);
                        }

                        return true;
                    });
                    return ReturnCodes.ExceptionThrown;
                }
                var response = responseTask.Result;
                if( response.IsSuccessStatusCode)
                {
                    if (!isQuietMode && runId != Guid.Empty)
                    {
                        AddToErrorLog($"{serviceName} web service invoked successfully with run id {runId} on server {serverName}.");
                    }

                   return ReturnCodes.Success;
                }

                var failureMessage = response.Content.ReadAsStringAsync().Result;
                AddExceptionToLogs(
                  $"An error occurred when calling {serviceName} web service on server {serverName} : ",
                    ReturnCodes.ExceptionThrown, failureMessage);
                return ReturnCodes.ExceptionThrown;
  
            }
            catch (Exception ex)
            {
                AddExceptionToLogs($"An error occurred when calling {serviceName} web service on server {serverName} : ", ReturnCodes.ExceptionThrown, ex.Message);
                return ReturnCodes.ExceptionThrown;
            }
            finally
            {
                client?.Dispose();
            }
        }



        /// <summary>
        /// Fetches coreservice/api/runs/{runId} and converts its runStatus text into a run
        /// ReturnCodes value. If the request failed, DoHttpGet's code is returned instead; once a
        /// body has arrived, a missing or unknown runStatus gives Error. Details are logged without
        /// console output because WaitUntilDone calls this repeatedly.
        /// </summary>
        private static ReturnCodes GetRunStatus()
        {
            ReturnCodes returnCode = ReturnCodes.Error;
            bool parsed = false;

            ReturnCodes returnVal = DoHttpGet($"coreservice/api/runs/{runId}", serviceName: "Run", httpGetContent =>
            {
                // Set before parsing so that the caller can tell a received body from a failed
                // request.
                parsed = true;

                JsonElement root = JsonDocument.Parse(httpGetContent).RootElement;
                // These locals hide the static fields of the same names, so reading a run's status
                // never changes the priority or metadata that later requests send.
                string runPriority = "";
                string runMetaData = "";

                    if (root.TryGetProperty("runStatus", out JsonElement thisScope))
                    {
                        returnCode = ConvertRunStatusToReturnCode(thisScope.GetString());

                        if(root.TryGetProperty("runPriority", out JsonElement thisScope2))
                        {
                            runPriority = thisScope2.GetString();
                        }

                        if(root.TryGetProperty("runMetaData", out JsonElement thisScope3))
                        {
                            runMetaData = thisScope3.GetString();
                        }
                    }
                    if (!isQuietMode)
                    {
                        AddToErrorLogWithNoConsoleOutput($"Getting run status for run with run id {runId} on server {serverName} completed successfully.");
                        AddToErrorLogWithNoConsoleOutput($"Run priority: {runPriority}");
                        AddToErrorLogWithNoConsoleOutput($"Run metadata: {runMetaData}");
                        AddToErrorLogWithNoConsoleOutput($"Run status: {returnCode}");
                    }

                });

            if( !parsed)
            {
                return returnVal;
            }
            return returnCode;
        }

        /// <summary>
        /// Maps the server's run status text, compared in lower case, to a ReturnCodes value.
        /// Example: InProgress maps to RunInProgress and FinWarn to RunCompletedWithWarning. Any
        /// other text gives Error, which ends WaitUntilDone's polling.
        /// </summary>
        private static ReturnCodes ConvertRunStatusToReturnCode(string runStatus)
        {
            ReturnCodes runStatRC = ReturnCodes.Error;
            switch (runStatus.ToLower())
            {
                case "queued":
                    runStatRC = ReturnCodes.RunQueued;
                    break;
                case "accepted":
                    runStatRC = ReturnCodes.RunAccepted;
                    break;
                case "inprogress":
                    runStatRC = ReturnCodes.RunInProgress;
                    break;
                case "error":
                    runStatRC = ReturnCodes.RunError;
                    break;
                case "killed":
                    runStatRC = ReturnCodes.RunKilled;
                    break;
                case "completed":
                    runStatRC = ReturnCodes.RunCompleted;
                    break;
                case "finwitherr":
                    runStatRC = ReturnCodes.RunCompletedWithError;
                    break;
                case "finwarn":
                    runStatRC = ReturnCodes.RunCompletedWithWarning;
                    break;
            }
            return runStatRC;
        }

        /// <summary>
        /// Prints the ParseRun report for the run whose id was given with -getrun.
        /// </summary>
        private static ReturnCodes GetRun()
        {
            Action<string> ParseAction = (string httpGetContent) =>
            {
                ParseRun(JsonDocument.Parse(httpGetContent).RootElement);
            };
            return DoHttpGet($"coreservice/api/runs/{runId}", serviceName: "Run", ParseAction);
        }

        /// <summary>
        /// Prints a ParseRun report for every run whose metadata matches, and adds the status
        /// filter to the query only when -runstatus was given.
        /// </summary>
        private static ReturnCodes GetRunsByMetaData()
        {
            if (string.IsNullOrEmpty(runStatus))
                return DoHttpGet($"coreservice/api/runs?runMetaData={runMetaData}", serviceName: "Run",
                    (m) =>
                    {
                        JsonElement root = JsonDocument.Parse(m).RootElement;
                        foreach (var runElement in root.EnumerateArray())
                        {
                            ParseRun(runElement);
                        }
                    });

            return DoHttpGet($"coreservice/api/runs?runMetaData={runMetaData}&runStatus={runStatus}", serviceName: "Run",
                (m) =>
                {
                    JsonElement root = JsonDocument.Parse(m).RootElement;
                    foreach (var runElement in root.EnumerateArray())
                    {
                        ParseRun(runElement);
                    }
                });
        }

        /// <summary>
        /// Logs one report block for a run object. Missing text fields stay blank, a missing status
        /// shows RunError, and missing times stay DateTime.MaxValue. Example: queued 10:00:00,
        /// started 10:00:05 and finished 10:01:05 give a queue wait of 5 seconds and a processing
        /// time of 60 seconds. A run that has not finished shows a huge processing time, because
        /// finish is still MaxValue.
        /// </summary>
        private static void ParseRun(JsonElement jsonElement)
        {
            string runId = "";
            DateTime finish = DateTime.MaxValue, start = DateTime.MaxValue, queued = DateTime.MaxValue;
            string runMetaData = "";
            ReturnCodes runStatusRC = ReturnCodes.RunError;
            string serverName = "";
            string runPriority = "";

            if( jsonElement.TryGetProperty("runId", out JsonElement thisScope))
            {
                runId = thisScope.GetString();
            }
            if( jsonElement.TryGetProperty("runQueuedTime", out thisScope))
            {
                queued = thisScope.GetDateTime();
            }
            if( jsonElement.TryGetProperty("runStart", out thisScope))
            {
                start = thisScope.GetDateTime();
            }
            if( jsonElement.TryGetProperty("runFinish", out thisScope))
            {
                finish = thisScope.GetDateTime();
            }
            if( jsonElement.TryGetProperty("runMetaData", out thisScope))
            {
                runMetaData = thisScope.GetString();
            }
            if( jsonElement.TryGetProperty("runStatus", out thisScope))
            {
                runStatusRC = ConvertRunStatusToReturnCode(thisScope.GetString());
            }
            if( jsonElement.TryGetProperty("serverName", out thisScope))
            {
                serverName = thisScope.GetString();
            }
            if( jsonElement.TryGetProperty("runPriority", out thisScope))
            {
                runPriority = thisScope.GetString();
            }

            AddToErrorLog("                      Run Id:  " + runId);
            AddToErrorLog("                Run MetaData:  " + runMetaData);
            AddToErrorLog($"Queue Waiting Time (seconds):  {(start - queued).TotalSeconds}");
            AddToErrorLog($"   Processing Time (seconds):  {(finish - start).TotalSeconds}");
            AddToErrorLog($"                   Queued at:  {queued}");
            AddToErrorLog($"                  Started at:  {start}");
            AddToErrorLog($"                 Finished at:  {finish}");
            AddToErrorLog($"                  Run Status:  {runStatusRC.ToString()}");
            AddToErrorLog("                Run Priority:  " + runPriority);
            AddToErrorLog("                 Server Name:  " + serverName);
            AddToErrorLog("\n");
        }

        /// <summary>
        /// Asks the server to kill the current run by PUT to coreservice/api/runs/{runId}, sending
        /// the GUID itself as the JSON body. Both -kill and WaitUntilDone's timeout use it.
        /// </summary>
        private static ReturnCodes KillRun()
        {
            return DoHttpPut($"coreservice/api/runs/{runId}", serviceName: "kill run", runId);
        }

        /// <summary>
        /// Fetches the server log for the current run and appends the Message of each entry to the
        /// buffer in order; entries without a Message are skipped.
        /// </summary>
        private static ReturnCodes GetRunLog()
        {
            Action<string> ParseAction = (string httpGetContent) =>
            {
                JsonElement root = JsonDocument.Parse(httpGetContent).RootElement;

                    foreach (var arrayElement in root.EnumerateArray())
                    {
                        if(arrayElement.TryGetProperty("Message", out JsonElement thisScope))
                        {
                            AddToErrorLog(thisScope.GetString());
                        }
                    }
            };
            return DoHttpGet($"coreservice/api/logs/{runId}", serviceName: "Logs", ParseAction);
        }

        /// <summary>
        /// Posts the watermark text and placement settings collected by ParseArgs to
        /// coreservice/api/watermark, with the -cadfile path as the PDF to change. An error
        /// response is logged and returns ExceptionThrown without looking for a server error code.
        /// </summary>
        private static ReturnCodes WaterMarkPdf()
        {
            HttpClient client = null;
            try
            {
                WebRequestHandler requestHandler = new WebRequestHandler();
                AddAuthenticationIfNeeded(requestHandler);
                client = new HttpClient(requestHandler) { BaseAddress = new Uri(protocol + "://" + serverName) };
                PDFWaterMarkParameters serviceInput = new PDFWaterMarkParameters
                {
                    PdfAddWatermarkParams = WatermarkParams,
                    PdfFileLocation = cadFilePath,
                    PdfWatermarkTextParams = TextParams,
                    RunId = runId,
                    RunMetaData = runMetaData,
                    RunPriority = runPriority
                };

                var responseTask = client.PostAsJsonAsync("coreservice/api/watermark", serviceInput);
                try
                {
                    responseTask.Wait();
                }
                catch (AggregateException ex)
                {
                    AddToErrorLog($"An error occurred when calling watermark web service with run id {runId} on server {serverName} :");
                    ex.Handle((x) =>
                    {
                        AddToErrorLog(x.Message);
                        if (x.InnerException != null)
                        {
                            AddToErrorLog(x.InnerException.Message);
                        }

                        return true;
                    });
                    return ReturnCodes.ExceptionThrown;
                }

                var response = responseTask.Result;
                if (response.IsSuccessStatusCode)
                {
                    if (!isQuietMode)
                    {
                        AddToErrorLog($"Watermark web service invoked successfully with run id {runId} on server {serverName}.");
                    }
                    return ReturnCodes.Success;
                }

                var failureMessage = response.Content.ReadAsStringAsync().Result;
                AddExceptionToLogs(
                    $"An error occurred when calling watermark web service with run id {runId} on server {serverName} : ",
                    ReturnCodes.ExceptionThrown, failureMessage);
                return ReturnCodes.ExceptionThrown;

            }
            catch (Exception ex)
            {
                AddExceptionToLogs($"An error occurred when calling watermark web service with run id {runId} on server {serverName} : ", ReturnCodes.ExceptionThrown, ex.Message);
                return ReturnCodes.ExceptionThrown;
            }
            finally
            {
                client?.Dispose();
            }
        }

        /// <summary>
        /// Calls coreservice/api/attachments for the PDF at the -cadfile path, with the run fields
        /// and output folder in the query. With -delete true the request is DELETE, otherwise GET;
        /// only the response status is used.
        /// </summary>
        private static ReturnCodes DisAssemblePdf()
        {
            HttpClient client = null;
            try
            {
                WebRequestHandler requestHandler = new WebRequestHandler();
                AddAuthenticationIfNeeded(requestHandler);
                client = new HttpClient(requestHandler) { BaseAddress = new Uri(protocol + "://" + serverName) };

                var url = $"coreservice/api/attachments?pdflocation={cadFilePath}&runmetadata={runMetaData}&runid={runId}&folderlocation={saveAttachmentsFolderPath}&runPriority={runPriority}";

                var responseTask = deleteAttachments ? client.DeleteAsync(url) : client.GetAsync(url);
                try
                {
                    responseTask.Wait();
                }
                catch (AggregateException ex)
                {
                    AddToErrorLog($"An error occurred when calling disassemble PDF web service with run id {runId} on server {serverName} :");
                    ex.Handle((x) =>
                    {
                        AddToErrorLog(x.Message);
                        if (x.InnerException != null)
                        {
                            AddToErrorLog(x.InnerException.Message);
                        }

                        return true;
                    });
                    return ReturnCodes.ExceptionThrown;
                }

                var response = responseTask.Result;
                if (response.IsSuccessStatusCode)
                {
                    if (!isQuietMode)
                    {
                        AddToErrorLog($"Disassemble PDF web service invoked successfully with run id {runId} on server {serverName}.");
                    }
                    return ReturnCodes.Success;
                }

                var failureMessage = response.Content.ReadAsStringAsync().Result;
                AddExceptionToLogs(
                    $"An error occurred when calling disassemble PDF web service with run id {runId} on server {serverName} : ",
                    ReturnCodes.ExceptionThrown, failureMessage);
                return ReturnCodes.ExceptionThrown;
            }
            catch (Exception ex)
            {
                AddExceptionToLogs($"An error occurred when calling disassemble PDF web service with run id {runId} on server {serverName} : ",
                    ReturnCodes.ExceptionThrown, ex.Message);
                return ReturnCodes.ExceptionThrown;
            }
            finally
            {
                client?.Dispose();
            }
        }


        /// <summary>
        /// Posts to coreservice/api/attachments with an empty body, passing the PDF path and the
        /// raw semicolon-separated attachment list in the query string.
        /// </summary>
        private static ReturnCodes AssemblePdf()
        {
            HttpClient client = null;
            try
            {
                WebRequestHandler requestHandler = new WebRequestHandler();
                AddAuthenticationIfNeeded(requestHandler);
                client = new HttpClient(requestHandler) { BaseAddress = new Uri(protocol + "://" + serverName) };

                var url =
                    $"coreservice/api/attachments?pdflocation={cadFilePath}&runmetadata={runMetaData}&runid={runId}&attachments={fileAttachments}&runPriority={runPriority}";
                var responseTask = client.PostAsync(url, null);
                try
                {
                    responseTask.Wait();
                }
                catch (AggregateException ex)
                {
                    AddToErrorLog($"An error occurred when calling assemblePDF web service with run id {runId} on server {serverName} :");
                    ex.Handle((x) =>
                    {
                        AddToErrorLog(x.Message);
                        if (x.InnerException != null)
                        {
                            AddToErrorLog(x.InnerException.Message);
                        }

                        return true;
                    });
                    return ReturnCodes.ExceptionThrown;
                }

                var response = responseTask.Result;
                if (response.IsSuccessStatusCode)
                {
                    if (!isQuietMode)
                    {
                        AddToErrorLog($"Assemble PDF web service invoked successfully with run id {runId} on server {serverName}.");
                    }

                    return ReturnCodes.Success;
                }

                var failureMessage = response.Content.ReadAsStringAsync().Result;
                AddExceptionToLogs(
                    $"An error occurred when calling assemble PDF web service with run id {runId} on server {serverName} : ",
                    ReturnCodes.ExceptionThrown, failureMessage);
                return ReturnCodes.ExceptionThrown;

            }
            catch (Exception ex)
            {
                AddExceptionToLogs($"An error occurred when calling assemble PDF web service with run id {runId} on server {serverName} : ",
                    ReturnCodes.ExceptionThrown, ex.Message);
                return ReturnCodes.ExceptionThrown;
            }
            finally
            {
                client?.Dispose();
            }
        }

        /// <summary>
        /// Removes a watermark through DoHttpDelete; the service name given here appears only in
        /// log messages.
        /// </summary>
        private static ReturnCodes RemoveWatermark()
        {
            return DoHttpDelete($"coreservice/api/watermark?pdflocation={cadFilePath}&runmetadata={runMetaData}&runid={runId}&runPriority={runPriority}", "delete PDF watermark");
        }

        /// <summary>
        /// Requests the comments of the PDF at the -cadfile path, with csvLocation in the query.
        /// The body of a successful response is not read; only the status decides the result.
        /// </summary>
        private static ReturnCodes GetPdfComments()
        {
            HttpClient client = null;
            try
            {
                WebRequestHandler requestHandler = new WebRequestHandler();
                AddAuthenticationIfNeeded(requestHandler);
                client = new HttpClient(requestHandler) { BaseAddress = new Uri(protocol + "://" + serverName) };

                var url = $"coreservice/api/comments?pdflocation={cadFilePath}&runmetadata={runMetaData}&runid={runId}&csvLocation={csvLocation}&runPriority={runPriority}";
                var responseTask = client.GetAsync(url);
                try
                {
                    responseTask.Wait();
                }
                catch (AggregateException ex)
                {
                    AddToErrorLog($"An error occurred when calling get PDF comments web service with run id {runId} on server {serverName} :");
                    ex.Handle((x) =>
                    {
                        AddToErrorLog(x.Message);
                        if (x.InnerException != null)
                        {
                            AddToErrorLog(x.InnerException.Message);
                        }

                        return true;
                    });
                    return ReturnCodes.ExceptionThrown;
                }

                var response = responseTask.Result;
                if (response.IsSuccessStatusCode)
                {
                    if (!isQuietMode)
                    {
                        AddToErrorLog($"Get PDF comments web service invoked successfully with run id {runId} on server {serverName}.");
                    }
                    return ReturnCodes.Success;
                }

                var failureMessage = response.Content.ReadAsStringAsync().Result;
                AddExceptionToLogs(
                    $"An error occurred when calling get PDF comments web service with run id {runId} on server {serverName} : ",
                    ReturnCodes.ExceptionThrown, failureMessage);
                return ReturnCodes.ExceptionThrown;

            }
            catch (Exception ex)
            {
                AddExceptionToLogs($"An error occurred when calling get PDF comments web service with run id {runId} on server {serverName} : ",
                    ReturnCodes.ExceptionThrown, ex.Message);
                return ReturnCodes.ExceptionThrown;
            }
            finally
            {
                client?.Dispose();
            }
        }

        /// <summary>
        /// Same request pattern as GetPdfComments, sent to coreservice/api/fields.
        /// </summary>
        private static ReturnCodes GetPdfFields()
        {
            HttpClient client = null;
            try
            {
                WebRequestHandler requestHandler = new WebRequestHandler();
                AddAuthenticationIfNeeded(requestHandler);
                client = new HttpClient(requestHandler) { BaseAddress = new Uri(protocol + "://" + serverName) };

                var url = $"coreservice/api/fields?pdflocation={cadFilePath}&runmetadata={runMetaData}&runid={runId}&csvLocation={csvLocation}&runPriority={runPriority}";
                var responseTask = client.GetAsync(url);
                try
                {
                    responseTask.Wait();
                }
                catch (AggregateException ex)
                {
                    AddToErrorLog($"An error occurred when calling get PDF fields web service with run id {runId} on server {serverName} :");
                    ex.Handle((x) =>
                    {
                        AddToErrorLog(x.Message);
                        if (x.InnerException != null)
                        {
                            AddToErrorLog(x.InnerException.Message);
                        }

                        return true;
                    });
                    return ReturnCodes.ExceptionThrown;
                }

                var response = responseTask.Result;
                if (response.IsSuccessStatusCode)
                {
                    if (!isQuietMode)
                    {
                        AddToErrorLog($"Get PDF fields web service invoked successfully with run id {runId} on server {serverName}.");
                    }
                    return ReturnCodes.Success;
                }
                else
                {
                    var failureMessage = response.Content.ReadAsStringAsync().Result;
                    AddExceptionToLogs(
                        $"An error occurred when calling get PDF fields web service with run id {runId} on server {serverName} : ",
                        ReturnCodes.ExceptionThrown, failureMessage);
                    return ReturnCodes.ExceptionThrown;
                }
            }
            catch (Exception ex)
            {
                AddExceptionToLogs($"An error occurred when calling get PDF fields web service with run id {runId} on server {serverName} : ",
                    ReturnCodes.ExceptionThrown, ex.Message);
                return ReturnCodes.ExceptionThrown;
            }
            finally
            {
                client?.Dispose();
            }
        }
    }
}
