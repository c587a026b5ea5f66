using Xunit;

namespace Selmevex.Tests.Clients
{
    public class AcsCliTests
    {
        // ReturnCodes.IncorrectArgs is -2; a process exit code keeps its low byte.
        private const int IncorrectArgs = 254;
        private const int ExceptionThrown = 250;

        [Fact]
        public void NoArgumentsPrintsTheUsageAndReturnsIncorrectArgs()
        {
            var (exitCode, output) = ProgramRunner.Run("ACSCLI.exe");

            Assert.Equal(IncorrectArgs, exitCode);
            Assert.Contains("--- Supported commands:  ---", output);
        }

        [Fact]
        public void UnknownArgumentIsReported()
        {
            var (exitCode, output) = ProgramRunner.Run("ACSCLI.exe", "-nosuchoption");

            Assert.Equal(IncorrectArgs, exitCode);
            Assert.Contains("Unrecognized argument:  -nosuchoption", output);
        }

        [Fact]
        public void ListRecipesWithoutAServerReportsTheFailedCall()
        {
            // The shipped config points at this machine; a port nothing listens on is given here.
            var (exitCode, output) = ProgramRunner.Run("ACSCLI.exe", "-listrecipes", "-servername", "http://127.0.0.1:9");

            Assert.Equal(ExceptionThrown, exitCode);
            Assert.Contains("An error occurred when calling Recipes web service", output);
        }
    }
}
