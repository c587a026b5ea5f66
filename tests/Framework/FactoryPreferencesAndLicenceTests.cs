/*
 * Checks four framework pieces. First, preferences are read from Preferences/Prefs.xml under the
 * root path set through CoreFileUtility. Second, PreferenceEntry arrays survive a round trip
 * through XmlSerializer. Third, attribute values are kept per part, and a ProductSearcher query
 * finds a part by its value. Fourth, a QueryExpression of two groups, written as unindented XML,
 * reads back whole.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Preferences.Documents;
using Selmevex.Core.Framework.Utility;
using Xunit;

namespace Selmevex.Tests.Framework
{
    public class FactoryPreferencesAndLicenceTests
    {
        [Fact]
        public void PreferencesAreReadFromThePrefsFileUnderTheRootPath()
        {
            using (var folder = new TestFolder())
            {
                Directory.CreateDirectory(folder.File("Preferences"));
                folder.Write(Path.Combine("Preferences", "Prefs.xml"),
@"<?xml version=""1.0""?>
<ArrayOfPreferenceEntry xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <PreferenceEntry><Key>ServerUrl</Key><Value xsi:type=""xsd:string"">http://127.0.0.1:5180</Value></PreferenceEntry>
  <PreferenceEntry><Key>RetryCount</Key><Value xsi:type=""xsd:int"">3</Value></PreferenceEntry>
  <PreferenceEntry><Key>Site</Key><Value xsi:type=""xsd:string"">Gießerei Süd</Value></PreferenceEntry>
</ArrayOfPreferenceEntry>");
                // The root path is shared state, so it is reset in the finally block to keep later
                // tests from reading this folder.
                CoreFileUtility.SetRootPath(folder.Path);
                try
                {
                    IPreferences preferences = PreferencesUtility.Instance.GetPreferences();

                    Assert.Equal("http://127.0.0.1:5180", preferences.GetPreference("ServerUrl"));
                    // The xsi:type int entry comes back as a boxed int, not as the string "3".
                    Assert.Equal(3, preferences.GetPreference("RetryCount"));
                    // Non-ASCII text in the file must survive the read.
                    Assert.Equal("Gießerei Süd", preferences.GetPreference("Site"));
                    // A key that is absent gives null rather than an exception.
                    Assert.Null(preferences.GetPreference("Missing"));
                }
                finally
                {
                    CoreFileUtility.SetRootPath(null);
                }
            }
        }

        [Fact]
        public void PreferencesWithAnEntryOfNoValueOrOfAListAreWrittenAndReadBack()
        {
            var serializer = new XmlSerializer(typeof(PreferenceEntry[]));
            var text = new StringWriter();

            // The three entries cover no value, a string array and an int, and XmlSerializer
            // records each value's type so it reads back as the same type.
            serializer.Serialize(text, new[] { new PreferenceEntry { Key = "Unset" }, new PreferenceEntry { Key = "Names", Value = new[] { "a", "b" } }, new PreferenceEntry { Key = "RetryCount", Value = 3 } });

            var preferences = new Preferences((PreferenceEntry[])serializer.Deserialize(new StringReader(text.ToString())));
            Assert.Null(preferences.GetPreference("Unset"));
            Assert.Equal(new[] { "a", "b" }, preferences.GetPreference("Names"));
            Assert.Equal(3, preferences.GetPreference("RetryCount"));
        }

        [Fact]
        public void AnAttributeSetOnAPartIsReadBackAndFoundByAQuery()
        {
            var document = new CadDocument();
            ICadProduct product = document.GetProduct();
            ICadPart brass = product.CreateCadPart();
            ICadPart steel = product.CreateCadPart();
            foreach (ICadPart part in new[] { brass, steel })
            {
                // Both parts import Material under action 7, and the one attribute id found on
                // brass also reads steel's value below.
                part.AddImportedAttributeValue("Material", "Steel", 7);
                part.FinishAttributeImport(7, new string[0]);
            }

            DynamicAttributeId material = brass.GetImportedAttributeIds().Single();
            // Setting the value under action 8 changes brass only, while steel keeps Steel.
            brass.SetAttributeValue(material, "Brass", 8);

            Assert.Equal("Brass", brass.GetAttributeValue(material));
            Assert.Equal("Steel", steel.GetAttributeValue(material));
            var query = new QueryExpression();
            query.AddGroup();
            // The token compares the part's own attribute (Self) on brass's object type against
            // Brass, so steel must not match.
            query.AddToken(new QueryToken { Relationship = QueryRelationship.Self, ObjectTypeId = brass.ObjectType.Id, Lbaid = new LateBindingAttributeId(material), Operator = QueryOperator.Equals, SearchText = "Brass" });
            Assert.Equal(new ICadEntity[] { brass }, new ProductSearcher(document, false, false).Search(query, null));
        }

        [Fact]
        public void AQueryOfTwoGroupsWrittenWithoutIndentationReadsBackWhole()
        {
            // The attribute is named by Material alone, with no valid connector id.
            QueryToken Material(string value) => new QueryToken { ObjectTypeId = StandardDynamicObjectTypes.ComponentType.Id, Lbaid = new LateBindingAttributeId(AttributeDataConnectorId.InvalidId, "Material"), Operator = QueryOperator.Equals, SearchText = value };
            var query = new QueryExpression();
            query.AddGroup();
            query.AddToken(Material("Steel"));
            query.AddToken(Material("Brass"));
            query.AddGroup();
            query.AddToken(Material("Tin"));

            var text = new StringWriter();
            // Without indentation the whole query is written on one line, and the read must still
            // recover both groups.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = false }))
                query.WriteXml(writer);
            var copy = new QueryExpression();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
                copy.ReadXml(reader, new System.Version(4, 0));

            // Matching ToString texts show that the groups and tokens survived in their order.
            Assert.Equal(query.ToString(), copy.ToString());
        }
    }
}
