/*
 * Models one query condition as QueryToken, which holds relationship, object type, lbaid,
 * negation, operator, search text and an optional table column, and reads or writes itself as a
 * single TEST element. QueryExpression.ReadXml creates each token with new() and then calls
 * ReadXml, so any attribute a file omits keeps the default of a fresh token. QueryOperatorHelper
 * and QueryRelationshipHelper translate between the enums and user-facing display text in both
 * directions. AttributeIdAndColumnName names the table attribute and column used by the
 * InTableColumn operator. Both QueryToken and AttributeIdAndColumnName define value equality with
 * hash codes built from the same fields that Equals compares.
 */
using System;
using System.Globalization;
using System.Xml;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.DynamicObjectModel;

/// <summary>
/// The relationsip anchor is relative to the item a test is being performed
/// on - so that a query could look for specific attributes when comparing
/// parent child characteristic values.
/// </summary>
[Serializable]
public struct QueryToken
{
    /// <summary>
    /// Folds every field Equals compares into the hash by multiplying by 397 and XORing; unchecked
    /// lets overflow wrap, and a null SearchText or ColumnSpecification contributes 0.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = (int)Relationship;
            hashCode = hashCode * 397 ^ ObjectTypeId.GetHashCode();
            hashCode = hashCode * 397 ^ Lbaid.GetHashCode();
            hashCode = hashCode * 397 ^ Not.GetHashCode();
            hashCode = hashCode * 397 ^ (int)Operator;
            hashCode = hashCode * 397 ^ (SearchText != null ? SearchText.GetHashCode() : 0);
            hashCode = hashCode * 397 ^ (ColumnSpecification != null ? ColumnSpecification.GetHashCode() : 0);
            return hashCode;
        }
    }

    public QueryRelationship Relationship { get; set; }

    public DynamicObjectTypeId ObjectTypeId { get; set; }

    public LateBindingAttributeId Lbaid { get; set; }

    public bool Not { get; set; }

    public QueryOperator Operator { get; set; }

    public string SearchText { get; set; }

    public AttributeIdAndColumnName ColumnSpecification { get; set; }

    // Note:  The validity of the query is NOT verified when this method is called.
    public void ReadXml(XmlReader reader)
    {
        // A missing Relationship attribute means Self, the inverse of WriteXml, which omits it for
        // Self; Enum.Parse throws on a name that is not a QueryRelationship member.
        string relationship = reader.GetAttribute("Relationship");
        if (relationship == null)
        {
            Relationship = QueryRelationship.Self;
        }
        else
        {
            Relationship = (QueryRelationship)Enum.Parse(typeof(QueryRelationship), relationship);
        }

        ObjectTypeId = new DynamicObjectTypeId(reader.GetAttribute("ObjectTypeId"));
        Lbaid = new LateBindingAttributeId(reader.GetAttribute("Lbaid"));
        // Not is written only when true, so an absent attribute leaves the fresh token's false in
        // place.
        string not = reader.GetAttribute("Not");
        if (not != null)
        {
            Not = bool.Parse(not);
        }

        // Operator is required: Enum.Parse throws if the attribute is absent or not a
        // QueryOperator name.
        Operator = (QueryOperator)Enum.Parse(typeof(QueryOperator), reader.GetAttribute("Operator"));

        string tableAttribute = reader.GetAttribute("TableAttribute");
        string tableColumn = reader.GetAttribute("TableColumn");
        // Both attributes must be present; if only one is, ColumnSpecification stays null on a
        // fresh token.
        if (tableAttribute != null && tableColumn != null)
        {
            ColumnSpecification = new AttributeIdAndColumnName(new DynamicAttributeId(tableAttribute), tableColumn);
        }

        // An empty element yields an empty string, mirroring WriteXml, which writes no text for
        // null or empty SearchText. ReadString stops on the end tag, which QueryExpression's loop
        // then reads past.
        SearchText = reader.IsEmptyElement ? "" : reader.ReadString();

        // For the GdtType attribute the text "GeometricTolerance" is replaced by
        // "FeatureControlFrame" on every read, and WriteXml writes the replaced text, so a round
        // trip does not restore the former value.
        if (Lbaid.AttributeId == StandardAttributeIdsRedefinedDueToProjectStructure.GdtType && SearchText == "GeometricTolerance")
        {
            SearchText = "FeatureControlFrame";
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement("TEST");

        // Self is left unwritten because ReadXml treats a missing Relationship as Self.
        if (Relationship != QueryRelationship.Self)
        {
            writer.WriteAttributeString("Relationship", Relationship.ToString());
        }

        writer.WriteAttributeString("ObjectTypeId", ObjectTypeId.ToString());
        writer.WriteAttributeString("Lbaid", Lbaid.ToString());
        if (Not)
        {
            writer.WriteAttributeString("Not", Not.ToString());
        }

        writer.WriteAttributeString("Operator", Operator.ToString());

        // Both attributes are written together, since ReadXml rebuilds ColumnSpecification only
        // when it finds both.
        if (ColumnSpecification != null)
        {
            writer.WriteAttributeString("TableAttribute", ColumnSpecification.AttributeId.ToString());
            writer.WriteAttributeString("TableColumn", ColumnSpecification.ColumnName);
        }

        // Null and empty text both produce an empty element, which ReadXml returns as "", so a
        // null SearchText comes back as "" and the token then fails Equals against the original,
        // because string.Equals(null, "") is false.
        if (!string.IsNullOrEmpty(SearchText))
        {
            writer.WriteString(SearchText);
        }

        writer.WriteEndElement(); // end token - can be start element because token has no children
    }


    /// <summary>
    /// Shows the attribute name when the lbaid has a valid attribute id, else the lbaid string.
    /// With Not true, Operator Contains and SearchText "abc" the tail reads "!Contains 'abc'". For
    /// InTableColumn the quoted part is the column specification instead, so ColumnSpecification
    /// must be non-null or this throws.
    /// </summary>
    public override string ToString()
    {
        string invariantLbaidAsString = Lbaid.AttributeId != DynamicAttributeId.InvalidId ? Lbaid.AttributeId.Name : Lbaid.ToString();
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}.{2} {3}{4} '{5}'", Relationship, ObjectTypeId.DebugName, invariantLbaidAsString, Not ? "!" : "", Operator, Operator != QueryOperator.InTableColumn ? SearchText : ColumnSpecification.AttributeId.Name + "." + ColumnSpecification.ColumnName);
    }

    #region IEq

    /// <summary>
    /// Only a boxed QueryToken can match; null and any other type give false.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is QueryToken other && Equals(other);
    }

    /// <summary>
    /// The two-argument Equals is the static object.Equals, which treats two null column
    /// specifications as equal and otherwise calls AttributeIdAndColumnName.Equals.
    /// </summary>
    private bool Equals(QueryToken other)
    {
        return Relationship == other.Relationship
               && ObjectTypeId.Equals(other.ObjectTypeId)
               && Lbaid.Equals(other.Lbaid)
               && Not.Equals(other.Not)
               && Operator == other.Operator
               && string.Equals(SearchText, other.SearchText)
               && Equals(ColumnSpecification, other.ColumnSpecification);
    }

    #endregion
}

/// <summary>
/// Both switches cover the same nine operators, so text from GetDisplayTextFromOperator always maps
/// back to its operator; any other input throws NotSupportedException.
/// </summary>
public static class QueryOperatorHelper
{
    private const string Contains = "Contains";
    private const string BeginsWith = "Begins With";
    private const string EndsWith = "Ends With";
    private const string Equal = "Equals";
    private const string Greater = "Greater Than";
    private const string Less = "Less Than";
    private const string Null = "Null";
    private const string RegularExpression = "Regular Expression";
    private const string InTableColumn = "In Table Column";

    /// <summary>
    /// Matching is exact and case-sensitive: "Begins With" gives StartsWith, but "begins with"
    /// throws.
    /// </summary>
    public static QueryOperator GetOperatorFromDisplayText(string op)
    {
        return op switch
        {
            Contains => QueryOperator.Contains,
            BeginsWith => QueryOperator.StartsWith,
            EndsWith => QueryOperator.EndsWith,
            Equal => QueryOperator.Equals,
            Greater => QueryOperator.GreaterThan,
            Less => QueryOperator.LessThan,
            Null => QueryOperator.IsNull,
            RegularExpression => QueryOperator.RegularExpression,
            InTableColumn => QueryOperator.InTableColumn,
            _ => throw new NotSupportedException("Query operator not supported."),
        };
    }

    public static string GetDisplayTextFromOperator(QueryOperator op)
    {
        return op switch
        {
            QueryOperator.Equals => Equal,
            QueryOperator.GreaterThan => Greater,
            QueryOperator.LessThan => Less,
            QueryOperator.StartsWith => BeginsWith,
            QueryOperator.EndsWith => EndsWith,
            QueryOperator.Contains => Contains,
            QueryOperator.IsNull => Null,
            QueryOperator.RegularExpression => RegularExpression,
            QueryOperator.InTableColumn => InTableColumn,
            _ => throw new NotSupportedException("Query operator not supported."),
        };
    }
}

/// <summary>
/// An immutable pair naming a table attribute and one of its columns, which InTableColumn tests
/// compare against and ToString prints as "attribute.column".
/// </summary>
[Serializable]
public class AttributeIdAndColumnName
{
    public AttributeIdAndColumnName(DynamicAttributeId attributeId, string columnName)
    {
        AttributeId = attributeId;
        ColumnName = columnName;
    }

    public DynamicAttributeId AttributeId { get; }
    public string ColumnName { get; }

    /// <summary>
    /// Built from the same two fields Equals compares, with a null ColumnName hashing as 0, so
    /// equal instances hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            return (AttributeId.GetHashCode() * 397) ^ (ColumnName != null ? ColumnName.GetHashCode() : 0);
        }
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // The exact-type check means an instance of a derived class never equals a base instance,
        // even when both fields match.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        var other = (AttributeIdAndColumnName)obj;
        return AttributeId.Equals(other.AttributeId) && string.Equals(ColumnName, other.ColumnName);
    }
}

/// <summary>
/// Self is shown as the empty string, so a blank relationship field maps to Self.
/// </summary>
public static class QueryRelationshipHelper
{
    private const string Self = "";
    private const string Parent = "Parent";
    private const string AllAncestors = "All Ancestors";
    private const string AnyAncestor = "Any Ancestor";
    private const string AllDescendants = "All Descendants";
    private const string AnyDescendant = "Any Descendant";
    private const string AllChildren = "All Children";
    private const string AnyChild = "Any Child";
    private const string AllSiblings = "All Siblings";
    private const string AnySibling = "Any Sibling";

    /// <summary>
    /// Only the exact display strings match; "" gives Self, while null matches no constant and
    /// throws NotSupportedException.
    /// </summary>
    public static QueryRelationship GetRelationshipFromDisplayText(string relationshipText)
    {
        return relationshipText switch
        {
            Self => QueryRelationship.Self,
            Parent => QueryRelationship.Parent,
            AllAncestors => QueryRelationship.AllAncestors,
            AnyAncestor => QueryRelationship.AnyAncestor,
            AllDescendants => QueryRelationship.AllDescendants,
            AnyDescendant => QueryRelationship.AnyDescendant,
            AllChildren => QueryRelationship.AllChildren,
            AnyChild => QueryRelationship.AnyChild,
            AllSiblings => QueryRelationship.AllSiblings,
            AnySibling => QueryRelationship.AnySibling,
            _ => throw new NotSupportedException("Relationship not supported."),
        };
    }

    public static string GetDisplayTextFromRelationship(QueryRelationship relationship)
    {
        return relationship switch
        {
            QueryRelationship.Self => Self,
            QueryRelationship.Parent => Parent,
            QueryRelationship.AllAncestors => AllAncestors,
            QueryRelationship.AnyAncestor => AnyAncestor,
            QueryRelationship.AllDescendants => AllDescendants,
            QueryRelationship.AnyDescendant => AnyDescendant,
            QueryRelationship.AllChildren => AllChildren,
            QueryRelationship.AnyChild => AnyChild,
            QueryRelationship.AllSiblings => AllSiblings,
            QueryRelationship.AnySibling => AnySibling,
            _ => throw new NotSupportedException("Relationship not supported."),
        };
    }
}
