using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Workstation.Controllers;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Applies a reorganize tool to what is selected ("Selection"): the reorganize of the bound
    /// settings ("InspectorReorganizeSettings"), else the tool's, and the delete of the bound
    /// delete settings ("UIDeleteSettings"), else the tool's when its reorganize is a delete; a
    /// reorganize no recipe action makes (Uncollapse Assembly) deletes nothing.
    /// Each entity deleted gets a delete action in the recipe, which is run again from the
    /// deletes on. A restructure adds restructure actions (RestructureProductCmd): what is
    /// selected is moved or copied to the assembly at "TargetLocation" (the tree's drag and drop),
    /// put in a new assembly (Create Assembly), or collapsed (Collapse Assembly). Set Initial
    /// Position adds a set-initial-position action for each selected instance with its placement
    /// in the 3D view. Each restructure action is run on the document as it is added; the recipe
    /// is then run again from the commands after it on.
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
            AddParameter<int>(VariableNames.TargetLocation, CoreParameterDirection.Input);
            AddParameter<ICoreRenderer>(VariableNames.RenderView, CoreParameterDirection.Input);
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
            if (Get<bool>(CommandParameterNames.CreateAssembly))
                restructure = RestructureType.CreateAssembly;
            // Every occurrence but the root, which is never a target, has an instance.
            var occurrences = targets.OfType<ICadComponentOccurrence>().ToList();
            if (restructure == RestructureType.CreateAssembly || restructure == RestructureType.CollapseAssembly ||
                restructure == RestructureType.MoveInstanceToAssembly || restructure == RestructureType.DeepCopyInPlace)
            {
                Restructure(recipe, product, occurrences, restructure);
                Rerun(recipe, recipe.GetNextCommandInOrder(ECadCommandType.RestructureProduct));
                return;
            }
            if (GetParameterValue(CommandParameterNames.SetInitialPosition) as bool? == true)
            {
                SetInitialPositions(recipe, product, occurrences);
                Rerun(recipe, ECadCommandType.SetInitialPosition);
                return;
            }

            var delete = (restructure == RestructureType.UncollapseAssembly ? null : Get<DeleteSettings>(CommandParameterNames.UIDeleteSettings))
                         ?? (restructure == RestructureType.Delete ? new DeleteSettings { DeleteAction = tool.DeleteAction, SizeThreshold = tool.SizeThreshold } : null)
                         ?? throw new CommandCannotExecuteException("There is nothing to apply.");
            foreach (ICadEntity target in targets)
                recipe.AddCommandArg(new DeleteCmdArgs(CadCommandNames.DeleteCmd) { Fingerprint = target.Fingerprint, DeleteAction = delete.DeleteAction, SizeThreshold = delete.SizeThreshold });
            Rerun(recipe, ECadCommandType.Delete);
        }

        private void Rerun(ICadScriptDocument recipe, ECadCommandType from)
        {
            recipe.RegenerateScript(from, AppController.LastDocumentStage, new ProgressTracker());
            Set(VariableNames.IsProjectSaved, false);
        }

        private void Restructure(ICadScriptDocument recipe, ICadProduct product, List<ICadComponentOccurrence> targets, RestructureType restructure)
        {
            var command = recipe.FindFirstCommandWithName(CadCommandNames.RestructureProductCmd) as IRestructureProductCmd
                          ?? (IRestructureProductCmd)recipe.NewCommand(ECadCommandType.RestructureProduct);
            switch (restructure)
            {
                case RestructureType.CollapseAssembly:
                    foreach (var assembly in targets.Select(o => o.DagComponent).OfType<ICadAssembly>().Distinct())
                        Run(recipe, command.CreateCollapseAssemblyArgs(assembly));
                    break;
                case RestructureType.CreateAssembly:
                    var parent = targets.Select(o => o.Parent?.DagComponent).OfType<ICadAssembly>().FirstOrDefault() ?? throw new CommandCannotExecuteException("Select what the new assembly holds.");
                    var create = Run(recipe, command.CreateCreateAssemblyArgs());
                    var newAssembly = product.FindAssemblyByFingerprint(create.CreateAssembly_NewAssemblyFP);
                    Run(recipe, command.CreateCreateInstanceArgs(newAssembly, parent));
                    var newOccurrence = product.Occurrences.First(o => ReferenceEquals(o.DagComponent, newAssembly));
                    foreach (var occurrence in targets)
                        Run(recipe, command.CreateMoveInstanceToAssemblyArgs(occurrence, newOccurrence));
                    break;
                default:
                    var destination = product.EntityById(Get<int>(VariableNames.TargetLocation)) as ICadAssemblyOccurrence
                                      ?? throw new CommandCannotExecuteException("Drop what is selected onto an assembly.");
                    foreach (var occurrence in targets)
                    {
                        if (!command.IsLegalMoveInstanceToAssembly(occurrence.Instance, destination.ReferencedAssembly))
                            throw new CommandCannotExecuteException("An assembly can't be put inside itself.");
                        // Where it stands now, initial positions (set after the restructure) included,
                        // is kept: in the action, and in the moved instance's initial position.
                        var transform = occurrence.GetFullyResolvedTransform().Multiply(destination.GetFullyResolvedTransform().Inverse());
                        Run(recipe, restructure == RestructureType.DeepCopyInPlace
                            ? command.CreateCopyInstanceToAssemblyArgs(occurrence.Instance, destination.ReferencedAssembly, transform)
                            : command.CreateMoveInstanceToAssemblyArgs(occurrence.Instance, destination.ReferencedAssembly, transform));
                        foreach (var position in recipe.GetCommandArgsForCommandTypeAndEntity(ECadCommandType.SetInitialPosition, occurrence.Instance, product).OfType<ISetInitialPositionCmdArgs>())
                            position.Transform = new Matrix4x4(occurrence.Instance.Transform);
                    }
                    break;
            }
        }

        /// <summary>
        /// The action joins the recipe and is run on the document; one that fails leaves it.
        /// </summary>
        private static IRestructureProductCmdArgs Run(ICadScriptDocument recipe, IRestructureProductCmdArgs args)
        {
            recipe.AddCommandArg(args);
            IScriptOutputArgs output = recipe.RegenerateSingleArg(args.ActionId, new ProgressTracker());
            if (output.Success)
                return args;
            recipe.RemoveCommandArg(args);
            throw new CommandCannotExecuteException(output.ErrorMessage);
        }

        /// <summary>
        /// Each instance's transform becomes where the 3D view shows it, and the view's own
        /// placement of it is cleared.
        /// </summary>
        private void SetInitialPositions(ICadScriptDocument recipe, ICadProduct product, List<ICadComponentOccurrence> occurrences)
        {
            var renderer = Get<ICoreRenderer>(VariableNames.RenderView);
            var ids = occurrences.Select(o => o.Id).ToList();
            var placements = renderer?.GetPlacements(ids);
            var transforms = new Dictionary<ICadInstance, Matrix4x4>();
            for (int i = 0; i < occurrences.Count; i++)
                transforms[occurrences[i].Instance] = occurrences[i].InstanceTransform.Multiply(placements?[i] ?? new Matrix4x4());
            recipe.SetInitialPositions(transforms, product);
            renderer?.SetPlacements(ids, ids.Select(_ => new Matrix4x4()).ToList());
        }
    }
}
