/*
 * Lays a product and its script document over a basic selection. Items, queries, changes and
 * SelectionChanged subscriptions all pass straight to the wrapped selection, so this object holds
 * no selection state of its own. What it adds is the mapping between items and CAD objects: static
 * helpers turn occurrences and entities into items, and instance methods look up the selected
 * items' entity ids in the product, or the selected query's id in the script's queries. Product
 * and script may be null; lookups then yield no entities or no query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects.Selection
{
    /// <summary>
    /// A selection read against a product and its recipe: its items are the same as those of the
    /// selection it wraps, and changes made here are made there.
    /// </summary>
    public class RichSelection : IRichSelection
    {
        /// <summary>
        /// Every member reads or changes the selection through this reference.
        /// </summary>
        private readonly IBasicSelection selection;
        private readonly ICadProduct product;
        private readonly ICadScriptDocument script;

        /// <summary>
        /// product and script may be null; every lookup through them uses a null-conditional call.
        /// </summary>
        public RichSelection(IBasicSelection selection, ICadProduct product, ICadScriptDocument script)
        {
            this.selection = selection;
            this.product = product;
            this.script = script;
        }

        /// <summary>
        /// The item that selects the occurrence: a child occurrence is selected on its parent.
        /// </summary>
        public static ISelectedItem MakeSelectedItemFromOccurrence(ICadOccurrence occurrence)
        {
            // A child occurrence with no parent gets -1 as its parent id.
            if (occurrence is ICadChildOccurrence)
                return new SelectedChildOccurrenceItem(occurrence.TypeOfEntity, occurrence.Parent?.Id ?? -1, occurrence.Id);
            return new SelectedItem(occurrence.TypeOfEntity, occurrence.Id);
        }

        /// <summary>
        /// The item that selects the entity: an occurrence as above, any other entity by its id.
        /// </summary>
        public static ISelectedItem MakeSelectedItemFromEntity(ICadEntity entity) =>
            entity is ICadOccurrence occurrence ? MakeSelectedItemFromOccurrence(occurrence) : new SelectedItem(entity.TypeOfEntity, entity.Id);

        /// <summary>
        /// The entities of the given kinds that the items select: an occurrence's own entity when
        /// it is of those kinds, else the entity a child occurrence stands for (the annotation of
        /// a GD&amp;T occurrence).
        /// </summary>
        public static IEnumerable<T> ConvertSelectedItemsToEntities<T>(IEnumerable<ISelectedItem> items, EntityType entityType, ICadProduct product) where T : class
        {
            // The loop yields lazily, so the product is read each time the result is enumerated,
            // and a null product yields nothing.
            foreach (var item in items)
            {
                ICadEntity entity = product?.EntityById(item.EntityId);
                // Only a child occurrence that lacks every requested flag is swapped for its
                // ReferencedEntity; a plain occurrence or any other entity is tested as it is.
                if (entity is ICadChildOccurrence occurrence && (occurrence.TypeOfEntity & entityType) == 0)
                    entity = occurrence.ReferencedEntity;
                // Ids the product does not know, entities of other types and those that are not a
                // T are skipped without error.
                if (entity != null && (entity.TypeOfEntity & entityType) != 0 && entity is T found)
                    yield return found;
            }
        }

        /// <summary>
        /// The list is built at once; items whose id the product does not resolve to a T are
        /// dropped, so the count may be below the selection's.
        /// </summary>
        private IEnumerable<T> EntitiesOf<T>(EntityType filter) =>
            selection.GetFilteredItems(filter).Select(i => product?.EntityById(i.EntityId)).OfType<T>().ToList();

        /// <summary>
        /// The flag match picks the items, and only those that resolve to ICadComponentOccurrence
        /// remain.
        /// </summary>
        public IEnumerable<ICadComponentOccurrence> GetComponentOccurrences() => EntitiesOf<ICadComponentOccurrence>(EntityType.ComponentOccurrence);

        public IEnumerable<ICadGdtOccurrence> GetGdtOccurrences() => EntitiesOf<ICadGdtOccurrence>(EntityType.GdtOccurrence);

        /// <summary>
        /// Ids come straight from the items, so an id the product no longer holds is still
        /// returned.
        /// </summary>
        public IEnumerable<int> GetEntityIds(EntityType filter) => selection.GetFilteredItems(filter).Select(i => i.EntityId).ToList();

        /// <summary>
        /// Null when no item has the Query flag, when there is no script, or when no query's
        /// ActionId equals SelectedQueryId.
        /// </summary>
        public IQueryCmdArgs SelectedRecipeQuery =>
            selection.IsAnyQuerySelected ? script?.Queries.FirstOrDefault(q => q.ActionId == selection.SelectedQueryId) : null;

        /// <summary>
        /// Goes through the duplicate-eliminating replace, so occurrences already selected keep
        /// their place and one BulkChange is raised.
        /// </summary>
        public void MakeCurrentSelection(IEnumerable<ICadOccurrence> occurrences) =>
            selection.MakeCurrentSelectionAndEliminateDuplicates(occurrences.Select(MakeSelectedItemFromOccurrence));

        #region The wrapped selection

        /// <summary>
        /// Handlers are added to the wrapped selection itself, so the sender they receive is
        /// whatever that selection passes, not this object.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs<ISelectedItem>> SelectionChanged
        {
            add => selection.SelectionChanged += value;
            remove => selection.SelectionChanged -= value;
        }

        /// <summary>
        /// Each member here forwards unchanged, so changes made directly on the wrapped selection
        /// are seen through this object too.
        /// </summary>
        public IEnumerator<ISelectedItem> GetEnumerator() => selection.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Counts items, including those the product cannot resolve.
        /// </summary>
        public int Count => selection.Count;
        public void Add(ISelectedItem item) => selection.Add(item);
        public void Clear() => selection.Clear();
        public IEnumerable<ISelectedItem> GetFilteredItems(EntityType filter) => selection.GetFilteredItems(filter);
        public bool ContainsNonFaceItem(int entityId) => selection.ContainsNonFaceItem(entityId);
        public bool ContainsNonFaceItem(EntityType entityType, int entityId) => selection.ContainsNonFaceItem(entityType, entityId);
        public bool ContainsFaceItemOnOccurrence(int occurrenceId, int facePid) => selection.ContainsFaceItemOnOccurrence(occurrenceId, facePid);
        public bool ContainsFaceItemOnPart(int partId) => selection.ContainsFaceItemOnPart(partId);
        public bool ContainsFaceItemOnPart(int partId, int facePid) => selection.ContainsFaceItemOnPart(partId, facePid);
        public bool ContainsItemWithEntityId(int entityId) => selection.ContainsItemWithEntityId(entityId);
        public void RemoveNonFaceItem(int entityId) => selection.RemoveNonFaceItem(entityId);
        public void RemoveFaceItemOnPart(int partId, int facePid) => selection.RemoveFaceItemOnPart(partId, facePid);
        public void RemoveItemsWithEntityType(EntityType entityType) => selection.RemoveItemsWithEntityType(entityType);
        public void RemoveItemsWithEntityId(int entityId) => selection.RemoveItemsWithEntityId(entityId);
        public void MakeCurrentSelection(ISelectedItem[] newSelection) => selection.MakeCurrentSelection(newSelection);
        public void MakeCurrentSelection(ISelectedItem item) => selection.MakeCurrentSelection(item);
        public void MakeCurrentSelectionAndEliminateDuplicates(IEnumerable<ISelectedItem> newSelection) => selection.MakeCurrentSelectionAndEliminateDuplicates(newSelection);
        public void AddAndRemoveItemsInCurrentSelection(IEnumerable<ISelectedItem> itemsToAdd, IEnumerable<ISelectedItem> itemsToRemove) => selection.AddAndRemoveItemsInCurrentSelection(itemsToAdd, itemsToRemove);
        public void Deselect(IEnumerable<ISelectedItem> itemsToRemove) => selection.Deselect(itemsToRemove);
        public void Cleanup(IEnumerable<int> entityIdsToRemove) => selection.Cleanup(entityIdsToRemove);
        public int FirstItemEntityId => selection.FirstItemEntityId;
        public bool IsAnyComponentOccurrenceSelected => selection.IsAnyComponentOccurrenceSelected;
        public bool IsAnyAssemblyOccurrenceSelected => selection.IsAnyAssemblyOccurrenceSelected;
        public bool IsAnyFaceSelected => selection.IsAnyFaceSelected;
        public bool IsAnyGdtOccurrenceSelected => selection.IsAnyGdtOccurrenceSelected;
        public bool IsAnyOverlayTextBoxOccurrenceSelected => selection.IsAnyOverlayTextBoxOccurrenceSelected;
        public bool IsAnySupplementalGeometryOccurrenceSelected => selection.IsAnySupplementalGeometryOccurrenceSelected;
        public bool IsAnyViewOccurrenceSelected => selection.IsAnyViewOccurrenceSelected;
        public bool IsWorkspaceSelected => selection.IsWorkspaceSelected;
        public bool IsAnyQuerySelected => selection.IsAnyQuerySelected;
        public bool IsAnyDocumentSelected => selection.IsAnyDocumentSelected;
        public bool IsAnyDocumentPageSelected => selection.IsAnyDocumentPageSelected;
        public int SelectedQueryId => selection.SelectedQueryId;
        public int ComponentOccurrenceCount => selection.ComponentOccurrenceCount;
        public int GdtOccurrenceCount => selection.GdtOccurrenceCount;
        public ISelectedItem LastItemAdded => selection.LastItemAdded;

        #endregion
    }
}
