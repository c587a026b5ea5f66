/*
 * Builds a process planning tab controller over a recipe whose CAD document holds three named part
 * occurrences, then drives its view model directly and checks what the recipe and product keep.
 * The shared services are registered as variables in the app's command container before the
 * controller and its commands are created. Tests read the plan back through Steps and Names, so
 * both step order and nesting are checked. xUnit makes a new instance per test, so each test
 * starts with an empty recipe, renderer, tree and user record.
 */
using System;
using System.Data;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Workstation;
using Selmevex.Core.Workstation.Controllers;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// The process planning tab over a recipe whose document holds a frame, a wheel and a seat.
    /// Choosing a step in the tab reads the keyboard through WPF, which does not load here, so
    /// the tests leave the step unchosen.
    /// </summary>
    public class ProcessPlanningTests
    {
        /// <summary>
        /// Data source name that switches the tab from a workspace table to a plan typed as text.
        /// </summary>
        private const string UserDefinedPlan = "Create Process Steps Here";
        private readonly CadScriptDocument recipe;
        private readonly ICadProduct product;
        private readonly StandInAppController app;
        private readonly StandInRenderer renderer = new StandInRenderer();
        private readonly StandInTree tree = new StandInTree();
        private readonly StandInUser user = new StandInUser();
        private readonly ViewSelection viewSelection = new ViewSelection();
        private readonly ProcessPlanningViewModel viewModel;

        public ProcessPlanningTests()
        {
            var document = new CadDocument();
            product = TestProducts.WithParts(document, "Frame", "Wheel", "Seat");
            recipe = new CadScriptDocument { CadDocument = document };
            app = new StandInAppController(recipe);
            // Each cast sets the declared type the value is passed as when it is stored.
            app.SetVariableInCommandContainer(VariableNames.Recipe, (ICadScriptDocument)recipe);
            app.SetVariableInCommandContainer(VariableNames.ProjectDoc, (ICadDocument)document);
            app.SetVariableInCommandContainer(VariableNames.RenderView, (ICoreRenderer)renderer);
            app.SetVariableInCommandContainer(VariableNames.TreeObjectProvider, (ITreeObjectProvider)tree);
            app.SetVariableInCommandContainer(VariableNames.CoreSelectionList, (IBasicSelection)new BasicSelection());
            app.SetVariableInCommandContainer(VariableNames.ViewSelection, viewSelection);
            app.SetVariableInCommandContainer(VariableNames.IsProjectSaved, true);
            var treeControl = new StandInTreeControl();
            // The same treeControl object fills both tree parameters.
            var controller = new ProcessPlanningTabController(new BasicSelection(), app, app.CommandContainer, new StandInInspectorView(), treeControl, treeControl,
                                                              user, renderer, new RenderController(renderer, app), new AnimationEngine(null, null));
            // Commands are initialized only after the controller exists and all variables are set.
            app.CommandContainer.InitializeCommands();
            viewModel = controller.ViewModel;
        }

        /// <summary>
        /// Single throws unless exactly one occurrence carries the name, so part names must stay
        /// unique in the test product.
        /// </summary>
        private ICadPartOccurrence Occurrence(string name) => product.Occurrences.OfType<ICadPartOccurrence>().Single(o => o.DagComponent.Name == name);

        /// <summary>
        /// Flattens one level only: each top-level step is followed by its direct children. For the
        /// typed plan, Frame with children Front and Rear, then Seat, gives Frame, Front, Rear,
        /// Seat.
        /// </summary>
        private ProcessStep[] Steps => viewModel.ProcessPlan.SelectMany(s => new[] { s }.Concat(s.Children)).ToArray();

        private string[] Names => Steps.Select(s => s.Process.ToString()).ToArray();

        /// <summary>
        /// Turns editing on, sets the text, then turns editing off to commit it. A refused commit
        /// leaves the view model in edit mode.
        /// </summary>
        private void EditTable(string text)
        {
            viewModel.ToggleEditing();
            viewModel.TableText = text;
            viewModel.ToggleEditing();
        }

        [Fact]
        public void AProcessPlanOfAWorkspaceTableIsShownAsStepsWithTheirAssignments()
        {
            // Columns give the step name, its nesting level and a description.
            var table = new DataTable();
            table.Columns.Add("Operation");
            table.Columns.Add("Level", typeof(int));
            table.Columns.Add("Description");
            table.Rows.Add("Weld", 1, "Welder");
            table.Rows.Add("Tack", 3, "Torch");
            // Tack sits at level 3 directly under a level 1 step. The test expects it to show with
            // ActualLevel 2, alongside Fill.
            table.Rows.Add("Fill", 2, "Wire");
            table.Rows.Add("Mount", 1, "Wrench");
            // The import is keyed by 4, and FinishAttributeImport is called with that same key.
            recipe.CadDocument.Workspace.AddImportedAttributeValue("Assembly Steps", table, 4);
            recipe.CadDocument.Workspace.FinishAttributeImport(4, new string[0]);
            recipe.AssignToProcessStep("Mount", Occurrence("Wheel"), true);
            // Paint names no row in the table, so its assignment should appear as orphaned.
            recipe.AssignToProcessStep("Paint", Occurrence("Seat"), true);

            viewModel.ProcessPlanDataSource = "Assembly Steps";

            Assert.Equal(new[] { "Weld", "Tack", "Fill", "Mount" }, Names);
            Assert.Equal(new[] { 1, 2, 2, 1 }, Steps.Select(s => s.ActualLevel));
            Assert.Equal("Torch", Steps[1].Description.ToString());
            Assert.True(viewModel.IsReadOnly);
            Assert.Equal(new[] { false, false, false, true }, Steps.Select(s => s.HasAssignments));
            Assert.Equal(new[] { "Paint" }, viewModel.OrphanedStepAssignments.Select(s => s.ToString()));
            var plan = product.ProcessPlanning;
            // Only the Wheel occurrence is expected in the buildout for Mount at level 1.
            Assert.Equal(new[] { Occurrence("Wheel").Id }, plan.GetOccurrenceIdsInBuildout(plan.GetLateBoundProcessPlanInformation(product), "Mount", 1, true));
        }

        [Fact]
        public void AProcessPlanTypedAsTextIsKeptInTheRecipeAndReadsBackAsTheSameText()
        {
            // Choosing the user-defined source opens edit mode at once, so no toggle is needed
            // before typing.
            viewModel.ProcessPlanDataSource = UserDefinedPlan;
            Assert.True(viewModel.IsEditMode);
            // Rows are split by newline and fields by tab: name, level and an optional
            // description. Front and Rear at level 2 nest under Frame, which leaves two top-level
            // steps.
            viewModel.TableText = "Frame\t1\tWeld the frame\nFront\t2\nRear\t2\tFit the wheel\nSeat\t1";
            viewModel.ToggleEditing();

            Assert.False(viewModel.IsEditMode);
            Assert.Equal(new[] { "Frame", "Front", "Rear", "Seat" }, Names);
            Assert.Equal(2, viewModel.ProcessPlan.Count);
            Assert.Equal("Fit the wheel", Steps[2].Description.ToString());
            Assert.Equal(4, recipe.ProcessPlanningUserDefinedTable.Rows.Count);

            viewModel.ToggleEditing();

            // Read-back joins rows with Environment.NewLine even though the input used \n. Rows
            // without a description carry no trailing tab.
            Assert.Equal("Frame\t1\tWeld the frame" + Environment.NewLine + "Front\t2" + Environment.NewLine + "Rear\t2\tFit the wheel" + Environment.NewLine + "Seat\t1", viewModel.TableText);
        }

        [Fact]
        public void AStepNamedTwiceIsRefusedWithItsRowsAndTheTextStaysInEdit()
        {
            viewModel.ProcessPlanDataSource = UserDefinedPlan;
            // The error counts rows from 1, so the repeated Frame is reported at rows 1 and 3.
            viewModel.TableText = "Frame\nSeat\nFrame";
            viewModel.ToggleEditing();

            Assert.True(viewModel.IsEditMode);
            Assert.StartsWith("Process step 'Frame' occurs at row 1 and row 3.", user.Errors.Single());

            viewModel.TableText = "Frame\nSeat";
            viewModel.ToggleEditing();
            recipe.AssignToProcessStep("Seat", Occurrence("Seat"), true);
            // The Seat assignment survives a re-edit that adds Check, so assignments follow the
            // step name rather than its row.
            EditTable("Frame\nSeat\nCheck");

            Assert.Equal(new[] { false, true, false }, Steps.Select(s => s.HasAssignments));
        }

        [Fact]
        public void AFrameCapturesThe3DViewAndAfterTheViewIsMovedUpdateTakesTheNewCamera()
        {
            // Only ids in tree.Shown are expected among the entities a new frame captures.
            tree.Shown.Add(Occurrence("Frame").Id);
            viewModel.AddSequencePressed();
            var sequence = viewModel.AnimationSequences.Single();
            // The camera is set before the frame is made, so the frame records position (1, 2, 3).
            renderer.SetCameraSettings(new CameraSettings { Position = new Vector3d(1, 2, 3) });

            viewModel.NullItemPressed(sequence);
            var frame = sequence.Frames.First();

            // After the press the sequence holds two frames. The first is the one holding the
            // captured view.
            Assert.Equal(2, sequence.Frames.Count);
            Assert.Equal(new[] { Occurrence("Frame").Fingerprint }, frame.ContainedView.EntitiesToShow);
            Assert.False(frame.IsDirty);

            // Moving the camera away from the captured view is expected to mark the frame dirty.
            renderer.SetCameraSettings(new CameraSettings { Position = new Vector3d(7, 8, 9) });

            Assert.True(frame.IsDirty);
            viewModel.AnimationFrameUpdatePressed(viewModel.SelectedAnimationFrameInfo);

            Assert.Equal(9, frame.ContainedView.Position.Z);
            Assert.False(frame.IsDirty);
            // Update must write the new camera to both the frame's view and the product's stored
            // animation frame.
            Assert.Equal(9, product.GetAnimationFrameById(sequence.Id, frame.ContainedView.ViewId).CameraSettings.Position.Z);
            Assert.Same(sequence, recipe.Animations.Single());
        }

        [Fact]
        public void MovingASequenceDownWithNoFrameChosenLeavesItWhereItIs()
        {
            viewModel.AddSequencePressed();
            var sequence = viewModel.AnimationSequences.Single();

            // With no frame chosen, the command is expected to leave the sequence order unchanged.
            viewModel.MoveAnimationDownCommand.Execute(null);

            Assert.Same(sequence, viewModel.AnimationSequences.Single());
            Assert.Same(sequence, recipe.Animations.Single());
        }
    }
}
