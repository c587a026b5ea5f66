/*
 * Deploys a recipe built around a workspace XML file, runs it through ACSCLI and waits for it to
 * end, then reads the run's log. The test expects the data connector action to set the workspace
 * attribute even though the import fails at its licence check.
 */
using System;
using Selmevex.Tests.Recipes;
using Xunit;

namespace Selmevex.Tests.CoreService
{
    [Collection(CoreServiceCollection.Name)]
    public class DataConnectorRunTests
    {
        [Fact]
        public void ARecipeRunAddsTheAttributesOfTheUsersXmlFileAndLogsWhatItSet()
        {
            using (var folder = new TestFolder())
            {
                string data = folder.Write("data.xml", SampleRecipes.WorkspaceData);
                // The 32-digit GUID suffix keeps this deployment's recipe name from clashing with
                // names deployed by earlier runs.
                string name = "data-" + Guid.NewGuid().ToString("N");
                string runId = Guid.NewGuid().ToString();
                ProgramRunner.Run("ACSCLI.exe", "-deployrecipe", "-recipename", name, "-caxfile", folder.Write("r.cax", SampleRecipes.WithXmlData(data, data)));

                ProgramRunner.Run("ACSCLI.exe", "-runrecipe", runId, "-recipename", name, "-waituntildone", "1");

                // The import stops at the XML format's licence, so the document has only its workspace.
                string log = ProgramRunner.Run("ACSCLI.exe", "-log", runId).Output;
                Assert.Contains("Error: ImportCmd action 501: Required license to read XML files could not be obtained.", log);
                Assert.Contains("Add Data Connector action 701 set 'Project' = 'Bracket' on Workspace", log);
                Assert.DoesNotContain("AddAttributesCmd action 701", log);
            }
        }
    }
}
