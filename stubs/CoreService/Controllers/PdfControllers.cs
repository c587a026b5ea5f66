// Stand-in for the Core Service server, of which only WatermarkController (006) is here: the PDF
// routes. There is no PDF engine here, so each request is recorded as a run that ends with an
// error saying so.
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using CoreServiceAPI.Controllers;
using Newtonsoft.Json;
using Selmevex.Core.Component.Automation.Implementation.Documents;
using Selmevex.Core.Framework.WebService;

namespace CoreServiceStandIn.Controllers
{
    /// <summary>
    /// Records a PDF request as a run: the run keeps the id, metadata and priority asked for, its
    /// log says what was asked, and it ends with status error because nothing can be done.
    /// </summary>
    public abstract class PdfRequestController : ApiController
    {
        protected HttpResponseMessage RecordAsRun(string operation, Guid? runId, string runMetaData, string runPriority, object body = null)
        {
            string dbConnectionString = ControllerCommon.GetDbConnectionString();
            Run run = ControllerCommon.CreateAndSaveRun(runId ?? Guid.Empty, runMetaData, dbConnectionString, Guid.Empty, false, runPriority);
            string asked = Request.Method + " " + Request.RequestUri.PathAndQuery + (body == null ? "" : " " + JsonConvert.SerializeObject(body));
            CoreServiceStore.EndRunWithError(run.Id,
                operation + " asked: " + asked,
                "PDF processing is not available in this stand-in of the Core Service: nothing was done.");

            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.Accepted, CoreServiceStore.GetRun(run.Id));
            response.Headers.Location = new Uri(Url.Link("DefaultApi", new { controller = "Runs", id = run.Id }));
            return response;
        }
    }

    /// <summary>
    /// POST pdf: generate a PDF from a CAD file with a recipe.
    /// </summary>
    public class PdfController : PdfRequestController
    {
        public HttpResponseMessage Post([FromBody] ServiceInputParameters parameters)
        {
            return RecordAsRun("Generate PDF", parameters?.RunId, parameters?.RunMetaData, parameters?.RunPriority, parameters);
        }
    }

    /// <summary>
    /// GET DocumentProperties (read them to a file) and POST DocumentProperties (set them).
    /// </summary>
    public class DocumentPropertiesController : PdfRequestController
    {
        public HttpResponseMessage Get(Guid? runId = null, string runMetaData = null, string runPriority = null, string documentFilename = null, string outputFilename = null)
        {
            return RecordAsRun("Get document properties", runId, runMetaData, runPriority);
        }

        public HttpResponseMessage Post([FromBody] AddOrUpdateDocumentPropertiesServiceInputParameters parameters)
        {
            return RecordAsRun("Set document properties", parameters?.RunId, parameters?.RunMetaData, parameters?.RunPriority, parameters);
        }
    }

    /// <summary>
    /// GET attachments (extract them to a folder), DELETE attachments (remove them) and POST
    /// attachments (attach files).
    /// </summary>
    public class AttachmentsController : PdfRequestController
    {
        public HttpResponseMessage Get(string pdfLocation = null, string runMetaData = null, Guid? runId = null, string folderLocation = null, string runPriority = null)
        {
            return RecordAsRun("Extract PDF attachments", runId, runMetaData, runPriority);
        }

        public HttpResponseMessage Delete(string pdfLocation = null, string runMetaData = null, Guid? runId = null, string folderLocation = null, string runPriority = null)
        {
            return RecordAsRun("Remove PDF attachments", runId, runMetaData, runPriority);
        }

        public HttpResponseMessage Post(string pdfLocation = null, string runMetaData = null, Guid? runId = null, string attachments = null, string runPriority = null)
        {
            return RecordAsRun("Attach files to PDF", runId, runMetaData, runPriority);
        }
    }

    /// <summary>
    /// GET comments: the PDF's comments to a CSV file.
    /// </summary>
    public class CommentsController : PdfRequestController
    {
        public HttpResponseMessage Get(string pdfLocation = null, string runMetaData = null, Guid? runId = null, string csvLocation = null, string runPriority = null)
        {
            return RecordAsRun("Get PDF comments", runId, runMetaData, runPriority);
        }
    }

    /// <summary>
    /// GET fields: the PDF's form fields to a CSV file.
    /// </summary>
    public class FieldsController : PdfRequestController
    {
        public HttpResponseMessage Get(string pdfLocation = null, string runMetaData = null, Guid? runId = null, string csvLocation = null, string runPriority = null)
        {
            return RecordAsRun("Get PDF fields", runId, runMetaData, runPriority);
        }
    }
}
