/*
 * These tests drive a views panel through its view model's commands and check the effects in the
 * recipe, the product's user-defined views, the shared selections, the renderer's camera and the
 * saved flag. The constructor builds a document with a bolt and a nut, registers two named views,
 * and stores the shared objects in the app's command container under VariableNames keys. It then
 * creates the controller and raises ProjectLoad so the view model lists the views. xUnit builds a
 * new instance for each test, so no state carries over between tests.
 */
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Workstation;
using Selmevex.Core.Workstation.Controllers;
using Selmevex.Core.Workstation.LegacyCommands;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// The Views panel (ViewsController and its commands) over a recipe whose document holds a
    /// bolt and a nut and two named views: "Front" shows the bolt, "Top" shows both and moves the
    /// nut. The 3D view, the tree and the user are stand-ins; WPF is not needed.
    /// </summary>
    public class ViewsPanelTests
    {
        private readonly CadScriptDocument recipe;
        private readonly ICadProduct product;
        private readonly ICadPartOccurrence bolt;
        private readonly ICadPartOccurrence nut;
        private readonly StandInAppController app;
        private readonly StandInRenderer renderer = new StandInRenderer();
        private readonly StandInTree tree = new StandInTree();
        private readonly StandInUser user = new StandInUser();
        /// <summary>
        /// This instance and viewSelection go both into the command container and into the
        /// controller, so tests can read back what the commands write into them.
        /// </summary>
        private readonly BasicSelection selection = new BasicSelection();
        private readonly ViewSelection viewSelection = new ViewSelection();
        private readonly ViewsViewModel viewModel;

        public ViewsPanelTests()
        {
            var document = new CadDocument();
            product = TestProducts.WithParts(document, "Bolt", "Nut");
            // The Single calls below throw unless exactly one occurrence is named "Bolt" and
            // exactly one is named "Nut".
            var occurrences = product.OccurrencesNotDeleted.OfType<ICadPartOccurrence>().ToList();
            bolt = occurrences.Single(o => o.DagComponent.Name == "Bolt");
            nut = occurrences.Single(o => o.DagComponent.Name == "Nut");

            recipe = new CadScriptDocument { CadDocument = document };
            AddView("Front", new Vector3d(0, -10, 0), bolt);
            // AddView skips registering "Top", so the nut's placement, a translation of 5 along Z,
            // is attached before the view is added to the recipe at the end of this block.
            var top = AddView("Top", new Vector3d(0, 0, 10), bolt, nut);
            var moved = new Matrix4x4();
            moved.SetTranslate(new Vector3d(0, 0, 5));
            top.AddPlacement(nut.Fingerprint, new PlacementInfo(moved, new Matrix4x4(), new Matrix4x4(), new Matrix4x4()));
            recipe.AddView(top, product, new ProgressTracker());

            app = new StandInAppController(recipe);
            // The casts fix the interface type under which each object is handed to the container.
            app.SetVariableInCommandContainer(VariableNames.Recipe, (ICadScriptDocument)recipe);
            app.SetVariableInCommandContainer(VariableNames.ProjectDoc, (ICadDocument)document);
            app.SetVariableInCommandContainer(VariableNames.ViewSelection, viewSelection);
            app.SetVariableInCommandContainer(VariableNames.RenderView, (ICoreRenderer)renderer);
            app.SetVariableInCommandContainer(VariableNames.TreeObjectProvider, (ITreeObjectProvider)tree);
            app.SetVariableInCommandContainer(VariableNames.CoreSelectionList, (IBasicSelection)selection);
            // Starting with true lets tests see that a change clears it, as asserted after adding
            // a view and after setting a default.
            app.SetVariableInCommandContainer(VariableNames.IsProjectSaved, true);

            var controller = new ViewsController(new StandInViewsView(), app, renderer, selection, new GoToCameraPositionCommand(), user,
                                                 viewSelection, tree, new StandInWindowManager());
            viewModel = controller.ViewModel;
            // Raised after the controller exists, so the view model fills ViewItems with "Front"
            // and "Top".
            app.Raise(BrokeredEventType.ProjectLoad);
        }

        /// <summary>
        /// Builds a shaded view with the given camera position and marks each occurrence's
        /// fingerprint as shown; every view except "Top" goes into the recipe at once.
        /// </summary>
        private INamedView AddView(string name, Vector3d cameraPosition, params ICadOccurrence[] shown)
        {
            var view = new NamedView(name, RenderMode.Shaded, 0, recipe.CadDocument, null) { Position = cameraPosition };
            foreach (var occurrence in shown)
                view.AddEntityToShow(occurrence.Fingerprint);
            if (name != "Top")
                recipe.AddView(view, product, new ProgressTracker());
            return view;
        }

        /// <summary>
        /// Throws if no item, or more than one, carries the name, so tests look items up only while
        /// names are unique.
        /// </summary>
        private ViewItem Item(string name) => viewModel.ViewItems.Single(i => i.ViewName == name);

        /// <summary>
        /// Matches on PublishedName, while some assertions compare Name instead.
        /// </summary>
        private INamedView DocumentView(string name) => product.UserDefinedViews.Single(v => v.PublishedName == name);

        private string[] Names => viewModel.ViewItems.Select(i => i.ViewName).ToArray();

        /// <summary>
        /// Reads the flag back from the container; the cast assumes a bool was stored.
        /// </summary>
        private bool IsProjectSaved => (bool)app.CommandContainer.GetVariable(VariableNames.IsProjectSaved);

        [Fact]
        public void AddingAViewCapturesWhatThe3DViewShowsIntoTheRecipeAndDocumentAndStartsItsRename()
        {
            Assert.Equal(new[] { "Front", "Top" }, Names);
            // Only the nut is shown, and the camera sits at z = 5, so the new view should capture
            // exactly that fingerprint and position, and the recipe's view count goes from 2 to 3.
            tree.Shown.Add(nut.Id);
            renderer.SetCameraSettings(new CameraSettings { Position = new Vector3d(3, 4, 5) });

            viewModel.AddCommand.Execute(null);

            Assert.Equal(new[] { "Front", "Top", "View 1" }, Names);
            Assert.Same(Item("View 1"), viewModel.SelectedItem);
            Assert.Same(Item("View 1"), viewModel.RenamingItem);
            INamedView captured = DocumentView("View 1");
            Assert.Equal(new[] { nut.Fingerprint }, captured.EntitiesToShow);
            Assert.Equal(5, captured.Position.Z);
            Assert.Equal(3, recipe.Views.Count);
            Assert.False(IsProjectSaved);
        }

        [Fact]
        public void AViewOfPartOfACollapsedAssemblyIsRefusedAndOneOfAllOfItIsTaken()
        {
            // With the root assembly collapsed, showing only the bolt is refused with one error
            // and no new view; showing both parts yields a view listing the root occurrence's
            // fingerprint instead of the two parts.
            product.RootAssembly.CollapseOnExport = true;
            tree.Shown.Add(bolt.Id);

            viewModel.AddCommand.Execute(null);

            Assert.Single(user.Errors);
            Assert.Equal(new[] { "Front", "Top" }, Names);

            tree.Shown.Add(nut.Id);
            viewModel.AddCommand.Execute(null);

            Assert.Equal(new[] { product.RootOccurrence.Fingerprint }, DocumentView("View 1").EntitiesToShow);
        }

        [Fact]
        public void SettingADefaultViewLeavesItTheOnlyDefaultAndSettingItAgainClearsIt()
        {
            viewModel.SelectedItem = Item("Top");
            viewModel.SetAsDefaultCommand.Execute(null);
            // The second execution acts on the context item "Front" rather than the selected
            // "Top"; Update refreshes the items' IsDefault flags from the product.
            Item("Front").IsContextItem = true;
            viewModel.SetAsDefaultCommand.Execute(null);
            viewModel.Update();

            Assert.Equal("Front", product.GetDefaultView().Name);
            Assert.True(Item("Front").IsDefault);
            Assert.False(Item("Top").IsDefault);
            Assert.False(IsProjectSaved);

            // "Front" is still the context item and already the default, so this run clears the
            // default.
            viewModel.SetAsDefaultCommand.Execute(null);

            Assert.Null(product.GetDefaultView());
        }

        [Fact]
        public void RenamingAViewRenamesItInTheDocumentAndARepeatedNameIsRefused()
        {
            // Editing ViewName only changes the panel item; RenameCommand carries the change into
            // the recipe and the document.
            Item("Top").ViewName = "Side";
            viewModel.RenameCommand.Execute(Item("Side"));
            viewModel.Update();

            Assert.Equal(new[] { "Front", "Side" }, Names);
            Assert.NotNull(recipe.GetViewByName("Side"));
            Assert.Equal(2, product.OccurrencesNotDeleted.OfType<ICadPartOccurrence>().Count());

            Item("Side").ViewName = "Front";
            // After this edit two items read "Front" and none reads "Side", so Item() would throw
            // and the item is taken by index.
            viewModel.RenameCommand.Execute(viewModel.ViewItems[1]);

            // The refused rename restores the item's old name and leaves the document's names as
            // they were.
            Assert.Equal("Side", viewModel.ViewItems[1].ViewName);
            Assert.Single(user.Errors);
            Assert.Equal(new[] { "Front", "Side" }, product.UserDefinedViews.Select(v => v.PublishedName));
        }

        [Fact]
        public void DeletingTheShownViewRemovesItFromRecipeDocumentAndPanel()
        {
            viewModel.SelectedItem = Item("Front");

            viewModel.DeleteCommand.Execute(Item("Front"));

            Assert.Equal(new[] { "Top" }, Names);
            Assert.Equal(new[] { "Top" }, recipe.Views.Select(v => v.Name));
            Assert.Equal(new[] { "Top" }, product.UserDefinedViews.Select(v => v.Name));
            // Deleting the selected view also resets the shared view selection.
            Assert.Equal(ViewId.InvalidId, viewSelection.ViewId);
        }

        [Fact]
        public void DroppingAViewOnAnotherMovesItThereInDocumentAndPanel()
        {
            // The dragged item comes first and the drop target second; "Top" takes the target's
            // place.
            viewModel.Reorder(Item("Top"), Item("Front"));

            Assert.Equal(new[] { "Top", "Front" }, Names);
            Assert.Equal(new[] { "Top", "Front" }, product.UserDefinedViews.Select(v => v.Name));
        }

        [Fact]
        public void MovingTheCameraOfAShownViewMarksItChangedAndUpdatingStoresTheNewCamera()
        {
            viewModel.SelectedItem = Item("Front");
            // While ChangingView is true, a camera change does not mark the shown view dirty.
            renderer.ChangingView = true;
            renderer.SetCameraSettings(DocumentView("Front"));
            renderer.ChangingView = false;
            Assert.False(Item("Front").IsDirty);

            tree.Shown.Add(bolt.Id);
            tree.Shown.Add(nut.Id);
            renderer.SetCameraSettings(new CameraSettings { Position = new Vector3d(1, 2, 3) });
            Assert.True(Item("Front").IsDirty);

            // Capture stores the new camera (z = 3) and, with both parts shown, the root
            // occurrence's fingerprint, then clears the dirty mark.
            viewModel.CaptureCommand.Execute(null);

            Assert.False(Item("Front").IsDirty);
            Assert.Equal(3, DocumentView("Front").Position.Z);
            Assert.Equal(new[] { product.RootOccurrence.Fingerprint }, DocumentView("Front").EntitiesToShow);
        }

        [Fact]
        public void GoingToAViewsCameraMovesTheCameraOfThe3DView()
        {
            Item("Top").IsContextItem = true;

            viewModel.GoToCameraPositionCommand.Execute(null);

            // The Top view was created with its camera at z = 10.
            Assert.Equal(10, renderer.CameraSettings.Position.Z);
        }

        [Fact]
        public void TheViewsPlacedAndHiddenOccurrencesCanBeSelected()
        {
            Item("Top").IsContextItem = true;
            // "Top" places only the nut; "Front" shows only the bolt, so its hidden occurrence is
            // the nut, and the second command replaces the selection rather than adding to it.
            viewModel.SelectPlacedOccurrencesCommand.Execute(null);
            Assert.Equal(new[] { nut.Id }, selection.Select(i => i.EntityId));

            Item("Front").IsContextItem = true;
            viewModel.SelectHiddenOccurrencesCommand.Execute(null);
            Assert.Equal(new[] { nut.Id }, selection.Select(i => i.EntityId));
        }

        [Fact]
        public void TheNumericCameraEditorStartsFromThe3DViewsCameraAndAppliesWhatIsTyped()
        {
            renderer.SetCameraSettings(new CameraSettings { Position = new Vector3d(0, 0, 7) });

            viewModel.ShowNumericCameraEditorCommand.Execute(null);
            Assert.True(viewModel.IsNumericCameraEditorOpen);
            // The editor holds a copy of the 3D view's camera: typing z = 9 leaves the renderer at
            // 7 until Edit3DViewCommand applies it.
            viewModel.NumericCameraSettings.Position = new Vector3d(0, 0, 9);
            Assert.Equal(7, renderer.CameraSettings.Position.Z);
            viewModel.Edit3DViewCommand.Execute(viewModel.NumericCameraSettings);

            Assert.Equal(9, renderer.CameraSettings.Position.Z);
        }
    }
}
