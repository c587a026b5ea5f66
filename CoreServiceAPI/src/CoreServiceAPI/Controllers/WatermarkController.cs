/*
 * Exposes HTTP actions that queue a watermark add or delete on a PDF file instead of doing the
 * work inline. Each public action builds a single command-args object and hands it to
 * ExecuteTempRecipe. That helper wraps the command in a script document and saves it as a uniquely
 * named recipe. It then creates and starts a run bound to that recipe and answers 202 Accepted
 * with a Location header pointing at the Runs resource for the new run. CommonInit must run before
 * any recipe or run is created, because those calls use the connection string it returns.
 */
using Selmevex.Core.Component.Automation.Implementation.Documents;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.WebService;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace CoreServiceAPI.Controllers
{
    public class WatermarkController : ApiController
    {
        #region Private methods

        /// <summary>
        /// Returns the connection string only after the license check and core initialization. If
        /// the string is empty or null, ControllerCommon.ThrowException is called with an error
        /// carrying COMMAND_ARG_REQUIRED_ERROR.
        /// </summary>
        private static string CommonInit()
        {
            // check DB connection string exists
            string dbConnectionString = ControllerCommon.GetDbConnectionString();
            if (string.IsNullOrEmpty(dbConnectionString))
            {
                ControllerCommon
                    .ThrowException(
                        ControllerCommon.GetErrorMessage(
                            "DB Connection string is empty or null",
                            EMessagingFailureCode.COMMAND_ARG_REQUIRED_ERROR));
            }

            // check license and initialize core framework
            ControllerCommon.CheckLicense(dbConnectionString);
            ControllerCommon.InitializeCore();

            // Sets the flag on the shared static Instance, so the change reaches every later
            // reader in the process, not just this request.
            CoreApplicationSettingsPersistenceSettingSingleton
                .Instance
                .IsPersistenceEnabled = false;

            return dbConnectionString;
        }

        /// <summary>
        /// Executes command args in temporary recipe.
        /// </summary>
        /// <param name="arg">command args object.</param>
        /// <param name="runId">Specific run ID to use.  May be null.</param>
        /// <param name="runMetadata">Metadata to record in run.  May be null.</param>
        /// <param name="runPriority">For licensing purposes, indicates the run priority.
        /// Pass NULL for default handling.</param>
        /// <param name="dbConnectionString">Database connection string.</param>
        ///
        /// <returns>HTTP response containing URL to get run results.</returns>
        private HttpResponseMessage ExecuteTempRecipe(
            ICadCommandArgs arg,
            Guid runId,
            string runMetadata,
            string runPriority,
            string dbConnectionString)
        {
            // The temporary recipe holds exactly one command arg, the one passed in.
            ICadScriptDocument arguments = new CadScriptDocument();
            arguments.AddCommandArg(arg);

            // The GUID suffix gives every request its own recipe name. recipeId starts empty and
            // is passed by ref so the save call can set it.
            string recipeName = "Watermark_" + Guid.NewGuid().ToString();
            Guid recipeId = Guid.Empty;

            // Save recipe
            PublishingHelpers.UpdateOrOverwriteRecipe(
                recipeName,
                arguments,
                ref recipeId,
                dbConnectionString,
                true);

            // The run is tied to the recipeId from the save. runId is Guid.Empty when
            // DeleteWatermark's caller supplied none.
            Run automationRun = ControllerCommon.CreateAndSaveRun(
                runId,
                runMetadata,
                dbConnectionString,
                recipeId,
                true,
                runPriority);

            PublishingHelpers.StartAutomationRun(automationRun, dbConnectionString);

            // The status is 202 Accepted rather than a result. Url.Link builds an absolute URL
            // from the DefaultApi route with controller Runs and the run's Id, which the Uri
            // constructor needs.
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.Accepted);
            string locationStr =
                Url.Link(
                    "DefaultApi",
                    new { controller = "Runs", id = automationRun.Id });
            response.Headers.Location = new Uri(locationStr);

            return response;
        }

        #endregion Private methods

        #region Public methods

        /// <summary>
        /// Add watermark to an existing PDF file
        /// </summary>
        [HttpPost]
        public HttpResponseMessage AddWaterMark(
            PDFWaterMarkParameters pdfWaterMarkParameters)
        {
            PdfAddWatermarkParams addParams = pdfWaterMarkParameters.PdfAddWatermarkParams;

            // A missing targetRange is replaced by an empty PdfPageRange. The three checks below
            // then report which field is absent instead of failing on a null range.
            if (addParams.targetRange == null)
                addParams.targetRange = new PdfPageRange();

            if (!addParams.targetRange.startPage.HasValue)
                throw new Exception("targetRange startPage must be specified.");

            if (!addParams.targetRange.endPage.HasValue)
                throw new Exception("targetRange endPage must be specified.");

            if (!addParams.targetRange.pageSpec.HasValue)
                throw new Exception("targetRange pageSpec must be specified.");

            // Exactly one watermark kind is accepted. Both set throws here, and neither set throws
            // in the final else below.
            if (pdfWaterMarkParameters.PdfWatermarkTextParams != null
                && pdfWaterMarkParameters.PdfWatermarkFileParams != null)
                throw new Exception("Only one of PdfWatermarkTextParams or PdfWatermarkFileParams must be specified.");

            PdfWatermarkInformation pdfWatermarkInformation = null;
            // Both information types receive the same PdfAddWatermarkParams, so the validated page
            // range applies to text and file watermarks alike.
            if (pdfWaterMarkParameters.PdfWatermarkTextParams != null)
            {
                pdfWatermarkInformation = new PdfTextWatermarkInformation(
                    pdfWaterMarkParameters.PdfWatermarkTextParams,
                    pdfWaterMarkParameters.PdfAddWatermarkParams);
            }
            else if (pdfWaterMarkParameters.PdfWatermarkFileParams != null)
            {
                pdfWatermarkInformation = new PdfFileWatermarkInformation(
                    pdfWaterMarkParameters.PdfWatermarkFileParams,
                    pdfWaterMarkParameters.PdfAddWatermarkParams);
            }
            else
            {
                throw new Exception("Text or file watermark parameters must specified.");
            }

            // Runs only after all validation passes, so bad input is rejected before the license
            // check or core initialization.
            string dbConnectionString = CommonInit();

            // One watermark per call, so the array always has a single element.
            AddWatermarkCmdArgs command =
                new AddWatermarkCmdArgs("AddWatermarkCmd")
                {
                    DocumentFilename = pdfWaterMarkParameters.PdfFileLocation,
                    PdfWatermarks = new PdfWatermarkInformation[] { pdfWatermarkInformation }
                };

            return ExecuteTempRecipe(
                command,
                pdfWaterMarkParameters.RunId,
                pdfWaterMarkParameters.RunMetaData,
                pdfWaterMarkParameters.RunPriority,
                dbConnectionString);
        }

        /// <summary>
        /// Delete watermark from existing PDF file.
        /// </summary>
        [HttpDelete]
        public HttpResponseMessage DeleteWatermark(
            string pdfLocation,
            Guid? runId = null,
            string runMetaData = null,
            string runPriority = null)
        {
            // Unlike AddWatermark, no input is validated here. pdfLocation goes straight into the
            // command.
            string dbConnectionString = CommonInit();

            DeleteWatermarkCmdArgs command =
                new DeleteWatermarkCmdArgs("DeleteWatermarkCmd")
                {
                    DocumentFilename = pdfLocation,
                };

            // A missing runId becomes Guid.Empty to fit the non-nullable Guid parameter of
            // ExecuteTempRecipe.
            return ExecuteTempRecipe(
                command,
                runId.HasValue ? runId.Value : System.Guid.Empty,
                runMetaData,
                runPriority,
                dbConnectionString);
        }

        #endregion Public methods
    }
}
