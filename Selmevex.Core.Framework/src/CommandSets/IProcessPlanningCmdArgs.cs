/*
 * Declares the arguments for process planning. Occurrences are assigned to or unassigned from
 * steps named by LinkingText, and extra scene info can be set per step. The plan itself is exposed
 * as a DataTable, alongside the attribute id held in ProcessPlanTableId.
 */
using System.Data;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface IProcessPlanningCmdArgs : ICadCommandArgs, IActionIdAuthority
    {
        DynamicAttributeId ProcessPlanTableId { get; set; }

        DataTable UserDefinedProcessPlan { get; }

        void SetAdditionalSceneInfo(LinkingText processStepName, ProcessStepEvaluatedAdditionalSceneInfo additionalSceneInfo);
        void AssignToProcessStep(LinkingText processStepName, ICadComponentOccurrence occurrence, bool isAdditive);
        /// <summary>
        /// Unlike AssignToProcessStep, this reports a bool result and also takes the product.
        /// </summary>
        bool Unassign(LinkingText processStepName, ICadComponentOccurrence occurrence, ICadProduct product);
    }
}
