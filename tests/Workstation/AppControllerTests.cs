/*
 * Tests the application controller through its command container, set up in the constructor with a
 * user input object that records errors and answers save prompts, a window manager, a renderer and
 * the save command. A listener collects brokered events in order. Each test runs project commands
 * by name, mostly through Run, then checks the controller's document, recipe, current file name
 * and saved flag, the events raised and the errors shown to the user. Together the tests cover
 * opening a recipe, saving it as a .cpx project and reopening it, confirming before a new project,
 * refusing a non-project file, command-line import and export, and saving without a file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation.Controllers;
using Selmevex.Core.Workstation.LegacyCommands;
using Selmevex.Tests.Recipes;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// The application controller as the main window sets it up: its project commands run
    /// through the state table, with the variables the window sets (user, window manager, 3D
    /// view) and the window's save command. The user and 3D view are stand-ins.
    /// </summary>
    public class AppControllerTests
    {
        /// <summary>
        /// Collects error texts in Errors and answers save prompts with SaveProjectAnswer.
        /// </summary>
        private readonly StandInUser user = new StandInUser();
        private readonly AppController app = new AppController(true);
        private readonly List<BrokeredEventType> events = new List<BrokeredEventType>();

        public AppControllerTests()
        {
            // The commands read these container variables by name, so they are set before any
            // command runs.
            app.SetVariableInCommandContainer<IUserInputService>(VariableNames.UserInputService, user);
            app.SetVariableInCommandContainer<ICoreWindowManager>(VariableNames.WindowManager, new StandInWindowManager());
            app.SetVariableInCommandContainer<ICoreRenderer>(VariableNames.RenderView, new StandInRenderer());
            app.CommandContainer.AddCommand("Trans_SaveProject", new SaveProjectCommand());
            // Events are recorded in order so tests can check the last ones raised.
            app.BrokeredEvent += (sender, e) => events.Add(e.EventType);
        }

        private ICommandOutputArgs Run(string command, object parameter = null) => app.CommandContainer.ExecuteCommand(command, parameter);

        [Fact]
        public void AUsersRecipeIsRunIntoANewDocumentThenSavedAsAProjectWithItsViewsAndOpenedAgain()
        {
            using (var folder = new TestFolder())
            {
                string data = folder.Write("data.xml", SampleRecipes.WorkspaceData);
                // The same data file serves as the import and as the single data connector action,
                // numbered 701.
                string cax = folder.Write("bracket.cax", SampleRecipes.WithXmlData(data, data));
                // Kept to show that opening a recipe replaces the document.
                ICadDocument emptyDocument = app.CadDocument;

                Assert.True(Run("Trans_OpenProject", cax).Success);

                Assert.NotSame(emptyDocument, app.CadDocument);
                Assert.Same(app.CadDocument, app.CommandContainer.GetVariable(VariableNames.ProjectDoc));
                Assert.Same(app.CadScriptDocument, app.CommandContainer.GetVariable(VariableNames.Recipe));
                Assert.Same(app.CadDocument, app.RenderTK.GetDocument());
                Assert.Equal(data, app.CadScriptDocument.Imports.Single().Filename);
                // Opening succeeds even though the user is shown a licence error for reading XML.
                Assert.Contains("Required license to read XML files could not be obtained.", user.Errors.Single());
                Assert.Equal(cax, app.CurrentProjectFileName);
                // A just-opened recipe counts as saved; adding a view below clears the flag.
                Assert.True(app.IsProjectSaved);
                // The last three events raised, in this order.
                Assert.Equal(new[] { BrokeredEventType.ModelLoad, BrokeredEventType.ProjectLoad, BrokeredEventType.ProjectOpened }, events.Skip(events.Count - 3).ToArray());

                app.CadScriptDocument.AddView(new NamedView("Front", RenderMode.Solid, 0, app.CadDocument, null) { IsDefault = true }, app.CadProduct, new ProgressTracker());
                Assert.False(app.IsProjectSaved);
                string cpx = folder.File("bracket.cpx");
                // The parameter is the target file, which becomes the current project file.
                Assert.True(Run("Trans_SaveProject", cpx).Success);
                Assert.True(app.IsProjectSaved);
                Assert.Equal(cpx, app.CurrentProjectFileName);

                // Reopening the .cpx brings back the import, action 701 and the default Front
                // view, which is also listed in the product's user-defined views.
                Assert.True(Run("Trans_OpenProject", cpx).Success);

                Assert.Equal(cpx, app.CurrentProjectFileName);
                Assert.Equal(data, app.CadScriptDocument.Imports.Single().Filename);
                Assert.Equal(701, app.CadScriptDocument.GetCommandArgByActionId(701).ActionId);
                INamedView front = app.CadScriptDocument.Views.Single();
                Assert.Equal("Front", front.Name);
                Assert.True(front.IsDefault);
                Assert.Equal(new[] { "Front" }, app.CadProduct.UserDefinedViews.Select(v => v.Name));
            }
        }

        [Fact]
        public void AnUnsavedProjectIsKeptWhenTheUserCancelsAndSavedFirstWhenTheUserSaysSo()
        {
            using (var folder = new TestFolder())
            {
                string cax = folder.Write("bracket.cax", SampleRecipes.ImportAndExport("data.xml", "out.step"));
                string cpx = folder.File("bracket.cpx");
                Run("Trans_OpenProject", cax);
                Run("Trans_SaveProject", cpx);
                var opened = app.CadScriptDocument;
                opened.AddView(new NamedView("Top", RenderMode.Solid, 0, app.CadDocument, null), app.CadProduct, new ProgressTracker());

                // Cancel stops the new project: the same recipe stays and the saved file lacks the
                // Top view.
                user.SaveProjectAnswer = ConfirmationResponse.Cancel;
                Run("Trans_NewProject");
                Assert.Same(opened, app.CadScriptDocument);
                Assert.DoesNotContain("Top", File.ReadAllText(cpx));

                // Yes saves first, so Top reaches the file. A new empty recipe with no file name
                // then replaces the old one.
                user.SaveProjectAnswer = ConfirmationResponse.Yes;
                Run("Trans_NewProject");
                Assert.Contains("<View name=\"Top\"", File.ReadAllText(cpx));
                Assert.NotSame(opened, app.CadScriptDocument);
                Assert.Equal(0, app.CadScriptDocument.CommandCount);
                Assert.Equal("", app.CurrentProjectFileName);
                Assert.Equal(BrokeredEventType.ProjectLoad, events.Last());
            }
        }

        [Fact]
        public void AFileThatIsNoProjectIsRefusedAndAGeometryFileBecomesANewProjectImportingIt()
        {
            var before = app.CadScriptDocument;
            // A .step path is refused with an error and the recipe is kept. A .cgx path instead
            // makes a new, unsaved and unnamed project that imports it with the CGX format.
            Run("Trans_OpenProject", "/data/bracket.step");
            Assert.Same(before, app.CadScriptDocument);
            Assert.Contains("no project, recipe or geometry file", user.Errors.Single());

            Run("Trans_OpenProject", "/data/bracket.cgx");

            var import = app.CadScriptDocument.Imports.Single();
            Assert.Equal("/data/bracket.cgx", import.Filename);
            Assert.Equal(FormatIds.CgxFileFormat, import.SpecifiedFormatId);
            Assert.Equal("", app.CurrentProjectFileName);
            Assert.False(app.IsProjectSaved);
        }

        /// <summary>
        /// The window's command line: a file to translate is imported into the project and the
        /// exports asked for are run from its document. The command line names no format, and a
        /// format without its licence takes no file, so both end there.
        /// </summary>
        [Fact]
        public void TheCommandLinesImportAndExportsAreRunAsActionsOfTheProject()
        {
            using (var folder = new TestFolder())
            {
                string data = folder.Write("data.xml", SampleRecipes.WorkspaceData);
                string jt = folder.File("out.jt");

                // The import runs with stage arguments None and LastDocumentStage, while the
                // export uses Export for both.
                app.AddActionsAndRun(new ICommandArgs[] { new ImportExportCmdArgs(CadCommandNames.ImportCmd) { Filename = data } }, ECadCommandType.None, AppController.LastDocumentStage);
                app.AddActionsAndRun(new ICommandArgs[] { new ImportExportCmdArgs(CadCommandNames.ExportCmd) { Filename = jt } }, ECadCommandType.Export, ECadCommandType.Export);

                Assert.Equal(data, app.CadScriptDocument.Imports.Single().Filename);
                Assert.Equal(jt, app.CadScriptDocument.Exports.Single().Filename);
                // Both actions stay in the recipe even though no format was found. The errors
                // arrive in action order and no output file is written.
                Assert.Contains("No format can import the file '" + data + "'", user.Errors[0]);
                Assert.Contains("No format can export the file '" + jt + "'", user.Errors[1]);
                Assert.Same(app.CadDocument, app.CommandContainer.GetVariable(VariableNames.ProjectDoc));
                Assert.False(app.IsProjectSaved);
                Assert.False(File.Exists(jt));
            }
        }

        [Fact]
        public void SavingAProjectWithoutAFileAsksForOneAndNoneLeavesItUnsaved()
        {
            app.CadScriptDocument.AddView(new NamedView("Top", RenderMode.Solid, 0, app.CadDocument, null), app.CadProduct, new ProgressTracker());

            // With no file given, the command still reports success, but the project stays unsaved
            // and unnamed.
            Assert.True(Run("Trans_SaveProject").Success);

            Assert.False(app.IsProjectSaved);
            Assert.Equal("", app.CurrentProjectFileName);
        }
    }
}
