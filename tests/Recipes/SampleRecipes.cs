using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;

namespace Selmevex.Tests.Recipes
{
    /// <summary>Recipes and data files as a user writes them.</summary>
    public static class SampleRecipes
    {
        public const string XmlFormatId = "a093d6a4-9a9d-4a2a-a13d-65dba33e6d1d (XmlFormat)";

        /// <summary>
        /// Writes a recipe of one import action (501) of the file with the format and runs it, as
        /// every recipe runs.
        /// </summary>
        public static IScriptOutputArgs RunImport(TestFolder folder, string formatId, string file)
        {
            string cax = folder.Write("r.cax",
$@"<CaxFileFormat version=""4.0"">
  <Command name=""ImportCmd"">
    <Action actionId=""501"" executeMode=""ApplyAction"" formatId=""{formatId}"" filename=""{file}"" />
  </Command>
</CaxFileFormat>");
            var recipe = (CadScriptDocument)CadScriptDocument.OpenRecipeFile(cax, false, out _, new ProgressTracker());
            return recipe.ExecuteScript(new ProgressTracker(), recipe);
        }

        public static string ImportAndExport(string importFile, string exportFile) =>
$@"<?xml version=""1.0"" encoding=""utf-8""?>
<CaxFileFormat version=""4.0"">
  <Command name=""ImportCmd"">
    <Action actionId=""501"" executeMode=""ApplyAction"" formatId=""{XmlFormatId}"" filename=""{importFile}"" />
  </Command>
  <Command name=""ExportCmd"">
    <Action actionId=""502"" executeMode=""ApplyAction"" filename=""{exportFile}"">
      <Option key=""ContentName"" type=""System.String"" value=""Bracket"" />
      <Option key=""Selmevex.Core.Export.Scale"" type=""System.Double"" value=""2.5"" />
    </Action>
  </Command>
</CaxFileFormat>";

        public const string WorkspaceData =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<SelmevexData>
  <Workspace>
    <Attribute name=""Project"" type=""String"">Bracket</Attribute>
    <Attribute name=""Revision"" type=""Int32"">7</Attribute>
  </Workspace>
</SelmevexData>";

        public const string XmlConnectorFileKey = "Selmevex.Core.AttributeDataConnectors.ExternalXmlDataConnector.Filename";

        /// <summary>
        /// An XML import of the file (when one is given), then one XML data connector action per
        /// data file (701, 702, ...), adding Project to the workspace and Weight to the components.
        /// </summary>
        public static string WithXmlData(string importFile, params string[] dataFiles) =>
$@"<?xml version=""1.0"" encoding=""utf-8""?>
<CaxFileFormat version=""4.0"">{(importFile == null ? "" : $@"
  <Command name=""ImportCmd"">
    <Action actionId=""501"" executeMode=""ApplyAction"" formatId=""{XmlFormatId}"" filename=""{importFile}"" />
  </Command>")}
  <Command name=""AddAttributesCmd"">{string.Concat(dataFiles.Select((file, i) => $@"
    <Action actionId=""{701 + i}"" executeMode=""ApplyAction"" dataConnectorId=""cb2dca60-0867-4dc0-b41d-6b4db50174d7 (ExternalXmlConnector)"">
      <Option key=""{XmlConnectorFileKey}"" type=""System.String"" value=""{file}"" />
      <Attribute id=""3f0b6c2e-5d1a-4e8b-9c7d-2a4f6e8b1c30 (Project)"" dataType=""System.String""><ObjectType id=""adc9b16c-9e2f-416f-a3f9-3a8ea71bc39f (workspace)"" /></Attribute>
      <Attribute id=""8d2e4f60-1b3c-4a5d-8e7f-9a0b1c2d3e4f (Weight)"" dataType=""System.Double""><ObjectType id=""737baeb9-dbc1-4a43-9475-31c817166708 (component)"" /></Attribute>
    </Action>"))}
  </Command>
</CaxFileFormat>";

        /// <summary>Workspace and component data, with the type and value of PN-200's weight to fill in.</summary>
        public const string ComponentData =
@"<SelmevexData>
  <Workspace><Attribute name=""Project"" type=""String"">Bracket</Attribute></Workspace>
  <Components keyAttribute=""Part Number"">
    <Component key=""PN-100""><Attribute name=""Weight"" type=""Double"">2.5</Attribute></Component>
    <Component key=""PN-200""><Attribute name=""Weight"" type=""{0}"">{1}</Attribute></Component>
  </Components>
</SelmevexData>";
    }
}
