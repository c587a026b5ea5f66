/*
 * Which entities, relative to the current one, a query token is evaluated against.
 */
namespace Selmevex.CoreSdkApi.Query
{
    public enum SdkQueryRelationship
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
