/*
 * Keeps the selected items in one list and sends every change through Change. Change first drops
 * the items a predicate picks, then appends the given items not yet held, and raises one
 * SelectionChanged carrying the added and removed lists. The public add, remove, replace and
 * cleanup methods differ only in the items, predicate and change type they hand to Change. Queries
 * read the same list without changing it; most type tests match on shared flags of the entity
 * type, while a few need exact equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects.Selection
{
    /// <summary>
    /// The current selection of the Workstation, in the order the items were added. A face item
    /// is the same item as another when it is on the same occurrence with the same pid; any other
    /// item when it has the same entity id. Every change raises SelectionChanged once.
    /// </summary>
    public class BasicSelection : IBasicSelection
    {
        /// <summary>
        /// The order of this list is the selection order: kept items never move and new ones go to
        /// the end.
        /// </summary>
        private readonly List<ISelectedItem> items = new List<ISelectedItem>();

        public event EventHandler<SelectionChangedEventArgs<ISelectedItem>> SelectionChanged;

        public int Count => items.Count;

        /// <summary>
        /// Set only when an item is actually appended; removing that item or clearing the selection
        /// leaves it as it was.
        /// </summary>
        public ISelectedItem LastItemAdded { get; private set; }

        public IEnumerator<ISelectedItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// A face item never matches a non-face item, and two face items match even when their
        /// EntityId differs, e.g. occurrence 5 and pid 12 with entity 7 and with entity 9.
        /// </summary>
        private static bool SameItem(ISelectedItem a, ISelectedItem b)
        {
            if (a.HasFaceInfo != b.HasFaceInfo)
                return false;
            return a.HasFaceInfo ? a.ParentOccurrenceId == b.ParentOccurrenceId && a.Pid == b.Pid : a.EntityId == b.EntityId;
        }

        private bool Contains(ISelectedItem item) => items.Any(i => SameItem(i, item));

        /// <summary>
        /// Removes, then adds what is not selected yet, and tells of what changed.
        /// </summary>
        private void Change(IEnumerable<ISelectedItem> itemsToAdd, Func<ISelectedItem, bool> remove, SelectionChangeType changeType)
        {
            // The removed items are listed before removal so the event can report them, and remove
            // is evaluated once per held item.
            var removed = items.Where(remove).ToList();
            items.RemoveAll(i => removed.Contains(i));
            var added = new List<ISelectedItem>();
            foreach (var item in itemsToAdd)
            {
                // Contains also sees items appended earlier in this loop, so a repeat within
                // itemsToAdd is added once.
                if (item == null || Contains(item))
                    continue;
                items.Add(item);
                added.Add(item);
                LastItemAdded = item;
            }

            // A call that changes nothing raises no event, e.g. adding an item that is already
            // held.
            if (added.Count > 0 || removed.Count > 0)
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs<ISelectedItem>(changeType, added, removed));
        }

        private void Remove(Func<ISelectedItem, bool> remove) => Change(Enumerable.Empty<ISelectedItem>(), remove, SelectionChangeType.ItemsRemoved);

        /// <summary>
        /// The predicate removes nothing; a null item is skipped, so Add(null) raises no event.
        /// </summary>
        public void Add(ISelectedItem item) => Change(new[] { item }, i => false, SelectionChangeType.ItemsAdded);

        /// <summary>
        /// Raises Cleared only when something was held.
        /// </summary>
        public void Clear() => Change(Enumerable.Empty<ISelectedItem>(), i => true, SelectionChangeType.Cleared);

        /// <summary>
        /// An item matches when its type shares any flag with filter; the result is a copy that
        /// later changes do not affect.
        /// </summary>
        public IEnumerable<ISelectedItem> GetFilteredItems(EntityType filter) => items.Where(i => (i.TypeOfEntity & filter) != 0).ToList();

        public bool ContainsNonFaceItem(int entityId) => items.Any(i => !i.HasFaceInfo && i.EntityId == entityId);

        /// <summary>
        /// Here the type must equal entityType exactly, unlike the flag match of GetFilteredItems.
        /// </summary>
        public bool ContainsNonFaceItem(EntityType entityType, int entityId) => items.Any(i => !i.HasFaceInfo && i.EntityId == entityId && i.TypeOfEntity == entityType);

        public bool ContainsFaceItemOnOccurrence(int occurrenceId, int facePid) => items.Any(i => i.HasFaceInfo && i.ParentOccurrenceId == occurrenceId && i.Pid == facePid);

        public bool ContainsFaceItemOnPart(int partId) => items.Any(i => i.HasFaceInfo && i.EntityId == partId);

        public bool ContainsFaceItemOnPart(int partId, int facePid) => items.Any(i => i.HasFaceInfo && i.EntityId == partId && i.Pid == facePid);

        public bool ContainsItemWithEntityId(int entityId) => items.Any(i => i.EntityId == entityId);

        public void RemoveNonFaceItem(int entityId) => Remove(i => !i.HasFaceInfo && i.EntityId == entityId);

        public void RemoveFaceItemOnPart(int partId, int facePid) => Remove(i => i.HasFaceInfo && i.EntityId == partId && i.Pid == facePid);

        public void RemoveItemsWithEntityType(EntityType entityType) => Remove(i => i.TypeOfEntity == entityType);

        public void RemoveItemsWithEntityId(int entityId) => Remove(i => i.EntityId == entityId);

        public void MakeCurrentSelection(ISelectedItem[] newSelection) => MakeCurrentSelectionAndEliminateDuplicates(newSelection);

        /// <summary>
        /// A null item leaves nothing wanted, so this clears the selection under BulkChange.
        /// </summary>
        public void MakeCurrentSelection(ISelectedItem item) => MakeCurrentSelectionAndEliminateDuplicates(new[] { item });

        /// <summary>
        /// Items selected before and again keep their place; the others go, and the new ones come.
        /// </summary>
        public void MakeCurrentSelectionAndEliminateDuplicates(IEnumerable<ISelectedItem> newSelection)
        {
            // newSelection is read once into a fixed list. Trace: held [A, B, C], wanted [C, D]: A
            // and B are removed, C stays first and D is appended, and one BulkChange reports added
            // [D], removed [A, B]. An empty newSelection removes everything under BulkChange, not
            // Cleared.
            var wanted = newSelection.Where(i => i != null).ToList();
            Change(wanted, i => !wanted.Any(w => SameItem(w, i)), SelectionChangeType.BulkChange);
        }

        public void AddAndRemoveItemsInCurrentSelection(IEnumerable<ISelectedItem> itemsToAdd, IEnumerable<ISelectedItem> itemsToRemove)
        {
            var unwanted = itemsToRemove.ToList();
            // Removal runs before adding, so an item in both lists is removed and then appended at
            // the end, and the event lists it as both removed and added.
            Change(itemsToAdd, i => unwanted.Any(u => SameItem(u, i)), SelectionChangeType.BulkChange);
        }

        public void Deselect(IEnumerable<ISelectedItem> itemsToRemove)
        {
            var unwanted = itemsToRemove.ToList();
            Remove(i => unwanted.Any(u => SameItem(u, i)));
        }

        public void Cleanup(IEnumerable<int> entityIdsToRemove)
        {
            // The set gives one lookup per held item; duplicate ids in the input do no harm.
            var ids = new HashSet<int>(entityIdsToRemove);
            Remove(i => ids.Contains(i.EntityId));
        }

        /// <summary>
        /// Returns -1 when nothing is selected.
        /// </summary>
        public int FirstItemEntityId => items.Count > 0 ? items[0].EntityId : -1;

        private bool IsAny(EntityType type) => items.Any(i => (i.TypeOfEntity & type) != 0);

        public bool IsAnyComponentOccurrenceSelected => IsAny(EntityType.ComponentOccurrence);
        public bool IsAnyAssemblyOccurrenceSelected => IsAny(EntityType.AssemblyOccurrence);
        public bool IsAnyFaceSelected => items.Any(i => i.HasFaceInfo);
        public bool IsAnyGdtOccurrenceSelected => IsAny(EntityType.GdtOccurrence);
        public bool IsAnyOverlayTextBoxOccurrenceSelected => IsAny(EntityType.OverlayTextBoxOccurrence);
        public bool IsAnySupplementalGeometryOccurrenceSelected => IsAny(EntityType.SupplementalGeometryOccurrence);
        public bool IsAnyViewOccurrenceSelected => IsAny(EntityType.ViewOccurrence);
        public bool IsWorkspaceSelected => IsAny(EntityType.Workspace);
        public bool IsAnyQuerySelected => IsAny(EntityType.Query);
        public bool IsAnyDocumentSelected => IsAny(EntityType.Document);
        public bool IsAnyDocumentPageSelected => IsAny(EntityType.DocumentPage);

        /// <summary>
        /// Takes the first item whose type is exactly Query, or -1 when there is none.
        /// </summary>
        public int SelectedQueryId => items.FirstOrDefault(i => i.TypeOfEntity == EntityType.Query)?.EntityId ?? -1;

        /// <summary>
        /// Counts by flag match, while GdtOccurrenceCount below counts only exact type matches.
        /// </summary>
        public int ComponentOccurrenceCount => items.Count(i => (i.TypeOfEntity & EntityType.ComponentOccurrence) != 0);

        public int GdtOccurrenceCount => items.Count(i => i.TypeOfEntity == EntityType.GdtOccurrence);
    }
}
