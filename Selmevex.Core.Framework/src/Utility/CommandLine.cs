/*
 * Parses the application's command line into startup flags, one import target and any number of
 * numbered export targets. Each argument is sorted by shape. A slash argument containing '=' goes
 * to the complex parser, which handles export filenames and import or export options. A plain
 * slash argument sets a boolean flag, and anything else becomes both the file to open and the
 * import filename. Export entries sit in a dictionary keyed by the number inside the switch and
 * are created on first mention, whether by filename or by option, so their order on the command
 * line does not matter. Unrecognized switches are logged and parsing continues.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;

namespace Selmevex.Core.Framework.Utility
{
    public class ApplicationCommandLine : IApplicationCommandLine
    {
        /// <summary>
        /// The single import always exists with id 1; its Filename stays null unless a bare
        /// argument is seen.
        /// </summary>
        private readonly CommandlineImportExport import = new CommandlineImportExport(1);
        /// <summary>
        /// Keyed by the number parsed from "export&lt;id&gt;" or "optionexport&lt;id&gt;", so
        /// repeated switches for one id update the same entry.
        /// </summary>
        private readonly Dictionary<int, CommandlineImportExport> exports = new Dictionary<int, CommandlineImportExport>();

        public ApplicationCommandLine()
        {
            // Skip(1) drops element 0, which GetCommandLineArgs fills with the program path.
            Parse(Environment.GetCommandLineArgs().Skip(1).ToArray());
        }

        /// <summary>
        /// Nothing is skipped here, so the supplied array must hold only the arguments themselves.
        /// </summary>
        public ApplicationCommandLine(string[] overriddenCommandLineArgs)
        {
            Parse(overriddenCommandLineArgs);
        }

        private void Parse(string[] commandLineArgs)
        {

            // Arguments are handled independently; if several bare arguments appear, the last one
            // wins as FileToOpen and import filename.
            for (int argsIndex = 0; argsIndex < commandLineArgs.Length; argsIndex++)
            {
                var thisArg = commandLineArgs[argsIndex];
                // The complex test must run first, because every complex argument also passes
                // IsSwitchParameter.
                if (IsComplexSwitchParameter(thisArg))
                {
                    ParseComplexSwitchParameter(thisArg);
                }
                else if (IsSwitchParameter(thisArg))
                {
                    ParseSwitchParameter(thisArg);
                }
                else
                {
                    SetFileToOpenOrImport(thisArg);
                }

            }

        }

        private void ParseComplexSwitchParameter(string arg)
        {
            var commandLineParameter = GetParameterFromSwitchArg(arg);
            // Example: "/export2=out.pdf" becomes "export2=out.pdf" and goes to ParseExport.
            // "optionexport..." does not start with "export", so the branches never overlap.
            if (commandLineParameter.StartsWith("export", StringComparison.OrdinalIgnoreCase))
            {
                ParseExport(commandLineParameter);
            }
            else if (commandLineParameter.StartsWith("optionexport", StringComparison.OrdinalIgnoreCase))
            {
                ParseImportExportOption(commandLineParameter);
            }
            else if (commandLineParameter.StartsWith("optionimport", StringComparison.OrdinalIgnoreCase))
            {
                ParseImportExportOption(commandLineParameter);
            }
            else
            {
                LogBogusParameter(commandLineParameter);
            }

        }

        private void ParseSwitchParameter(string arg)
        {
            // Lowercasing makes these switches case-insensitive, so "/NoSplash" sets
            // SplashScreenDisabled.
            string commandLineParameter = GetParameterFromSwitchArg(arg).ToLowerInvariant();
            switch (commandLineParameter)
            {
                case "nosaveprojectprompt":
                    SaveProjectPromptDisabled = true;
                    break;
                case "nosplash":
                    SplashScreenDisabled = true;
                    break;
                case "startminimized":
                    StartMinimized = true;
                    break;
                case "autoexit":
                    AutoExit = true;
                    break;
                case "disablerenderererror":
                    DisableRendererError = true;
                    break;

                default:
                    LogBogusParameter(commandLineParameter);
                    break;
            }
        }

        /// <summary>
        /// Reports the problem through the shared logging document and throws nothing, so one bad
        /// switch never stops the rest of the parse.
        /// </summary>
        private static void LogBogusParameter(string parameter)
        {
            LoggingDocument.Instance.Log(LoggingLevel.Error, "error", string.Format(CultureInfo.InvariantCulture,
                "The command line parameter '{0}' was not recognized.", parameter));
        }

        /// <summary>
        /// Removes only the leading '/'; callers reach this only after IsSwitchParameter has
        /// matched.
        /// </summary>
        private static string GetParameterFromSwitchArg(string arg)
        {
            return arg.Substring(1);
        }

        /// <summary>
        /// Expects "export&lt;id&gt;=&lt;filename&gt;"; Substring(6) skips the word "export".
        /// Example: export3="a b.pdf" gives id 3 and filename a b.pdf. A non-numeric id makes
        /// int.Parse throw, and that exception leaves the constructor.
        /// </summary>
        private void ParseExport(string parameter)
        {
            var parameters = parameter.Split('=');
            int id = int.Parse(parameters[0].Substring(6));
            string filename = TrimQuotes(parameters[1]);
            CommandlineImportExport commandLineExport;
            // Reuses an entry an earlier option switch may already have created for this id.
            exports.TryGetValue(id, out commandLineExport);
            if (commandLineExport == null)
            {
                commandLineExport = new CommandlineImportExport(id);
                exports.Add(id, commandLineExport);
            }
            commandLineExport.Filename = filename;
        }

        /// <summary>
        /// Expects "optionexport&lt;id&gt;:&lt;name&gt;=&lt;value&gt;" or the same with
        /// optionimport; 12 is the length of either prefix. Example: "optionexport2:Resolution=300"
        /// gives colonIndex 13, id "2", equalsIndex 24, option "Resolution" and value "300".
        /// </summary>
        private void ParseImportExportOption(string parameter)
        {
            int colonIndex = parameter.IndexOf(':', 12);
            int exportId = int.Parse(parameter.Substring(12, colonIndex - 12));
            int equalsIndex = parameter.IndexOf('=', colonIndex);
            string option = TrimQuotes(parameter.Substring(colonIndex + 1, equalsIndex - colonIndex - 1));
            // Quotes are trimmed first and HTML entities decoded afterwards, so "&amp;" in the
            // value arrives as "&".
            string optionvalue = HttpUtility.HtmlDecode(TrimQuotes(parameter.Substring(equalsIndex + 1)));

            // The id parsed above is not used for imports; every import option lands on the single
            // import object.
            if (parameter.StartsWith("optionimport", StringComparison.OrdinalIgnoreCase))
            {
                import.SetOption(option, optionvalue);
            }
            else
            {
                CommandlineImportExport commandLineExport;
                exports.TryGetValue(exportId, out commandLineExport);
                if (commandLineExport == null)
                {
                    commandLineExport = new CommandlineImportExport(exportId);
                    exports.Add(exportId, commandLineExport);
                }
                commandLineExport.SetOption(option, optionvalue);
            }
        }

        /// <summary>
        /// Strips a pair of surrounding double quotes only when both ends have one; otherwise
        /// returns the text unchanged.
        /// </summary>
        private static string TrimQuotes(string text)
        {
            if (text.StartsWith("\"") && text.EndsWith("\""))
            {
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }

        /// <summary>
        /// A bare argument serves as both the document to open and the import source.
        /// </summary>
        private void SetFileToOpenOrImport(string commandLineArg)
        {
            FileToOpen = commandLineArg;
            import.Filename = commandLineArg;
        }

        private static bool IsSwitchParameter(string arg)
        {
            return arg.StartsWith("/", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsComplexSwitchParameter(string arg)
        {
            return IsSwitchParameter(arg) && arg.Contains("=");
        }

        public string FileToOpen { get; private set; }
        public bool SplashScreenDisabled { get; private set; }
        public bool StartMinimized { get; private set; }

        public bool AutoExit { get; private set; }

        public bool DisableRendererError { get; private set; }

        public bool SaveProjectPromptDisabled { get; private set; }

        /// <summary>
        /// Returns a read-only snapshot in dictionary enumeration order, so later parsing cannot
        /// change a list already handed out.
        /// </summary>
        public IList<CommandlineImportExport> Exports
        {
            get
            {
                return exports.Values.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Always holds exactly one element, even when no file was given, so callers need to check
        /// its Filename for null.
        /// </summary>
        public IList<CommandlineImportExport> Imports
        {
            get
            {
                return new List<CommandlineImportExport> { import };
            }
        }
    }

    /// <summary>
    /// Holds one import or export target: its id, filename, format and a set of string options.
    /// </summary>
    public class CommandlineImportExport
    {
        private readonly Dictionary<string, string> options = new Dictionary<string,string>();
        public CommandlineImportExport(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public string Filename { get; set; }

        public FormatId FormatId { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Options
        {
            get { return options; }
        }

        /// <summary>
        /// Setting a key that already exists replaces its value, so the last switch for a given
        /// option wins.
        /// </summary>
        public void SetOption(string key, string value)
        {
            options[key] = value;
        }

        /// <summary>
        /// Returns null when the key was never set, rather than throwing.
        /// </summary>
        public string GetOption(string key)
        {
            options.TryGetValue(key, out string value);
            return value;
        }
    }
}
