/*
 * Picks what a query tests: self, parent, or all or any ancestors, descendants, children,
 * siblings.
 */
namespace Selmevex.Core.Framework.Documents
{
    public enum QueryRelationship
    {
        Self,
        Parent,
        AllAncestors,
        AnyAncestor,
        AllDescendants,
        AnyDescendant,
        AllChildren,
        AnyChild,
        AllSiblings,
        AnySibling
    }
}
