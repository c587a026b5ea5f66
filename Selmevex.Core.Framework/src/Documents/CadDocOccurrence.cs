/*
 * Base for the nodes of the occurrence tree. Each node knows its parent, and subclasses supply its
 * direct children. The subtree is gathered depth-first in pre-order using an explicit stack,
 * starting with the node itself. Ancestors are found by walking Parent upward. A caller-supplied
 * map can cache subtrees by occurrence id across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A node of the occurrence tree that the product builds from its instances.
    /// </summary>
    [Serializable]
    public abstract class CadDocOccurrence : CadDocEntity, ICadOccurrence
    {
        protected CadDocOccurrence(ICadDocument ownerCadDoc, int id, ICadComponentOccurrence parent)
            : base(ownerCadDoc, id)
        {
            Parent = parent;
        }

        public ICadComponentOccurrence Parent { get; internal set; }

        public abstract bool IsDeleted { get; }

        public bool IsStale { get; set; }

        /// <summary>
        /// The occurrences directly below this one.
        /// </summary>
        protected abstract IEnumerable<ICadOccurrence> ChildOccurrences { get; }

        public IEnumerable<ICadOccurrence> GetSubtreeOccurrences()
        {
            var subtree = new List<ICadOccurrence>();
            var pending = new Stack<ICadOccurrence>();
            // The node itself is pushed first, so it always comes first in the result.
            pending.Push(this);
            while (pending.Count > 0)
            {
                var occurrence = pending.Pop();
                subtree.Add(occurrence);
                // Nodes of this class give their protected ChildOccurrences; other occurrences
                // give their hierarchy children filtered to occurrences.
                var children = occurrence is CadDocOccurrence own
                    ? own.ChildOccurrences
                    : occurrence.GetChildren().OfType<ICadOccurrence>();
                // Children are pushed in reverse so they pop in their own order. Example: children
                // A, B, C are pushed C, B, A; A pops first and its whole subtree is listed before
                // B.
                foreach (var child in children.Reverse())
                    pending.Push(child);
            }
            return subtree;
        }

        /// <summary>
        /// The subtree is computed once per occurrence id and kept in the caller's map.
        /// </summary>
        public ICadOccurrence[] GetSubtreeOccurrences(Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            if (occurrenceIdToSubTreeMap == null)
                return GetSubtreeOccurrences().ToArray();
            // A cached entry is returned as is, even if the tree changed after it was stored; the
            // map belongs to the caller.
            if (!occurrenceIdToSubTreeMap.TryGetValue(Id, out var subtree))
            {
                subtree = GetSubtreeOccurrences().ToArray();
                occurrenceIdToSubTreeMap[Id] = subtree;
            }
            return subtree;
        }

        /// <summary>
        /// The parent, its parent and so on up to the root.
        /// </summary>
        public IEnumerable<ICadOccurrence> GetAncestors()
        {
            var ancestors = new List<ICadOccurrence>();
            // Nearest ancestor first and root last; a root occurrence gives an empty list.
            for (ICadOccurrence occurrence = Parent; occurrence != null; occurrence = occurrence.Parent)
                ancestors.Add(occurrence);
            return ancestors;
        }

        /// <summary>
        /// True when any ancestor's assembly is marked to collapse on export; the node's own
        /// assembly is not checked.
        /// </summary>
        public bool IsCoveredByCollapseAssembly =>
            GetAncestors().OfType<ICadAssemblyOccurrence>().Any(a => a.ReferencedAssembly != null && a.ReferencedAssembly.CollapseOnExport);

        #region IDynamicObjectWithHierarchy

        public IDynamicObjectWithHierarchy ParentDynamic => Parent;

        /// <summary>
        /// Skip(1) drops the node itself, which is always the first entry of the subtree.
        /// </summary>
        public IEnumerable<IDynamicObjectWithHierarchy> GetAllDescendants() => GetSubtreeOccurrences().Skip(1).ToList();

        public IEnumerable<IDynamicObjectWithHierarchy> GetChildren() => ChildOccurrences.ToList();

        #endregion IDynamicObjectWithHierarchy
    }
}
