using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// Gives the objects shown in the product-structure tree.
    /// </summary>
    public interface ITreeObjectProvider
    {
        /// <summary>
        /// Ids of the part, GD&amp;T and supplemental geometry occurrences that are shown, wholly
        /// or in part.
        /// </summary>
        IEnumerable<int> GetVisibleOrPartiallyVisiblePartOccurrenceIdsOrGdtOccurrenceIdsOrSupplementalGeometryOccurrenceIds();

        /// <summary>
        /// The child occurrences (GD&amp;T, supplemental geometry, ...) that are shown.
        /// </summary>
        IEnumerable<ICadChildOccurrence> GetVisibleChildOccurrences();

        /// <summary>
        /// Each part occurrence and whether it is shown.
        /// </summary>
        IEnumerable<Tuple<ICadComponentOccurrence, EHideFlag>> GetPartOccurrenceVisibility();

        /// <summary>
        /// The tree's object for the entity.
        /// </summary>
        ITreeObject GetTreeObject(int entityId);

        /// <summary>
        /// Builds the tree's objects again from the current CAD document; the entities with
        /// recipe actions are marked with the kinds of their actions.
        /// </summary>
        void Update(IList<KeyValuePair<ICadEntity, ECadCommandType>> entitiesWithActions);

        /// <summary>
        /// Takes the new visibility of the entities the 3D view changed.
        /// </summary>
        void UpdateVisibility(Dictionary<int, EHideFlag> affectedIds);

        /// <summary>
        /// Holds the tree's updates until ResumeTreeUpdates, so many changes show as one.
        /// </summary>
        void PauseTreeUpdates();

        void ResumeTreeUpdates();
    }

    /// <summary>
    /// An object shown in the product-structure tree.
    /// </summary>
    public interface ITreeObject
    {
        int EntityId { get; }
        EntityType CadEntityType { get; }

        /// <summary>
        /// Shown, hidden, or partly shown (some of what it holds is hidden).
        /// </summary>
        EHideFlag Visibility { get; }
    }
}
