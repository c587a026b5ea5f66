/*
 * Walks the current product's occurrence tree from its root and builds a TreeObject for each
 * occurrence, indexed by entity id. Update rebuilds the whole tree, carrying over the own
 * visibility each surviving id had and attaching the recipe action kinds found for the occurrence,
 * its component and its instance. Selection marks follow the selection service, and visibility
 * comes from the 3D view through UpdateVisibility. Each rebuild or visibility change ends by
 * notifying the callback. PauseTreeUpdates and ResumeTreeUpdates nest through a counter; while
 * paused, that notification is held back and sent once on the last resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Interfaces;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// Gives the product-structure tree its objects: the occurrence tree of the current CAD
    /// document (the document the recipe was last run into), each occurrence with its GD&amp;T,
    /// views, text boxes and supplemental geometry, with the columns the tree shows and whether
    /// each is shown in the 3D view. The 3D view tells it what it shows (UpdateVisibility); an
    /// assembly is partly shown when only some of what is under it is.
    /// </summary>
    public class TreeObjectProvider : ITreeObjectProvider
    {
        private readonly ISelmevexTreeControlObsolete treeControlObsolete;
        private readonly IBasicSelection selection;
        /// <summary>
        /// The callback runs after each rebuild or visibility change, unless updates are paused.
        /// </summary>
        private readonly Action onTreeObjectsUpdated;
        /// <summary>
        /// Holds every TreeObject of the last Update keyed by occurrence id. Visibility updates,
        /// selection marking, the id queries and GetTreeObject all read it.
        /// </summary>
        private readonly Dictionary<int, TreeObject> objects = new Dictionary<int, TreeObject>();
        private readonly List<TreeObject> rootObjects = new List<TreeObject>();
        /// <summary>
        /// Nesting depth of pause calls. Only the first pause and the matching last resume reach
        /// the tree control.
        /// </summary>
        private int pauseCount;
        /// <summary>
        /// Records that a notification was held back during a pause, so the last resume sends it.
        /// </summary>
        private bool updatedWhilePaused;

        public TreeObjectProvider(ISelmevexTreeControl treeControl, IBasicSelection selection, ISelmevexTreeControlObsolete treeControlObsolete, Action onTreeObjectsUpdated)
        {
            TreeControl = treeControl;
            this.selection = selection;
            this.treeControlObsolete = treeControlObsolete;
            this.onTreeObjectsUpdated = onTreeObjectsUpdated;
            // Marks are refreshed on every selection change, and again after each rebuild, because
            // a rebuild creates fresh TreeObjects.
            selection.SelectionChanged += (sender, e) => MarkSelection();
        }

        public ISelmevexTreeControl TreeControl { get; }

        /// <summary>
        /// The tree's top objects: the root occurrence.
        /// </summary>
        public IEnumerable<TreeObject> RootObjects => rootObjects;

        public void Update(IList<KeyValuePair<ICadEntity, ECadCommandType>> entitiesWithActions)
        {
            // Captured before clearing, so an occurrence whose id survives the rebuild keeps the
            // visibility the view last reported.
            var visibility = objects.Values.ToDictionary(o => o.EntityId, o => o.OwnVisibility);
            // A lookup returns an empty sequence for an entity with no actions, so Add can index
            // it without checks.
            var actions = entitiesWithActions.ToLookup(pair => pair.Key, pair => pair.Value);
            objects.Clear();
            rootObjects.Clear();
            // With no CAD document, product or root occurrence, the tree stays empty, but
            // selection is still marked and the callback still runs.
            var root = (CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument)?.GetProduct()?.RootOccurrence;
            if (root != null)
                rootObjects.Add(Add(root, null, actions, visibility));
            MarkSelection();
            Updated();
        }

        private TreeObject Add(ICadOccurrence occurrence, TreeObject parent, ILookup<ICadEntity, ECadCommandType> actions, Dictionary<int, EHideFlag> visibility)
        {
            var component = occurrence as ICadComponentOccurrence;
            // Action kinds come from the occurrence, from its DAG component if it is a component
            // occurrence, and from its instance when there is one. Distinct then lists a kind
            // found on both the occurrence and its component only once.
            var actionTypes = actions[occurrence].Concat(component == null ? Enumerable.Empty<ECadCommandType>() : actions[component.DagComponent].Concat(component.Instance == null ? Enumerable.Empty<ECadCommandType>() : actions[component.Instance]));
            // A known id keeps its previous own visibility; a new one starts Hidden if deleted and
            // Visible otherwise.
            var treeObject = new TreeObject(occurrence, parent, actionTypes.Distinct().ToList())
            {
                OwnVisibility = visibility.TryGetValue(occurrence.Id, out var flag) ? flag : occurrence.IsDeleted ? EHideFlag.Hidden : EHideFlag.Visible
            };
            // Each object is indexed before its children are added, so once the recursion returns
            // the dictionary holds the whole tree.
            objects[occurrence.Id] = treeObject;
            // Only children that are ICadOccurrence become tree nodes; other children are skipped.
            foreach (var child in occurrence.GetChildren().OfType<ICadOccurrence>())
                treeObject.Children.Add(Add(child, treeObject, actions, visibility));
            return treeObject;
        }

        public void UpdateVisibility(Dictionary<int, EHideFlag> affectedIds)
        {
            // Ids not in the current tree are ignored. Only own visibility is set; assemblies pick
            // up the change through their derived Visibility.
            foreach (var affected in affectedIds)
            {
                if (objects.TryGetValue(affected.Key, out var treeObject))
                    treeObject.OwnVisibility = affected.Value;
            }

            Updated();
        }

        /// <summary>
        /// Returns null for an id not in the current tree.
        /// </summary>
        public ITreeObject GetTreeObject(int entityId) => objects.TryGetValue(entityId, out var treeObject) ? treeObject : null;

        /// <summary>
        /// Uses the derived Visibility, so a partially shown assembly counts as shown. The flag
        /// test keeps any object whose type has at least one of the three bits.
        /// </summary>
        public IEnumerable<int> GetVisibleOrPartiallyVisiblePartOccurrenceIdsOrGdtOccurrenceIdsOrSupplementalGeometryOccurrenceIds() =>
            objects.Values.Where(o => (o.CadEntityType & (EntityType.PartOccurrence | EntityType.GdtOccurrence | EntityType.SupplementalGeometryOccurrence)) != 0 && o.Visibility != EHideFlag.Hidden)
                .Select(o => o.EntityId).ToList();

        public IEnumerable<ICadChildOccurrence> GetVisibleChildOccurrences() =>
            objects.Values.Where(o => o.Visibility != EHideFlag.Hidden).Select(o => o.Entity).OfType<ICadChildOccurrence>().ToList();

        public IEnumerable<Tuple<ICadComponentOccurrence, EHideFlag>> GetPartOccurrenceVisibility() =>
            objects.Values.Where(o => o.Entity is ICadPartOccurrence).Select(o => Tuple.Create((ICadComponentOccurrence)o.Entity, o.Visibility)).ToList();

        public void PauseTreeUpdates()
        {
            // Post-increment: the tree control is paused only on the step from zero to one.
            if (pauseCount++ == 0)
                treeControlObsolete.PauseUpdates();
        }

        public void ResumeTreeUpdates()
        {
            // A resume with no matching pause is ignored. Otherwise the count drops by one, and
            // only reaching zero resumes the control.
            if (pauseCount == 0 || --pauseCount > 0)
                return;
            treeControlObsolete.ResumeUpdates();
            if (updatedWhilePaused)
                Updated();
        }

        private void Updated()
        {
            // While paused the notification is only recorded. Outside a pause the flag is cleared
            // and the callback runs, so the last resume, which comes at count zero, sends it.
            updatedWhilePaused = pauseCount > 0;
            if (!updatedWhilePaused)
                onTreeObjectsUpdated?.Invoke();
        }

        private void MarkSelection()
        {
            // Ids go into a set so each tree object is checked in constant time.
            var selected = new HashSet<int>(selection.Select(item => item.EntityId));
            foreach (var treeObject in objects.Values)
                treeObject.IsSelected = selected.Contains(treeObject.EntityId);
        }
    }

    /// <summary>
    /// An occurrence as the product-structure tree shows it, with its columns.
    /// </summary>
    public class TreeObject : PropertyChangedNotifier, ITreeObject
    {
        private bool isSelected;

        public TreeObject(ICadOccurrence entity, TreeObject parent, IList<ECadCommandType> actions)
        {
            Entity = entity;
            Parent = parent;
            Actions = actions;
        }

        public ICadOccurrence Entity { get; }
        public TreeObject Parent { get; }
        public List<TreeObject> Children { get; } = new List<TreeObject>();

        /// <summary>
        /// The kinds of recipe action on the occurrence, its component or its instance.
        /// </summary>
        public IList<ECadCommandType> Actions { get; }

        public int EntityId => Entity.Id;
        public EntityType CadEntityType => Entity.TypeOfEntity;
        public string DisplayName => Entity.Name;
        public bool IsDeleted => Entity.IsDeleted;

        /// <summary>
        /// Whether the 3D view shows the occurrence itself.
        /// </summary>
        public EHideFlag OwnVisibility { get; set; }

        /// <summary>
        /// An assembly is shown as what is under it is: wholly, not at all, or partly.
        /// </summary>
        public EHideFlag Visibility
        {
            get
            {
                // Non-assemblies and assemblies with no children report their own visibility. Any
                // other assembly derives its value from its children recursively, on every read.
                // For example, Visible and Hidden children give Partial, and two Hidden children
                // give Hidden.
                if (!(Entity is ICadAssemblyOccurrence) || Children.Count == 0)
                    return OwnVisibility;
                var flags = Children.Select(c => c.Visibility).Distinct().ToList();
                return flags.Count == 1 ? flags[0] : EHideFlag.Partial;
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            // IsSelected is the only property here that goes through Set; OwnVisibility is a plain
            // auto-property.
            set => Set(ref isSelected, value);
        }

        #region Columns

        /// <summary>
        /// True when any action kind was gathered for the occurrence.
        /// </summary>
        public bool HasSticker => Actions.Count > 0;
        /// <summary>
        /// Occurrences that are not component occurrences show 0.
        /// </summary>
        public int PostDeleteUseCount => (Entity as ICadComponentOccurrence)?.DagComponent.PostDeleteUseCount ?? 0;
        /// <summary>
        /// Counted on every read through CountPolygons; occurrences whose component is not a part
        /// show 0.
        /// </summary>
        public int PolygonCount => ((Entity as ICadComponentOccurrence)?.DagComponent as ICadPart)?.CountPolygons() ?? 0;
        public int FaceCount => ((Entity as ICadComponentOccurrence)?.DagComponent as ICadPart)?.CurrentFaceCount ?? 0;

        #endregion
    }
}
