/*
 * A set of ISelectedItem entries that can be enumerated, counted, added to, queried and trimmed,
 * with a SelectionChanged event for changes. Entries come in two kinds: non-face items, found by
 * entity id and optionally by entity type, and face items, found by parent occurrence or part plus
 * a face pid. The MakeCurrentSelection overloads replace the whole set, while Add, Deselect,
 * Cleanup and the Remove methods change only part of it. Counts and IsAny flags let callers test
 * the set without enumerating it.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility
{
    public interface IBasicSelection : IEnumerable<ISelectedItem>
    {
        event System.EventHandler<SelectionChangedEventArgs<ISelectedItem>> SelectionChanged;

        int Count { get; }

        void Add(ISelectedItem item);
        void Clear();
        IEnumerable<ISelectedItem> GetFilteredItems(EntityType filter);

        bool ContainsNonFaceItem(int entityId);
        bool ContainsFaceItemOnOccurrence(int occurrenceId, int facePid);
        bool ContainsFaceItemOnPart(int partId);
        bool ContainsFaceItemOnPart(int partId, int facePid);
        bool ContainsItemWithEntityId(int entityId);

        void RemoveNonFaceItem(int entityId);
        void RemoveFaceItemOnPart(int partId, int facePid);
        void RemoveItemsWithEntityType(EntityType entityType);
        void RemoveItemsWithEntityId(int entityId);

        void MakeCurrentSelection(ISelectedItem[] newSelection);
        void MakeCurrentSelection(ISelectedItem item);
        /// <summary>
        /// Unlike the other MakeCurrentSelection overloads, this one is named to drop repeated
        /// items while replacing the set.
        /// </summary>
        void MakeCurrentSelectionAndEliminateDuplicates(IEnumerable<ISelectedItem> newSelection);

        void AddAndRemoveItemsInCurrentSelection(IEnumerable<ISelectedItem> itemsToAdd, IEnumerable<ISelectedItem> itemsToRemove);
        void Deselect(IEnumerable<ISelectedItem> itemsToRemove);

        int FirstItemEntityId { get; }
        bool IsAnyComponentOccurrenceSelected { get; }
        bool IsAnyAssemblyOccurrenceSelected { get; }
        bool IsAnyFaceSelected { get; }
        bool IsAnyGdtOccurrenceSelected { get; }
        bool IsAnyOverlayTextBoxOccurrenceSelected { get; }
        bool IsAnySupplementalGeometryOccurrenceSelected { get; }
        bool IsAnyViewOccurrenceSelected { get; }
        bool IsWorkspaceSelected { get; }
        bool IsAnyQuerySelected { get; }
        bool IsAnyDocumentSelected { get; }
        bool IsAnyDocumentPageSelected { get; }
        int SelectedQueryId { get; }
        int ComponentOccurrenceCount { get; }
        int GdtOccurrenceCount { get; }


        ISelectedItem LastItemAdded { get; }

        void Cleanup(IEnumerable<int> entityIdsToRemove);

        bool ContainsNonFaceItem(EntityType entityType, int entityId);
    }
}
