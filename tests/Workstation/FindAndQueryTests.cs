/*
 * Exercises the Find and Query controllers over one shared setup: the constructor builds a product
 * of three parts, gives each a Material attribute, marks the Bolt occurrence deleted and wraps the
 * document in a recipe held by the app controller. Each test builds its controller on that app,
 * the shared selection, the type filter and the document structure model. It then drives the view
 * model's commands and reads the results back as names through Selected. The Find tests check name
 * and attribute matching; the Query tests check where a query is stored and that locked editing
 * adds nothing.
 */
using System.Linq;
using System.Windows.Forms;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation;
using Selmevex.Core.Workstation.Controllers;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// The Find and Query panels' controllers over a document of three parts (a steel bracket, a
    /// brass pin and a steel bolt, whose only occurrence is deleted) with the recipe that holds it.
    /// </summary>
    public class FindAndQueryTests
    {
        private readonly CadScriptDocument recipe;
        private readonly ICadProduct product;
        private readonly StandInAppController app;
        /// <summary>
        /// Shared by the controllers and by Selected; xUnit makes a new instance of the class for
        /// each test, so every test starts with an empty selection.
        /// </summary>
        private readonly BasicSelection selection = new BasicSelection();
        private readonly DocumentStructureViewModel documentStructure = new DocumentStructureViewModel();
        private readonly ObjectTypeFilter filter = new ObjectTypeFilter(new StandInWindowManager());

        public FindAndQueryTests()
        {
            var document = new CadDocument();
            product = TestProducts.WithParts(document, "Bracket", "Pin", "Bolt");
            foreach (var (name, material) in new[] { ("Bracket", "Steel"), ("Pin", "Brass"), ("Bolt", "Steel") })
            {
                ICadPart part = product.Parts.Single(p => p.Name == name);
                // Steel goes on Bracket and Bolt and Brass on Pin, so a Material equals Steel
                // query counts two parts and a search for brass finds one.
                part.AddImportedAttributeValue("Material", material, 3);
                part.FinishAttributeImport(3, new string[0]);
            }

            // Only the Bolt occurrence is marked deleted; the part keeps its Steel material, and
            // the Steel query below still counts and selects Bolt.
            product.InstancesNotDeleted.Single(i => i.Name == "Bolt").IsDeleted = true;
            recipe = new CadScriptDocument { CadDocument = document };
            app = new StandInAppController(recipe);
        }

        /// <summary>
        /// Maps each selected item back to its entity's name through the product and sorts the
        /// names, so the asserts compare alphabetical lists whatever order the selection holds.
        /// </summary>
        private string[] Selected => selection.Select(item => product.EntityById(item.EntityId).Name).OrderBy(n => n).ToArray();

        private static QueryExpression MaterialIs(string material)
        {
            // A group is added before the token; the token compares the component type's Material
            // attribute, with AttributeDataConnectorId.InvalidId as the connector, for equality
            // with the given text.
            var expression = new QueryExpression();
            expression.AddGroup();
            expression.AddToken(new QueryToken { ObjectTypeId = StandardDynamicObjectTypes.ComponentType.Id, Lbaid = new LateBindingAttributeId(AttributeDataConnectorId.InvalidId, "Material"), Operator = QueryOperator.Equals, SearchText = material });
            return expression;
        }

        [Fact]
        public void FindListsTheEntitiesNamedLikeTheTextOfTheTypeChosenLeavingTheDeletedOutAndSelectsThem()
        {
            var viewModel = new FindViewModel();
            // The controller is not kept; it is built with the view model, and the test then works
            // only through that view model's commands.
            new FindController(new StandInFindView(), app, selection, viewModel, filter, documentStructure);
            viewModel.SelectedObjectType = StandardDynamicObjectTypes.ComponentOccurrenceType;
            // The padded lowercase text is expected to find only Bracket: Pin has no b and the
            // Bolt occurrence is deleted, so the match ignores case and the surrounding spaces.
            viewModel.SearchText = " b ";

            viewModel.FindCommand.Execute(null);

            Assert.Equal(new[] { "Bracket" }, viewModel.Results.Select(r => r.Name));
            viewModel.SelectResultsCommand.Execute(null);
            Assert.Equal(new[] { "Bracket" }, Selected);
            // The selected item is a part occurrence, which matches the occurrence type chosen
            // before the search.
            Assert.Equal(EntityType.PartOccurrence, selection.Single().TypeOfEntity);
        }

        [Fact]
        public void FindLooksInAttributeValuesOnlyWhenAsked()
        {
            // No part is named like brass, so the first Find returns nothing; only once
            // SearchAttributeValues is set does the Pin's Brass material match.
            var viewModel = new FindViewModel { SelectedObjectType = StandardDynamicObjectTypes.ComponentType, SearchText = "brass" };
            new FindController(new StandInFindView(), app, selection, viewModel, filter, documentStructure);

            viewModel.FindCommand.Execute(null);
            Assert.Empty(viewModel.Results);

            viewModel.SearchAttributeValues = true;
            viewModel.FindCommand.Execute(null);
            Assert.Equal(new[] { "Pin" }, viewModel.Results.Select(r => r.Name));
        }

        [Fact]
        public void AQueryAddedAndGivenAnExpressionIsTheRecipesAndTheDocumentsAndSelectsWhatItFinds()
        {
            var controller = new QueryController(new StandInQueryView(), new StandInQueryView(), new StandInQueryView(), app, new ImageList(), selection, filter, documentStructure, new MainWindowViewModel());
            var viewModel = controller.ViewModel;

            // The category is the command's parameter; the new query is named Query 1, becomes
            // SelectedQuery and is the only entry in ViewQueries.
            viewModel.AddQueryCommand.Execute(QueryCategory.View);
            QueryItem added = viewModel.SelectedQuery;
            Assert.Equal("Query 1", added.Name);
            Assert.Same(added, viewModel.ViewQueries.Single());
            // Renaming and setting the expression also stores the query in the recipe and in the
            // product, as the asserts that follow expect.
            viewModel.UpdateQuery(added, "Steel", MaterialIs("Steel"));

            QueryItem steel = viewModel.ViewQueries.Single();
            Assert.Equal("Steel", steel.Name);
            // Two: Bracket and Bolt are Steel, even though the Bolt occurrence is deleted.
            Assert.Equal(2, steel.ResultCount);
            Assert.Equal("Steel", recipe.Queries.Single().Name);
            Assert.Equal("Steel", product.Queries.Single().Name);
            viewModel.SelectResultsCommand.Execute(steel);
            Assert.Equal(new[] { "Bolt", "Bracket" }, Selected);

            // Deleting removes the query from the recipe and from the view's list.
            viewModel.DeleteQueryCommand.Execute(steel);
            Assert.Empty(recipe.Queries);
            Assert.Empty(viewModel.ViewQueries);
        }

        [Fact]
        public void QueriesAreNotChangedWhileEditingIsLocked()
        {
            // Only the edit lock matters here, so null is passed for the second and third views.
            var controller = new QueryController(new StandInQueryView(), null, null, app, new ImageList(), selection, filter, documentStructure, new MainWindowViewModel());
            controller.ViewModel.CanEdit = false;

            // With CanEdit false, adding a query (null category) must leave the recipe without
            // queries.
            controller.ViewModel.AddQueryCommand.Execute(null);

            Assert.Empty(recipe.Queries);
        }
    }
}
