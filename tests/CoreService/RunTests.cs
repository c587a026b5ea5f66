/*
 * Drives the run lifecycle through ACSCLI against the shared service database: deploying a sample
 * recipe, running it with an option override and metadata, and finding it by that metadata. Other
 * tests create a queued run directly in the database and kill it twice, and start a recipe that
 * was never deployed. Outcomes are read from process exit codes, which carry the low byte of each
 * return code.
 */
using System;
using System.IO;
using CoreServiceAPI.Controllers;
using Xunit;

namespace Selmevex.Tests.CoreService
{
    [Collection(CoreServiceCollection.Name)]
    public class RunTests
    {
        // ReturnCodes as process exit codes (low byte): RunCompletedWithError 5, RunKilled 7,
        // RunQueued 2, ExceptionThrown -6, RecipeCannotBeRetreivedFromDatabase -7.
        private const int RunCompletedWithError = 5;
        private const int RunKilled = 7;
        private const int RunQueued = 2;
        /// <summary>
        /// -6 in the low byte is 256 - 6 = 250; in the same way, -7 gives 249 below.
        /// </summary>
        private const int ExceptionThrown = 250;
        private const int RecipeCannotBeRetrievedFromDatabase = 249;

        private readonly CoreServiceFixture service;

        public RunTests(CoreServiceFixture service)
        {
            this.service = service;
        }

        private static string Deploy()
        {
            string name = "run-" + Guid.NewGuid().ToString("N");
            // Deploys the sample recipe under a fresh name, so each test gets its own copy and
            // tests never share a recipe.
            ProgramRunner.Run("ACSCLI.exe", "-deployrecipe", "-recipename", name, "-caxfile", Path.Combine(ProgramRunner.OutputFolder, "CoreService", "Data", "sample.cax"));
            return name;
        }

        [Fact]
        public void RecipeRunIsWaitedForAndItsStatusLogAndMetadataAreRecorded()
        {
            string recipe = Deploy();
            string runId = Guid.NewGuid().ToString();
            string metadata = "meta-" + Guid.NewGuid().ToString("N");

            // -recipeupdate replaces the File option of action 1 for this run only, and the
            // metadata tag lets the run be found again later.
            var (exitCode, output) = ProgramRunner.Run("ACSCLI.exe", "-runrecipe", runId, "-recipename", recipe, "-runmetadata", metadata,
                "-recipeupdate", "actionId='1' optionKey='File' replacementOptionValue='Other.xml'", "-waituntildone", "1");

            // The import fails (no licensed format reads the file here), so the run ends with an error.
            Assert.Equal(0, exitCode);
            Assert.Contains("Run ended with status:  RunCompletedWithError", output);
            Assert.Contains("Error: ImportCmd action 1:", output);
            Assert.Equal(RunCompletedWithError, ProgramRunner.Run("ACSCLI.exe", "-status", runId).ExitCode);
            Assert.Contains("Run ended with status finwitherr.", ProgramRunner.Run("ACSCLI.exe", "-log", runId).Output);
            // The lookup filters by both metadata and the finwitherr status, so it finds this run
            // only because it ended with an error.
            Assert.Contains("Run Id:  " + runId, ProgramRunner.Run("ACSCLI.exe", "-getrunsbymeta", metadata, "-runstatus", "finwitherr").Output);
        }

        [Fact]
        public void QueuedRunIsKilledAndAnEndedOneIsNot()
        {
            Guid runId = Guid.NewGuid();
            // Creates a queued run with no recipe (Guid.Empty) straight in the database, so
            // nothing picks it up before the kill.
            ControllerCommon.CreateAndSaveRun(runId, "kill-test", service.DbConnectionString, Guid.Empty, false, null);
            Assert.Equal(RunQueued, ProgramRunner.Run("ACSCLI.exe", "-status", runId.ToString()).ExitCode);

            Assert.Equal(0, ProgramRunner.Run("ACSCLI.exe", "-kill", runId.ToString()).ExitCode);
            Assert.Equal(RunKilled, ProgramRunner.Run("ACSCLI.exe", "-status", runId.ToString()).ExitCode);

            string log = Path.Combine(Path.GetTempPath(), runId + ".log");
            // Killing a run that has already ended throws, which gives exit code 250; the reason
            // is written to the given log file.
            Assert.Equal(ExceptionThrown, ProgramRunner.Run("ACSCLI.exe", "-kill", runId.ToString(), "-logfile", log).ExitCode);
            Assert.Contains("has already ended with status killed", File.ReadAllText(log));
            File.Delete(log);
        }

        [Fact]
        public void RunOfAnUndeployedRecipeIsRefusedWithItsReturnCode()
        {
            // No run id follows -runrecipe here, and the random recipe name cannot have been
            // deployed.
            var (exitCode, output) = ProgramRunner.Run("ACSCLI.exe", "-runrecipe", "-recipename", "no-such-recipe-" + Guid.NewGuid().ToString("N"), "-waituntildone", "1");

            Assert.Equal(RecipeCannotBeRetrievedFromDatabase, exitCode);
            Assert.Contains("Return code: RecipeCannotBeRetreivedFromDatabase", output);
        }
    }
}
