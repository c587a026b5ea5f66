/*
 * Drives ACSCLI.exe as a separate process through a recipe's round trip in the service: deploy,
 * list, fetch, info and delete, each step checking exit code 0 and what the output shows.
 */
using System;
using System.IO;
using Xunit;

namespace Selmevex.Tests.CoreService
{
    /// <summary>
    /// The collection attribute places these tests in the CoreService collection, and xUnit does
    /// not run tests of one collection in parallel.
    /// </summary>
    [Collection(CoreServiceCollection.Name)]
    public class RecipeTests
    {
        private static string SampleRecipe => Path.Combine(ProgramRunner.OutputFolder, "CoreService", "Data", "sample.cax");

        [Fact]
        public void DeployedRecipeIsListedFetchedUnchangedReadAndDeleted()
        {
            // A fresh GUID in the name keeps each run clear of recipes left by other runs.
            string name = "sample-" + Guid.NewGuid().ToString("N");
            string fetched = Path.Combine(Path.GetTempPath(), name + ".cax");

            Assert.Equal(0, ProgramRunner.Run("ACSCLI.exe", "-deployrecipe", "-recipename", name, "-caxfile", SampleRecipe).ExitCode);
            Assert.Contains("\"" + name + "\"", ProgramRunner.Run("ACSCLI.exe", "-listrecipes").Output);

            Assert.Equal(0, ProgramRunner.Run("ACSCLI.exe", "-fetchrecipe", "-recipename", name, "-caxfile", fetched).ExitCode);
            // The comparison is by text, so the fetched file must match the deployed one character
            // for character.
            Assert.Equal(File.ReadAllText(SampleRecipe), File.ReadAllText(fetched));
            File.Delete(fetched);

            var (infoExitCode, info) = ProgramRunner.Run("ACSCLI.exe", "-getrecipeinfo", "-recipename", name);
            Assert.Equal(0, infoExitCode);
            Assert.Contains("actionId='1' actionType='Import' formatId='a093d6a4-9a9d-4a2a-a13d-65dba33e6d1d (XmlFormat)' optionKey='Units' optionValue='mm'", info);

            Assert.Equal(0, ProgramRunner.Run("ACSCLI.exe", "-deleterecipe", "-recipename", name).ExitCode);
            // After deletion, the quoted name must be gone from the listing.
            Assert.DoesNotContain("\"" + name + "\"", ProgramRunner.Run("ACSCLI.exe", "-listrecipes").Output);
        }

        [Fact]
        public void ARecipeWithNonAsciiTextIsDeployedUnchanged()
        {
            string name = "sample-" + Guid.NewGuid().ToString("N");
            string recipe = Path.Combine(Path.GetTempPath(), name + "-sent.cax");
            string fetched = Path.Combine(Path.GetTempPath(), name + ".cax");
            // Swapping the data file name for one containing ß and Ü makes the recipe carry
            // non-ASCII text, which the fetch must return unaltered.
            File.WriteAllText(recipe, File.ReadAllText(SampleRecipe).Replace("SampleData.xml", "Maß-Übersicht.xml"));

            Assert.Equal(0, ProgramRunner.Run("ACSCLI.exe", "-deployrecipe", "-recipename", name, "-caxfile", recipe).ExitCode);
            Assert.Equal(0, ProgramRunner.Run("ACSCLI.exe", "-fetchrecipe", "-recipename", name, "-caxfile", fetched).ExitCode);

            Assert.Equal(File.ReadAllText(recipe), File.ReadAllText(fetched));
            File.Delete(recipe);
            File.Delete(fetched);
            Assert.Equal(0, ProgramRunner.Run("ACSCLI.exe", "-deleterecipe", "-recipename", name).ExitCode);
        }
    }
}
