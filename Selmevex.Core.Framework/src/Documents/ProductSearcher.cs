/*
 * Evaluates a query expression against a document's entities and returns those that match. Search
 * goes through the candidates in order, and IsSearchable drops deleted entities and, when asked,
 * occurrences inside collapsed assemblies. An entity is kept when some non-empty group of tokens
 * all hold for it. Holds gathers the related entities for the token's relationship, tests them
 * with Matches and inverts the result for a negated token. Matches reads the attribute through the
 * late-binding resolver, turns it into invariant-culture text and applies the token's operator.
 * The only state is the document, the two flags and the resolver, all fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Finds the entities of a document that satisfy a query expression: any group of the
    /// expression matches when all its tokens hold. A token tests one attribute of an entity of
    /// its object type, found through the token's relationship (the entity itself, its parent,
    /// ancestors, children, descendants or siblings in the occurrence tree).
    /// </summary>
    public class ProductSearcher
    {
        private readonly ICadDocument document;
        private readonly bool includeHiddenObjects;
        private readonly bool includeVisibility;
        /// <summary>
        /// Shared by every Matches call of this searcher to turn a token's late-binding id into the
        /// attribute id that fits each entity's object type.
        /// </summary>
        private readonly LateBindingAttributeIdResolver resolver = new LateBindingAttributeIdResolver();

        /// <param name="document">The document searched.</param>
        /// <param name="includeHiddenObjects">Whether deleted entities are searched too.</param>
        /// <param name="includeVisibility">Whether occurrences inside collapsed assemblies, which
        /// cannot be seen on their own, are left out.</param>
        public ProductSearcher(ICadDocument document, bool includeHiddenObjects, bool includeVisibility)
        {
            this.document = document;
            this.includeHiddenObjects = includeHiddenObjects;
            this.includeVisibility = includeVisibility;
        }

        /// <summary>
        /// The entities matching the expression, in the order of the search scope; the product's
        /// entities and the workspace when no scope is given.
        /// </summary>
        public List<ICadEntity> Search(QueryExpression expression, IEnumerable<ICadEntity> searchScope)
        {
            var product = document.GetProduct();
            // With no scope, the workspace is tested first, when the document has one, and then
            // every entity of the product.
            var candidates = searchScope ?? new[] { document.Workspace }.Where(w => w != null).Concat(product.AllEntities);
            var results = new List<ICadEntity>();
            // A null or empty expression matches nothing, not everything.
            if (expression == null || expression.IsEmpty)
                return results;

            // Candidates are tested in scope order, so the results keep that order, and an entity
            // listed twice in the scope appears twice.
            foreach (var entity in candidates)
            {
                if (!IsSearchable(entity))
                    continue;
                // Groups are ORed and the tokens within a group are ANDed, and an empty group
                // never matches. Example: with groups [A, B] and [C], an entity matches when C
                // holds, or when both A and B hold.
                if (expression.Tokens.Any(group => group.Count > 0 && group.All(token => Holds(token, entity))))
                    results.Add(entity);
            }
            return results;
        }

        private bool IsSearchable(ICadEntity entity)
        {
            if (entity == null)
                return false;
            // Deletion is only known for occurrences, instances, displayable children and named
            // views, so other entity kinds always count as present.
            if (!includeHiddenObjects && IsDeleted(entity))
                return false;
            if (includeVisibility && entity is ICadOccurrence occurrence && occurrence.IsCoveredByCollapseAssembly)
                return false;
            return true;
        }

        internal static bool IsDeleted(ICadEntity entity)
        {
            // The first matching case wins, so an entity that implements several of these
            // interfaces reports the flag of the earliest one listed; a type matching none is
            // never deleted.
            switch (entity)
            {
                case ICadOccurrence occurrence: return occurrence.IsDeleted;
                case ICadInstance instance: return instance.IsDeleted;
                case ICadDisplayableChild child: return child.IsDeleted;
                case INamedView view: return view.IsDeleted;
                default: return false;
            }
        }

        private bool Holds(QueryToken token, ICadEntity entity)
        {
            bool result;
            switch (token.Relationship)
            {
                case QueryRelationship.Self:
                    result = Matches(token, entity);
                    break;
                case QueryRelationship.Parent:
                    // Only occurrences have a parent here. For any other entity Matches gets null,
                    // which fails the type check, so the token is false before negation.
                    result = Matches(token, (entity as ICadOccurrence)?.Parent);
                    break;
                case QueryRelationship.AllAncestors:
                    // The All relationships ignore related entities of other types and fail when
                    // there are none of the token's type, while the Any relationships need just
                    // one match.
                    result = All(token, Ancestors(entity));
                    break;
                case QueryRelationship.AnyAncestor:
                    result = Ancestors(entity).Any(e => Matches(token, e));
                    break;
                case QueryRelationship.AllDescendants:
                    result = All(token, Descendants(entity));
                    break;
                case QueryRelationship.AnyDescendant:
                    result = Descendants(entity).Any(e => Matches(token, e));
                    break;
                case QueryRelationship.AllChildren:
                    result = All(token, Children(entity));
                    break;
                case QueryRelationship.AnyChild:
                    result = Children(entity).Any(e => Matches(token, e));
                    break;
                case QueryRelationship.AllSiblings:
                    result = All(token, Siblings(entity));
                    break;
                case QueryRelationship.AnySibling:
                    result = Siblings(entity).Any(e => Matches(token, e));
                    break;
                // An unknown relationship counts as false before negation, so a negated token with
                // one holds for every entity.
                default:
                    result = false;
                    break;
            }
            // Negation is applied after the relationship. A negated AnyChild therefore means no
            // child matches, and a negated AllChildren also holds when there is no child of the
            // type.
            return token.Not ? !result : result;
        }

        /// <summary>
        /// All of the related entities of the token's type match, and there is at least one.
        /// </summary>
        private bool All(QueryToken token, IEnumerable<ICadEntity> related)
        {
            var ofType = related.Where(e => IsOfType(e, token.ObjectTypeId)).ToList();
            // The count check makes an empty set false instead of the vacuous true that All alone
            // would give.
            return ofType.Count > 0 && ofType.All(e => Matches(token, e));
        }

        private static IEnumerable<ICadEntity> Ancestors(ICadEntity entity) =>
            (entity as ICadOccurrence)?.GetAncestors() ?? Enumerable.Empty<ICadEntity>();

        private static IEnumerable<ICadEntity> Descendants(ICadEntity entity) =>
            (entity as ICadOccurrence)?.GetSubtreeOccurrences().Skip(1) ?? Enumerable.Empty<ICadEntity>();

        private static IEnumerable<ICadEntity> Children(ICadEntity entity) =>
            (entity as ICadOccurrence)?.GetChildren().OfType<ICadEntity>() ?? Enumerable.Empty<ICadEntity>();

        private static IEnumerable<ICadEntity> Siblings(ICadEntity entity) =>
            (entity as ICadOccurrence)?.Parent?.GetChildren().OfType<ICadEntity>().Where(e => !ReferenceEquals(e, entity)) ?? Enumerable.Empty<ICadEntity>();

        private static bool IsOfType(ICadEntity entity, DynamicObjectTypeId objectTypeId)
        {
            // A token for the generic occurrence type also accepts component occurrences, but not
            // the other way round; a null entity is never of any type.
            return entity != null && (entity.ObjectType.Id == objectTypeId ||
                                      (objectTypeId == StandardDynamicObjectTypes.OccurrenceType.Id && entity.ObjectType.Id == StandardDynamicObjectTypes.ComponentOccurrenceType.Id));
        }

        private bool Matches(QueryToken token, ICadEntity entity)
        {
            if (!IsOfType(entity, token.ObjectTypeId))
                return false;

            object value = GetValue(token, entity);
            // Every value is compared as invariant-culture text, so numbers always use a dot as
            // the decimal separator: a double 2.5 becomes "2.5".
            string text = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            // A null search text is treated as empty, so StartsWith, EndsWith and Contains then
            // hold for any value that is present.
            string searchText = token.SearchText ?? string.Empty;
            switch (token.Operator)
            {
                case QueryOperator.Equals:
                    // The text operators all ignore case ordinally, and a missing attribute (null
                    // text) fails every operator but IsNull.
                    return text != null && string.Equals(text, searchText, StringComparison.OrdinalIgnoreCase);
                case QueryOperator.GreaterThan:
                    return text != null && Compare(text, searchText) > 0;
                case QueryOperator.LessThan:
                    return text != null && Compare(text, searchText) < 0;
                case QueryOperator.StartsWith:
                    return text != null && text.StartsWith(searchText, StringComparison.OrdinalIgnoreCase);
                case QueryOperator.EndsWith:
                    return text != null && text.EndsWith(searchText, StringComparison.OrdinalIgnoreCase);
                case QueryOperator.Contains:
                    return text != null && text.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
                case QueryOperator.IsNull:
                    // Holds when the attribute helper counts the value as null, or when the
                    // value's text is empty.
                    return AttributeXmlHelpers.IsNull(value) || text.Length == 0;
                case QueryOperator.RegularExpression:
                    // The search text is used as the pattern as written; the match is
                    // case-sensitive and may occur anywhere in the value.
                    return text != null && Regex.IsMatch(text, searchText);
                case QueryOperator.InTableColumn:
                    return text != null && IsInTableColumn(token, text);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Numbers compare as numbers, anything else as text ignoring case.
        /// </summary>
        private static int Compare(string text, string searchText)
        {
            // Both sides must parse as invariant floating-point numbers for a numeric comparison,
            // or else both are compared as text. Example: "10" against "9" compares 10 > 9, but
            // "10a" against "9" compares as text, and "10a" sorts first because '1' comes before
            // '9'.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) &&
                double.TryParse(searchText, NumberStyles.Float, CultureInfo.InvariantCulture, out double searchNumber))
                return number.CompareTo(searchNumber);
            return string.Compare(text, searchText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The attribute value, or null when the entity's type has no such attribute.
        /// </summary>
        private object GetValue(QueryToken token, ICadEntity entity)
        {
            // A token without a late-binding id reads no value, so only IsNull can then decide the
            // match.
            if (token.Lbaid == null)
                return null;
            var attributeId = resolver.GetAttributeId(entity.ObjectType, token.Lbaid);
            // An id the resolver cannot map for this object type, or one the entity lacks, counts
            // as a missing value rather than an error.
            if (attributeId == DynamicAttributeId.InvalidId || !entity.HasAttribute(attributeId))
                return null;
            return entity.GetAttributeValue(attributeId);
        }

        /// <summary>
        /// The value appears in the named column of the workspace table attribute.
        /// </summary>
        private bool IsInTableColumn(QueryToken token, string text)
        {
            var column = token.ColumnSpecification;
            var workspace = document.Workspace;
            // The column is always looked up on the document's workspace, not on the entity being
            // searched; without a column spec, a workspace or the attribute, the test is false.
            if (column == null || workspace == null || !workspace.HasAttribute(column.AttributeId))
                return false;
            if (!(workspace.GetAttributeValue(column.AttributeId) is DataTable table) || !table.Columns.Contains(column.ColumnName))
                return false;
            // Each cell is turned into invariant text and compared ignoring case; a DBNull cell
            // becomes empty text.
            return table.Rows.Cast<DataRow>().Any(row => string.Equals(Convert.ToString(row[column.ColumnName], CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase));
        }
    }
}
