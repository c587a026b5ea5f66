/*
 * Checks the watermark route twice: through ACSCLI, where it ends at the licence check, and step
 * by step below the check. The second test saves a one-action watermark recipe and reads it back
 * with -fetchrecipe. It then creates a run for that recipe and starts it, polls -status until the
 * run leaves the queued and in-progress states, and reads the failure from the run's log.
 */
using System;
using System.IO;
using System.Threading;
using CoreServiceAPI.Controllers;
using Selmevex.Core.Component.Automation.Implementation.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Utility;
using Xunit;

namespace Selmevex.Tests.CoreService
{
    [Collection(CoreServiceCollection.Name)]
    public class WatermarkTests
    {
        private const int ExceptionThrown = 250;
        private const int RunQueued = 2;
        private const int RunInProgress = 4;
        private const int RunCompletedWithError = 5;

        private readonly CoreServiceFixture service;

        public WatermarkTests(CoreServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void AWatermarkRequestEndsAtTheLicenceRefusal()
        {
            string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");

            // The PDF path need not exist, because the request ends at the licence check before
            // any file is touched.
            int exitCode = ProgramRunner.Run("ACSCLI.exe", "-watermarkpdf", "-cadfile", "/tmp/drawing.pdf", "-txt", "DRAFT", "-logfile", log).ExitCode;

            Assert.Equal(ExceptionThrown, exitCode);
            Assert.Contains("No licence for the Core Service could be checked out", File.ReadAllText(log));
            Assert.Contains("Error Code: <LICENSE_ERROR>", File.ReadAllText(log));
            File.Delete(log);
        }

        [Fact]
        public void TemporaryWatermarkRecipeIsSavedAndItsRunCreatedAndStarted()
        {
            // What AddWaterMark does once the licence is checked out.
            ControllerCommon.InitializeCore();
            var recipe = new CadScriptDocument();
            recipe.AddCommandArg(new AddWatermarkCmdArgs("AddWatermarkCmd")
            {
                DocumentFilename = "/tmp/drawing.pdf",
                PdfWatermarks = new PdfWatermarkInformation[] { new PdfTextWatermarkInformation(new PdfWatermarkTextParams { srcText = "DRAFT" }, new PdfAddWatermarkParams()) },
            });
            string recipeName = "Watermark_" + Guid.NewGuid();
            Guid recipeId = Guid.Empty;
            Guid runId = Guid.NewGuid();

            // recipeId starts as Guid.Empty and is passed by ref; the run created below uses
            // whatever value the call leaves in it.
            PublishingHelpers.UpdateOrOverwriteRecipe(recipeName, recipe, ref recipeId, service.DbConnectionString, true);
            string saved = Path.Combine(Path.GetTempPath(), recipeName + ".cax");
            Assert.Equal(0, ProgramRunner.Run("ACSCLI.exe", "-fetchrecipe", "-recipename", recipeName, "-caxfile", saved).ExitCode);
            // The fetched .cax keeps the action's file name and the watermark text, so the recipe
            // was stored with its arguments.
            Assert.Contains("documentFilename=\"/tmp/drawing.pdf\"", File.ReadAllText(saved));
            Assert.Contains("<srcText>DRAFT</srcText>", File.ReadAllText(saved));
            File.Delete(saved);

            // The run is created for the saved recipe and must come back with the id chosen here.
            Run run = ControllerCommon.CreateAndSaveRun(runId, "watermark-test", service.DbConnectionString, recipeId, true, null);
            Assert.Equal(runId, run.Id);
            Assert.Equal(RunQueued, ProgramRunner.Run("ACSCLI.exe", "-status", runId.ToString()).ExitCode);

            PublishingHelpers.StartAutomationRun(run, service.DbConnectionString);
            int status = RunQueued;
            // Polls at most 60 times with a 500 ms sleep after each read, about 30 seconds in all,
            // stopping once the status is neither queued nor in progress. A run still queued after
            // 60 reads fails the assert below.
            for (int tries = 0; tries < 60 && (status == RunQueued || status == RunInProgress); tries++, Thread.Sleep(500))
                status = ProgramRunner.Run("ACSCLI.exe", "-status", runId.ToString()).ExitCode;

            Assert.Equal(RunCompletedWithError, status);
            // The recipe ran and its single watermark action failed because /tmp/drawing.pdf does
            // not exist, which gives RunCompletedWithError.
            Assert.Contains("on '/tmp/drawing.pdf' failed: The file '/tmp/drawing.pdf' does not exist.", ProgramRunner.Run("ACSCLI.exe", "-log", runId.ToString()).Output);
        }
    }
}
