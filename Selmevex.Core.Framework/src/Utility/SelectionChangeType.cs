/*
 * The kind of change a selection went through: additions, removals, clearing or a bulk change.
 */
namespace Selmevex.Core.Framework.Utility
{
    public enum SelectionChangeType
    {
        ItemsAdded,
        ItemsRemoved,
        Cleared,
        BulkChange
    }
}
