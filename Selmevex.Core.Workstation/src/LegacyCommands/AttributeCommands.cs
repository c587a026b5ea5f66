using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation.Controllers;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Base of the commands on the recipe's data connector actions ("Add Data Connector"): the
    /// action chosen ("SelectedDeploymentSettingsActionId", -1 for none) of the recipe
    /// ("Recipe"). After an edit the recipe is run again into a new document, so the
    /// connector's values are those the recipe now asks for, and the project is not saved.
    /// </summary>
    public abstract class AttributeConnectorCommand : WorkstationCommand
    {
        protected AttributeConnectorCommand(string commandName, string displayText) : base(commandName, displayText)
        {
            AddParameter<ICadScriptDocument>(VariableNames.Recipe, CoreParameterDirection.Input);
            AddParameter<int>(VariableNames.SelectedDeploymentSettingsActionId, CoreParameterDirection.Input);
            AddParameter<bool>(VariableNames.IsProjectSaved, CoreParameterDirection.Output);
        }

        protected ICadScriptDocument Recipe => Get<ICadScriptDocument>(VariableNames.Recipe) ?? throw new CommandCannotExecuteException("There is no recipe.");

        protected int SelectedActionId => GetParameterValue(VariableNames.SelectedDeploymentSettingsActionId) as int? ?? -1;

        protected void RunRecipeAgain()
        {
            Recipe.RegenerateScript(ECadCommandType.None, AppController.LastDocumentStage, new ProgressTracker());
            Set(VariableNames.IsProjectSaved, false);
        }
    }

    /// <summary>
    /// Trans_RemoveSelectedDataConnector: removes the data connector action chosen from the
    /// recipe, and with it the attributes it added.
    /// </summary>
    public class RemoveAttributesCommand : AttributeConnectorCommand
    {
        public RemoveAttributesCommand() : base("RemoveAttributes", "Remove Data Connector")
        {
        }

        public override bool CanExecute => SelectedActionId != -1;

        public override void Execute(object commandParameter)
        {
            var action = Recipe.GetCommandArgByActionId(SelectedActionId) as IAddAttributesCmdArgs ?? throw new CommandCannotExecuteException("No data connector action is chosen.");
            Recipe.RemoveCommandArg(action);
            RunRecipeAgain();
        }
    }

    /// <summary>
    /// Trans_AddUpdateAttributes: the data connector action the attribute editor made
    /// ("UserInterfaceAttributeSettings") is added to the recipe, or replaces the action with its
    /// id.
    /// </summary>
    public class AddUpdateAttributesInRecipeCommand : AttributeConnectorCommand
    {
        public AddUpdateAttributesInRecipeCommand() : base("AddUpdateAttributesInRecipe", "Add or Update Data Connector")
        {
            AddParameter<IAddAttributesCmdArgs>(VariableNames.UserInterfaceAttributeSettings, CoreParameterDirection.Input);
        }

        private IAddAttributesCmdArgs Settings => Get<IAddAttributesCmdArgs>(VariableNames.UserInterfaceAttributeSettings);

        public override bool CanExecute => Settings != null;

        public override void Execute(object commandParameter)
        {
            var settings = Settings ?? throw new CommandCannotExecuteException("The attribute editor made no data connector action.");
            Recipe.AddCommandArg(settings);
            RunRecipeAgain();
        }
    }
}
