/*
 * Runs a list of SDK plug-ins in order as one command. Each plug-in is resolved from its
 * arguments, run against a fresh SdkApi bound to the current CAD document, the recipe and its
 * action id, and then counted toward progress. The first plug-in that cannot be resolved, throws,
 * or returns an error message marks the output as failed and aborted, and the loop stops there.
 * Removing an args item strips the imported attributes carrying its action id from every entity in
 * the product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script.Commands;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;

namespace Selmevex.CoreSdkApi
{
    [CoreCommandSetMember(CadCommandNames.ExecutePlugInsCmd)]
    public class ExecutePlugInsCmd : CadCommand
    {
        public ExecutePlugInsCmd() : base("Execute PlugIns", "Execute PlugIns", 0, 0) { }

        public override ICommandArgs CreateCommandArgs()
        {
            return new ExecutePlugInCmdArgs(CommandName);
        }

        public override string CommandName
        {
            get { return "ExecutePlugInsCmd"; }
        }

        /// <summary>
        /// This is the removal path for one args item. Every entity in the product drops the
        /// imported attributes tagged with args.ActionId, the same id that SdkApi receives when the
        /// plug-in runs.
        /// </summary>
        protected override void OnRemoveArgs(ICommandArgs args)
        {
            var cadDoc = CoreToolkitFactory.Instance.GetCadDocument();

            // Get all entities from all assemblies.
            foreach (var entity in cadDoc.GetProduct().AllEntities)
            {
                entity.RemoveImportedAttributesWithActionId(args.ActionId);
            }
        }

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            // The result starts as the succeeded value. SetFailureStatus changes that object in
            // place, so the same object is returned on success and on failure.
            ICommandOutputArgs outputArgs = CoreCommandOutputArgs.SucceededArgs;

            // Initialize our progress tracker to the number of args we are executing.
            progressTracker.Init(argsList.Count());

            // Execute each PlugIn...
            foreach (var executeArgs in argsList)
            {
                // Every item must implement IExecutePlugInCmdArgs. This cast sits outside the try,
                // so an item of another type throws out of the method.
                IExecutePlugInCmdArgs plugInArgs = (IExecutePlugInCmdArgs)executeArgs;

                Selmevex.CoreSdkApi.ISdkPlugIn iplugIn;
                try
                {
                    // Get our plugin.  First try casting it to the right interface.
                    // If this fails, use the first matching PlugInId.
                    iplugIn = (Selmevex.CoreSdkApi.ISdkPlugIn)plugInArgs.PlugIn;
                    // When no plug-in is cached on the args, the first registered plug-in whose Id
                    // matches PlugInId is used and stored back on the args. If nothing matches,
                    // the value stays null and is reported below.
                    if (iplugIn == null)
                    {
                        iplugIn = (Selmevex.CoreSdkApi.ISdkPlugIn)CoreToolkitFactory.Instance.GetAllSdkPlugIns()
                            .Where(i => i.Id == plugInArgs.PlugInId)
                            .Select(i => i.PlugIn)
                            .FirstOrDefault();

                        // Set our final version to our args for future execution
                        plugInArgs.PlugIn = iplugIn;
                    }
                }
                catch (Exception)
                {
                    // Reached when a cast to ISdkPlugIn fails. The break stops all remaining
                    // plug-ins, not just this one.
                    SetFailureStatus(outputArgs, string.Format("Plug-In {0} ({1}) does not implement the ISdkPlugIn interface!", plugInArgs.PlugInId, plugInArgs.PlugInDisplayName), plugInArgs.ActionId);
                    break;
                }

                if (iplugIn == null)
                {
                    SetFailureStatus(outputArgs, string.Format("Plug-In {0} ({1}) was not loaded!", plugInArgs.PlugInId, plugInArgs.PlugInDisplayName), plugInArgs.ActionId);
                    break;
                }

                progressTracker.SetStatus("Executing SDK Plug-In '" + iplugIn.DisplayName + "'...");
                // The using block disposes the SdkApi even when a break leaves the loop from
                // inside it.
                using (SdkApi sdkApi = new SdkApi((ICadDocument)CoreToolkitFactory.Instance.GetCadDocument(), recipe, plugInArgs.ActionId))
                {
                    string errorMessage;
                    try
                    {
                        // We need to create a subtracker so our progress tracker stays straight
                        errorMessage = iplugIn.Execute(sdkApi, new SdkProgressTracker(progressTracker.CreateSubtracker()));
                    }
                    catch (Exception e)
                    {
                        SetFailureStatus(outputArgs, "Plug-In '" + iplugIn.DisplayName + "' threw an exception:  " + e.Message, plugInArgs.ActionId);
                        break;
                    }

                    // Null means success, and any other string, including an empty one, counts as
                    // a failure.
                    if (errorMessage != null)
                    {
                        SetFailureStatus(outputArgs, "Plug-In '" + iplugIn.DisplayName + "' returned an error:  " + errorMessage, plugInArgs.ActionId);
                        break;
                    }
                }

                // Report we are done.
                progressTracker.FinishedItem();
            }

            return outputArgs;
        }

        /// <summary>
        /// Marks the output as aborted and failed, overwrites ErrorMessage, and adds an Error
        /// problem tied to the action id and this command's name. Each call is followed by a break,
        /// so a run records at most one failure.
        /// </summary>
        private void SetFailureStatus(ICommandOutputArgs outputArgs, string errorMessage, int actionId)
        {
            outputArgs.Abort = true;
            outputArgs.Success = false;
            outputArgs.ErrorMessage = errorMessage;
            outputArgs.AddProblem(new CommandArgumentProblems(actionId, CommandName, null,
                ECommandErrorClassification.Error, errorMessage));
        }
    }// class
}
