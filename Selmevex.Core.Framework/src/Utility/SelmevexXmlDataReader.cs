/*
 * Turns a Selmevex data XML document into a stream of callbacks, one for each Attribute element,
 * and builds no result of its own. ReadXml walks every Workspace element and then every Components
 * element under the root. It hands each Attribute element to ReadValue, which picks the CLR type
 * from the type attribute and parses the text, passing Table values to ReadTable and Tree values
 * to SimpleTree. RequiredAttribute and LineOf build the messages for missing names and keys. All
 * workspace callbacks come before any component callback, whatever the order of the elements in
 * the file.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Reads a file of the Selmevex External XML schema: attribute values for the workspace and
    /// for components, each component named by the value of a key attribute.
    /// <code>
    /// &lt;SelmevexData&gt;
    ///   &lt;Workspace&gt;
    ///     &lt;Attribute name="Project" type="String"&gt;Alpha&lt;/Attribute&gt;
    ///   &lt;/Workspace&gt;
    ///   &lt;Components keyAttribute="Part Number"&gt;
    ///     &lt;Component key="PN-100"&gt;
    ///       &lt;Attribute name="Weight" type="Double"&gt;2.5&lt;/Attribute&gt;
    ///     &lt;/Component&gt;
    ///   &lt;/Components&gt;
    /// &lt;/SelmevexData&gt;
    /// </code>
    /// Types: String, Int32, Int64, Double, Boolean, DateTime (invariant culture), Table (Row
    /// elements of Cell elements with a column attribute) and Tree (a SimpleTree's Tree element).
    /// </summary>
    public static class SelmevexXmlDataReader
    {
        /// <summary>
        /// Calls workspaceAttribute(value, dataType, attributeName) for each workspace attribute and
        /// componentAttribute(value, dataType, attributeName, keyAttributeName, keyAttributeValue)
        /// for each component attribute, in file order.
        /// </summary>
        /// <exception cref="FormatException">The file does not follow the schema.</exception>
        public static void ReadXml(XDocument document,
            Action<object, Type, string> workspaceAttribute,
            Action<object, Type, string, string, string> componentAttribute)
        {
            XElement root = document.Root;
            if (root == null || root.Name.LocalName != "SelmevexData")
                throw new FormatException("The XML file is not Selmevex data: its root element must be SelmevexData.");

            // Callbacks run as each attribute is parsed, so a bad value further on throws after
            // the earlier callbacks have already been made, and the caller is left with part of
            // the data.
            foreach (XElement workspace in root.Elements("Workspace"))
            {
                foreach (XElement attribute in workspace.Elements("Attribute"))
                {
                    object value = ReadValue(attribute, out Type dataType, out string name);
                    workspaceAttribute(value, dataType, name);
                }
            }

            // The key attribute name is read once for each Components element and passed with each
            // of its attributes, so two Components blocks may key by different attributes.
            foreach (XElement components in root.Elements("Components"))
            {
                string keyAttributeName = RequiredAttribute(components, "keyAttribute");
                foreach (XElement component in components.Elements("Component"))
                {
                    // A Component with no key throws even when it has no Attribute children.
                    string keyValue = RequiredAttribute(component, "key");
                    foreach (XElement attribute in component.Elements("Attribute"))
                    {
                        object value = ReadValue(attribute, out Type dataType, out string name);
                        componentAttribute(value, dataType, name, keyAttributeName, keyValue);
                    }
                }
            }
        }

        private static string RequiredAttribute(XElement element, string attributeName)
        {
            string value = (string)element.Attribute(attributeName);
            // An empty value counts as missing: key="" fails just as no key does.
            if (string.IsNullOrEmpty(value))
            {
                throw new FormatException(string.Format(CultureInfo.InvariantCulture,
                    "The {0} element on line {1} has no {2}.", element.Name.LocalName, LineOf(element), attributeName));
            }

            return value;
        }

        private static string LineOf(XElement element)
        {
            // Line numbers exist only when the document was loaded with LoadOptions.SetLineInfo;
            // otherwise the message shows '?'.
            return ((System.Xml.IXmlLineInfo)element).HasLineInfo()
                ? ((System.Xml.IXmlLineInfo)element).LineNumber.ToString(CultureInfo.InvariantCulture)
                : "?";
        }

        private static object ReadValue(XElement attribute, out Type dataType, out string name)
        {
            name = RequiredAttribute(attribute, "name");
            // With no type attribute the value is a String; type names are matched exactly, so
            // 'string' or 'double' reach the default case and throw.
            string type = (string)attribute.Attribute("type") ?? "String";
            // Value joins the text of all descendants, so a String value includes the text of any
            // child elements; Table and Tree do not use it.
            string text = attribute.Value;
            switch (type)
            {
                case "String":
                    dataType = typeof(string);
                    return text;
                case "Int32":
                    dataType = typeof(int);
                    // A failed parse surfaces as the parse method's own exception: Int32
                    // '3000000000' throws OverflowException, not FormatException.
                    return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case "Int64":
                    dataType = typeof(long);
                    return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case "Double":
                    dataType = typeof(double);
                    // With the invariant culture '2.5' reads as 2.5, while '2,5' throws.
                    return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case "Boolean":
                    dataType = typeof(bool);
                    return bool.Parse(text);
                case "DateTime":
                    dataType = typeof(DateTime);
                    // RoundtripKind keeps the kind: a text ending in 'Z' gives a Utc DateTime, and
                    // one with no zone gives Unspecified.
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case "Table":
                    dataType = typeof(DataTable);
                    return ReadTable(attribute, name);
                case "Tree":
                    dataType = typeof(SimpleTree);
                    var tree = new SimpleTree();
                    XElement treeElement = attribute.Element("Tree")
                        ?? throw new FormatException("The Tree attribute '" + name + "' holds no Tree element.");
                    // The reader covers the Tree element alone, so SimpleTree.ReadXml sees neither
                    // the Attribute wrapper nor its siblings; the reader is disposed once the tree
                    // is read.
                    using (var reader = treeElement.CreateReader())
                        tree.ReadXml(reader);
                    return tree;
                default:
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture,
                        "The attribute '{0}' has the unknown type '{1}'.", name, type));
            }
        }

        private static DataTable ReadTable(XElement attribute, string name)
        {
            // Columns are typed string and added the first time a column name appears, so rows
            // read before that hold DBNull in that column.
            var table = new DataTable(name) { Locale = CultureInfo.InvariantCulture };
            foreach (XElement row in attribute.Elements("Row"))
            {
                DataRow dataRow = table.NewRow();
                foreach (XElement cell in row.Elements("Cell"))
                {
                    string column = RequiredAttribute(cell, "column");
                    if (!table.Columns.Contains(column))
                        table.Columns.Add(column, typeof(string));
                    // A second Cell for the same column in one row overwrites the first.
                    dataRow[column] = cell.Value;
                }

                // A Row with no Cell elements still adds a row holding only DBNull.
                table.Rows.Add(dataRow);
            }

            return table;
        }
    }
}
