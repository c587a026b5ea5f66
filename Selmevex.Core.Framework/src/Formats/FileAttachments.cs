/*
 * Holds an ordered list of file path strings and converts it to and from XML through
 * IXmlSerializable, one File element with a Path attribute per entry. WriteXml writes only the
 * child elements. ReadXml also consumes the enclosing element's end, so the two round-trip inside
 * whatever wrapper element the serializer supplies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmevex.Core.Framework.Formats
{
    public class FileAttachments : IXmlSerializable
    {
        private readonly List<string> files = new List<string>();

        public FileAttachments()
        {
        }

        public FileAttachments(IEnumerable<string> files, bool treatSingleEmptyItemAsEmptyList = true)
        {
            this.files.AddRange(files);
            // Only the exact case of one empty string collapses: [""] becomes empty, while ["",
            // ""] or [" "] keep their items.
            if (treatSingleEmptyItemAsEmptyList && this.files.Count == 1 && this.files[0] == "")
            {
                this.files.Clear();
            }
        }
        public IEnumerable<string> Files => files;

        public override string ToString()
        {
            // Joins with "; ", so ["a", "b"] gives "a; b" and an empty list gives "".
            return this.files.Aggregate("", (s, s1) => s + (s == "" ? s1 : "; " + s1));
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Captured before the reader moves. A self-closing wrapper is then consumed with Read;
            // otherwise ReadEndElement consumes its end tag.
            bool isEmpty = reader.IsEmptyElement;
            if (reader.ReadToDescendant("File"))
                do
                {
                    files.Add(reader.GetAttribute("Path"));
                    reader.Read();
                    while (reader.NodeType == XmlNodeType.Whitespace)
                        reader.Read();
                } while (reader.Name == "File");
            if (isEmpty)
                reader.Read();
            else
                reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var file in this.Files)
            {
                writer.WriteStartElement("File");
                writer.WriteAttributeString("Path", file);
                writer.WriteEndElement();
            }
        }

    }
}
