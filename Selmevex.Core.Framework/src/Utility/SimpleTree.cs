using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmevex.Core.Framework.Utility;

/// <summary>
/// A tree of name/value nodes written as &lt;Tree&gt;&lt;Node&gt;...&lt;/Node&gt;&lt;/Tree&gt;. An
/// empty tree has a null Root.
/// </summary>
public class SimpleTree : IXmlSerializable, IEquatable<SimpleTree>
{
	public SimpleTree()
	{
	}

	public SimpleTree(SimpleTreeNode root)
	{
		Root = root;
	}

	/// <summary>
	/// Root element of the tree.
	/// </summary>
	public SimpleTreeNode Root { get; set; }

	#region IEquatable implementation

	public bool Equals(SimpleTree other)
	{
		if (other == null)
			return false;

		// Two trees with a null Root are equal.
		return Equals(Root, other.Root);
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
			return false;

		return Equals(obj as SimpleTree);
	}

	public override int GetHashCode()
	{
		return 17 * (Root?.GetHashCode() ?? 0);
	}

	public static bool operator ==(SimpleTree st1, SimpleTree st2)
	{
		if (st1 is null || st2 is null)
        {
            // When either side is null, object.Equals decides, so two nulls are equal.
            return Equals(st1, st2);
        }

        return st1.Equals(st2);
	}

	public static bool operator !=(SimpleTree st1, SimpleTree st2)
	{
		if (st1 is null || st2 is null)
        {
            return !Equals(st1, st2);
        }

        return !st1.Equals(st2);
	}
	#endregion

	public override string ToString()
	{
		if (Root != null)
			return Root.ToString("");
		else
			return "";
	}

	#region IXmlSerializable members
	public XmlSchema GetSchema()
	{
		return null;
	}

	/// <summary>
	/// Read from serialized xml
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
		// The reader may stand anywhere before <Tree>. Only the first Node under it becomes Root.
		reader.ReadToFollowing("Tree");

		if (reader.IsEmptyElement)
		{
			reader.Read();
			return;
		}

		// Call this method to get past the xml element, but it returns if there is no element or it's not a Node
		if (reader.ReadToDescendant("Node"))
		{
			SimpleTreeNode node = new SimpleTreeNode();

			// This method will read XML from where the reader is pointed to
			node.ReadXml(reader);

			Root = node;
		}

		// Consumes </Tree>, so the reader ends after the tree.
		reader.ReadEndElement();
	}

	/// <summary>
	/// Write to serialized xml
	/// </summary>
	public void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement("Tree");

		if (Root != null)
			Root.WriteXml(writer);

		writer.WriteEndElement();
	}
	#endregion
}
