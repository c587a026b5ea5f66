/*
 * Exercises the PDF recipe commands in two ways. PdfCommandTests builds command arguments and runs
 * them in-process. PdfTests starts ACSCLI runs and checks their console output, -status exit
 * codes, log text and the files they write. TestPdf serves both: Write makes a document with one
 * gray rectangle per page and optional extra content, AddTextField gives it a form text field, and
 * Pages summarises each page so a test can compare states before and after a command. Every test
 * works inside a TestFolder disposed at its end.
 */
using System;
using System.IO;
using System.Linq;
using Npgsql;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Documents.Script.Commands;
using Selmevex.Core.Framework.Utility;
using Selmevex.Tests.Recipes;
using Xunit;

namespace Selmevex.Tests.CoreService
{
    /// <summary>
    /// The recipe commands that work on PDF documents, called below the service's licence check.
    /// </summary>
    public class PdfCommandTests
    {
        [Fact]
        public void DocumentPropertiesSetInARecipeAreWrittenToTheCsvOfItsNextCommand()
        {
            using (var folder = new TestFolder())
            {
                string pdf = TestPdf.Write(folder.File("d.pdf"), 1);
                var set = new AddOrUpdateDocumentPropertiesCmdArgs(CadCommandNames.AddOrUpdateDocumentPropertiesCmd) { DocumentFilename = pdf };
                set.AddProperty("Title", "Bracket, left");
                set.AddProperty("Part Number", "A-100");
                var recipe = new CadScriptDocument();
                // The get action is added after the set, so the CSV it writes is expected to hold
                // the values just set.
                recipe.AddCommandArg(set);
                recipe.AddCommandArg(new GetDocumentPropertiesCmdArgs(CadCommandNames.GetDocumentPropertiesCmd) { DocumentFilename = pdf, OutputFilename = folder.File("p.csv") });

                Assert.True(recipe.ExecuteScript(new ProgressTracker(), recipe).Success);

                // Lines are name,value pairs: the title holds a comma and is expected in quotes,
                // while A-100 appears bare.
                string[] lines = File.ReadAllLines(folder.File("p.csv"));
                Assert.Contains("Title,\"Bracket, left\"", lines);
                Assert.Contains("Part Number,A-100", lines);
            }
        }

        [Fact]
        public void WatermarkIsAddedToTheOddPagesAndDeletedWithAllItAddedAndNothingElse()
        {
            using (var folder = new TestFolder())
            {
                // Three pages make the odd-page range visible: pages 1 and 3 should gain the
                // watermark, and page 2 should not.
                string pdf = TestPdf.Write(folder.File("w.pdf"), 3);
                var placement = new PdfAddWatermarkParams { rotation = 45, opacity = 0.5f, targetRange = new PdfPageRange { pageSpec = PdfPageSpec.kPDOddPagesOnly } };
                var add = new AddWatermarkCmdArgs(CadCommandNames.AddWatermarkCmd)
                {
                    DocumentFilename = pdf,
                    PdfWatermarks = new PdfWatermarkInformation[] { new PdfTextWatermarkInformation(new PdfWatermarkTextParams { srcText = "DRAFT" }, placement) },
                };

                Assert.True(new AddWatermarkCmd().ExecuteCommand(null, new[] { add }, new ProgressTracker()).Success);
                // Each odd page keeps the rectangle stream from TestPdf.Write and gains one marked
                // stream and one font; page 2 keeps its single unmarked stream and has no font.
                Assert.Equal(new[] { "2 streams, 1 ours, 1 fonts", "1 streams, 0 ours, 0 fonts", "2 streams, 1 ours, 1 fonts" }, TestPdf.Pages(pdf));

                var delete = new DeleteWatermarkCmdArgs(CadCommandNames.DeleteWatermarkCmd) { DocumentFilename = pdf };
                Assert.True(new DeleteWatermarkCmd().ExecuteCommand(null, new[] { delete }, new ProgressTracker()).Success);
                // Every page is back to the state TestPdf.Write left, so the delete removed the
                // marked streams and the font too, and kept the rectangle stream.
                Assert.All(TestPdf.Pages(pdf), page => Assert.Equal("1 streams, 0 ours, 0 fonts", page));
            }
        }

        [Fact]
        public void AnActionOnAFileThatIsNoPdfFailsWithTheReason()
        {
            using (var folder = new TestFolder())
            {
                // The file has a .pdf name but holds plain text, so the extension alone must not
                // get it past the PDF check.
                var delete = new DeleteWatermarkCmdArgs(CadCommandNames.DeleteWatermarkCmd) { DocumentFilename = folder.Write("n.pdf", "plain text") };

                ICommandOutputArgs output = new DeleteWatermarkCmd().ExecuteCommand(null, new[] { delete }, new ProgressTracker());

                Assert.False(output.Success);
                Assert.Contains("is not a PDF document", output.ErrorMessage);
            }
        }
    }

    /// <summary>
    /// The PDF routes of the Core Service stand-in, through ACSCLI.
    /// </summary>
    [Collection(CoreServiceCollection.Name)]
    public class PdfTests
    {
        /// <summary>
        /// Exit codes that ACSCLI -status gives for a completed run and for a run that ended in
        /// error.
        /// </summary>
        private const int RunCompleted = 1;
        private const int RunError = 8;

        /// <summary>
        /// The collection's shared fixture; RecipeId takes its database connection string.
        /// </summary>
        private readonly CoreServiceFixture service;

        public PdfTests(CoreServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void DocumentPropertiesAreSetAndReadInRecipeRuns()
        {
            using (var folder = new TestFolder())
            {
                string pdf = TestPdf.Write(folder.File("d.pdf"), 1);

                // The -property argument packs the name and the value into one quoted string.
                string set = ProgramRunner.Run("ACSCLI.exe", "-setdocumentproperties", "-document", pdf, "-property", "name='Title' value='Bracket'", "-waituntildone", "1").Output;
                string get = ProgramRunner.Run("ACSCLI.exe", "-getdocumentproperties", "-document", pdf, "-outcsv", folder.File("p.csv"), "-waituntildone", "1").Output;

                Assert.Contains("Run ended with status:  RunCompleted", set);
                Assert.Contains("Run ended with status:  RunCompleted", get);
                Assert.Contains("Title,Bracket", File.ReadAllLines(folder.File("p.csv")));
            }
        }

        [Fact]
        public void FilesAreAttachedExtractedAndRemoved()
        {
            using (var folder = new TestFolder())
            {
                string pdf = TestPdf.Write(folder.File("a.pdf"), 1);
                // Both attachments go in one argument, separated by a semicolon.
                string files = folder.Write("a.txt", "alpha") + ";" + folder.Write("b.txt", "beta");

                Assert.Equal(RunCompleted, RunAndGetStatus("-assemblepdf", "-cadfile", pdf, "-attachfiles", files));
                Assert.Equal(RunCompleted, RunAndGetStatus("-disassemblepdf", "-cadfile", pdf, "-outfolder", folder.File("out")));
                Assert.Equal("beta", File.ReadAllText(Path.Combine(folder.File("out"), "b.txt")));
                // The order matters: extract into out, delete the attachments, then extract again
                // into none, which must stay empty.
                Assert.Equal(RunCompleted, RunAndGetStatus("-disassemblepdf", "-cadfile", pdf, "-delete", "true"));
                Assert.Equal(RunCompleted, RunAndGetStatus("-disassemblepdf", "-cadfile", pdf, "-outfolder", folder.File("none")));

                // Sorted by name so the comparison does not depend on listing order; exactly the
                // two attached files were extracted.
                Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(folder.File("out")).Select(Path.GetFileName).OrderBy(f => f));
                Assert.Empty(Directory.GetFiles(folder.File("none")));
            }
        }

        [Fact]
        public void CommentsAndFieldsAreWrittenToCsv()
        {
            using (var folder = new TestFolder())
            {
                string pdf = TestPdf.Write(folder.File("c.pdf"), 2, document =>
                {
                    // Pages[1] is the second page, and the CSV counts pages from 1, so the comment
                    // row starts with 2.
                    document.Pages[1].Annotations.Add(new PdfTextAnnotation { Title = "Reviewer", Contents = "Check the hole, please", Rectangle = new PdfRectangle(new XRect(50, 50, 20, 20)) });
                    TestPdf.AddTextField(document, "Part Number", "A-100");
                });

                Assert.Equal(RunCompleted, RunAndGetStatus("-getpdfcomments", "-cadfile", pdf, "-outcsv", folder.File("c.csv")));
                Assert.Equal(RunCompleted, RunAndGetStatus("-getpdffields", "-cadfile", pdf, "-outcsv", folder.File("f.csv")));

                // The row holds page number, annotation kind, title and contents; the contents are
                // quoted for their comma.
                Assert.Equal(new[] { "2,Text,Reviewer,\"Check the hole, please\"" }, File.ReadAllLines(folder.File("c.csv")));
                Assert.Equal(new[] { "Part Number,A-100" }, File.ReadAllLines(folder.File("f.csv")));
            }
        }

        [Fact]
        public void WorkOnAMissingPdfEndsWithStatusErrorAndTheReason()
        {
            string runId = Guid.NewGuid().ToString();
            // A fresh temp path that no file has; the CSV path is derived from it.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");

            // No -waituntildone here: the run id is chosen up front so that -status and -log can
            // look the run up afterwards.
            ProgramRunner.Run("ACSCLI.exe", "-getpdffields", runId, "-cadfile", missing, "-outcsv", missing + ".csv");

            // 8 is RunError: a file that does not exist makes the run end in error, not with an
            // error-flagged completion.
            Assert.Equal(RunError, ProgramRunner.Run("ACSCLI.exe", "-status", runId).ExitCode);
            Assert.Contains($"The file '{missing}' does not exist.", ProgramRunner.Run("ACSCLI.exe", "-log", runId).Output);
        }

        [Fact]
        public void GeneratePdfRunsTheDeployedRecipeOnTheCadFile()
        {
            using (var folder = new TestFolder())
            {
                string name = "generate-" + Guid.NewGuid().ToString("N");
                ProgramRunner.Run("ACSCLI.exe", "-deployrecipe", "-recipename", name, "-caxfile", folder.Write("r.cax", SampleRecipes.ImportAndExport("other.xml", "out.pdf")));
                string data = folder.Write("data.xml", SampleRecipes.WorkspaceData);

                // -generatepdf takes the recipe's database key rather than its name, hence the
                // RecipeId lookup.
                string output = ProgramRunner.Run("ACSCLI.exe", "-generatepdf", "-recipeid", RecipeId(name), "-cadfile", data, "-outpdf", folder.File("d.pdf"), "-waituntildone", "1").Output;

                // The run finishes, but the import stops at the XML licence, so its status is
                // RunCompletedWithError.
                Assert.Contains("Run ended with status:  RunCompletedWithError", output);
                Assert.Contains("Error: ImportCmd action 501: Required license to read XML files could not be obtained.", output);
            }
        }

        /// <summary>
        /// Reads the recipe's key by name from the recipes table with a parameterised query. The
        /// recipe must already be deployed: with no matching row, ExecuteScalar returns null and
        /// the ToString call throws.
        /// </summary>
        private string RecipeId(string name)
        {
            using (var connection = new NpgsqlConnection(service.DbConnectionString))
            using (var command = new NpgsqlCommand("SELECT recipe_pk FROM recipes WHERE name = @name", connection))
            {
                command.Parameters.AddWithValue("name", name);
                connection.Open();
                return command.ExecuteScalar().ToString();
            }
        }

        /// <summary>
        /// Starts an ACSCLI run with a fresh run id slotted in after the action switch. For
        /// example, ("-assemblepdf", "-cadfile", pdf) becomes ("-assemblepdf", id, "-cadfile",
        /// pdf). Starting must exit with 0; the method then returns the -status exit code for that
        /// id. args must hold at least the action switch.
        /// </summary>
        private static int RunAndGetStatus(params string[] args)
        {
            string runId = Guid.NewGuid().ToString();
            Assert.Equal(0, ProgramRunner.Run("ACSCLI.exe", new[] { args[0], runId }.Concat(args.Skip(1)).ToArray()).ExitCode);
            return ProgramRunner.Run("ACSCLI.exe", "-status", runId).ExitCode;
        }
    }

    /// <summary>
    /// PDF documents the tests make, and what their pages hold.
    /// </summary>
    internal static class TestPdf
    {
        /// <summary>
        /// Adds pageCount pages and draws one gray 100 by 100 rectangle on each, disposing each
        /// page's XGraphics before the next page. addContent runs on the finished pages before
        /// saving, and the path is returned so a call can be used inline.
        /// </summary>
        public static string Write(string path, int pageCount, Action<PdfDocument> addContent = null)
        {
            using (var document = new PdfDocument())
            {
                for (int page = 0; page < pageCount; page++)
                {
                    using (XGraphics graphics = XGraphics.FromPdfPage(document.AddPage()))
                        graphics.DrawRectangle(XBrushes.Gray, 50, 50, 100, 100);
                }

                addContent?.Invoke(document);
                document.Save(path);
            }

            return path;
        }

        public static void AddTextField(PdfDocument document, string name, string value)
        {
            // Builds a minimal form: a text field dictionary (/FT /Tx) with a name and a value,
            // added as an indirect object so that the /Fields array can reference it. Each call
            // replaces the catalog's /AcroForm, so a second call leaves only the latest field in
            // the form.
            var field = new PdfDictionary(document);
            document.Internals.AddObject(field);
            field.Elements.SetName("/FT", "/Tx");
            field.Elements.SetString("/T", name);
            field.Elements.SetString("/V", value);
            var fields = new PdfArray(document);
            fields.Elements.Add(field.Reference);
            var form = new PdfDictionary(document);
            form.Elements["/Fields"] = fields;
            document.Internals.Catalog.Elements["/AcroForm"] = form;
        }

        /// <summary>
        /// For each page: its content streams, those AddWatermarkCmd marked, and its fonts.
        /// </summary>
        public static string[] Pages(string path)
        {
            using (PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                return document.Pages.Cast<PdfPage>().Select(page =>
                {
                    // Each /Contents entry is taken as a reference to a stream dictionary; a page
                    // drawn once by Write has exactly one.
                    var contents = page.Contents.Elements.Select(c => ((PdfSharp.Pdf.Advanced.PdfReference)c).Value as PdfDictionary).ToList();
                    int ours = contents.Count(c => c.Elements.ContainsKey(AddWatermarkCmd.WatermarkMarkKey));
                    // A page without a /Font resource dictionary counts zero fonts.
                    int fonts = page.Resources.Elements.GetDictionary("/Font")?.Elements.Count ?? 0;
                    return $"{contents.Count} streams, {ours} ours, {fonts} fonts";
                }).ToArray();
            }
        }
    }
}
