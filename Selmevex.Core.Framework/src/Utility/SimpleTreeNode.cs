/*
 * Holds one node of a name/value tree whose name and value are LinkingText and whose children are
 * kept in order. Equality, hashing and ToString walk the children recursively. WriteXml and
 * ReadXml share one layout: a Node element holding Name and Value and, only when children exist, a
 * Nodes element of child Node elements. Each child reads or writes itself by recursion, and
 * ReadXml expects the reader to be on the Node element or before its Name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Selmevex.Core.Framework.Utility;

public class SimpleTreeNode : IEquatable<SimpleTreeNode>
{
	/// <summary>
	/// Gets or sets the name.
	/// </summary>
	/// <value>The name.</value>
	public LinkingText Name { get; set; }

	/// <summary>
	/// Gets or sets the value.
	/// </summary>
	/// <value>The value.</value>
	public LinkingText Value { get; set; }

	/// <summary>
	/// Gets the nodes.
	/// </summary>
	private readonly List<SimpleTreeNode> nodes = [];

	/// <summary>
	/// Initializes a new instance of the <see cref="SimpleTreeNode"/> class.
	/// </summary>
	public SimpleTreeNode()
	{
		Name = null;
		Value = null;
	}

	public SimpleTreeNode(LinkingText name, LinkingText value, List<SimpleTreeNode> children)
	{
		Name = name;
		Value = value;
		// The caller's list is stored as given, not copied, so later changes to it show up in
		// Nodes.
		nodes = children;
	}

	public IEnumerable<SimpleTreeNode> Nodes
	{
		get { return nodes; }
	}

	public void AddNode(SimpleTreeNode node)
	{
		nodes.Add(node);
	}

	#region Equals, GetHashCode, ==, Object impl

	public bool Equals(SimpleTreeNode other)
	{
		if (other == null) return false;

		// Name
		if (other.Name != Name) return false;

		// Value
		if (other.Value != Value) return false;

		// Nodes
		if (other.nodes != null && nodes != null)
		{
			if (other.nodes.Count != nodes.Count) return false;

			for (int i = 0; i < nodes.Count; i++)
			{
				// The != operator calls Equals on the children, so the comparison recurses through
				// the whole subtree in order.
				if (nodes[i] != other.nodes[i]) return false;
			}
		}

		return true;
	}

	public override bool Equals(Object obj)
	{
		if (obj == null) return false;

		return Equals(obj as SimpleTreeNode);
	}

	public override int GetHashCode()
	{
		int hash = 17;

		hash = hash * 23 + Name.GetHashCode();
		hash = hash * 23 + Value.GetHashCode();

		// Children are mixed in order, so the same children in another order give a different
		// hash, matching the ordered check in Equals.
		foreach (SimpleTreeNode node in Nodes)
		{
			hash = hash * 23 + node.GetHashCode();
		}

		return hash;
	}

	public static bool operator ==(SimpleTreeNode stn1, SimpleTreeNode stn2)
	{
		if (stn1 is null || stn2 is null)
        {
            return Equals(stn1, stn2);
        }

        return stn1.Equals(stn2);
	}

	public static bool operator !=(SimpleTreeNode stn1, SimpleTreeNode stn2)
	{
		if (stn1 is null || stn2 is null)
        {
            return !Equals(stn1, stn2);
        }

        return !stn1.Equals(stn2);
	}
	#endregion

	public override string ToString()
	{
		return ToString("");
	}

	public string ToString(string spaces)
	{
		string msg = string.Format(CultureInfo.InvariantCulture, "{0}{1}={2}", spaces, Name.ToString(), Value.ToString());
		if (nodes != null)
		{
			foreach (SimpleTreeNode child in nodes)
			{
				msg += "\r\n";
				// Each level adds three spaces. A root a=1 with one child b=2 prints as a=1, a
				// line break, then three spaces and b=2.
				msg += child.ToString(spaces + "   ");
			}
		}

		return msg;
	}

	/// <summary>
	/// This will read a linking text from the XML reader, but could be either a plain value or a nested LinkingText element.
	/// </summary>
	private LinkingText readNestedLinkingText(string tag, XmlReader reader)
	{
		LinkingText returnedLinkingText = null;
		// The reader is moved forward to the tag only when it is not already on it, so consecutive
		// calls for Name and then Value work from the current position.
		if (reader.MoveToContent() != XmlNodeType.Element || reader.LocalName != tag)
			reader.ReadToFollowing(tag);
		reader.ReadStartElement(tag);

		if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "LinkingText")
		{
			returnedLinkingText = new LinkingText();
			XmlReader subtree = reader.ReadSubtree();
			returnedLinkingText.ReadXml(subtree);
			subtree.Close();
			// Closing the subtree leaves the reader on the end of the LinkingText element, which
			// is then consumed here.
			reader.ReadEndElement();
		}
		else if (reader.HasValue)
		{
			returnedLinkingText = LinkingText.From(reader.Value);
			// Skip moves past the text node so the following ReadEndElement lands on the closing
			// tag.
			reader.Skip();
		}

		reader.ReadEndElement();
		return returnedLinkingText;
	}

	/// <summary>
	/// Read from serialized xml
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
		// Name must come before Value, because each read consumes its element and leaves the
		// reader after it.
		Name = readNestedLinkingText("Name", reader);
		Value = readNestedLinkingText("Value", reader);

		// The optional Nodes element follows Value directly (whitespace aside).
		if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Nodes")
		{
			reader.ReadToDescendant("Node");

			do
			{
				SimpleTreeNode childNode = new SimpleTreeNode();
				childNode.ReadXml(reader);
				nodes.Add(childNode);
			} while (reader.MoveToContent() == XmlNodeType.Element && (reader.LocalName == "Node" || reader.ReadToNextSibling("Node")));

			reader.ReadEndElement();
		}

		// This consumes the closing Node tag, so the parent's loop or SimpleTree's reader
		// continues after this node.
		reader.ReadEndElement();
	}

	/// <summary>
	/// Write to serialized xml
	/// </summary>
	public void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement("Node");

		// Key
		writer.WriteStartElement("Name");
		Name.WriteXml(writer);
		writer.WriteEndElement();

		// Value
		writer.WriteStartElement("Value");
		Value.WriteXml(writer);
		writer.WriteEndElement();

		// Nodes is written only when children exist, which is why ReadXml treats it as optional.
		if (nodes.Count > 0)
		{
			writer.WriteStartElement("Nodes");
			foreach (SimpleTreeNode node in nodes)
			{
				node.WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}
}
