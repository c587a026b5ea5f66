// Stand-in for the Core Service server, of which only WatermarkController (006) is here: the
// PDF routes. Document properties and generatepdf are recipes run through the project's recipe
// code, the way WatermarkController and runrecipe run theirs; attachments, comments and fields
// are worked on with PDFsharp in a run of their own, which ends completed, or with status error
// and the reason.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using CoreServiceAPI.Controllers;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using Selmevex.Core.Component.Automation.Implementation.Documents;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Documents.Script.Commands;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.WebService;

namespace CoreServiceStandIn.Controllers
{
    /// <summary>
    /// Starts the run of a PDF request and answers 202 with the run and its location.
    /// </summary>
    public abstract class PdfRequestController : ApiController
    {
        /// <summary>
        /// Runs the action in a temporary recipe of its own.
        /// </summary>
        protected HttpResponseMessage StartRecipeRun(string recipeName, ICadCommandArgs action, Guid runId, string runMetaData, string runPriority)
        {
            ControllerCommon.InitializeCore();
            var recipe = new CadScriptDocument();
            recipe.AddCommandArg(action);
            return StartRecipeRun(recipeName, recipe, runId, runMetaData, runPriority);
        }

        /// <summary>
        /// Saves the recipe as a temporary one and starts it as an automation run.
        /// </summary>
        protected HttpResponseMessage StartRecipeRun(string recipeName, ICadScriptDocument recipe, Guid runId, string runMetaData, string runPriority)
        {
            string dbConnectionString = ControllerCommon.GetDbConnectionString();
            Guid recipeId = Guid.Empty;
            PublishingHelpers.UpdateOrOverwriteRecipe(recipeName + "_" + Guid.NewGuid(), recipe, ref recipeId, dbConnectionString, true);
            Run run = ControllerCommon.CreateAndSaveRun(runId, runMetaData, dbConnectionString, recipeId, true, runPriority);
            PublishingHelpers.StartAutomationRun(run, dbConnectionString);
            return Accepted(run.Id);
        }

        /// <summary>
        /// Does the work in a run of its own: the run ends completed with the message the work
        /// returns, or with status error and the reason the work could not be done.
        /// </summary>
        protected HttpResponseMessage RunPdfWork(string operation, Guid? runId, string runMetaData, string runPriority, Func<string> work)
        {
            Run run = ControllerCommon.CreateAndSaveRun(runId ?? Guid.Empty, runMetaData, ControllerCommon.GetDbConnectionString(), Guid.Empty, false, runPriority);
            string asked = operation + " asked: " + Request.Method + " " + Request.RequestUri.PathAndQuery;
            try
            {
                CoreServiceStore.EndRun(run.Id, Run.StatusCompleted, asked, work());
            }
            catch (Exception exception)
            {
                CoreServiceStore.EndRun(run.Id, Run.StatusError, asked, exception.Message);
            }

            return Accepted(run.Id);
        }

        /// <summary>
        /// Writes the rows to the CSV file, one line each.
        /// </summary>
        protected static void WriteCsv(string csvLocation, IEnumerable<string[]> rows)
        {
            if (string.IsNullOrEmpty(csvLocation))
                throw new ArgumentException("No CSV file is named to write to.");
            File.WriteAllLines(csvLocation, rows.Select(row => string.Join(",", row.Select(value => CsvLite.Escape(value ?? string.Empty)))));
        }

        private HttpResponseMessage Accepted(Guid runId)
        {
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.Accepted, CoreServiceStore.GetRun(runId));
            response.Headers.Location = new Uri(Url.Link("DefaultApi", new { controller = "Runs", id = runId }));
            return response;
        }
    }

    /// <summary>
    /// POST pdf: runs the deployed recipe on the CAD file, as runrecipe runs a recipe: its import
    /// action reads the CAD file, and its export action writes the PDF asked for.
    /// </summary>
    public class PdfController : PdfRequestController
    {
        public HttpResponseMessage Post([FromBody] ServiceInputParameters parameters)
        {
            if (parameters == null)
                throw Refusal.Of(HttpStatusCode.BadRequest, "No PDF generation parameters were sent.", "RecipeIsNotValid");
            string contents = CoreServiceStore.GetRecipe(parameters.RecipeId, out string recipeName)
                ?? throw Refusal.Of(HttpStatusCode.NotFound, $"No recipe with id {parameters.RecipeId} is deployed on this server.", "RecipeCannotBeRetrievedFromDatabase");
            CadScriptDocument recipe = RecipesController.ReadRecipe(recipeName, contents);

            if (recipe.ImportCount != 1)
                throw Refusal.Of(HttpStatusCode.BadRequest, $"Recipe '{recipeName}' has {recipe.ImportCount} import actions; generating a PDF takes one.", "RecipeContainsNoOrMoreThanOneImportAction");
            if (recipe.ExportCount != 1)
                throw Refusal.Of(HttpStatusCode.BadRequest, $"Recipe '{recipeName}' has {recipe.ExportCount} export actions; generating a PDF takes one.", "RecipeContainsNoOrMoreThanOneExportAction");
            recipe.Imports.Single().Filename = parameters.CadFileLocation;
            if (!string.IsNullOrEmpty(parameters.PdfFileLocation))
                recipe.Exports.Single().Filename = parameters.PdfFileLocation;

            return StartRecipeRun("GeneratePdf", recipe, parameters.RunId, parameters.RunMetaData, parameters.RunPriority);
        }
    }

    /// <summary>
    /// GET DocumentProperties (read them to a file) and POST DocumentProperties (set them), each
    /// a recipe of the document property command.
    /// </summary>
    public class DocumentPropertiesController : PdfRequestController
    {
        public HttpResponseMessage Get(Guid? runId = null, string runMetaData = null, string runPriority = null, string documentFilename = null, string outputFilename = null)
        {
            var action = new GetDocumentPropertiesCmdArgs(CadCommandNames.GetDocumentPropertiesCmd) { DocumentFilename = documentFilename, OutputFilename = outputFilename };
            return StartRecipeRun("GetDocumentProperties", action, runId ?? Guid.Empty, runMetaData, runPriority);
        }

        public HttpResponseMessage Post([FromBody] AddOrUpdateDocumentPropertiesServiceInputParameters parameters)
        {
            if (parameters == null)
                throw Refusal.Of(HttpStatusCode.BadRequest, "No document properties were sent.", "RecipeIsNotValid");
            var action = new AddOrUpdateDocumentPropertiesCmdArgs(CadCommandNames.AddOrUpdateDocumentPropertiesCmd) { DocumentFilename = parameters.DocumentFilename };
            foreach (DocumentProperty property in parameters.Properties ?? new List<DocumentProperty>())
                action.AddProperty(property.Name, property.Value);
            return StartRecipeRun("SetDocumentProperties", action, parameters.RunId, parameters.RunMetaData, parameters.RunPriority);
        }
    }

    /// <summary>
    /// GET attachments (extract them to a folder), DELETE attachments (remove them) and POST
    /// attachments (attach files): the files embedded in the PDF document.
    /// </summary>
    public class AttachmentsController : PdfRequestController
    {
        public HttpResponseMessage Get(string pdfLocation = null, string runMetaData = null, Guid? runId = null, string folderLocation = null, string runPriority = null)
        {
            return RunPdfWork("Extract PDF attachments", runId, runMetaData, runPriority, () =>
            {
                if (string.IsNullOrEmpty(folderLocation))
                    throw new ArgumentException("No folder is named to extract the attachments to.");
                using (PdfDocument document = PdfDocumentCmd.OpenPdf(pdfLocation, PdfDocumentOpenMode.ReadOnly))
                {
                    Directory.CreateDirectory(folderLocation);
                    var extracted = new List<string>();
                    foreach (KeyValuePair<string, byte[]> file in EmbeddedFiles(document))
                    {
                        extracted.Add(Path.Combine(folderLocation, Path.GetFileName(file.Key)));
                        File.WriteAllBytes(extracted.Last(), file.Value);
                    }

                    return $"Extracted {extracted.Count} attachments of '{pdfLocation}': {string.Join(", ", extracted)}";
                }
            });
        }

        public HttpResponseMessage Delete(string pdfLocation = null, string runMetaData = null, Guid? runId = null, string folderLocation = null, string runPriority = null)
        {
            return RunPdfWork("Remove PDF attachments", runId, runMetaData, runPriority, () =>
            {
                using (PdfDocument document = PdfDocumentCmd.OpenPdf(pdfLocation, PdfDocumentOpenMode.Modify))
                {
                    int count = EmbeddedFiles(document).Count;
                    document.Internals.Catalog.Elements.GetDictionary("/Names")?.Elements.Remove("/EmbeddedFiles");
                    document.Save(pdfLocation);
                    return $"Removed {count} attachments from '{pdfLocation}'.";
                }
            });
        }

        public HttpResponseMessage Post(string pdfLocation = null, string runMetaData = null, Guid? runId = null, string attachments = null, string runPriority = null)
        {
            return RunPdfWork("Attach files to PDF", runId, runMetaData, runPriority, () =>
            {
                string[] files = (attachments ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (files.Length == 0)
                    throw new ArgumentException("No files are named to attach.");
                string missing = files.FirstOrDefault(file => !File.Exists(file));
                if (missing != null)
                    throw new FileNotFoundException($"The file '{missing}' does not exist.", missing);
                using (PdfDocument document = PdfDocumentCmd.OpenPdf(pdfLocation, PdfDocumentOpenMode.Modify))
                {
                    foreach (string file in files)
                        document.AddEmbeddedFile(Path.GetFileName(file), file);
                    document.Save(pdfLocation);
                }

                return $"Attached {string.Join(", ", files)} to '{pdfLocation}'.";
            });
        }

        /// <summary>
        /// The embedded files of the document's name tree, by name, with their content.
        /// </summary>
        private static List<KeyValuePair<string, byte[]>> EmbeddedFiles(PdfDocument document)
        {
            var files = new List<KeyValuePair<string, byte[]>>();
            AddEmbeddedFiles(document.Internals.Catalog.Elements.GetDictionary("/Names")?.Elements.GetDictionary("/EmbeddedFiles"), files);
            return files;
        }

        private static void AddEmbeddedFiles(PdfDictionary node, List<KeyValuePair<string, byte[]>> files)
        {
            PdfArray names = node?.Elements.GetArray("/Names");
            for (int index = 0; names != null && index + 1 < names.Elements.Count; index += 2)
            {
                PdfDictionary content = names.Elements.GetDictionary(index + 1)?.Elements.GetDictionary("/EF")?.Elements.GetDictionary("/F");
                if (content?.Stream != null)
                    files.Add(new KeyValuePair<string, byte[]>(names.Elements.GetString(index), content.Stream.UnfilteredValue));
            }

            PdfArray kids = node?.Elements.GetArray("/Kids");
            for (int index = 0; kids != null && index < kids.Elements.Count; index++)
                AddEmbeddedFiles(kids.Elements.GetDictionary(index), files);
        }
    }

    /// <summary>
    /// GET comments: the PDF's comments (its annotations other than form fields, links and
    /// pop-ups) to a CSV file, one "page,type,author,text" line each.
    /// </summary>
    public class CommentsController : PdfRequestController
    {
        private static readonly string[] NoComments = { "Widget", "Link", "Popup" };

        public HttpResponseMessage Get(string pdfLocation = null, string runMetaData = null, Guid? runId = null, string csvLocation = null, string runPriority = null)
        {
            return RunPdfWork("Get PDF comments", runId, runMetaData, runPriority, () =>
            {
                var comments = new PdfCommentCollection();
                using (PdfDocument document = PdfDocumentCmd.OpenPdf(pdfLocation, PdfDocumentOpenMode.ReadOnly))
                {
                    for (int page = 0; page < document.PageCount; page++)
                    {
                        PdfAnnotations annotations = document.Pages[page].Annotations;
                        for (int index = 0; index < annotations.Count; index++)
                        {
                            PdfAnnotation annotation = annotations[index];
                            string type = annotation.Elements.GetName("/Subtype").TrimStart('/');
                            if (!NoComments.Contains(type))
                                comments.AddComment(new PdfComment { PageNumber = (uint)page + 1, Type = type, Author = annotation.Title, Content = annotation.Contents });
                        }
                    }
                }

                WriteCsv(csvLocation, comments.GetComments().Select(c => new[] { c.PageNumber.ToString(CultureInfo.InvariantCulture), c.Type, c.Author, c.Content }));
                return $"Wrote {comments.Count} comments of '{pdfLocation}' to '{csvLocation}'.";
            });
        }
    }

    /// <summary>
    /// GET fields: the PDF's form fields to a CSV file, one "name,value" line each; the name of
    /// a field inside another is the dotted path of their names.
    /// </summary>
    public class FieldsController : PdfRequestController
    {
        public HttpResponseMessage Get(string pdfLocation = null, string runMetaData = null, Guid? runId = null, string csvLocation = null, string runPriority = null)
        {
            return RunPdfWork("Get PDF fields", runId, runMetaData, runPriority, () =>
            {
                // PDFsharp gives each text field a font as it reads it.
                DejaVuFontResolver.Register();
                var fields = new List<string[]>();
                using (PdfDocument document = PdfDocumentCmd.OpenPdf(pdfLocation, PdfDocumentOpenMode.ReadOnly))
                {
                    if (document.AcroForm != null)
                        AddFields(document.AcroForm.Fields, string.Empty, fields);
                }

                WriteCsv(csvLocation, fields);
                return $"Wrote {fields.Count} form fields of '{pdfLocation}' to '{csvLocation}'.";
            });
        }

        private static void AddFields(PdfAcroField.PdfAcroFieldCollection fields, string prefix, List<string[]> rows)
        {
            for (int index = 0; index < fields.Count; index++)
            {
                PdfAcroField field = fields[index];
                string name = prefix + field.Name;
                if (field.HasKids && field.Fields.Names.Any(kid => !string.IsNullOrEmpty(kid)))
                    AddFields(field.Fields, name + ".", rows);
                else
                    rows.Add(new[] { name, (field.Value as PdfString)?.Value ?? field.Value?.ToString() });
            }
        }
    }
}
