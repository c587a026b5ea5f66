/*
 * Drives the inspection planning tab through its view model and its command container, then reads
 * the resulting plan from the product. The constructor builds two parts with Material attributes
 * and GD&T annotations and adds a query for Steel parts to the recipe. It sets the container's
 * recipe, document, renderer, selection and saved-flag variables, builds the tab controller and
 * only then calls InitializeCommands. The tests set automation options and run commands, either
 * through the view model or by name through the container. They then check the plan's numbering,
 * associations and fragment indexes, the balloon annotations and the saved flag.
 */
using System;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation;
using Selmevex.Core.Workstation.Controllers;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// The inspection planning tab over a recipe whose document holds a steel bracket with a
    /// feature control frame of two lines and a dimension, and a brass pin with a dimension; the
    /// recipe's query finds the steel parts. The tab's list of rows is filled with WPF images,
    /// so it is not filled here; the plan is read from the document.
    /// </summary>
    public class InspectionPlanningTests
    {
        private readonly CadScriptDocument recipe;
        private readonly ICadProduct product;
        /// <summary>
        /// Kept so the first test can select the query by its ActionId.
        /// </summary>
        private readonly QueryCmdArgs query;
        private readonly StandInAppController app;
        private readonly BasicSelection selection = new BasicSelection();
        private readonly InspectionPlanningViewModel viewModel;

        public InspectionPlanningTests()
        {
            var document = new CadDocument();
            product = document.GetProduct();
            product.CreateRootAssembly();
            // Bracket gets a two-line feature control frame, Flatness, and a one-line dimension,
            // Width; Pin gets a one-line dimension, Length.
            AddPart("Bracket", "Steel", ("Flatness", GdtType.FeatureControlFrame, 2), ("Width", GdtType.Dimension, 1));
            AddPart("Pin", "Brass", ("Length", GdtType.Dimension, 1));
            // Rebuilt once after both parts are added; the second test looks up the Width GD&T
            // occurrence in the result.
            product.RebuildOccurrenceTree();

            var steel = new QueryExpression();
            steel.AddGroup();
            steel.AddToken(new QueryToken { ObjectTypeId = StandardDynamicObjectTypes.ComponentType.Id, Lbaid = new LateBindingAttributeId(AttributeDataConnectorId.InvalidId, "Material"), Operator = QueryOperator.Equals, SearchText = "Steel" });
            query = new QueryCmdArgs(CadCommandNames.QueryCmd) { Name = "Steel parts", Query = steel };
            recipe = new CadScriptDocument { CadDocument = document };
            // The query is stored as a command arg of the recipe; the first test selects it by
            // that arg's ActionId.
            recipe.AddCommandArg(query);

            app = new StandInAppController(recipe);
            // Each value is cast to its interface, so T in SetVariableInCommandContainer is the
            // interface type rather than the concrete class.
            app.SetVariableInCommandContainer(VariableNames.Recipe, (ICadScriptDocument)recipe);
            app.SetVariableInCommandContainer(VariableNames.ProjectDoc, (ICadDocument)document);
            app.SetVariableInCommandContainer(VariableNames.RenderView, (ICoreRenderer)new StandInRenderer());
            app.SetVariableInCommandContainer(VariableNames.CoreSelectionList, (IBasicSelection)selection);
            // Starts as saved; the first test expects Apply to clear the flag.
            app.SetVariableInCommandContainer(VariableNames.IsProjectSaved, true);
            var controller = new InspectionPlanningTabController(selection, app, app.CommandContainer, new StandInInspectorView(), new StandInUser(), null);
            // Called after the controller is built; the tests then run commands such as
            // Trans_SplitInspectionCharacteristic by name through this container.
            app.CommandContainer.InitializeCommands();
            viewModel = controller.ViewModel;
        }

        /// <summary>
        /// Creates a part carrying Material, then one annotation per tuple with nominal 10, upper
        /// tolerance 0.2, lower 0.1, the given line count and a Zone attribute, and finally places
        /// an instance in the root assembly; the constructor rebuilds the occurrence tree
        /// afterwards.
        /// </summary>
        private void AddPart(string name, string material, params (string Name, GdtType Type, int Lines)[] gdts)
        {
            ICadPart part = product.CreateCadPart();
            part.Name = name;
            part.AddImportedAttributeValue("Material", material, 3);
            part.FinishAttributeImport(3, new string[0]);
            foreach (var (gdtName, type, lines) in gdts)
            {
                var gdt = part.CreateCadGdtAnnotation(gdtName, type);
                gdt.Name = gdtName;
                gdt.NominalValue = "10";
                gdt.UpperTolerance = "0.2";
                gdt.LowerTolerance = "0.1";
                // The line count decides splitting: Flatness with 2 lines splits into 1.1 and 1.2
                // with fragment indexes 0 and 1, while Width with 1 line cannot be split.
                gdt.NumberOfLines = lines;
                part.AddGdt(gdt);
                // Zone becomes Z plus the name, for example ZFlatness, which is the value the
                // requirement text template reads.
                gdt.AddImportedAttributeValue("Zone", "Z" + gdt.Name, 3);
                gdt.FinishAttributeImport(3, new string[0]);
            }

            ICadInstance instance = product.CreateCadInstance();
            instance.ReferencedEntity = part;
            instance.Name = name;
            product.RootAssembly.AddInstance(instance);
        }

        /// <summary>
        /// Evaluated anew on each use, so every assert sees the plan as it stands after the latest
        /// command.
        /// </summary>
        private EvaluatedInspectionPlanningRecord[] Plan => product.InspectionPlanning.InspectionPlan.ToArray();

        /// <summary>
        /// Single throws if no record, or more than one, has the number.
        /// </summary>
        private EvaluatedInspectionPlanningRecord Numbered(string number) => Plan.Single(r => r.Number == number);

        [Fact]
        public void AQueryGeneratesCharacteristicsForItsGdtWhichAreSplitAndDeleted()
        {
            // Selecting the query makes Apply work on what it finds: the Steel Bracket yields
            // Flatness and Width as records 1 and 2, and the Brass Pin yields none.
            selection.Add(new SelectedItem(EntityType.Query, query.ActionId));
            viewModel.InspectionClassAutomation = "Major";
            viewModel.IsRequirementTextAutomationEnabled = true;
            // The expression in triple braces joins Zone, text and the number 2; for Flatness it
            // gives Check ZFlatness (2 lines).
            viewModel.RequirementTextAutomation = "Check {{{ Zone + ' (' + 2 + ' lines)' }}}";
            viewModel.GenerateCharacteristics = true;

            viewModel.ApplyCommand.Execute(null);

            Assert.True(viewModel.IsAutomationEditable);
            Assert.Equal(new[] { "1", "2" }, Plan.Select(r => r.Number));
            var flatness = Numbered("1");
            // The limits are nominal plus the upper tolerance and nominal minus the lower: 10 +
            // 0.2 = 10.2 and 10 - 0.1 = 9.9.
            Assert.Equal(new object[] { "FeatureControlFrame", "Major", "10.2", "9.9", "Check ZFlatness (2 lines)" },
                new object[] { flatness.Details.Type, flatness.Details.InspectionClass, flatness.Details.UpperSpecificationLimit, flatness.Details.LowerSpecificationLimit, flatness.Details.RequirementText });
            Assert.Equal("Flatness", ((ICadGdtOccurrence)flatness.Associations.Single()).Gdt.Name);
            // Each record gets one balloon annotation named after its Id, so two exist after
            // Apply.
            Assert.Equal(2, product.RootAssembly.GdtAnnotations.Count(g => g.IsBalloon && Plan.Any(r => r.Id.ToString() == g.Name)));
            Assert.False((bool)app.CommandContainer.GetVariable(VariableNames.IsProjectSaved));

            // The split runs by command name with the record's Id as its argument.
            app.CommandContainer.ExecuteCommand("Trans_SplitInspectionCharacteristic", flatness.Id);

            Assert.Equal(new[] { "1", "1.1", "1.2", "2" }, Plan.Select(r => r.Number));
            // Both children hang under Flatness, one per line, with fragment indexes 0 and 1.
            Assert.Equal(new[] { 0, 1 }, Plan.Where(r => r.ParentId == flatness.Id).Select(r => r.DetailedAssociations.Single().EntityFragmentIndex));

            // After 1.1 is deleted, the former 1.2 is renumbered 1.1 but keeps fragment index 1.
            // Three balloons remain, one for each of records 1, 1.1 and 2.
            viewModel.DeleteCharacteristicCommand.Execute(new InspectionCharacteristic(Numbered("1.1").Id, viewModel, null));

            Assert.Equal(new[] { "1", "1.1", "2" }, Plan.Select(r => r.Number));
            Assert.Equal(1, Numbered("1.1").DetailedAssociations.Single().EntityFragmentIndex);
            Assert.Equal(3, product.RootAssembly.GdtAnnotations.Count(g => g.IsBalloon));
        }

        [Fact]
        public void ACharacteristicOfOneFeatureIsNotSplitAndTheSelectionIsAddedAsACharacteristic()
        {
            var width = product.AllNonComponentOccurrences.OfType<ICadGdtOccurrence>().Single(o => o.Gdt.Name == "Width");
            // The Width dimension's occurrence is selected directly; once the tab is enabled,
            // AddCharacteristic turns that selection into the plan's only record.
            selection.Add(RichSelection.MakeSelectedItemFromOccurrence(width));

            viewModel.IsEnabled = true;
            viewModel.AddCharacteristicCommand.Execute(null);
            var added = Plan.Single();
            // Splitting a one-line dimension fails and leaves the plan with its single record.
            var split = app.CommandContainer.ExecuteCommand("Trans_SplitInspectionCharacteristic", added.Id);

            // The new record's Id is published in the container under
            // CreatedInspectionCharacteristicId.
            Assert.Equal((Guid)app.CommandContainer.GetVariable(VariableNames.CreatedInspectionCharacteristicId), added.Id);
            Assert.Same(width, added.Associations.Single());
            Assert.False(split.Success);
            Assert.Single(Plan);
        }

        [Fact]
        public void ARequirementTextTemplateAtFaultIsShownWithItsPlace()
        {
            viewModel.IsRequirementTextAutomationEnabled = true;
            // The template ends in + with nothing after it, so parsing stops at the closing
            // braces.
            viewModel.RequirementTextAutomation = "{{{ 'Check ' + }}}";

            Assert.True(viewModel.HasRequirementTextAutomationWarning);
            // The warning holds the message, then the template on its own line, then a caret. The
            // 15 spaces put the caret under the 16th character of {{{ 'Check ' + }}}, which is the
            // first closing brace.
            Assert.Equal("Unexpected '}':\n{{{ 'Check ' + }}}\n" + new string(' ', 15) + "^", viewModel.RequirementTextAutomationWarning);

            // Putting the Zone attribute after + makes the template valid and clears the warning.
            viewModel.RequirementTextAutomation = "{{{ 'Check ' + Zone }}}";

            Assert.False(viewModel.HasRequirementTextAutomationWarning);
        }
    }
}
