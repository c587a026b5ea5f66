using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Selmevex.Core.Framework.DynamicObjectModel;

/// <summary>
/// Encapsulates a query to be used with the IDomainDataQueryService.
/// </summary>
[Serializable]
public class QueryExpression
{
    public override int GetHashCode()
    {
        // Hashes the groups and their tokens in order, matching Equals.
        unchecked
        {
            var hashCode = 0;
            foreach (var group in unions)
            {
                hashCode = hashCode * 397 ^ group.Count;
                foreach (var token in group)
                {
                    hashCode = hashCode * 397 ^ token.GetHashCode();
                }
            }
            return hashCode;
        }
    }

    public QueryExpression()
    {
        unions = new List<List<QueryToken>>();
    }

    public IList<List<QueryToken>> Tokens => unions;
    private readonly List<List<QueryToken>> unions = new();

    /// <summary>
    /// IsEmpty - determine if the Query is completely empty
    /// </summary>
    public bool IsEmpty => unions.Count == 0;

    /// <summary>
    /// Add a group (which toggles the expression to an OR position)
    /// </summary>
    public void AddGroup()
    {
        unions.Add(new List<QueryToken>());
    }

    public void AddToken(QueryToken token)
    {
        // Tokens join the last group, so AddGroup must be called first; on an empty expression
        // this throws.
        unions[unions.Count - 1].Add(token);
    }

    /// <summary>
    /// Get a string representation of the query. This is essentially a debugging tool.
    /// </summary>
    /// <returns>A string representation of the query</returns>
    public override string ToString()
    {
        string retVal = "";

        for (int unionIx = 0; unionIx < unions.Count; unionIx++)
        {
            List<QueryToken> andGroup = unions[unionIx];

            retVal += "(";

            for (int tokenIx = 0; tokenIx < andGroup.Count; tokenIx++)
            {
                QueryToken token = andGroup[tokenIx];
                retVal += token;

                if (tokenIx < andGroup.Count - 1)
                {
                    retVal += " && ";
                }
            }

            retVal += ")";

            if (unionIx < unions.Count - 1)
            {
                retVal += " || \r\n";
            }
        }

        return retVal;
    }

    /// <summary>
    /// Write the query in XML to a stream. Note that default relationships
    /// are @Self, default record groups are AllVersions, the default relationship to use
    /// if there are multiple relationship tests in a condiiton set is @Any,
    /// and that @And is assumed if there are mulitple Conditions for the same
    /// Lbaid and the same Relationship Anchor within a condition set.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement("Query");

        // The "top level" operator is always OR. This simplifies saving queries
        // to xml queries by making it impossible to create a query that cannot be
        // represented in XmlQuery file.
        // When and is used somewhere in the tree, a separate ANDGroup will be created
        // to represent that set of ANDed conditions.  The net XmlQueryFile cannot
        // represent a tree with nested and's and or's.  Everything will always be represented
        // the the TOP ORed conditions in an AND'ed set...
        writer.WriteStartElement("OR");

        for (int id = 0; id < unions.Count; id++)
        {
            List<QueryToken> andGroup = unions[id];

            // A single-token group is written bare so that reading it back yields the same
            // one-token group.
            if (andGroup.Count == 1)
            {
                andGroup[0].WriteXml(writer);
            }
            else
            {
                WriteAndGroup(writer, andGroup);
            }
        }

        writer.WriteEndElement(); // OR end
        writer.WriteEndElement(); // Query end
    }

    private static void WriteAndGroup(XmlWriter writer, IEnumerable<QueryToken> statement)
    {
        writer.WriteStartElement("AND");

        foreach (QueryToken token in statement)
        {
            token.WriteXml(writer);
        }

        writer.WriteEndElement(); // And end
    }

    /// <summary>
    /// Read the Query from the stream
    /// </summary>
    public void ReadXml(XmlReader reader, Version scriptVersion)
    {
        // Reading starts inside OR; a TEST outside any AND becomes its own single-token group.
        reader.ReadToDescendant("OR");

        int depthOfAndGroup = 0;
        while (reader.Read())
        {
            bool isEndElement = reader.NodeType == XmlNodeType.EndElement;
            if (!isEndElement)
            {
                if (reader.Name == "AND")
                {
                    depthOfAndGroup++;
                    AddGroup();
                }
                else if (reader.Name == "TEST")
                {
                    if (depthOfAndGroup == 0)
                    {
                        AddGroup();
                    }

                    QueryToken token = new();
                    token.ReadXml(reader);
                    AddToken(token);
                }
            }
            else
            {
                if (reader.Name == "AND")
                {
                    depthOfAndGroup--;
                }
                else if (reader.Name == "Query")
                {
                    // Stops at the end of Query so the reader is not pulled past this element.
                    break;
                }
            }
        }
    }

    public QueryExpression DeepCopy()
    {
        var copyQueryExpression = new QueryExpression();
        foreach (var queryTokens in unions)
        {
            // Lists are copied per group; tokens are structs so their fields are copied, though a
            // shared ColumnSpecification object stays shared.
            copyQueryExpression.unions.Add(new List<QueryToken>(queryTokens));
        }

        return copyQueryExpression;
    }

    #region IEq

    public override bool Equals(object obj)
    {
        // Any object that is not a QueryExpression, including null, is not equal.
        return obj is QueryExpression other && Equals(other);
    }

    private bool Equals(QueryExpression other)
    {
        if (unions.Count != other.unions.Count)
        {
            return false;
        }
        for (int group = 0; group < unions.Count; group++)
        {
            var tokens = unions[group];
            var otherTokens = other.unions[group];
            if (tokens.Count != otherTokens.Count)
            {
                return false;
            }
            // Tokens are compared in order, so the same tokens in another order are not equal.
            if (tokens.Where((token, t) => !Equals(token, otherTokens[t])).Any())
            {
                return false;
            }
        }
        return true;
    }

    #endregion
}
