/*
 * Builds a recipe from SampleRecipes.WithXmlData and checks its XML data connector action in three
 * ways. The tests confirm that it survives a save and reopen, that a run writes the XML file's
 * values onto the workspace and onto the parts whose part numbers match, and that a file that does
 * not exist fails the action with the connector's message.
 */
using System;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Preferences;
using Xunit;

namespace Selmevex.Tests.Recipes
{
    /// <summary>Recipes whose AddAttributesCmd actions feed the XML data connector into the CAD document.</summary>
    public class DataConnectorRecipeTests
    {
        /// <summary>
        /// These ids must equal the ones the recipe's action carries, as asserted at 486.
        /// </summary>
        private static readonly DynamicAttributeId Project = new DynamicAttributeId(new Guid("3f0b6c2e-5d1a-4e8b-9c7d-2a4f6e8b1c30"), "Project");
        private static readonly DynamicAttributeId Weight = new DynamicAttributeId(new Guid("8d2e4f60-1b3c-4a5d-8e7f-9a0b1c2d3e4f"), "Weight");

        private static CadScriptDocument Open(TestFolder folder, params string[] dataFiles)
        {
            // The setting lives on a singleton, so it stays off for every later test as well.
            CoreApplicationSettingsPersistenceSettingSingleton.Instance.IsPersistenceEnabled = false;
            string cax = folder.Write("r.cax", SampleRecipes.WithXmlData(null, dataFiles));
            return (CadScriptDocument)CadScriptDocument.OpenRecipeFile(cax, false, out _, new ProgressTracker());
        }

        [Fact]
        public void ADataConnectorActionWrittenAndReadBackKeepsItsConnectorFileAndAttributes()
        {
            using (var folder = new TestFolder())
            {
                Assert.True(Open(folder, "data.xml").SaveRecipeFile(folder.File("copy.cax"), new ProgressTracker()));

                var copy = CadScriptDocument.OpenRecipeFile(folder.File("copy.cax"), false, out string error, new ProgressTracker());

                Assert.Equal("", error);
                IAddAttributesCmdArgs action = copy.GetFirstAttributeDataConnectorWithId(KnownDataConnectorIds.ExternalXml);
                Assert.Equal(701, action.ActionId);
                Assert.Equal("data.xml", action.GetOption(SampleRecipes.XmlConnectorFileKey));
                // The attribute records come in order: string for Project, double for Weight.
                Assert.Equal(new[] { typeof(string), typeof(double) }, action.AttributeRecords.Select(r => r.DataType));
                // Project is set on the workspace type and Weight on the component type.
                Assert.Equal(new[] { (Project, StandardDynamicObjectTypes.WorkspaceType.Id), (Weight, StandardDynamicObjectTypes.ComponentType.Id) },
                    action.AttributeTuples.Select(t => (t.AttributeId, t.ObjectTypeId)));
            }
        }

        [Fact]
        public void ARunSetsTheValuesOfTheXmlFileOnTheWorkspaceAndTheMatchingComponents()
        {
            using (var folder = new TestFolder())
            {
                // The parts are made as PN-200 then PN-100. The run gives them 4.0, the value
                // formatted into the data, and 2.5, in that order.
                CadScriptDocument recipe = Open(folder, folder.Write("data.xml", string.Format(SampleRecipes.ComponentData, "Double", "4")));
                recipe.CadDocument = new CadDocument();
                ICadPart[] parts = new[] { "PN-200", "PN-100" }.Select(partNumber =>
                {
                    ICadPart part = recipe.CadDocument.GetProduct().CreateCadPart();
                    // The part number is imported under action id 3, and the import is then
                    // finished for that same id.
                    part.AddImportedAttributeValue("Part Number", partNumber, 3);
                    part.FinishAttributeImport(3, new string[0]);
                    return part;
                }).ToArray();

                IScriptOutputArgs result = recipe.ExecuteScript(new ProgressTracker(), recipe);

                Assert.True(result.Success, result.ErrorMessage);
                Assert.Equal("Bracket", recipe.CadDocument.Workspace.GetAttributeValue(Project));
                Assert.Equal(new object[] { 4.0, 2.5 }, parts.Select(p => p.GetAttributeValue(Weight)));
                // The Weight set on PN-200 is recorded as imported by action 701, the connector
                // action's id checked at 483.
                Assert.Contains(Weight, parts[0].GetImportedAttributeIdsWithActionId(701));
            }
        }

        [Fact]
        public void AnActionNamingAMissingFileFailsWithTheConnectorsMessage()
        {
            using (var folder = new TestFolder())
            {
                // The path is only named, never written, so the file does not exist when the
                // action runs.
                CadScriptDocument recipe = Open(folder, folder.File("missing.xml"));

                IScriptOutputArgs result = recipe.ExecuteScript(new ProgressTracker(), recipe);

                // Exactly one problem argument is expected, reported on the connector action's id,
                // 701.
                CommandArgumentProblems problem = result.Errors.SelectMany(e => e.ProblemArguments).Single();
                Assert.Equal(701, problem.ArgumentId);
                Assert.Equal($"XML file '{folder.File("missing.xml")}' does not exist.", problem.ErrorMessage);
            }
        }
    }
}
