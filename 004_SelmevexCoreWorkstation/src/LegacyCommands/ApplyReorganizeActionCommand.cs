using System.Globalization;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation.Controllers;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Applies a reorganize tool to what is selected ("Selection"): the reorganize of the bound
    /// settings ("InspectorReorganizeSettings"), else the tool's, and the delete of the bound
    /// delete settings ("UIDeleteSettings"), else the tool's when its reorganize is a delete.
    /// Each entity deleted gets a delete action in the recipe, which is run again from the
    /// deletes on. A restructure of the product (creating or collapsing assemblies, moving and
    /// copying) and setting initial positions need the RestructureProductCmd and
    /// SetInitialPositionCmd commands, which this recipe model does not hold: they are refused.
    /// The command runs only while the tool may be edited.
    /// </summary>
    public class ApplyReorganizeActionCommand : WorkstationCommand
    {
        private readonly ReorganizeToolViewModel tool;

        public ApplyReorganizeActionCommand(ReorganizeToolViewModel tool) : base("ApplyReorganizeAction", "Apply")
        {
            this.tool = tool;
            tool.PropertyChanged += (sender, e) => UpdateCanExecute();
            AddParameter<ICadScriptDocument>(VariableNames.Recipe, CoreParameterDirection.Input);
            AddParameter<ICadDocument>(VariableNames.ProjectDoc, CoreParameterDirection.Input);
            AddParameter<IBasicSelection>(CommandParameterNames.Selection, CoreParameterDirection.Input, VariableNames.CoreSelectionList);
            AddParameter<IReorganizeSettings>(CommandParameterNames.UIReorganizeSettings, CoreParameterDirection.Input);
            AddParameter<DeleteSettings>(CommandParameterNames.UIDeleteSettings, CoreParameterDirection.Input, VariableNames.DeleteSettings);
            AddParameter<bool?>(CommandParameterNames.SetInitialPosition, CoreParameterDirection.Input);
            AddParameter<bool>(CommandParameterNames.CreateAssembly, CoreParameterDirection.Input, VariableNames.False);
            AddParameter<bool>(VariableNames.IsProjectSaved, CoreParameterDirection.Output);
        }

        public override bool CanExecute => tool.CanEdit;

        public override void Execute(object commandParameter)
        {
            var recipe = Get<ICadScriptDocument>(VariableNames.Recipe) ?? throw new CommandCannotExecuteException("There is no recipe.");
            var product = Get<ICadDocument>(VariableNames.ProjectDoc)?.GetProduct() ?? throw new CommandCannotExecuteException("There is no document.");
            var selection = Get<IBasicSelection>(CommandParameterNames.Selection);
            var targets = (selection ?? Enumerable.Empty<ISelectedItem>()).Select(item => product.EntityById(item.EntityId))
                .Where(entity => entity != null && !ReferenceEquals(entity, product.RootOccurrence)).Distinct().ToList();
            if (targets.Count == 0)
                throw new CommandCannotExecuteException("Nothing is selected.");

            RestructureType restructure = Get<IReorganizeSettings>(CommandParameterNames.UIReorganizeSettings)?.RestructureType ?? tool.RestructureType;
            if (Get<bool>(CommandParameterNames.CreateAssembly) || (restructure != RestructureType.None && restructure != RestructureType.Delete))
                throw Unavailable(CadCommandNames.RestructureProductCmd);
            if (GetParameterValue(CommandParameterNames.SetInitialPosition) as bool? == true)
                throw Unavailable(CadCommandNames.SetInitialPositionCmd);

            var delete = Get<DeleteSettings>(CommandParameterNames.UIDeleteSettings)
                         ?? (restructure == RestructureType.Delete ? new DeleteSettings { DeleteAction = tool.DeleteAction, SizeThreshold = tool.SizeThreshold } : null)
                         ?? throw new CommandCannotExecuteException("There is nothing to apply.");
            foreach (ICadEntity target in targets)
                recipe.AddCommandArg(new DeleteCmdArgs(CadCommandNames.DeleteCmd) { Fingerprint = target.Fingerprint, DeleteAction = delete.DeleteAction, SizeThreshold = delete.SizeThreshold });
            recipe.RegenerateScript(ECadCommandType.Delete, AppController.LastDocumentStage, new ProgressTracker());
            Set(VariableNames.IsProjectSaved, false);
        }

        private static CommandCannotExecuteException Unavailable(string commandName) =>
            new CommandCannotExecuteException(string.Format(CultureInfo.InvariantCulture, "This needs the '{0}' command, which is not available to this recipe.", commandName));
    }
}
