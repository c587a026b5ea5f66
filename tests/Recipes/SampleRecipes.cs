namespace Selmevex.Tests.Recipes
{
    /// <summary>Recipes as a user writes them: one XML import action and one STEP export action.</summary>
    public static class SampleRecipes
    {
        public const string XmlFormatId = "a093d6a4-9a9d-4a2a-a13d-65dba33e6d1d (XmlFormat)";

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
    }
}
