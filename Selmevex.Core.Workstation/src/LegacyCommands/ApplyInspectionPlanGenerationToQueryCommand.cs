using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// The selected query generates inspection characteristics with the tab's settings
    /// ("InspectionPlanSettings"), or no longer generates them when there are none; the plan is
    /// then given to the document.
    /// </summary>
    public class ApplyInspectionPlanGenerationToQueryCommand : InspectionCommand
    {
        public ApplyInspectionPlanGenerationToQueryCommand() : base("ApplyInspectionPlanGenerationToQuery", "Apply")
        {
            AddParameter<IGenerateInspectionCharacteristicCmdArgs>(VariableNames.InspectionPlanSettings, CoreParameterDirection.Input);
        }

        public override bool CanExecute => Selection != null && Selection.IsAnyQuerySelected;

        public override void Execute(object commandParameter)
        {
            var query = CurrentSelection.SelectedRecipeQuery ?? throw new CommandCannotExecuteException("No query of the recipe is selected.");
            var settings = Get<IGenerateInspectionCharacteristicCmdArgs>(VariableNames.InspectionPlanSettings);
            if (settings == null)
                Recipe.RevertContainedQueryActions(query.ActionId, Product, ECadCommandType.QueryRecipe, new ProgressTracker());
            else
                Recipe.ApplyOrUpdateActionsOnQuery(query, Product, new ProgressTracker(), (ICadCommandArgs)settings.Clone());
            GiveToDocument();
        }
    }
}
