using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An occurrence of an assembly, holding the occurrences of the components it places.
    /// </summary>
    [Serializable]
    public class CadDocAssemblyOccurrence : CadDocComponentOccurrence, ICadAssemblyOccurrence
    {
        private readonly List<ICadComponentOccurrence> nodes = new List<ICadComponentOccurrence>();

        public CadDocAssemblyOccurrence(ICadDocument ownerCadDoc, int id, ICadComponentOccurrence parent, ICadInstance instance, ICadAssembly assembly)
            : base(ownerCadDoc, id, parent, instance, assembly)
        {
        }

        public override EntityType TypeOfEntity => EntityType.AssemblyOccurrence;

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.ComponentOccurrenceType;

        public ICadAssembly ReferencedAssembly => DagComponent as ICadAssembly;

        public IEnumerable<ICadComponentOccurrence> Nodes => nodes;

        public int NodeCount => nodes.Count;

        protected override IEnumerable<ICadComponentOccurrence> ComponentChildren => nodes;

        public void AddChild(ICadComponentOccurrence child)
        {
            if (child is CadDocOccurrence occurrence)
                occurrence.Parent = this;
            if (!nodes.Contains(child))
                nodes.Add(child);
        }

        public void RemoveChildNode(ICadComponentOccurrence occurrence)
        {
            nodes.Remove(occurrence);
        }

        /// <summary>
        /// The component occurrences in this subtree (this one included) with the name, in depth
        /// first order; inCount picks among them, 0 for the first.
        /// </summary>
        public ICadComponentOccurrence SearchByName(string inSearchName, int inCount)
        {
            return GetSubtreeComponentOccurrences().Where(o => o.MatchesName(inSearchName)).Skip(inCount).FirstOrDefault();
        }

        /// <summary>
        /// The crumb starts with the id of this occurrence's component, followed by an instance id
        /// and a component id for each level down.
        /// </summary>
        public ICadComponentOccurrence FindByPath(IList<int> inBreadCrumb)
        {
            if (inBreadCrumb == null || inBreadCrumb.Count == 0 || DagComponent == null || inBreadCrumb[0] != DagComponent.Id)
                return null;

            ICadComponentOccurrence current = this;
            for (int i = 1; i + 1 < inBreadCrumb.Count; i += 2)
            {
                var assemblyOccurrence = current as ICadAssemblyOccurrence;
                current = assemblyOccurrence?.Nodes.FirstOrDefault(n => n.Instance?.Id == inBreadCrumb[i] && n.DagComponent?.Id == inBreadCrumb[i + 1]);
                if (current == null)
                    return null;
            }
            return inBreadCrumb.Count % 2 == 1 ? current : null;
        }

        public List<ICadOccurrence> GetVisibilityChildren()
        {
            return nodes.Cast<ICadOccurrence>().Concat(ChildNodes).ToList();
        }
    }
}
