using System;
using Xunit;

namespace Selmevex.Tests.CoreService
{
    /// <summary>
    /// The PDF operations are recorded as runs that end with an error: there is no PDF engine.
    /// </summary>
    [Collection(CoreServiceCollection.Name)]
    public class PdfTests
    {
        private const int RunError = 8;
        private const string NoPdfEngine = "PDF processing is not available in this stand-in of the Core Service: nothing was done.";

        [Fact]
        public void DocumentPropertiesRequestIsRecordedAsAFailedRun()
        {
            string runId = Guid.NewGuid().ToString();

            var (exitCode, output) = ProgramRunner.Run("ACSCLI.exe", "-getdocumentproperties", runId, "-document", "/tmp/drawing.pdf", "-outcsv", "/tmp/properties.csv", "-waituntildone", "1");

            Assert.Equal(0, exitCode);
            Assert.Contains("Run ended with status:  RunError", output);
            Assert.Contains("documentFilename=/tmp/drawing.pdf&outputFilename=/tmp/properties.csv", output);
            Assert.Contains(NoPdfEngine, output);
        }

        [Theory]
        [InlineData("-assemblepdf", "-attachfiles", "a.txt;b.txt")]
        [InlineData("-getpdffields", "-outcsv", "/tmp/fields.csv")]
        public void AttachmentAndFieldRequestsAreRecordedAsFailedRuns(string operation, string option, string value)
        {
            string runId = Guid.NewGuid().ToString();

            Assert.Equal(0, ProgramRunner.Run("ACSCLI.exe", operation, runId, "-cadfile", "/tmp/drawing.pdf", option, value).ExitCode);

            Assert.Equal(RunError, ProgramRunner.Run("ACSCLI.exe", "-status", runId).ExitCode);
            string log = ProgramRunner.Run("ACSCLI.exe", "-log", runId).Output;
            Assert.Contains("pdflocation=/tmp/drawing.pdf", log);
            Assert.Contains(value, log);
            Assert.Contains(NoPdfEngine, log);
        }
    }
}
