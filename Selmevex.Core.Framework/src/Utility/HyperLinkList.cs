/*
 * Holds a named, ordered list of Hyperlink entries and turns it into text or XML. Equality and
 * hashing are built from the entries in order, and the == and != operators route through Equals
 * once nulls are handled. WriteXml emits a HyperlinkList element with a name attribute and lets
 * each entry write itself. ReadXml restores the name and passes every Url child element to a new
 * Hyperlink before adding it. ToSelmevexCoreXml builds a separate UrlList string by hand from each
 * entry's Name, Text and Link.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Text;
using System.Security;

namespace Selmevex.Core.Framework.Utility
{
    public class HyperlinkList : IXmlSerializable, IEquatable<HyperlinkList>
    {
        public List<Hyperlink> Components { get; private set; }

        public string Name { get; private set; }

        public int Count
        {
            get
            {
                return Components.Count;
            }
        }

        public HyperlinkList()
        {
            Components = new List<Hyperlink>();
        }

        public HyperlinkList(string name)
        {
            Components = new List<Hyperlink>();
            Name = name;
        }

        public HyperlinkList(string name, List<Hyperlink> components)
        {
            // Stores the caller's list reference rather than a copy, so later changes through
            // either reference are seen by both.
            Components = components;
            Name = name;
        }

        public bool Equals(HyperlinkList other)
        {
            if (other == null)
                return false;

            if (other.Name != Name)
                return false;

            // When either side has a null list the entries are not compared at all, so two objects
            // with equal names then count as equal.
            if (other.Components != null && Components != null)
            {
                if (other.Components.Count != Components.Count)
                    return false;

                for (int ii = 0; ii < Components.Count; ++ii)
                {
                    // Entries are compared by position with Hyperlink's != operator, so the same
                    // links in a different order are unequal.
                    if (Components[ii] != other.Components[ii])
                        return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            return Equals(obj as HyperlinkList);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only the entries feed the hash, not Name, so equal objects still hash alike.
                // Example: one entry with hash 5 gives 17 * 23 + 5 = 396, and an empty list gives
                // 17.
                int hash = 17;

                foreach (var item in Components)
                    hash = hash * 23 + item.GetHashCode();

                return hash;
            }
        }

        public static bool operator ==(HyperlinkList hll1, HyperlinkList hll2)
        {
            // The casts to object keep this check from re-entering the operator; with a null side,
            // Object.Equals is true only when both sides are null.
            if ((object)hll1 == null || (object)hll2 == null)
            {
                return Object.Equals(hll1, hll2);
            }
            return hll1.Equals(hll2);
        }

        public static bool operator !=(HyperlinkList hll1, HyperlinkList hll2)
        {
            if ((object)hll1 == null || (object)hll2 == null)
            {
                return !Object.Equals(hll1, hll2);
            }
            return !(hll1.Equals(hll2));
        }

        public override String ToString()
        {
            StringBuilder result = new StringBuilder();

            // Puts a newline between entry texts and none at the end; an empty list gives an empty
            // string.
            bool first = true;
            foreach (Hyperlink h in Components)
            {
                if (!first)
                    result.Append("\n");

                first = false;
                result.Append(h.ToString());
            }

            return result.ToString();
        }
        /// <summary>
        /// Values are XML-escaped before being appended, so a quote or ampersand in a
        /// name, text or link is written as an entity.
        /// </summary>
        public string ToSelmevexCoreXml()
        {
            StringBuilder result = new StringBuilder();
            result.Append("<UrlList>");
            foreach (Hyperlink h in this.Components)
            {
                result.Append("<Url name=\"");
                result.Append(SecurityElement.Escape(h.Name));
                result.Append("\" displayName=\"");
                result.Append(SecurityElement.Escape(h.Text));
                result.Append("\" href=\"");
                // A null Link gives a null string, which Escape returns as null and Append writes
                // as nothing, leaving href empty.
                result.Append(SecurityElement.Escape(h.Link?.ToString()));
                result.Append("\" />");
            }
            result.Append("</UrlList>");
            return result.ToString();
        }

        public void Add(Hyperlink anotherLink)
        {
            this.Components.Add(anotherLink);
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("HyperlinkList");
            writer.WriteAttributeString("name", Name);

            foreach (Hyperlink item in Components)
            {
                item.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            // Any other element is left unread. Entries that are read are appended to Components,
            // so reading into a non-empty object keeps its earlier entries.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "HyperlinkList")
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "name")
                    {
                        Name = reader.Value;
                    }
                }
                // Moves back from the attributes to the element so that Depth and IsEmptyElement
                // describe the element itself.
                reader.MoveToElement();
                int depth = reader.Depth;
                bool isEmpty = reader.IsEmptyElement;
                reader.Read();
                // A self-closing element has no children, and the Read above has already moved
                // past it.
                if (isEmpty)
                    return;
                // Loops until the reader leaves this element, then steps past its end tag.
                do
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.LocalName == "Url")
                            {
                                Hyperlink urlHref = new Hyperlink();
                                // Hyperlink.ReadXml reads the Url element and decides where the
                                // reader stops afterwards.
                                urlHref.ReadXml(reader);
                                this.Add(urlHref);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }

                } while (reader.Depth > depth && reader.Read());
                // Example: with HyperlinkList at depth 0 its children sit at depth 1. Once the
                // reader reaches the end tag at depth 0 the loop stops, and this Read moves past
                // that tag.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    reader.Read();
            }
        }

        #endregion IXmlSerializable Members
    }
}
