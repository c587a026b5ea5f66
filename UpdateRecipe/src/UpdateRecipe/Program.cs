/*
 * Command-line entry point that loads a .cax recipe and then either prints its editable settings
 * or applies edits to it. Main parses the arguments into flags and three edit lists, turns off
 * persistence on the application settings singleton, and opens the recipe. In update mode the
 * edits run in a fixed order: parameter updates across the whole recipe, then copies of single
 * actions with their own updates, then deletes. After that the recipe is handed to OutputRecipe
 * along with the -caxfile path. Every failure becomes an exception whose message, followed by the
 * original arguments, Main prints to standard error.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Selmevex.Core.Client.CoreSOAClient;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Preferences;

namespace UpdateRecipe
{
    static partial class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // With no arguments, only the usage text is printed and no file is read.
                if (args.Length == 0)
                {
                    PrintUsageInfo();
                    return;
                }
                // ParseArgs sets every output even when flags are missing, so the later steps
                // receive empty lists rather than null.
                ParseArgs(args, out var getRecipeInfo, out var getRecipeInfoJson, out var recipeName, out var recipeDeletes, out var recipeCopies, out var recipeUpdates, out var caxFile);

                // This is turned off before the recipe is opened, so it is in effect for the whole
                // run.
                CoreApplicationSettingsPersistenceSettingSingleton.Instance.IsPersistenceEnabled = false;

                // The name is given without its extension, so c:\temp\myrecipe becomes
                // c:\temp\myrecipe.cax. If -recipename was never given, the null name concatenates
                // to just ".cax".
                var recipeFilePath = recipeName + ".cax";
                if (!File.Exists(recipeFilePath))
                {
                    throw new System.Exception("Recipe file " + recipeFilePath + " does not exist!");
                }

                var recipe = ReadRecipe(recipeFilePath);
            
                // Either info flag selects read-only mode, in which no edits are applied and
                // OutputRecipe is not called. When both flags are set, JSON output wins, because
                // that is the flag passed on.
                if (getRecipeInfo || getRecipeInfoJson)
                {
                    GetRecipeInfo(recipeName, recipe, getRecipeInfoJson);
                }
                else
                {
                    UpdateRecipe(recipe, recipeDeletes, recipeCopies, recipeUpdates);

                    // caxFile is still null here if -caxfile was not supplied, and it is passed on
                    // as it is.
                    OutputRecipe(recipe, caxFile);
                }
            }
            catch (Exception e)
            {
                // All errors end up here, including those from argument parsing. The message and
                // the raw arguments go to standard error, and Main then returns normally.
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine();
                Console.Error.WriteLine("Provided arguments:");
                foreach (var arg in args)
                {
                    Console.Error.WriteLine(arg);
                }
            }
        }

        private static void PrintUsageInfo()
        {
            Console.Out.WriteLine("Usage information:");
            Console.Out.WriteLine("");
            Console.Out.WriteLine("--- Get Recipe Info ---");
            Console.Out.WriteLine("    Retrieves the list of settings that can be updated from a recipe file.");
            Console.Out.WriteLine("     Syntax:  updaterecipe.exe -recipename <path to cax file without the .cax extension> -getrecipeinfojson");
            Console.Out.WriteLine("    Example:  updaterecipe.exe -recipename c:\\temp\\myrecipe -getrecipeinfojson > c:\\temp\\settings.json");
            Console.Out.WriteLine("");
            Console.Out.WriteLine("    Sample output:");
            Console.Out.WriteLine("      {");
            Console.Out.WriteLine("        \"update\": [  ...");
            Console.Out.WriteLine("         { \"actionType\":\"Export\",\"formatId\":\"1afad9fa-bb17-491f-9d49-2e14ea7b07f3 (MBEWebFormat)\",\"optionKey\":\"ContentName\",\"replacementOptionValue\":\"replace_this_value\"}, ...");
            Console.Out.WriteLine("        ]");            
            Console.Out.WriteLine("      }");
            Console.Out.WriteLine("");
            Console.Out.WriteLine("    These settings correspond to settings that are available in Selmevex Core Workstation.");
            Console.Out.WriteLine("    Typically you should only edit the value in the replacementOptionValue field - set this to your desired value.");
            Console.Out.WriteLine("    The other fields are used to identify the setting.");
            Console.Out.WriteLine("    Settings that are specified will be updated in the recipe, provided that a matching setting is present.");
            Console.Out.WriteLine("    -getrecipeinfo in place of -getrecipeinfojson will provide some additional information in a more verbose format, including the actionIDs to supply for the copy and delete functionality");
            Console.Out.WriteLine("");
            Console.Out.WriteLine("--- Update a recipe ---");
            Console.Out.WriteLine("    Produces a new CAX file based on the specified recipe, but updated per the specified JSON file.");
            Console.Out.WriteLine("     Syntax:   updaterecipe.exe -recipename <path to cax file without the .cax extension> -recipeupdatefile <path to the JSON recipe settings file> -caxfile <path to a cax file>");
            Console.Out.WriteLine("    Example:   updaterecipe.exe -recipename c:\\temp\\myrecipe -recipeupdatefile c:\\temp\\settings.json -caxfile c:\\temp\\newrecipe.cax");
            Console.Out.WriteLine("");
            Console.Out.WriteLine("    Sample input json file:");
            Console.Out.WriteLine("      { ");
            Console.Out.WriteLine("        \"update\": [ ...");
            Console.Out.WriteLine("          { \"actionType\":\"Export\",\"formatId\":\"1afad9fa-bb17-491f-9d49-2e14ea7b07f3 (MBEWebFormat)\",\"optionKey\":\"ContentName\",\"replacementOptionValue\":\"replace_this_value\"}, ...");
            Console.Out.WriteLine("        ],");
            Console.Out.WriteLine("        \"copy\": [ ...");
            Console.Out.WriteLine("          { \"actionId\": 502, \"update\": [ ...");
            Console.Out.WriteLine("              { \"optionKey\":\"File\", \"replacementOptionValue\":\"..\\\\your_folder\\\\your_file \"}, ...");
            Console.Out.WriteLine("            ]");
            Console.Out.WriteLine("          }, ...");
            Console.Out.WriteLine("        ],");
            Console.Out.WriteLine("        \"delete\": [ ...");
            Console.Out.WriteLine("          { \"actionId\": 502 }, ...");
            Console.Out.WriteLine("        ]");            
            Console.Out.WriteLine("      }");
            Console.Out.WriteLine("");
            Console.Out.WriteLine("    The \"copy\" and \"delete\" behaviors can only target specific actions by ID");
            Console.Out.WriteLine("    The \"update\", \"copy\", and \"delete\" behaviors will always be happen in that order, no matter what order they are specified in the json file");
            Console.Out.WriteLine("    Note that, since \"update\" always precedes \"copy\", only the original Action is modified, and those modifications are then reflected in the copy.");
            Console.Out.WriteLine("        Copied actions are not independently affected by the provided general updates.");
            Console.Out.WriteLine("        Specific updates to copied Actions are provided as part of the copy itself.  See Above syntax for an example.");
            Console.Out.WriteLine("    Note that the same action may be copied then deleted.  This allows the usage of 'template' Actions, which exist in the original recipe only to make modified copies of.");
            Console.Out.WriteLine("");

        }

        /// <summary>
        /// Scans the arguments from left to right, matching flag names case-insensitively and
        /// taking the following argument, unchanged, as that flag's value. Unknown arguments are
        /// ignored, and a later -recipename or -caxfile replaces an earlier one. -recipeupdatefile
        /// may be repeated, and each file's lists are appended. A flag left at the end with no
        /// value makes args[++i] go out of range, and that error is wrapped into the parse error
        /// like every other failure.
        /// </summary>
        private static void ParseArgs(string[] args, out bool getRecipeInfo, out bool getRecipeInfoJson, out string recipeName, out List<RecipeDeleteSetting> recipeDeletes, out List<RecipeCopySetting> recipeCopies, out List<RecipeUpdateSetting> recipeUpdates, out string caxFile)
        {
            var recipeUpdateParameterSpecified = false;
            var recipeUpdateFileSpecified = false;

            getRecipeInfo = false;
            getRecipeInfoJson = false;
            recipeDeletes = new List<RecipeDeleteSetting>();
            recipeCopies = new List<RecipeCopySetting>();
            recipeUpdates = new List<RecipeUpdateSetting>();
            recipeName = null;
            caxFile = null;
            try
            {
                for (var i = 0; i < args.Length; i++) 
                {
                    var arg = args[i].ToLower();
                    switch(arg)
                    {
                        case "-getrecipeinfo":
                        {
                            getRecipeInfo = true;
                            break;
                        }
                        case "-getrecipeinfojson":
                        {
                            getRecipeInfoJson = true;
                            break;
                        }
                        case "-recipename":
                        {
                            // The pre-increment consumes the value, so the loop does not read it
                            // again as a flag.
                            recipeName = args[++i];
                            break;
                        }
                        case "-recipeupdate":
                        {
                            recipeUpdateParameterSpecified = true;
                            // The two update sources exclude each other whichever comes first.
                            // Each -recipeupdate adds one text-form update, and the flag may be
                            // repeated.
                            if (recipeUpdateFileSpecified)
                                throw new System.Exception("Cannot specify both recipeupdate and recipeupdatefile parameters.");
                            recipeUpdates.Add(Selmevex.Core.Client.CoreSOAClient.RecipeUpdateSettingParser.ParseRecipeUpdateSetting(args[++i]));
                            break;
                        }
                        case "-recipeupdatefile":
                        {
                            recipeUpdateFileSpecified = true;
                            if (recipeUpdateParameterSpecified)
                                throw new System.Exception("Cannot specify both recipeupdate and recipeupdatefile parameters.");
                            var recipeFile = "";
                            string recipeUpdateJson;

                            try
                            {
                                // Index errors and file read errors are both reported as an
                                // unreadable file. When the index is out of range, recipeFile is
                                // still empty in the message.
                                recipeFile = args[++i];
                                recipeUpdateJson = File.ReadAllText(recipeFile);
                            }
                            catch (Exception e)
                            {
                                throw new Exception("Unable to read recipeupdatefile '"+ recipeFile + "'! " + e.Message);
                            }

                            // JSON errors are not wrapped here, so they reach the outer catch with
                            // only the general parse prefix.
                            var parsed = RecipeUpdateSettingParser.ParseRecipeUpdateJson(recipeUpdateJson);
                            recipeDeletes.AddRange(parsed.Item1);
                            recipeCopies.AddRange(parsed.Item2);
                            recipeUpdates.AddRange(parsed.Item3);
                            break;
                        }
                        case "-caxfile":
                        {
                            caxFile = args[++i];
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("An exception occurred when parsing arguments:  " + e.Message);
            }
        }

        /// <summary>
        /// Opens the recipe with a new ProgressTracker. A non-empty error string from
        /// OpenRecipeFile counts as a failure, and every failure, including that one, is rethrown
        /// with its message and stack trace in the text.
        /// </summary>
        private static ICadScriptDocument ReadRecipe(string recipeFilePath)
        {
            ICadScriptDocument result;
            try
            {
                result = CadScriptDocument.OpenRecipeFile(recipeFilePath, false, out var error,  new ProgressTracker());
                if (error != "")
                {
                    throw new Exception("Error when reading recipe:  " + error);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error when reading recipe:  " + e.Message + " " + e.StackTrace);
            }

            return result;
        }
        
        /// <summary>
        /// Runs GetRecipeSettingsVisitor over the whole recipe to collect its settings. It then
        /// writes either the JSON form meant for editing into an update file or a verbose report
        /// built with the recipe name, sent to standard output with no trailing newline.
        /// </summary>
        private static void GetRecipeInfo(string recipeName, ICadScriptDocument recipe, bool jsonFormatOnly)
        {
            var getSettingsVisitor = new GetRecipeSettingsVisitor();
            try
            {
                recipe.AcceptVisitor(getSettingsVisitor);
                var message = jsonFormatOnly ? getSettingsVisitor.FormatAvailableSettingsAsRecommendedJson() : getSettingsVisitor.FormatAvailableSettings(recipeName);
                Console.Out.Write(message);
            }
            catch (Exception e)
            {
                throw new Exception("Error when visiting recipe:  " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// The order is fixed. Updating before copying means a copy takes on any edits made to its
        /// source, and copying before deleting lets a template action be copied and then removed.
        /// Deletes therefore act on a recipe that already includes the new copies.
        /// </summary>
        private static void UpdateRecipe(ICadScriptDocument recipe, List<RecipeDeleteSetting> recipeDeletes, List<RecipeCopySetting> recipeCopies, List<RecipeUpdateSetting> recipeUpdates)
        {
            UpdateRecipeParameters(recipe, recipeUpdates);

            PerformRecipeCopies(recipe, recipeCopies);

            PerformRecipeDeletes(recipe, recipeDeletes);
        }

        /// <summary>
        /// Resolves and checks every ID before removing anything, so an unknown ID, or one that is
        /// not an import or export, leaves the recipe untouched by deletes.
        /// </summary>
        private static void PerformRecipeDeletes(ICadScriptDocument recipe, List<RecipeDeleteSetting> recipeDeletes) {
            var ArgsToDelete = new HashSet<ICommandArgs>();

            foreach(var action in recipeDeletes) {
                var cmdArgs = recipe.GetCommandArgByActionId(action.ActionId);
                if (cmdArgs == null) {
                    throw new System.Exception($"Action with ID {action.ActionId} is targeted for deletion, but is not present in the recipe.");
                }
                if (!(cmdArgs is IImportExportCmdArgs)) {
                    throw new System.Exception($"Action with ID {cmdArgs.ActionId} is targeted for deletion, but is not an Import or Export.");
                }
                // An action listed twice only triggers a warning on standard output and is removed
                // once.
                if (ArgsToDelete.Contains(cmdArgs)) {
                    System.Console.Out.WriteLine($"Warning: Action with ID {cmdArgs.ActionId} is targeted for deletion multiple times.  Did you mean to delete something else?");
                } else {
                    ArgsToDelete.Add(cmdArgs);
                }
            }

            // Also fails when the recipe has no imports at all, because All is true for an empty
            // sequence. With imports A and B, deleting only A passes, while deleting both throws.
            if (recipe.Imports.All(x => ArgsToDelete.Contains(x)))
            {
                throw new System.Exception($"All Import Actions are targeted for deletion, final recipe must contain at least one import.");
            }

            foreach(var cmdArgs in ArgsToDelete) {
                recipe.RemoveCommandArg(cmdArgs);
            }
        }

        /// <summary>
        /// For each entry the source action is cloned, given a newly allocated ID and added to the
        /// recipe. The entry's own updates are then applied to the clone alone. Copying the same ID
        /// twice gives two separate clones with different IDs.
        /// </summary>
        private static void PerformRecipeCopies(ICadScriptDocument recipe, List<RecipeCopySetting> recipeCopies) {
            foreach (var action in recipeCopies)
            {
                var cmdArgs = recipe.GetCommandArgByActionId(action.ActionId);
                if (cmdArgs == null) {
                    throw new System.Exception($"Action with ID {action.ActionId} is targeted for copy, but is not present in the recipe.");
                }
                if (!(cmdArgs is IImportExportCmdArgs)) {
                    throw new System.Exception($"Action with ID {cmdArgs.ActionId} is targeted for copy, but is not an Import or Export.");
                }
                var cmdArgsClone = cmdArgs.Clone();
                // The clone takes a new ID from its own IActionIdAuthority before it is added, so
                // it does not keep the source's ID.
                cmdArgsClone.ChangeActionId((cmdArgsClone as IActionIdAuthority).AllocateNewActionId());
                recipe.AddCommandArgWithoutCheckingForMatchingCommandArg(cmdArgsClone);

                var visitor = new FindAndReplaceRecipeVisitor();

                foreach (var copyItems in action.CopyUpdates)
                {
                    // Only optionKey and replacementOptionValue of each copy update are used. The
                    // action type, format, sequence number and current value are passed as an
                    // empty type, the wildcard format, -1 and null, which are the values the
                    // parsers give to fields left unspecified. Matching is limited to the clone's
                    // ID.
                    visitor.AddFindAndReplaceItem(
                        cmdArgsClone.ActionId,
                        Selmevex.Core.Framework.WebService.RecipeUpdateSetting.GetActionType(""),
                        Selmevex.Core.Framework.Formats.FormatId.WildcardId,
                        -1,
                        copyItems.SettingName,
                        null,
                        copyItems.ReplacementValue);
                }
                
                try
                {
                    // The visitor walks only the clone, so the source action and all other actions
                    // stay unchanged.
                    cmdArgsClone.AcceptVisitor(visitor);
                } catch (Exception e) {
                    throw new System.Exception($"Unable to make recipe replacements as part of a copy of {action.ActionId}:  {e.Message} {e.StackTrace}");
                }

                // Fails only when none of the copy updates matched. For example, with two updates
                // where one key is found, one replacement is made and the check passes.
                if (visitor.NumberOfReplacementsMade == 0 && action.CopyUpdates.Count > 0) {
                    throw new System.Exception($"{action.CopyUpdates.Count} recipe replacements were specified as part of a copy of {action.ActionId}, but were not found in the recipe.");
                }
            }
        }

        /// <summary>
        /// Loads every update into a single FindAndReplaceRecipeVisitor, then walks the whole
        /// recipe once.
        /// </summary>
        private static void UpdateRecipeParameters(ICadScriptDocument recipe, List<RecipeUpdateSetting> recipeUpdates) {
            var visitor = new FindAndReplaceRecipeVisitor();

            foreach (var recipeUpdate in recipeUpdates)
            {
                // An empty FormatId selects the wildcard format; otherwise the text is converted
                // into a FormatId. ActionId and SequenceNumber pass straight through, so a -1 from
                // the parsers reaches the visitor as it is.
                visitor.AddFindAndReplaceItem(
                    recipeUpdate.ActionId,
                    Selmevex.Core.Framework.WebService.RecipeUpdateSetting.GetActionType(recipeUpdate.ActionType),
                    recipeUpdate.FormatId == "" ? Selmevex.Core.Framework.Formats.FormatId.WildcardId : new Selmevex.Core.Framework.Formats.FormatId(recipeUpdate.FormatId),
                    recipeUpdate.SequenceNumber,
                    recipeUpdate.SettingName,
                    recipeUpdate.SettingValue,
                    recipeUpdate.ReplacementValue);
            }

            try
            {
                recipe.AcceptVisitor(visitor);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to make recipe replacements:  " + e.Message + " " + e.StackTrace);
            }

            // The count covers all updates together, so this fails only when none matched. Three
            // updates with one match pass, and with no updates the check is skipped.
            if (visitor.NumberOfReplacementsMade == 0 && recipeUpdates.Count > 0)
            {
                throw new Exception($"{recipeUpdates.Count} recipe replacements were specified but were not found in the recipe.");
            }
        }
    }
}
