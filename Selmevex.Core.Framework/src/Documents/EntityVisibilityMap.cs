using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Which occurrences of a document a set of shown occurrences makes visible. A shown
    /// occurrence is visible with its whole subtree; its ancestors are partly visible; everything
    /// else is hidden. Deleted occurrences are never visible.
    /// </summary>
    public class EntityVisibilityMap
    {
        private readonly HashSet<int> visibleIds = new HashSet<int>();
        private readonly HashSet<int> partialIds = new HashSet<int>();
        private readonly List<ICadEntity> allVisibleOccurrences = new List<ICadEntity>();

        /// <param name="visibleOccurrenceIds">Ids of the shown occurrences.</param>
        /// <param name="document">The document whose occurrence tree is looked at.</param>
        /// <param name="occurrenceIdToSubTreeMap">Cache of subtrees by occurrence id, shared between maps.</param>
        public EntityVisibilityMap(IEnumerable<int> visibleOccurrenceIds, ICadDocument document, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            var product = document.GetProduct();
            Build(visibleOccurrenceIds.Select(id => product.EntityById(id)).OfType<ICadOccurrence>(), product, occurrenceIdToSubTreeMap);
        }

        /// <param name="visibleFingerprints">Fingerprints of the shown occurrences.</param>
        /// <param name="document">The document whose occurrence tree is looked at.</param>
        /// <param name="occurrenceIdToSubTreeMap">Cache of subtrees by occurrence id, shared between maps.</param>
        /// <param name="fingerprintResolver">Resolves the fingerprints; the document's product when null.</param>
        public EntityVisibilityMap(IEnumerable<ICoreFingerprint> visibleFingerprints, ICadDocument document, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap, IHideableEntityProvider fingerprintResolver)
        {
            var product = document.GetProduct();
            var resolver = fingerprintResolver ?? product;
            Build(visibleFingerprints.Select(resolver.FindHideableEntityByFingerprint).OfType<ICadOccurrence>(), product, occurrenceIdToSubTreeMap);
        }

        private void Build(IEnumerable<ICadOccurrence> shownOccurrences, ICadProduct product, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            foreach (var shown in shownOccurrences.Where(o => !o.IsDeleted))
            {
                foreach (var occurrence in shown.GetSubtreeOccurrences(occurrenceIdToSubTreeMap).Where(o => !o.IsDeleted))
                    visibleIds.Add(occurrence.Id);
                foreach (var ancestor in shown.GetAncestors())
                    partialIds.Add(ancestor.Id);
            }
            partialIds.ExceptWith(visibleIds);

            if (product.RootOccurrence != null)
            {
                var tree = product.RootOccurrence.GetSubtreeOccurrences(occurrenceIdToSubTreeMap);
                allVisibleOccurrences.AddRange(tree.Where(o => visibleIds.Contains(o.Id)));
            }
        }

        /// <summary>
        /// The visible occurrences in tree order.
        /// </summary>
        public IEnumerable<ICadEntity> AllVisibleOccurrences => allVisibleOccurrences;

        public bool IsOccurrenceVisible(ICadEntity entity)
        {
            return entity is ICadOccurrence && visibleIds.Contains(entity.Id);
        }

        public EHideFlag GetVisibility(ICadOccurrence occurrence)
        {
            if (visibleIds.Contains(occurrence.Id))
                return EHideFlag.Visible;
            return partialIds.Contains(occurrence.Id) ? EHideFlag.Partial : EHideFlag.Hidden;
        }
    }
}
