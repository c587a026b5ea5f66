/*
 * Builds the document's process plan from the first active ProcessPlanningCmdArgs in the batch.
 * Each additional scene is resolved against the product by Evaluate. Assignments are added step by
 * step to a ProcessPlanningInfo. The info is then set on the product, replacing what was there.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Gives the document the recipe's process plan (ICadProduct.ProcessPlanning): the table of
    /// steps, the occurrences assigned to the steps and the scenes kept for them, found again by
    /// fingerprint. An assignment whose occurrence is gone is reported as a warning.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.ProcessPlanningCmd)]
    public class ProcessPlanningCmd : CadCommand
    {
        public ProcessPlanningCmd()
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.ProcessPlanningCmd), CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.ProcessPlanningCmd), 0, 0)
        {
        }

        public override string CommandName => CadCommandNames.ProcessPlanningCmd;

        public override ICommandArgs CreateCommandArgs() => new ProcessPlanningCmdArgs(CommandName);

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
            var product = (CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument)?.GetProduct();
            // The match is on the concrete ProcessPlanningCmdArgs type, and only the first action
            // not set to NoAction is used.
            var plan = argsList.OfType<ProcessPlanningCmdArgs>().FirstOrDefault(a => a.ExecuteMode != EExecuteType.NoAction);
            if (product == null || plan == null)
                return output;

            // Scenes keep their keys. Within each one, only the entities that can be resolved
            // remain.
            var scenes = plan.AdditionalSceneInfo.ToDictionary(s => s.Key, s => Evaluate(s.Value, product));
            var info = new ProcessPlanningInfo(plan.ProcessPlanTableId, plan.UserDefinedProcessPlan, scenes);
            foreach (var assignment in plan.Assignments)
            {
                // Item1 is the step and Item2 the occurrence's fingerprint. Item3 is passed on to
                // AddAssociation as it is.
                if (product.FindEntityByFingerprint(assignment.Item2) is ICadComponentOccurrence occurrence)
                    info.AddAssociation(assignment.Item1, occurrence, assignment.Item3);
                else
                    output.AddProblem(new CommandArgumentProblems(plan.ActionId, CommandName, assignment.Item1.ToString(), ECommandErrorClassification.Warning,
                        "An occurrence assigned to the process step '" + assignment.Item1 + "' can't be found."));
            }

            product.ProcessPlanning = info;
            return output;
        }

        private static ProcessStepEvaluatedAdditionalSceneInfo Evaluate(ProcessStepAdditionalSceneInfo scene, ICadProduct product)
        {
            // Resolves each fingerprint key to T and drops pairs whose entity is missing or of
            // another type. ToList runs the lookups at once, while the product is current.
            IEnumerable<KeyValuePair<T, TValue>> Found<T, TValue>(IEnumerable<KeyValuePair<ICoreFingerprint, TValue>> pairs) where T : class =>
                pairs.Select(p => new KeyValuePair<T, TValue>(product.FindEntityByFingerprint(p.Key) as T, p.Value)).Where(p => p.Key != null).ToList();

            return new ProcessStepEvaluatedAdditionalSceneInfo(scene.CameraSettings,
                scene.VisibleChildOccurrences.Select(product.FindEntityByFingerprint).OfType<ICadChildOccurrence>().ToArray(),
                Found<ICadComponentOccurrence, PlacementInfo>(scene.PlacementInfo),
                Found<ICadPartOccurrence, Color4f>(scene.ColorInfo).ToArray());
        }
    }
}
