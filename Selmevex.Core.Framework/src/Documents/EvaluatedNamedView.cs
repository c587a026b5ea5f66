/*
 * Resolves a saved view's fingerprint-keyed data against one document's product and answers
 * visibility, placement, colour, opacity and flashing questions about the resolved entities. The
 * constructor does all the resolving up front. Fingerprints become entities, flashing component
 * occurrences expand to the part occurrences beneath them, and each view query is run to assign
 * opacities. Later changes to the view do not reach the dictionaries filled here. Visibility is
 * delegated to an EntityVisibilityMap built from the view's show list, and the tree walks below
 * read its flags.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A named view resolved against a document: its fingerprints turned into the document's
    /// entities. The view's shown occurrences decide visibility (see EntityVisibilityMap).
    /// </summary>
    public class EvaluatedNamedView : IEvaluatedNamedView
    {
        private readonly ICadDocument cadDocument;
        private readonly ICadProduct product;
        private readonly Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap;
        private readonly EntityVisibilityMap visibility;
        private readonly Dictionary<ICadEntity, PlacementInfo> placements = new Dictionary<ICadEntity, PlacementInfo>();
        private readonly Dictionary<ICadEntity, Color4f> colorOverrides = new Dictionary<ICadEntity, Color4f>();
        private readonly Dictionary<ICadEntity, float> opacityOverrides = new Dictionary<ICadEntity, float>();
        private readonly HashSet<ICadPartOccurrence> flashing = new HashSet<ICadPartOccurrence>();

        public EvaluatedNamedView(INamedView namedView, ICadDocument cadDocument, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            this.cadDocument = cadDocument;
            product = cadDocument.GetProduct();
            // Never null after this line: a null argument becomes an empty dictionary, and the
            // same instance goes to the visibility map and to every subtree walk.
            this.occurrenceIdToSubTreeMap = occurrenceIdToSubTreeMap ?? new Dictionary<int, ICadOccurrence[]>();
            visibility = new EntityVisibilityMap(namedView.EntitiesToShow, cadDocument, this.occurrenceIdToSubTreeMap, product);

            // Fingerprints that resolve to nothing are dropped. When two fingerprints resolve to
            // the same entity, the one enumerated later wins.
            foreach (var placement in namedView.Placement)
            {
                var entity = product.FindHideableEntityByFingerprint(placement.Key);
                if (entity != null)
                    placements[entity] = placement.Value;
            }

            foreach (var color in namedView.ColorOverride)
            {
                var entity = product.FindHideableEntityByFingerprint(color.Key);
                if (entity != null)
                    colorOverrides[entity] = color.Value;
            }

            // Only fingerprints that resolve to component occurrences count. Each contributes the
            // part occurrences in its subtree rather than itself, and the set absorbs overlaps
            // between nested entries.
            foreach (var fingerprint in namedView.Flashing)
            {
                if (product.FindHideableEntityByFingerprint(fingerprint) is ICadComponentOccurrence occurrence)
                {
                    foreach (var part in occurrence.GetSubtreeComponentOccurrences().OfType<ICadPartOccurrence>())
                        flashing.Add(part);
                }
            }

            foreach (var query in namedView.Queries)
                AddOpacityOverrides(query);
        }

        /// <summary>
        /// The entities the view's query finds take the query's opacity.
        /// </summary>
        private void AddOpacityOverrides(ViewQueryInfo viewQuery)
        {
            // A view query whose action id matches no product query, or whose query has no
            // expression, adds nothing.
            var queryInfo = product.Queries.FirstOrDefault(q => q.Id == viewQuery.QueryActionId);
            if (queryInfo?.QueryExpression == null)
                return;
            var searcher = new ProductSearcher(cadDocument, includeHiddenObjects: false, includeVisibility: false);
            foreach (var entity in searcher.Search(queryInfo.QueryExpression, null))
                opacityOverrides[entity] = viewQuery.OpacityPercent / 100f;
        }

        public bool IsOccurrenceVisible(ICadEntity entity) => visibility.IsOccurrenceVisible(entity);

        /// <summary>
        /// A null entity returns null instead of reaching the dictionary, which would throw on a
        /// null key.
        /// </summary>
        public PlacementInfo GetPlacement(ICadEntity entity) => entity != null && placements.TryGetValue(entity, out var placement) ? placement : null;

        public IEnumerable<KeyValuePair<ICadEntity, PlacementInfo>> GetPlacement() => placements;

        public IEnumerable<KeyValuePair<ICadEntity, Color4f>> GetAllColorOverrides() => colorOverrides;

        public IEnumerable<KeyValuePair<ICadEntity, float>> GetAllOpacityOverrides() => opacityOverrides;

        /// <summary>
        /// Visible and partly visible occurrences.
        /// </summary>
        public List<ICadEntity> GetAllViewableOccurrences()
        {
            if (product.RootOccurrence == null)
                return new List<ICadEntity>();
            // Deleted and fully hidden occurrences are dropped, but partly visible ones stay, so
            // an assembly with one hidden part is still listed.
            return product.RootOccurrence.GetSubtreeOccurrences(occurrenceIdToSubTreeMap)
                          .Where(o => !o.IsDeleted && visibility.GetVisibility(o) != EHideFlag.Hidden)
                          .Cast<ICadEntity>()
                          .ToList();
        }

        /// <summary>
        /// The topmost visible occurrences (true) and the partly visible ones above them (false).
        /// Occurrences inside a collapsed assembly are represented by the collapsed assembly's
        /// occurrence.
        /// </summary>
        public Dictionary<ICadEntity, bool> GetOptimizedVisibleOccurrences()
        {
            var result = new Dictionary<ICadEntity, bool>();
            if (product.RootOccurrence == null)
                return result;

            // Depth-first walk. A hidden occurrence is not descended into, so nothing below it is
            // recorded. A visible one ends the descent because it stands for its whole subtree.
            var pending = new Stack<ICadOccurrence>();
            pending.Push(product.RootOccurrence);
            while (pending.Count > 0)
            {
                var occurrence = pending.Pop();
                if (occurrence.IsDeleted)
                    continue;
                var flag = visibility.GetVisibility(occurrence);
                if (flag == EHideFlag.Visible)
                {
                    result[occurrence] = true;
                }
                else if (flag == EHideFlag.Partial)
                {
                    // A partly visible assembly marked to collapse on export is recorded as true
                    // and not opened. For example, a partial collapsed assembly A with parts P1
                    // and P2 yields only {A: true}, while a non-collapsed one yields {A: false}
                    // plus its children's entries.
                    bool collapsed = occurrence is ICadAssemblyOccurrence assembly && assembly.ReferencedAssembly != null && assembly.ReferencedAssembly.CollapseOnExport;
                    result[occurrence] = collapsed;
                    if (!collapsed)
                    {
                        foreach (var child in occurrence.GetChildren().OfType<ICadOccurrence>())
                            pending.Push(child);
                    }
                }
            }
            return result;
        }

        public EHideFlag GetVisibility(ICadOccurrence occurrence) => visibility.GetVisibility(occurrence);

        /// <summary>
        /// The boxes of the visible part occurrences and child occurrences, placed as the view
        /// places them.
        /// </summary>
        public BBox GetVisibleEntitiesBbox()
        {
            var box = new BBox();
            foreach (var entity in visibility.AllVisibleOccurrences)
            {
                if (entity is ICadPartOccurrence part && part.ReferencedPart != null)
                {
                    part.ReferencedPart.AddToBoundingBox(box, part.GetFullyResolvedTransformForView(this), true);
                }
                else if (entity is ICadChildOccurrence child && child.ReferencedEntity is ICadDisplayableChild displayable && child.Parent != null)
                {
                    // Child occurrences with no visual representation, or with an empty box, are
                    // skipped so they cannot widen the result. Others are moved by their parent's
                    // transform for this view.
                    var childBox = displayable.VisualRepresentation?.GetBBox();
                    if (childBox == null || childBox.IsEmpty())
                        continue;
                    childBox.Transform(child.Parent.GetFullyResolvedTransformForView(this));
                    box.Add(childBox);
                }
            }
            return box;
        }

        public List<ICadEntity> GetAllVisibleOccurrences() => visibility.AllVisibleOccurrences.ToList();

        /// <summary>
        /// Every value is true, giving the same shape as GetOptimizedVisibleOccurrences but with no
        /// partly visible entries.
        /// </summary>
        public Dictionary<ICadEntity, bool> GetOnlyFullyVisibleOccurrences() => visibility.AllVisibleOccurrences.ToDictionary(e => e, e => true);

        /// <summary>
        /// Returns a copy, so callers can change it without touching this view's set.
        /// </summary>
        public HashSet<ICadPartOccurrence> GetAllFlash() => new HashSet<ICadPartOccurrence>(flashing);
    }
}
