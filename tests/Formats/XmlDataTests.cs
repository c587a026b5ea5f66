/*
 * Checks the product's XML data format and the External XML attribute data connector built on it.
 * SelmevexXmlDataReader.ReadXml walks a document and hands each workspace attribute to one
 * callback, and each component attribute, together with its key name and value, to another. Some
 * tests feed those callbacks into a CadDocument and others capture the values. The connector tests
 * write a data file into a TestFolder, point the connector's primary file preference at it through
 * LoadConnector, and load it with InitializeSupportedAttributes. They then look up values for the
 * workspace, or for a part matched by its Part Number.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Tests.Recipes;
using Xunit;

namespace Selmevex.Tests.Formats
{
    public class XmlDataTests
    {
        [Fact]
        public void TheWorkspaceAttributesOfAnXmlFileLandOnTheDocument()
        {
            // Behind the XML format's licence check: its reading, as the format and the import
            // command do it for action 501.
            var document = new CadDocument();
            // The component callback throws, so the test fails if this file yields any component
            // attribute.
            SelmevexXmlDataReader.ReadXml(XDocument.Parse(SampleRecipes.WorkspaceData),
                (value, dataType, name) => document.Workspace.AddImportedAttributeValue(name, value, 501),
                (value, dataType, name, keyName, keyValue) => throw new InvalidOperationException("no components in this file"));
            // This closes the import for action 501, and the values are read back only after this
            // call.
            document.Workspace.FinishAttributeImport(501, new string[0]);

            var values = document.Workspace.GetImportedAttributeIdsWithActionId(501).ToDictionary(id => id.Name, id => document.Workspace.GetAttributeValue(id));
            Assert.Equal("Bracket", values["Project"]);
            // Revision comes back as the int 7, not as text, because the reader converts each
            // value to its declared type.
            Assert.Equal(7, values["Revision"]);
        }

        private static IAttributeDataConnector LoadConnector(string xmlFile)
        {
            // Settings persistence is turned off before the connector's preferences are changed.
            CoreApplicationSettingsPersistenceSettingSingleton.Instance.IsPersistenceEnabled = false;
            // Single requires exactly one registered connector with the ExternalXml id.
            IAttributeDataConnector connector = CoreToolkitFactory.Instance.GetAllAttributeDataConnectors().Single(c => c.Id == KnownDataConnectorIds.ExternalXml);
            PreferenceOptionMapper.SetPreferencesFromOptions(new ListDictionary { { connector.GetPrimaryFilePreferenceKey(), xmlFile } }, connector.Preferences);
            return connector;
        }

        [Fact]
        public void TheConnectorServesTheValuesOfItsXmlFile()
        {
            using (var folder = new TestFolder())
            {
                // ComponentData is a format string: {0} is the declared type of Weight and {1} its
                // value, here the Double 4.
                IAttributeDataConnector connector = LoadConnector(folder.Write("data.xml", string.Format(SampleRecipes.ComponentData, "Double", "4")));
                ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
                // With no records passed in, the connector's attributes come from the file, where
                // Project and Weight are found below.
                connector.InitializeSupportedAttributes(new List<AttributeSettingsRecord>(), output);

                var document = new CadDocument();
                ICadPart part = document.GetProduct().CreateCadPart();
                // PN-200 is the key the file's component uses, so this part is matched to it.
                part.AddImportedAttributeValue("Part Number", "PN-200", 3);
                part.FinishAttributeImport(3, new string[0]);
                DynamicAttributeId project = connector.SupportedAttributes.Single(a => a.AttributeType.DisplayName == "Project").AttributeType.Id;
                DynamicAttributeId weight = connector.SupportedAttributes.Single(a => a.AttributeType.DisplayName == "Weight").AttributeType.Id;

                Assert.Equal("", output.ErrorMessage);
                Assert.Equal("Bracket", connector.GetValue(document.Workspace, project));
                Assert.Equal(4.0, connector.GetValue(part, weight));
                // A part with no Part Number matches no component and gets null rather than an
                // error.
                Assert.Null(connector.GetValue(document.GetProduct().CreateCadPart(), weight));
            }
        }

        [Fact]
        public void AReloadedConnectorHasNoValueForAPartRemovedFromItsFile()
        {
            using (var folder = new TestFolder())
            {
                string file = folder.Write("data.xml", string.Format(SampleRecipes.ComponentData, "Double", "4"));
                IAttributeDataConnector connector = LoadConnector(file);
                // The Weight id is supplied through the records, so the lookup below uses an id
                // the file itself never names.
                var weight = new DynamicAttributeId(Guid.NewGuid(), "Weight");
                var records = new List<AttributeSettingsRecord> { new AttributeSettingsRecord(weight, typeof(double), StandardDynamicObjectTypes.ComponentType.Id) };
                connector.InitializeSupportedAttributes(records, CoreCommandOutputArgs.SucceededArgs);
                // The file is rewritten with the key PN-300, so the second load below no longer
                // holds a component keyed PN-200.
                folder.Write("data.xml", string.Format(SampleRecipes.ComponentData, "Double", "4").Replace("PN-200", "PN-300"));

                connector.InitializeSupportedAttributes(records, CoreCommandOutputArgs.SucceededArgs);

                ICadPart part = new CadDocument().GetProduct().CreateCadPart();
                part.AddImportedAttributeValue("Part Number", "PN-200", 3);
                part.FinishAttributeImport(3, new string[0]);
                Assert.Null(connector.GetValue(part, weight));
            }
        }

        [Fact]
        public void AnAttributeThatChangesItsDataTypeTakesTheConnectorOffline()
        {
            using (var folder = new TestFolder())
            {
                // Declared as String, Weight holds "heavy", and the load reports the mismatch
                // through the output instead of throwing.
                IAttributeDataConnector connector = LoadConnector(folder.Write("data.xml", string.Format(SampleRecipes.ComponentData, "String", "heavy")));
                ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;

                connector.InitializeSupportedAttributes(new List<AttributeSettingsRecord>(), output);

                Assert.Contains("Datatype mismatch for attribute 'Weight' and key value 'PN-200'", output.ErrorMessage);
                Assert.Equal(AttributeDataConnectorState.Offline, connector.CurrentStatus.State);
            }
        }

        [Fact]
        public void TheReaderRefusesAnUnknownTypeAndAComponentWithoutKey()
        {
            Action<object, Type, string> workspace = (v, t, n) => { };
            Action<object, Type, string, string, string> component = (v, t, n, k, kv) => { };

            // The same format string with an unknown type name fails inside the reader with a
            // FormatException.
            var unknownType = Assert.Throws<FormatException>(() => SelmevexXmlDataReader.ReadXml(
                XDocument.Parse(string.Format(SampleRecipes.ComponentData, "Colour", "red")), workspace, component));
            // A Component element without a value for its key attribute is refused.
            var noKey = Assert.Throws<FormatException>(() => SelmevexXmlDataReader.ReadXml(
                XDocument.Parse("<SelmevexData><Components keyAttribute=\"PN\"><Component /></Components></SelmevexData>"), workspace, component));

            Assert.Equal("The attribute 'Weight' has the unknown type 'Colour'.", unknownType.Message);
            Assert.Contains("has no key", noKey.Message);
        }

        [Fact]
        public void ATreeAttributeKeepsItsValueAndAllItsNodes()
        {
            // This local helper wraps text in LinkingText and String inside the named element,
            // which is the shape of a tree node's Name and Value.
            string Text(string tag, string text) => "<" + tag + "><LinkingText><String>" + text + "</String></LinkingText></" + tag + ">";
            string xml = "<SelmevexData><Workspace><Attribute name=\"Structure\" type=\"Tree\"><Tree><Node>" + Text("Name", "root") + Text("Value", "r") +
                "<Nodes><Node>" + Text("Name", "a") + Text("Value", "1") + "</Node><Node>" + Text("Name", "b") + Text("Value", "2") + "</Node></Nodes>" +
                "</Node></Tree></Attribute></Workspace></SelmevexData>";
            SimpleTree tree = null;

            // The workspace callback receives the whole tree as a single SimpleTree value.
            SelmevexXmlDataReader.ReadXml(XDocument.Parse(xml), (value, dataType, name) => tree = (SimpleTree)value, (value, dataType, name, keyName, keyValue) => { });

            Assert.Equal("r", tree.Root.Value.ToString());
            // The child nodes keep the order they have in the file.
            Assert.Equal(new[] { "a", "b" }, tree.Root.Nodes.Select(n => n.Name.ToString()).ToArray());
        }
    }
}
