using System.IO;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation;
using Selmevex.Core.Workstation.LegacyCommands;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// The context menu's delete (Trans_Context_ApplyDeleteAction) on a recipe whose document
    /// holds a bracket and a bolt, with the variables the main window sets.
    /// </summary>
    public class ApplyReorganizeTests
    {
        private readonly CadScriptDocument recipe;
        private readonly ICadProduct product;
        private readonly StandInAppController app;
        private readonly BasicSelection selection = new BasicSelection();
        private readonly ReorganizeToolViewModel tool = new ReorganizeToolViewModel();

        public ApplyReorganizeTests()
        {
            var document = new CadDocument();
            product = TestProducts.WithParts(document, "Bracket", "Bolt");
            recipe = new CadScriptDocument { CadDocument = document };
            recipe.AddCommandArg(new QueryCmdArgs(CadCommandNames.QueryCmd) { Name = "All", Query = new QueryExpression() });
            app = new StandInAppController(recipe);
            app.SetVariableInCommandContainer<ICadScriptDocument>(VariableNames.Recipe, recipe);
            app.SetVariableInCommandContainer<ICadDocument>(VariableNames.ProjectDoc, document);
            app.SetVariableInCommandContainer<IBasicSelection>(VariableNames.CoreSelectionList, selection);
            app.SetVariableInCommandContainer<IReorganizeSettings>(VariableNames.InspectorReorganizeSettings, null);
            app.SetVariableInCommandContainer(VariableNames.DeleteSettings, new DeleteSettings { DeleteAction = EPartDeletionMode.EnableDeleteAllParts });
            app.SetVariableInCommandContainer<bool?>(VariableNames.SetInitialPosition, null);
            app.SetVariableInCommandContainer(VariableNames.False, false);
            app.SetVariableInCommandContainer(VariableNames.IsProjectSaved, true);
            app.CommandContainer.AddCommand("Trans_Context_ApplyDeleteAction", new ApplyReorganizeActionCommand(tool));
        }

        private ICadComponentOccurrence Occurrence(string name) => product.OccurrencesNotDeleted.SingleOrDefault(o => o.DagComponent.Name == name);

        [Fact]
        public void TheSelectedOccurrenceGetsADeleteActionThatTheRecipeKeepsAndTheDocumentShows()
        {
            selection.MakeCurrentSelection(RichSelection.MakeSelectedItemFromOccurrence(Occurrence("Bolt")));

            Assert.True(app.CommandContainer.ExecuteCommand("Trans_Context_ApplyDeleteAction").Success);

            Assert.Same(product, app.CadProduct);
            Assert.Null(Occurrence("Bolt"));
            Assert.NotNull(Occurrence("Bracket"));
            Assert.False((bool)app.CommandContainer.GetVariable(VariableNames.IsProjectSaved));
            using (var folder = new TestFolder())
            {
                string cax = folder.File("r.cax");
                Assert.True(recipe.SaveRecipeFile(cax, new ProgressTracker()));
                var read = (CadScriptDocument)CadScriptDocument.OpenRecipeFile(cax, false, out _, new ProgressTracker());
                IDeleteCmdArgs delete = read.FindFirstCommandWithName(CadCommandNames.DeleteCmd).CommandArgsList.OfType<IDeleteCmdArgs>().Single();
                Assert.Equal(EPartDeletionMode.EnableDeleteAllParts, delete.DeleteAction);
                Assert.Contains("deleteAction=\"EnableDeleteAllParts\"", File.ReadAllText(cax));
            }
        }

        [Fact]
        public void ARestructureTheRecipeModelCannotMakeIsRefusedAndALockedToolCannotApply()
        {
            selection.MakeCurrentSelection(RichSelection.MakeSelectedItemFromOccurrence(Occurrence("Bolt")));
            app.SetVariableInCommandContainer<IReorganizeSettings>(VariableNames.InspectorReorganizeSettings, new ReorganizeSettings { RestructureType = RestructureType.CreateAssembly });

            ICommandOutputArgs output = app.CommandContainer.ExecuteCommand("Trans_Context_ApplyDeleteAction");

            Assert.False(output.Success);
            Assert.Contains("RestructureProductCmd", output.ErrorMessage);
            Assert.NotNull(Occurrence("Bolt"));
            tool.CanEdit = false;
            Assert.False(app.CommandContainer.GetCommandInstance("Trans_Context_ApplyDeleteAction").CanExecute);
        }
    }
}
