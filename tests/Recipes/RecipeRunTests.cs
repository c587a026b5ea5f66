/*
 * Runs recipes built from SampleRecipes templates through CadScriptDocument. The tests cover
 * opening and executing a file, saving and reopening, reading files whose root element is
 * AutomationDoc, rejecting unknown commands, and placing command args into commands. Each
 * file-based test writes its recipe into a TestFolder that the using block disposes.
 */
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Factory;
using Xunit;

namespace Selmevex.Tests.Recipes
{
    /// <summary>Recipes read and run through CadScriptDocument and the project's own commands.</summary>
    public class RecipeRunTests
    {
        [Fact]
        public void ARunImportsThroughTheXmlFormatWhichStopsAtItsLicenceCheck()
        {
            using (var folder = new TestFolder())
            {
                string data = folder.Write("data.xml", SampleRecipes.WorkspaceData);
                string cax = folder.Write("r.cax", SampleRecipes.ImportAndExport(data, folder.File("out.step")));
                var recipe = (CadScriptDocument)CadScriptDocument.OpenRecipeFile(cax, false, out string error, new ProgressTracker());

                IScriptOutputArgs result = recipe.ExecuteScript(new ProgressTracker(), recipe);

                Assert.False(result.Success);
                // Executing the recipe makes its document the one the toolkit factory hands out.
                Assert.Same(recipe.CadDocument, CoreToolkitFactory.Instance.GetCadDocument());
                var problems = result.Errors.SelectMany(e => e.ProblemArguments).ToList();
                // Both actions are reported: the import (501) at the XML licence check and the
                // export (502) because no format exports the target. A failed import therefore
                // does not hide the export's own problem.
                Assert.Contains(problems, p => p.ArgumentId == 501 && p.ErrorMessage == "Required license to read XML files could not be obtained.");
                Assert.Contains(problems, p => p.ArgumentId == 502 && p.ErrorMessage.StartsWith("No format can export the file"));
            }
        }

        [Fact]
        public void ARecipeWrittenAndReadBackKeepsItsActions()
        {
            using (var folder = new TestFolder())
            {
                string cax = folder.Write("r.cax", SampleRecipes.ImportAndExport("data.xml", "out.step"));
                var recipe = (CadScriptDocument)CadScriptDocument.OpenRecipeFile(cax, false, out _, new ProgressTracker());
                IImportExportCmdArgs export = recipe.Exports.Single();
                // An option holding a string array, to check that array values survive saving.
                export.SetOption("Selmevex.Core.Export.Names", new[] { "a", "b" });

                Assert.True(recipe.SaveRecipeFile(folder.File("copy.cax"), new ProgressTracker()));
                var copy = CadScriptDocument.OpenRecipeFile(folder.File("copy.cax"), false, out string error, new ProgressTracker());

                Assert.Equal("", error);
                // The reopened copy lists ImportCmd then ExportCmd.
                Assert.Equal(new[] { "ImportCmd", "ExportCmd" }, copy.GetAllCommands().Select(c => c.CommandName));
                IImportExportCmdArgs exportCopy = copy.Exports.Single();
                Assert.Equal(502, exportCopy.ActionId);
                Assert.Equal(new[] { "a", "b" }, (string[])exportCopy.GetOption("Selmevex.Core.Export.Names"));
                // Scale, not set in this test, reads back as 2.5 after the round trip.
                Assert.Equal(2.5, exportCopy.GetOption("Selmevex.Core.Export.Scale"));
            }
        }

        [Fact]
        public void AnOldRecipeWithTheAutomationDocRootIsRead()
        {
            using (var folder = new TestFolder())
            {
                // Renaming the root element from CaxFileFormat to AutomationDoc produces the older
                // root form, which the reader still accepts.
                string cax = folder.Write("old.cax", SampleRecipes.ImportAndExport("data.xml", "out.step").Replace("CaxFileFormat", "AutomationDoc"));

                var recipe = CadScriptDocument.OpenRecipeFile(cax, false, out string error, new ProgressTracker());

                Assert.Equal("", error);
                Assert.Equal(1, recipe.ImportCount);
            }
        }

        [Fact]
        public void AnOldRecipeWithTheAutomationDocRootKeepsNonAsciiText()
        {
            using (var folder = new TestFolder())
            {
                // The export file name carries ß and Ü, which must come through the old-root read
                // unchanged.
                string cax = folder.Write("old.cax", SampleRecipes.ImportAndExport("data.xml", "Maß-Übersicht.step").Replace("CaxFileFormat", "AutomationDoc"));

                var recipe = CadScriptDocument.OpenRecipeFile(cax, false, out string error, new ProgressTracker());

                Assert.Equal("", error);
                Assert.Equal("Maß-Übersicht.step", recipe.Exports.Single().Filename);
            }
        }

        [Fact]
        public void ARecipeNamingAnUnknownCommandIsReported()
        {
            using (var folder = new TestFolder())
            {
                // A minimal file whose only command has an unknown name.
                string cax = folder.Write("bad.cax", "<CaxFileFormat version=\"4.0\"><Command name=\"NoSuchCmd\" /></CaxFileFormat>");

                var recipe = CadScriptDocument.OpenRecipeFile(cax, false, out string error, new ProgressTracker());

                // Opening returns null, and the error quotes the unknown name.
                Assert.Null(recipe);
                Assert.Contains("'NoSuchCmd'", error);
            }
        }

        [Fact]
        public void ActionsGoIntoTheirCommandsInCommandOrderAndAnEmptiedCommandIsRemoved()
        {
            var recipe = new CadScriptDocument();
            var export = new ImportExportCmdArgs(CadCommandNames.ExportCmd);
            var import = new ImportExportCmdArgs(CadCommandNames.ImportCmd);

            recipe.AddCommandArg(export);
            recipe.AddCommandArg(import);
            // The export was added first, yet import comes before export, so the order follows the
            // kind of command, not the order of insertion.
            Assert.Equal(new[] { "ImportCmd", "ExportCmd" }, recipe.GetAllCommands().Select(c => c.CommandName));

            // Removing the only export arg removes ExportCmd itself.
            recipe.RemoveCommandArg(export);
            Assert.Equal(new[] { "ImportCmd" }, recipe.GetAllCommands().Select(c => c.CommandName));
        }
    }
}
