/*
 * Runs UpdateRecipe.exe through ProgramRunner on a recipe that SampleRecipes.ImportAndExport
 * writes into a TestFolder: import action 501 plus export action 502 with ContentName and Scale
 * options. Tests check the info text, the JSON listing, a single inline update, and a JSON file of
 * updates, copies and deletes, as well as the error messages. Recipes the tool writes are reopened
 * with CadScriptDocument.OpenRecipeFile to see exactly what changed. Where the tool refuses a
 * change, the tests check that no output file appears.
 */
using System.IO;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Xunit;

namespace Selmevex.Tests.Recipes
{
    /// <summary>UpdateRecipe.exe run as a user runs it, on recipes the tests write.</summary>
    public class UpdateRecipeTests
    {
        /// <summary>
        /// Writes r.cax but returns the path without its extension, because -recipename takes a
        /// name and the tool adds ".cax", as the missing-recipe message shows.
        /// </summary>
        private static string WriteRecipe(TestFolder folder)
        {
            folder.Write("r.cax", SampleRecipes.ImportAndExport("data.xml", "out.step"));
            return folder.File("r");
        }

        private static IImportExportCmdArgs[] ReadExports(string caxFile)
        {
            // An empty error string is required, so a malformed written recipe fails here instead
            // of in later asserts.
            ICadScriptDocument recipe = CadScriptDocument.OpenRecipeFile(caxFile, false, out string error, new ProgressTracker());
            Assert.Equal("", error);
            return recipe.Exports.ToArray();
        }

        [Fact]
        public void GetRecipeInfoListsTheSettingsOfEachAction()
        {
            using (var folder = new TestFolder())
            {
                // ProgramRunner.Run returns a pair; only the second item, the printed text, is
                // checked.
                var (_, output) = ProgramRunner.Run("UpdateRecipe.exe", "-recipename", WriteRecipe(folder), "-getrecipeinfo");

                // The import's file name is listed under the option key 'File', although the
                // recipe stores it in a filename attribute.
                Assert.Contains($"actionId='501' actionType='Import' formatId='{SampleRecipes.XmlFormatId}' optionKey='File' optionValue='data.xml'", output);
                Assert.Contains("actionId='502' actionType='Export' optionKey='ContentName' optionValue='Bracket'", output);
                Assert.Contains("actionId='502' actionType='Export' optionKey='Selmevex.Core.Export.Scale' optionValue='2.5'", output);
            }
        }

        [Fact]
        public void GetRecipeInfoListsEachFileOfAMultiFileImportWholly()
        {
            using (var folder = new TestFolder())
            {
                // The filename holds a list of two files, one containing an apostrophe, and the
                // format id is swapped to the image import format. The asserts check that the
                // apostrophe does not cut the second name short.
                folder.Write("r.cax", SampleRecipes.ImportAndExport("fileName='front.png' | fileName='O'Brien.png' |", "out.step")
                    .Replace(SampleRecipes.XmlFormatId, "0A79A5E9-AB2B-4361-B61E-1143806B4A12 (ImageImportFormat)"));
                var (_, output) = ProgramRunner.Run("UpdateRecipe.exe", "-recipename", folder.File("r"), "-getrecipeinfo");

                Assert.Contains("optionValue='front.png'", output);
                Assert.Contains("optionValue='O'Brien.png'", output);
            }
        }

        [Fact]
        public void GetRecipeInfoJsonPrintsTheRecommendedUpdateList()
        {
            using (var folder = new TestFolder())
            {
                var (_, output) = ProgramRunner.Run("UpdateRecipe.exe", "-recipename", WriteRecipe(folder), "-getrecipeinfojson");

                Assert.StartsWith("{", output.Trim());
                // Each recommended entry offers the action's current value as its
                // replacementOptionValue.
                Assert.Contains("{\"actionType\":\"Export\",\"optionKey\":\"ContentName\",\"replacementOptionValue\":\"Bracket\"}", output);
                Assert.Contains($"{{\"actionType\":\"Import\",\"formatId\":\"{SampleRecipes.XmlFormatId}\",\"optionKey\":\"File\",\"replacementOptionValue\":\"data.xml\"}}", output);
            }
        }

        [Fact]
        public void AnUpdateChangesOnlyThatSettingInTheWrittenRecipe()
        {
            using (var folder = new TestFolder())
            {
                string output = folder.File("out.cax");
                // The update uses the same key='value' form that -getrecipeinfo prints.
                var (_, messages) = ProgramRunner.Run("UpdateRecipe.exe", "-recipename", WriteRecipe(folder),
                    "-recipeupdate", "actionId='502' optionKey='ContentName' replacementOptionValue='Housing'", "-caxfile", output);

                Assert.Equal("", messages);
                IImportExportCmdArgs export = ReadExports(output).Single();
                Assert.Equal("Housing", export.GetOption("ContentName"));
                // The untouched Scale option still reads back as the double 2.5, and the filename
                // as out.step: only ContentName changes.
                Assert.Equal(2.5, export.GetOption("Selmevex.Core.Export.Scale"));
                Assert.Equal("out.step", export.Filename);
            }
        }

        [Fact]
        public void CopiesAndDeletesFromAnUpdateFileApplyAfterTheUpdates()
        {
            using (var folder = new TestFolder())
            {
                // Every change targets action 502, so the result shows the order in which updates,
                // copies and deletes are applied.
                string json = folder.Write("changes.json",
                    @"{ ""update"": [ { ""actionId"": 502, ""optionKey"": ""ContentName"", ""replacementOptionValue"": ""Cover"" } ],
                        ""copy"": [ { ""actionId"": 502, ""update"": [ { ""optionKey"": ""File"", ""replacementOptionValue"": ""copy.step"" } ] } ],
                        ""delete"": [ { ""actionId"": 502 } ] }");
                string output = folder.File("out.cax");

                var (_, messages) = ProgramRunner.Run("UpdateRecipe.exe", "-recipename", WriteRecipe(folder), "-recipeupdatefile", json, "-caxfile", output);

                Assert.Equal("", messages);
                // One export remains, and it is not 502. So the delete removed the original after
                // the copy was made, and the copy already carried the update to Cover.
                IImportExportCmdArgs copy = ReadExports(output).Single();
                Assert.NotEqual(502, copy.ActionId);
                Assert.Equal("copy.step", copy.Filename);
                Assert.Equal("Cover", copy.GetOption("ContentName"));
            }
        }

        [Fact]
        public void AMissingRecipeIsReported()
        {
            using (var folder = new TestFolder())
            {
                var (_, output) = ProgramRunner.Run("UpdateRecipe.exe", "-recipename", folder.File("none"), "-getrecipeinfo");

                // The reported name has ".cax" appended to the name given on the command line.
                Assert.Contains("Recipe file " + folder.File("none") + ".cax does not exist!", output);
            }
        }

        [Fact]
        public void AnUpdateThatMatchesNothingIsReportedAndNothingIsWritten()
        {
            using (var folder = new TestFolder())
            {
                string output = folder.File("out.cax");
                var (_, messages) = ProgramRunner.Run("UpdateRecipe.exe", "-recipename", WriteRecipe(folder),
                    "-recipeupdate", "actionId='502' optionKey='NoSuchSetting' replacementOptionValue='x'", "-caxfile", output);

                // The message counts the replacements that matched nothing; no partial recipe is
                // written.
                Assert.Contains("1 recipe replacements were specified but were not found in the recipe.", messages);
                Assert.False(File.Exists(output));
            }
        }

        [Fact]
        public void DeletingTheLastImportIsRefused()
        {
            using (var folder = new TestFolder())
            {
                // Action 501 is the recipe's only import, so deleting it would leave no import at
                // all.
                string json = folder.Write("changes.json", @"{ ""delete"": [ { ""actionId"": 501 } ] }");
                string output = folder.File("out.cax");

                var (_, messages) = ProgramRunner.Run("UpdateRecipe.exe", "-recipename", WriteRecipe(folder), "-recipeupdatefile", json, "-caxfile", output);

                Assert.Contains("All Import Actions are targeted for deletion, final recipe must contain at least one import.", messages);
                Assert.False(File.Exists(output));
            }
        }
    }
}
