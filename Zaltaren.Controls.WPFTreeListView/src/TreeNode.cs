/*
 * A view-side node that mirrors one ITreeModel inside a TreeListView. Each node keeps two child
 * lists. Nodes holds all children in sorted order, and FilteredNodes holds the subset that passes
 * the filter. The nested collections keep Parent/FilteredParent and the cached Index/FilteredIndex
 * in step on every insert and removal, and the filtered one also asks the TreeView to create or
 * drop list view rows. The constructor subscribes to the model's property and children-collection
 * events, so model changes rebuild, refilter or re-expand child nodes. Detach and Dispose undo
 * those subscriptions, and the navigation properties walk only the filtered tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Media;
using System.Linq;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Represents a node in a tree list view.
    /// </summary>
	public class TreeNode : INotifyPropertyChanged, IDisposable
    {
        #region [ Fields ]
        /// <summary>
        /// Set at the end of Dispose(true), so a second Dispose call does nothing.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// -1 means not in a parent's filtered list; only TreeNodeFilteredCollection changes it.
        /// </summary>
        private int _filteredIndex = -1;
        /// <summary>
        /// -1 means not in a parent's Nodes list; only TreeNodeCollection changes it.
        /// </summary>
        private int _index = -1;
        private bool _isExpanded;
        private bool _isSelected;
        /// <summary>
        /// Once set it is never cleared, so Detach unsubscribes at most once per node.
        /// </summary>
        bool detached;
        #endregion // Fields

        #region Constructor

        internal TreeNode(TreeListView TreeView, ITreeModel treeModel)
        {
            if (TreeView == null)
                throw new ArgumentNullException("TreeView");

            if (treeModel == null)
                throw new ArgumentNullException("treeModel");

            this.TreeView = TreeView;

            // Both child collections exist before the model is attached, so property-change
            // callbacks reaching this node never see null collections.
            this.Nodes = new TreeNodeCollection(this);

            this.FilteredNodes = new TreeNodeFilteredCollection(this);

            this.TreeModel = treeModel;

            // Only TreeModelBase models get a back-link to their node; other ITreeModel
            // implementations are mirrored without one.
            if (treeModel is TreeModelBase)
                (treeModel as TreeModelBase).AttachTreeNode(this);

            // The initial state is copied straight into the fields, bypassing the setters, so
            // construction creates no list view rows and writes nothing back to the model.
            _isSelected = treeModel.IsSelected;

            _isExpanded = treeModel.IsExpanded;

            // Models that do not implement INotifyPropertyChanged are never re-read, so later
            // changes to their IsSelected, IsExpanded, DisplayName or Icon are not mirrored.
            var notifyPropertyChanged = treeModel as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
                notifyPropertyChanged.PropertyChanged += new PropertyChangedEventHandler(TreeModel_PropertyChanged);

            // Add collection changed notifications for children inserts/removals.
            treeModel.ChildrenCollectionChanged += new NotifyCollectionChangedEventHandler(TreeModelChildren_CollectionChanged);
        }

        #endregion

        #region Public Interface

        public void Dispose()
        {
            Dispose(true);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Methods
        internal void TreeModelChildren_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Recorded so IsExpandable is re-announced only when the visible-children count
            // crosses zero.
            bool hadFilteredNodes = this.FilteredNodes.Count > 0;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // The sorted list already contains the new models, so a model's position
                        // in it is its insert position; for example, Nodes [A,C] and an added B
                        // give sorted [A,B,C], so B is inserted at 1.
                        var sortedChildren = this.TreeView.GetSortedChildren(this).ToList();

                        foreach (ITreeModel newModel in e.NewItems.Cast<ITreeModel>())
                        {
                            var insertIndex = sortedChildren.IndexOf(newModel);

                            var newNode = new TreeNode(this.TreeView, newModel);
                            this.Nodes.Insert(insertIndex, newNode);

                            // The new node's subtree is built before its filter state is applied,
                            // so an OnlyWithChildren state can count visible grandchildren.
                            newNode.CreateChildNodes();

                            if (this.TreeView.Filter != null)
                                newNode.EvaluateFilterState();

                            // When both a Filter and a FilterDelegate are set, the delegate runs
                            // second and its result overwrites the Filter's.
                            if (this.TreeView.FilterDelegate != null)
                                newNode.EvaluateFilterStateDelegate();

                            // Propagating variant, so a parent in OnlyWithChildren state becomes
                            // visible once it gains its first visible child.
                            newNode.ApplyFilterStateAndUpdateParent();
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (ITreeModel treeModel in e.OldItems.Cast<ITreeModel>())
                        this.RemoveChildNode(treeModel);
                    // Re-applied on this node because losing its last visible child can hide an
                    // OnlyWithChildren node, and that change may climb further up.
                    this.ApplyFilterStateAndUpdateParent();
                    break;

                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    // Replace, Move and Reset rebuild all children from scratch; removing index 0
                    // repeatedly disposes each old node and drops its rows.
                    while (this.Nodes.Count > 0)
                        this.RemoveChildAt(0);
                    this.CreateChildNodes();
                    break;
            }

            // IsExpandable depends on FilteredNodes.Count, so it is re-raised only when the count
            // went from zero to non-zero or back.
            bool hasFilteredNodes = this.FilteredNodes.Count > 0;
            if (hasFilteredNodes != hadFilteredNodes)
            {
                this.OnPropertyChanged("IsExpandable");
            }
        }

        /// <summary>
        /// Apply the previously evaluated filter state.
        /// </summary>
        /// There is not recursion into the super parents.  If the filter state change is
        /// specifically for the OnlyWithChildren state the overriding function is 
        /// responsible for ensuring the correct state will result of the change.
        internal bool ApplyFilterState()
        {
            // Returns true only when the node actually entered or left its parent's filtered list;
            // nodes already in the right list leave it false.
            bool stateChanged = false;

            // Remove node from filter nodes.
            if ((this.FilteredIndex >= 0) && (this.FilterState == TreeListViewFilterState.Exclude ||
                (this.FilterState == TreeListViewFilterState.OnlyWithChildren &&
                 this.FilteredNodes.Count == 0)))
            {
                // A node being hidden is deselected first, so no invisible item stays selected.
                if (this.TreeModel != null && this.TreeModel.IsSelected)
                {
                    this.TreeModel.IsSelected = false;
                }

                ((Parent.FilteredNodes as TreeNodeFilteredCollection)).RemoveAt(FilteredIndex);
                this.TreeModel.IsHiddenByFilter = true;
                stateChanged = true;
            }
            // Add node to filtered nodes.
            else if (this.FilteredIndex < 0 && (this.FilterState == TreeListViewFilterState.Include ||
                (this.FilterState == TreeListViewFilterState.OnlyWithChildren && this.FilteredNodes.Count > 0)))
            {
                this.TreeModel.IsHiddenByFilter = false;
                // The insert position is the filtered slot of the first visible sibling that comes
                // later in Nodes. For example, with Nodes A,B,C,D and filtered [A,D], C (Index 2)
                // finds D at FilteredIndex 1 and gives [A,C,D]. With no later visible sibling, C
                // is appended.
                TreeNode filterParent = this.Parent.FilteredNodes.FirstOrDefault(f => f.FilteredIndex >= 0 && f.Index > this.Index);
                int insertIndex = filterParent != null ? filterParent.FilteredIndex : Parent.FilteredNodes.Count;
                (Parent.FilteredNodes as TreeNodeFilteredCollection).Insert(insertIndex, this);
                stateChanged = true;
            }

            return stateChanged;
        }

        /// <summary>
        /// Applies the new filter state and propagates changes to the parent if the previous filter state was changed.
        /// </summary>
        private void ApplyFilterStateAndUpdateParent()
        {
            // Parent is checked first, so the root stops the climb. The climb goes on only while a
            // node's membership changed and the parent is OnlyWithChildren, the one state that
            // depends on children.
            if (this.Parent != null && this.ApplyFilterState() &&
                this.Parent.FilterState == TreeListViewFilterState.OnlyWithChildren)
            {
                this.Parent.ApplyFilterStateAndUpdateParent();
            }
        }

        internal void CreateChildNodes()
        {
            // A model whose first child is null is treated like one with no children.
            if (this.TreeModel == null || !this.TreeModel.HasChildren || this.TreeModel.Children.First() == null)
                return;

            foreach (var treeModel in this.TreeView.GetSortedChildren(this))
            {
                // Built depth-first: each child's own children exist and are filtered before the
                // child's filter state is applied.
                TreeNode newNode = new TreeNode(this.TreeView, treeModel);
                this.Nodes.Add(newNode);
                newNode.CreateChildNodes();

                if (this.TreeView.Filter != null)
                    newNode.EvaluateFilterState();

                if (this.TreeView.FilterDelegate != null)
                    newNode.EvaluateFilterStateDelegate();

                // Non-propagating apply: this node's own filter state is not re-evaluated here
                // after its children are rebuilt.
                newNode.ApplyFilterState();

                // With AutoExpand on the TreeView, descendants whose models are marked expanded
                // are expanded as soon as they are created.
                if (this.TreeView.AutoExpand)
                {
                    newNode.ExpandChildNodes();
                }
            }
        }

        internal void EvaluateFilterState()
        {
            if (this.TreeView.Filter != null)
            {
                this.FilterState = this.TreeView.Filter.GetFilterState(this.TreeModel);
            }
            else
            {
                // Without a Filter the node falls back to Include; the delegate variant below does
                // the same when no FilterDelegate is set.
                this.FilterState = TreeListViewFilterState.Include;
            }
        }

        /// <summary>
        /// Evaluated the observer delegate filter.
        /// </summary>
        internal void EvaluateFilterStateDelegate()
        {
            if (this.TreeView.FilterDelegate != null)
            {
                this.FilterState = this.TreeView.FilterDelegate(this.TreeModel);
            }
            else
            {
                this.FilterState = TreeListViewFilterState.Include;
            }
        }

        internal void ExpandChildNodes()
        {
            // Expand all child nodes that have previously been expanded.
            foreach (TreeNode childNode in this.FilteredNodes.Where(node => node.IsExpandable))
            {
                ITreeModel treeModel = childNode.TreeModel;
                if (treeModel != null && treeModel.IsExpanded)
                {
                    // Going through the setter makes the TreeView create the rows for this child's
                    // filtered children.
                    childNode.IsExpanded = true;
                    childNode.ExpandChildNodes();
                }
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void TreeModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExpanded")
            {
                // An IsExpanded change on the model is ignored while the node has no visible
                // children or cannot expand, so model and node can differ.
                if (this.IsExpandable)
                {
                    // The setter writes the value back to the model; its equality check ends the
                    // round trip.
                    this.IsExpanded = (sender as ITreeModel).IsExpanded;

                    // For a selected node, the TreeView's selected items are refreshed after an
                    // expand-state change.
                    if (IsSelected)
                        this.TreeView.UpdateSelectedItems();
                }
            }
            else if (e.PropertyName == "IsSelected")
            {
                this.IsSelected = (sender as ITreeModel).IsSelected;
                // Scrolls only when the node became selected, the TreeView's brought-into-view
                // behavior property is true, and at most one item is selected, so multi-selection
                // never scrolls.
                if (this.IsSelected && this.TreeView != null &&
                    ((bool) this.TreeView.GetValue(WPFTreeListView.Behaviors.ListViewBehavior.IsBroughtIntoViewWhenSelectedProperty)) &&
                    this.TreeView.SelectedItems.Count <= 1)
                {
                    this.TreeView.ScrollNodeIntoView(this, false);
                }
            }
            else if (e.PropertyName == "DisplayName")
            {
                // DisplayName and Icon are pass-through properties, so the node re-raises the
                // model's notification for bindings on the node.
                OnPropertyChanged("DisplayName");
            }
            else if (e.PropertyName == "Icon")
            {
                OnPropertyChanged("Icon");
            }
        }
        #endregion


        #region Public Properties

        public string DisplayName
        {
            get
            {
                // TreeModel is null after Dispose, so these getters return null instead of
                // throwing.
                if (this.TreeModel == null)
                {
                    return null;
                }

                return this.TreeModel.DisplayName;
            }
        }

        public ImageSource Icon
        {
            get
            {
                if (this.TreeModel == null)
                {
                    return null;
                }

                return this.TreeModel.Icon;
            }
        }

        public override string ToString()
        {
            if (this.TreeModel != null)
            {
                return this.TreeModel.ToString();
            }
            else
            {
                return base.ToString();
            }
        }

        #endregion

        #region Disposal
        /// <summary>
        /// Children are disposed first, then this node's lists are emptied, then it lets go of the
        /// TreeView and the model.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Clean up managed objects
                    if (this.Nodes != null)
                    {
                        // Each child empties only its own collections, so enumerating this node's
                        // Nodes stays valid. The Clear that follows resets every child's Parent
                        // and Index.
                        foreach (TreeNode childNode in this.Nodes)
                            childNode.Dispose();

                        this.Nodes.Clear();
                    }

                    // Removing filtered items calls TreeView.DropListViewRows, so this must run
                    // before TreeView is set to null.
                    this.FilteredNodes.Clear();

                    this.TreeView = null;

                    // Detach returns early when TreeModel is null, so it has to run before
                    // TreeModel is cleared.
                    this.Detach();

                    if (this.TreeModel != null && this.TreeModel is TreeModelBase)
                        (this.TreeModel as TreeModelBase).DetachTreeNode(this);

                    this.TreeModel = null;

                    // Mark as disposed to prevent circular references from disposing more than once.
                    _disposed = true;
                }
            }
        }

        public void Detach()
        {
            // Unsubscribing with a new delegate instance works because delegates compare equal by
            // target and method.
            if (TreeModel == null || detached)
            {
                return;
            }

            detached = true;

            ITreeModel model = this.TreeModel;
            
            // Remove collection changed notifications for children inserts/removals.
            model.ChildrenCollectionChanged -= new NotifyCollectionChangedEventHandler(this.TreeModelChildren_CollectionChanged);

            var notifyPropertyChanged = model as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
                notifyPropertyChanged.PropertyChanged -= new PropertyChangedEventHandler(TreeModel_PropertyChanged);
        }

        private TreeNode FindChildNode(ITreeModel treeModel, out int index)
        {
            // Linear search; ITreeModel operands compare by reference, so only the exact model
            // instance matches.
            for (int i = 0; i < this.Nodes.Count; ++i)
            {
                TreeNode child = this.Nodes[i];

                if (child.TreeModel == treeModel)
                {
                    index = i;
                    return child;
                }
            }

            // Not found yields index -1 and null; RemoveChildNode then does nothing.
            index = -1;
            return null;
        }

        private void RemoveChildNode(ITreeModel treeModel)
        {
            int childIndex;
            if (this.FindChildNode(treeModel, out childIndex) != null)
                this.RemoveChildAt(childIndex);
        }

        private void RemoveChildAt(int index)
        {
            TreeNode node = this.Nodes[index];
            this.Nodes.RemoveAt(index);

            // The filtered slot is still valid here, because removing from Nodes changes only
            // Index. Removing it also drops the node's list view rows.
            if (node.FilteredIndex >= 0)
                ((this.FilteredNodes as TreeNodeFilteredCollection)).RemoveAt(node.FilteredIndex);

            node.Dispose();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the tree list view assocaited with the tree node.
        /// </summary>
        public TreeListView TreeView { get; private set; }

        /// <summary>
        /// Gets the index of this tree node or -1 is the tree node does not belong to a tree.
        /// </summary>
        public int Index
        {
            get
            {
                return _index;
            }
        }

        /// <summary>
        /// Gets the index in the filtered parent children collection.
        /// </summary>
        public int FilteredIndex
        {
            get
            {
                return _filteredIndex;
            }
        }

        /// <summary>
        /// Gets whether this tree node is visible (all ancestors are expanded).
        /// </summary>
        internal bool IsVisible
        {
            get
            {
                TreeNode current = this;

                // Visible only when every filtered ancestor is expanded. The node's own expansion
                // does not count, and the root itself counts as visible.
                for (TreeNode parent = this.FilteredParent; parent != null; parent = parent.FilteredParent)
                {
                    if (!parent.IsExpanded)
                        return false;

                    current = parent;
                }

                // A chain that does not end at a TreeRootNode belongs to a subtree hidden by the
                // filter or detached, so it is not visible.
                return current is TreeRootNode;
            }
        }

        /// <summary>
        /// Gets/sets whether this tree node is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (value == _isExpanded)
                {
                    return;
                }

                // When the model forbids expand/collapse the change is dropped silently, with no
                // write-back and no notification.
                if (!TreeModel.CanExpandCollapse)
                {
                    return;
                }

                // The flag is already true while rows are created and still true while they are
                // dropped, so the TreeView sees the node expanded during both calls.
                if (value == true)
                {
                    _isExpanded = true;
                    this.TreeView.CreateListViewRows(this.TreeView.ListViewRows, this);
                }
                else
                {
                    this.TreeView.DropListViewRows(this, false);
                    _isExpanded = false;
                }

                if (this.TreeModel is INotifyPropertyChanged)
                {
                    // Only models implementing INotifyPropertyChanged are updated. Their echo
                    // comes back through TreeModel_PropertyChanged and stops at the equality check
                    // above.
                    this.TreeModel.IsExpanded = this.IsExpanded;
                }
 
                OnPropertyChanged("IsExpanded");
                // IsExpandable is raised as well, alongside IsExpanded.
                OnPropertyChanged("IsExpandable");
            }
        }

        public bool IsExpandable
        {
            get
            {
                // A node with no visible children is never expandable, even if it has children
                // that the filter hides.
                return this.FilteredNodes.Count > 0 && this.TreeModel.CanExpandCollapse;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value == _isSelected)
                {
                    return;
                }

                _isSelected = value;

                if (this.TreeModel != null)
                {
                    // Writing to the model may echo back through TreeModel_PropertyChanged; the
                    // equality check above ends that loop.
                    this.TreeModel.IsSelected = value;
                }

                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets the parent tree node.
        /// </summary>
        public TreeNode Parent { get; private set; }

        /// <summary>
        /// Gets the parent tree node based on the filter.
        /// </summary>
        /// <value>The filtered parent, or <c>null</c> if this tree node has no parent tree node.</value>
        public TreeNode FilteredParent { get; private set; }

        /// <summary>
        /// Gets the hierarchy level (0-based) of the tree node or -1 if the node does not belong to a tree.
        /// </summary>
        public int Level
        {
            get
            {
                // Nodes without a filtered parent (the root, or hidden nodes) are at -1, so the
                // root's visible children are at level 0 and their children at 1.
                if (this.FilteredParent == null)
                    return -1;

                return this.FilteredParent.Level + 1;
            }
        }

        /// <summary>
        /// Gets the sibling tree node at the same level, which appears above this tree node.
        /// </summary>
        /// <value>The previous sibling, or <c>null</c> if this is the first node in its level.</value>
        public TreeNode PreviousSyblingNode
        {
            get
            {
                if (this.FilteredParent != null)
                {
                    // Uses FilteredIndex, so siblings hidden by the filter are skipped.
                    int childIndex = this.FilteredIndex;
                    if (childIndex > 0)
                        return this.FilteredParent.FilteredNodes[childIndex - 1];
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the sibling tree node at the same level, which appears below this tree node.
        /// </summary>
        /// <value>The next sibling, or <c>null</c> if this is the last node in its level.</value>
        public TreeNode NextSyblingNode
        {
            get
            {
                if (this.FilteredParent != null)
                {
                    int childIndex = this.FilteredIndex;
                    if (childIndex < this.FilteredParent.FilteredNodes.Count - 1)
                        return this.FilteredParent.FilteredNodes[childIndex + 1];
                }
                return null;
            }
        }

        // Gets the sibling node closest to the bottom. If no such node exists walks up the chain looking for a node.
        internal TreeNode BottomNode
        {
            get
            {
                // Climbs filtered ancestors until one has a next sibling. For example, the last
                // child of the last child of X returns X's next sibling, or null when no ancestor
                // has one.
                TreeNode parent = this.FilteredParent;

                // Never get top node or root node
                if (parent != null)
                {
                    if (parent.NextSyblingNode != null)
                        return parent.NextSyblingNode;

                    return parent.BottomNode;
                }

                return null;
            }
        }

        // Gets the next visible node (child. sibiling or parent's sibiling) or null if no such node exists.
        internal TreeNode NextVisibleNode
        {
            get
            {
                // Try to get first child.
                if (this.IsExpanded && this.FilteredNodes.Count > 0)
                {
                    return this.FilteredNodes[0];
                }

                if (this.NextSyblingNode != null)
                    return this.NextSyblingNode;

                // get the next sibling node anywhere up the parent chain
                return this.BottomNode;
            }
        }

        // Gets the previous visible node (parent, parent's sibiling (or parent's children's lowest child).
        internal TreeNode PreviousVisibleNode
        {
            get
            {
                // The first child is preceded by its parent.
                if (this.Index == 0)
                    return this.FilteredParent;

                TreeNode previousSybling = this.PreviousSyblingNode;
                if (previousSybling  == null)
                    return this.FilteredParent;
                    
                TreeNode result = previousSybling;
                // Descends through the last visible child of each expanded node. For example, if
                // the previous sibling P is expanded with last child Q, which is collapsed, the
                // result is Q.
                while (result.FilteredNodes.Count > 0 && result.IsExpanded)
                {
                    result = result.FilteredNodes[result.FilteredNodes.Count - 1];
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the number of visible children.
        /// </summary>
        public int VisibleChildrenCount
        {
            get
            {
                // Re-walks the visible descendants on every call, so its cost grows with the
                // expanded subtree.
                return this.AllVisibleChildren.Count();
            }
        }

        /// <summary>
        /// Get all children that are visible.
        /// </summary>
        public IEnumerable<TreeNode> AllVisibleChildren
        {
            get
            {
                var curNode = this;

                var level = curNode.Level;

                // Follows the visible order and stops at the first node at this node's level or
                // above, so only expanded descendants are yielded. For example, with this node at
                // level 0, its level 1 and 2 nodes are returned until the next level 0 sibling.
                while ((curNode = curNode.NextVisibleNode) != null && curNode.Level > level)
                    yield return curNode;
            }
        }

        public ITreeModel TreeModel { get; internal set; }

        // This is considered a private member (even for sub classes)
        internal TreeNodeCollection Nodes { get; private set; }

        // This is considered a private member (even for sub classes)
        internal TreeNodeFilteredCollection FilteredNodes { get; private set; }

        /// <summary>
        /// Gets and sets the tree list view filter state.
        /// </summary>
        public TreeListViewFilterState FilterState { get; set; }
        #endregion

        #region Node Collection
        /// <summary>
        /// Keeps each child's Parent and Index consistent with its position in the owner's Nodes.
        /// </summary>
        internal class TreeNodeCollection : Collection<TreeNode>
        {
            private readonly TreeNode _owner;

            public TreeNodeCollection(TreeNode owner)
            {
                _owner = owner;
            }

            protected override void ClearItems()
            {
                // Removes one item at a time from the end so RemoveItem resets each node's Parent
                // and index with no index shifting.
                while (Count != 0)
                    RemoveAt(Count - 1);
            }

            protected override void InsertItem(int index, TreeNode node)
            {
                if (node == null)
                    throw new ArgumentNullException("node");

                // Inserting a node already owned by this collection is ignored, with no duplicate
                // and no move. A node owned by another node is first removed from there.
                if (node.Parent != _owner)
                {
                    if (node.Parent != null)
                        node.Parent.Nodes.Remove(node);

                    node.Parent = _owner;
                    node._index = index;

                    // Later items shift up before the base insert. For example, inserting at 1
                    // into A0,B1,C2 makes B 2 and C 3, and the new node 1.
                    for (int i = index; i < Count; ++i)
                        this[i]._index++;

                    base.InsertItem(index, node);
                }
            }

            protected override void RemoveItem(int index)
            {
                TreeNode node = this[index];

                node.Parent = null;
                node._index = -1;

                // Items after the removed one shift down by one, keeping every Index equal to its
                // position.
                for (int i = index + 1; i < Count; ++i)
                    this[i]._index--;

                base.RemoveItem(index);
            }

            protected override void SetItem(int index, TreeNode item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");

                // Done as remove then insert so both bookkeeping paths run.
                this.RemoveAt(index);
                this.InsertItem(index, item);
            }
        }
        #endregion

        #region Filtered Node Collection
        /// <summary>
        /// Same bookkeeping as TreeNodeCollection for FilteredParent and FilteredIndex, and it also
        /// keeps the TreeView's list view rows in step.
        /// </summary>
        internal class TreeNodeFilteredCollection : Collection<TreeNode>
        {
            private readonly TreeNode _owner;

            public TreeNodeFilteredCollection(TreeNode owner)
            {
                _owner = owner;
            }

            protected override void ClearItems()
            {
                while (Count != 0)
                    RemoveAt(Count - 1);
            }

            protected override void InsertItem(int index, TreeNode node)
            {
                if (node == null)
                    throw new ArgumentNullException("node");

                if (node.FilteredParent != _owner)
                {
                    if (node.FilteredParent != null)
                        node.FilteredParent.FilteredNodes.Remove(node);

                    node.FilteredParent = _owner;
                    node._filteredIndex = index;

                    for (int i = index; i < Count; ++i)
                        this[i]._filteredIndex++;

                    base.InsertItem(index, node);

                    // Add a list view row when the owner is visible and expanded.
                    if (_owner.IsVisible && _owner.IsExpanded)
                    {
                        _owner.TreeView.CreateListViewRow(node);
                    }
                }
            }

            protected override void RemoveItem(int index)
            {
                TreeNode node = this[index];

                node.FilteredParent = null;
                node._filteredIndex = -1;

                for (int i = index + 1; i < Count; ++i)
                    this[i]._filteredIndex--;

                base.RemoveItem(index);
                // Rows are dropped after every removal whatever the visibility, which needs the
                // owner's TreeView to still be set.
                _owner.TreeView.DropListViewRows(node, true);
            }

            protected override void SetItem(int index, TreeNode item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");

                this.RemoveAt(index);
                this.InsertItem(index, item);
            }
        }
        #endregion
    }
}
