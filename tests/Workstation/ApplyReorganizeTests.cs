/*
 * Tests ApplyReorganizeActionCommand as the context menu's delete and as the tree's create,
 * drag-drop, collapse and Set Initial Position commands. The product holds Bracket, Bolt and Nut,
 * and the recipe holds one query. The constructor fills the command container with the variables
 * the commands bind to, and AddTreeCommand overrides bindings per command. Each step selects
 * occurrences in the shared BasicSelection and runs a command by name. The live product is checked
 * first; then ReadBack writes the recipe to a .cax file and reads it onto a new document, where
 * RegenerateScript replays it. Tree turns an occurrence tree into sorted text so two products
 * compare as strings.
 */
using System.IO;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Documents.Script.Commands;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Workstation;
using Selmevex.Core.Workstation.Controllers;
using Selmevex.Core.Workstation.LegacyCommands;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// The context menu's delete (Trans_Context_ApplyDeleteAction), and the tree's restructures
    /// and Set Initial Position, on a recipe whose document holds a bracket, a bolt and a nut,
    /// with the variables the main window sets.
    /// </summary>
    public class ApplyReorganizeTests
    {
        private readonly CadScriptDocument recipe;
        private readonly ICadProduct product;
        private readonly StandInAppController app;
        /// <summary>
        /// Shared by every command; Run and the tests replace its current selection before each
        /// command.
        /// </summary>
        private readonly BasicSelection selection = new BasicSelection();
        /// <summary>
        /// The context delete and Set Initial Position commands share this tool, so setting its
        /// RestructureType or CanEdit changes how they behave. Each tree command gets a tool of its
        /// own.
        /// </summary>
        private readonly ReorganizeToolViewModel tool = new ReorganizeToolViewModel();
        /// <summary>
        /// Holds renderer placements by occurrence Id. Set Initial Position is expected to carry an
        /// entry into the model and reset the entry to identity.
        /// </summary>
        private readonly StandInRenderer renderer = new StandInRenderer();

        public ApplyReorganizeTests()
        {
            var document = new CadDocument();
            product = TestProducts.WithParts(document, "Bracket", "Bolt", "Nut");
            recipe = new CadScriptDocument { CadDocument = document };
            recipe.AddCommandArg(new QueryCmdArgs(CadCommandNames.QueryCmd) { Name = "All", Query = new QueryExpression() });
            app = new StandInAppController(recipe);
            app.SetVariableInCommandContainer<ICadScriptDocument>(VariableNames.Recipe, recipe);
            app.SetVariableInCommandContainer<ICadDocument>(VariableNames.ProjectDoc, document);
            app.SetVariableInCommandContainer<IBasicSelection>(VariableNames.CoreSelectionList, selection);
            app.SetVariableInCommandContainer<IReorganizeSettings>(VariableNames.InspectorReorganizeSettings, null);
            // EnableDeleteAllParts is expected back in the saved recipe as the deleteAction
            // attribute.
            app.SetVariableInCommandContainer(VariableNames.DeleteSettings, new DeleteSettings { DeleteAction = EPartDeletionMode.EnableDeleteAllParts });
            app.SetVariableInCommandContainer<bool?>(VariableNames.SetInitialPosition, null);
            // False, True, Null and NoDeleteSettings are the variables AddTreeCommand points
            // parameter bindings at.
            app.SetVariableInCommandContainer(VariableNames.False, false);
            // Starts saved; a successful delete must clear the flag.
            app.SetVariableInCommandContainer(VariableNames.IsProjectSaved, true);
            // Stays -1 until a test sets it to the Id of the assembly a drag-drop targets.
            app.SetVariableInCommandContainer(VariableNames.TargetLocation, -1);
            app.SetVariableInCommandContainer(VariableNames.RenderView, (ICoreRenderer)renderer);
            app.SetVariableInCommandContainer<DeleteSettings>(VariableNames.NoDeleteSettings, null);
            app.SetVariableInCommandContainer<bool?>(VariableNames.Null, null);
            app.SetVariableInCommandContainer(VariableNames.True, true);
            app.CommandContainer.AddCommand("Trans_Context_ApplyDeleteAction", new ApplyReorganizeActionCommand(tool));
        }

        /// <summary>
        /// SingleOrDefault gives null once the named occurrence is deleted, which the deletion
        /// checks rely on.
        /// </summary>
        private ICadComponentOccurrence Occurrence(string name) => product.OccurrencesNotDeleted.SingleOrDefault(o => o.DagComponent.Name == name);

        [Fact]
        public void TheSelectedOccurrenceGetsADeleteActionThatTheRecipeKeepsAndTheDocumentShows()
        {
            selection.MakeCurrentSelection(RichSelection.MakeSelectedItemFromOccurrence(Occurrence("Bolt")));

            Assert.True(app.CommandContainer.ExecuteCommand("Trans_Context_ApplyDeleteAction").Success);

            Assert.Same(product, app.CadProduct);
            Assert.Null(Occurrence("Bolt"));
            Assert.NotNull(Occurrence("Bracket"));
            // The delete also marks the project unsaved.
            Assert.False((bool)app.CommandContainer.GetVariable(VariableNames.IsProjectSaved));
            using (var folder = new TestFolder())
            {
                string cax = folder.File("r.cax");
                Assert.True(recipe.SaveRecipeFile(cax, new ProgressTracker()));
                var read = (CadScriptDocument)CadScriptDocument.OpenRecipeFile(cax, false, out _, new ProgressTracker());
                // The read-back recipe holds exactly one delete action, carrying the mode from
                // DeleteSettings.
                IDeleteCmdArgs delete = read.FindFirstCommandWithName(CadCommandNames.DeleteCmd).CommandArgsList.OfType<IDeleteCmdArgs>().Single();
                Assert.Equal(EPartDeletionMode.EnableDeleteAllParts, delete.DeleteAction);
                Assert.Contains("deleteAction=\"EnableDeleteAllParts\"", File.ReadAllText(cax));
            }
            // With CanEdit off, the command can no longer execute.
            tool.CanEdit = false;
            Assert.False(app.CommandContainer.GetCommandInstance("Trans_Context_ApplyDeleteAction").CanExecute);
        }

        /// <summary>
        /// A window command as MainWindow sets it up for the tree (SetupReorganizeCommand).
        /// </summary>
        private void AddTreeCommand(string commandName, string settingsVariable, RestructureType restructure)
        {
            // Each tree command gets its own settings variable and tool. Its delete-settings and
            // initial-position parameters are rebound to NoDeleteSettings and Null, and Create
            // Assembly also gets CreateAssembly bound to True.
            app.SetVariableInCommandContainer<IReorganizeSettings>(settingsVariable, new ReorganizeSettings { RestructureType = restructure });
            ICommand command = app.CommandContainer.AddCommand(commandName, new ApplyReorganizeActionCommand(new ReorganizeToolViewModel()));
            app.CommandContainer.OverrideBinding(command, CommandParameterNames.UIReorganizeSettings, settingsVariable);
            app.CommandContainer.OverrideBinding(command, CommandParameterNames.UIDeleteSettings, VariableNames.NoDeleteSettings);
            app.CommandContainer.OverrideBinding(command, CommandParameterNames.SetInitialPosition, VariableNames.Null);
            if (settingsVariable == VariableNames.CreateAssemblySettings)
                app.CommandContainer.OverrideBinding(command, CommandParameterNames.CreateAssembly, VariableNames.True);
        }

        private void Run(string commandName, params ICadComponentOccurrence[] selected)
        {
            // Replaces the selection with exactly these occurrences; a failure reports the
            // command's error message.
            selection.MakeCurrentSelection(selected.Select(RichSelection.MakeSelectedItemFromOccurrence).ToArray());
            ICommandOutputArgs output = app.CommandContainer.ExecuteCommand(commandName);
            Assert.True(output.Success, output.ErrorMessage);
        }

        /// <summary>
        /// Single throws unless exactly one new assembly holds the named occurrence in its subtree.
        /// </summary>
        private ICadComponentOccurrence AssemblyHolding(string name) =>
            product.OccurrencesNotDeleted.Single(o => o.Name == RestructureProductCmd.NewAssemblyName && o.GetSubtreeComponentOccurrences().Any(s => s.Name == name));

        /// <summary>
        /// Each occurrence below the root by its path of names, with where it stands in the world.
        /// </summary>
        private static string Tree(ICadProduct tree) => string.Join("; ", tree.OccurrencesNotDeleted.Where(o => o.Parent != null)
            .Select(o => string.Join("/", o.GetAncestors().Reverse().Skip(1).Select(a => a.Name).Concat(new[] { o.Name })) + " " + o.GetFullyResolvedTransform()).OrderBy(t => t));

        /// <summary>
        /// The recipe written out and read back, on a new document holding the parts named.
        /// </summary>
        private static CadScriptDocument ReadBack(CadScriptDocument written, params string[] parts)
        {
            // The new document holds only the parts named, so omitting one leaves an action
            // without its instance. The folder is removed only after the recipe has been read.
            using (var folder = new TestFolder())
            {
                string cax = folder.File("r.cax");
                Assert.True(written.SaveRecipeFile(cax, new ProgressTracker()));
                var read = (CadScriptDocument)CadScriptDocument.OpenRecipeFile(cax, false, out _, new ProgressTracker());
                var document = new CadDocument();
                TestProducts.WithParts(document, parts);
                read.CadDocument = document;
                return read;
            }
        }

        [Fact]
        public void TheTreesRestructuresAndInitialPositionsBecomeRecipeActionsThatANewRunRepeats()
        {
            AddTreeCommand("Trans_AssemblyTreeDragDrop", VariableNames.AssemblyTreeDragDropSettings, RestructureType.MoveInstanceToAssembly);
            AddTreeCommand("Trans_CreateAssembly", VariableNames.CreateAssemblySettings, RestructureType.CreateAssembly);
            AddTreeCommand("Trans_CollapseAssembly", VariableNames.CollapseAssemblySettings, RestructureType.CollapseAssembly);
            ICommand setInitialPosition = app.CommandContainer.AddCommand("Trans_SetInitialPosition", new ApplyReorganizeActionCommand(tool));
            app.CommandContainer.OverrideBinding(setInitialPosition, CommandParameterNames.UIReorganizeSettings, VariableNames.Null);
            app.CommandContainer.OverrideBinding(setInitialPosition, CommandParameterNames.UIDeleteSettings, VariableNames.NoDeleteSettings);
            app.CommandContainer.OverrideBinding(setInitialPosition, CommandParameterNames.SetInitialPosition, VariableNames.True);

            // Bolt and Nut go into one new assembly and Bracket into another. Nut is then dragged
            // into Bracket's assembly and Bolt's assembly is collapsed, leaving Bolt under the
            // root.
            Run("Trans_CreateAssembly", Occurrence("Bolt"), Occurrence("Nut"));
            Run("Trans_CreateAssembly", Occurrence("Bracket"));
            app.SetVariableInCommandContainer(VariableNames.TargetLocation, AssemblyHolding("Bracket").Id);
            Run("Trans_AssemblyTreeDragDrop", Occurrence("Nut"));
            Run("Trans_CollapseAssembly", AssemblyHolding("Bolt"));
            // M43 = 2 is a Z translation of 2 in the renderer. After Set Initial Position the
            // renderer entry is identity and the tree shows Bolt at Z 2.
            renderer.Placements[Occurrence("Bolt").Id] = new Matrix4x4 { M43 = 2 };
            Run("Trans_SetInitialPosition", Occurrence("Bolt"));

            Assert.Equal(new Matrix4x4(), renderer.Placements[Occurrence("Bolt").Id]);
            // The placed Bolt, copied (Ctrl) and moved into the Assembly placed after it, stays where it stands.
            ICadComponentOccurrence assembly = AssemblyHolding("Bracket");
            // M41 = 5 moves the assembly by X 5, so Bracket and Nut inside it also resolve to X 5.
            renderer.Placements[assembly.Id] = new Matrix4x4 { M41 = 5 };
            Run("Trans_SetInitialPosition", assembly);
            app.SetVariableInCommandContainer(VariableNames.TargetLocation, AssemblyHolding("Bracket").Id);
            ((ReorganizeSettings)app.CommandContainer.GetVariable(VariableNames.AssemblyTreeDragDropSettings)).RestructureType = RestructureType.DeepCopyInPlace;
            // Copies Bolt into the assembly in place. The original Bolt is then moved there as
            // well, so the tree lists two Bolts, both still at Z 2.
            Run("Trans_AssemblyTreeDragDrop", Occurrence("Bolt"));
            ((ReorganizeSettings)app.CommandContainer.GetVariable(VariableNames.AssemblyTreeDragDropSettings)).RestructureType = RestructureType.MoveInstanceToAssembly;
            Run("Trans_AssemblyTreeDragDrop", product.OccurrencesNotDeleted.Single(o => o.Name == "Bolt" && o.Parent == product.RootOccurrence));

            string tree = Tree(product);
            // One assembly at X 5 holding two Bolts at Z 2, plus Bracket and Nut at X 5. The last
            // row of each matrix carries the translation.
            Assert.Equal("Assembly 1 0 0 0 0 1 0 0 0 0 1 0 5 0 0 1; Assembly/Bolt 1 0 0 0 0 1 0 0 0 0 1 0 0 0 2 1; Assembly/Bolt 1 0 0 0 0 1 0 0 0 0 1 0 0 0 2 1; "
                + "Assembly/Bracket 1 0 0 0 0 1 0 0 0 0 1 0 5 0 0 1; Assembly/Nut 1 0 0 0 0 1 0 0 0 0 1 0 5 0 0 1", tree);
            CadScriptDocument read = ReadBack(recipe, "Bracket", "Bolt", "Nut");
            // Each Create Assembly records CreateAssembly, CreateInstance and one
            // MoveInstanceToAssembly per selected occurrence. That gives 4 actions for Bolt and
            // Nut and 3 for Bracket, then the Nut drag, the collapse, the copy and the move: 11 in
            // all.
            Assert.Equal(new[] { "CreateAssembly", "CreateInstance", "MoveInstanceToAssembly", "MoveInstanceToAssembly", "CreateAssembly", "CreateInstance", "MoveInstanceToAssembly", "MoveInstanceToAssembly", "CollapseAssembly", "CopyInstanceToAssembly", "MoveInstanceToAssembly" },
                read.FindFirstCommandWithName(CadCommandNames.RestructureProductCmd).CommandArgsList.Cast<IRestructureProductCmdArgs>().Select(a => a.RestuctureAction.ToString()));
            // One SetInitialPosition action for each run of that command.
            Assert.Equal(2, read.FindFirstCommandWithName(CadCommandNames.SetInitialPositionCmd).CommandArgsList.Count());
            // Replaying from the restructure stage through LastDocumentStage on the new document
            // must rebuild the same tree text.
            Assert.True(read.RegenerateScript(ECadCommandType.RestructureProduct, AppController.LastDocumentStage, new ProgressTracker()).Success);
            Assert.Equal(tree, Tree(read.CadDocument.GetProduct()));
            Assert.True(read.EntityHasRestructureArg(read.CadDocument.GetProduct().InstanceByName("Nut"), ERestructureAction.MoveInstanceToAssembly, read.CadDocument.GetProduct()));
        }

        [Fact]
        public void AnActionWhoseInstanceIsGoneFailsAlone()
        {
            // A reorganize that no recipe action makes (the inspector's Uncollapse Assembly) deletes nothing.
            tool.RestructureType = RestructureType.UncollapseAssembly;
            selection.MakeCurrentSelection(RichSelection.MakeSelectedItemFromOccurrence(Occurrence("Bolt")));
            // Uncollapse Assembly makes no recipe action, so the command reports nothing to apply,
            // Bolt stays and no delete command is recorded.
            Assert.Equal("There is nothing to apply.", app.CommandContainer.ExecuteCommand("Trans_Context_ApplyDeleteAction").ErrorMessage);
            Assert.NotNull(Occurrence("Bolt"));
            Assert.Null(recipe.FindFirstCommandWithName(CadCommandNames.DeleteCmd));

            AddTreeCommand("Trans_CreateAssembly", VariableNames.CreateAssemblySettings, RestructureType.CreateAssembly);
            Run("Trans_CreateAssembly", Occurrence("Bolt"), Occurrence("Bracket"));

            // Read back onto a document that holds Bracket only, so Bolt's move has no instance.
            CadScriptDocument read = ReadBack(recipe, "Bracket");
            IScriptOutputArgs output = read.RegenerateScript(ECadCommandType.RestructureProduct, AppController.LastDocumentStage, new ProgressTracker());

            // The run fails with one error for that move, yet the other actions still apply: the
            // assembly is made and Bracket is moved into it.
            Assert.False(output.Success);
            Assert.Contains("The instance of the MoveInstanceToAssembly action can't be found", output.Errors.Single().ProblemArguments.Single().ErrorMessage);
            Assert.Equal("Assembly I; Assembly/Bracket I", Tree(read.CadDocument.GetProduct()));
        }
    }
}
