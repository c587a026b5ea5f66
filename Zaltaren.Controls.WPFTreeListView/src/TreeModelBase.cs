using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Base class implementation of the ITreeModel interface, proving an abstract
    /// and extensible starting point.
    /// </summary>
    public abstract partial class TreeModelBase : ViewModelBase, ITreeModel
    {
        /// <summary>
        /// Holds the _parent tree node.  Not public to hide the setter.
        /// </summary>
        private ITreeModel _parent;

        /// <summary>
        /// The parent node.
        /// </summary>
        public ITreeModel Parent
        {
            get
            {
                return _parent;
            }
            private set
            {
                if (value != _parent)
                {
                    _parent = value;
                    // Notifications are held back while the root is batch loading, or when the
                    // node has no ITreeModelRoot above it.
                    if (!_isRootBatchLoading)
                    {
                        RaisePropertyChanged("Parent");
                    }
                }
            }
        }

        private List<TreeNode> treeNodes;

        internal void AttachTreeNode(TreeNode tn)
        {
            if (treeNodes == null)
            {
                treeNodes = new List<TreeNode>();
            }
            // Only one TreeNode per TreeView is kept; an older node for the same view is detached
            // before the new one is added. Iterating backwards keeps indices valid while removing.
            for(int i = treeNodes.Count - 1; i >= 0; --i)
            {
                if (treeNodes[i].TreeView == tn.TreeView)
                {
                    treeNodes[i].Detach();
                    treeNodes.RemoveAt(i);
                }
            }
            treeNodes.Add(tn);
        }

        internal void DetachTreeNode(TreeNode tn)
        {
            DetachTreeNodeInternal(tn);
        }

        private void DetachTreeNodeInternal(TreeNode tn)
        {
            if (treeNodes != null)
            {
                int i = treeNodes.IndexOf(tn);
                if (i >= 0)
                {
                    treeNodes[i].Detach();
                    treeNodes.RemoveAt(i);
                }
            }
        }

        internal TreeNode TreeNode
        {
            get
            {
                // When several views are attached, the first attached node wins.
                return treeNodes == null ? null : treeNodes.FirstOrDefault();
            }
        }

        public TreeListViewFilterState FilterState
        {
            get
            {
                // This throws if no TreeNode has been attached.
                return TreeNode.FilterState;
            }
        }

        private TreeModelCollection _children;

        /// <summary>
        /// Pulls the children in a sorted way based on the column index of the current TreeListView.
        /// </summary>
        /// <param name="columnSortIndex"></param>
        /// <param name="sortOrder"></param>
        /// <returns></returns>
        public virtual IQueryable<ITreeModel> GetSortedChildren(int columnSortIndex, SortableGridViewColumnSortOrder sortOrder)
        {
            var children = Children.AsQueryable();
            if (sortOrder == SortableGridViewColumnSortOrder.Descending)
            {
                // This only reverses the current order; the column index is not used here, and
                // overrides supply real column sorting.
                return children.Reverse();
            }
            return children;
        }

        private List<NotifyCollectionChangedEventHandler> _handlers = new List<NotifyCollectionChangedEventHandler>();
        /// <summary>
        /// The subclass hook runs before the Parent links are updated, so overrides see the
        /// children with their old parents.
        /// </summary>
        private void _children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChildrenCollectionChanged(e);
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems.OfType<TreeModelBase>())
                    {
                        item.Parent = this;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems.OfType<TreeModelBase>())
                    {
                        item.Parent = null;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (var item in e.OldItems.OfType<TreeModelBase>())
                    {
                        item.Parent = null;
                    }
                    foreach (var item in e.NewItems.OfType<TreeModelBase>())
                    {
                        item.Parent = this;
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // By the time of a Reset the collection already holds its new contents, so the
                    // items that get their parent cleared are the current ones, not the removed
                    // ones.
                    foreach (var item in ((TreeModelCollection)sender).OfType<TreeModelBase>())
                    {
                        item.Parent = null;
                    }
                    break;
            }
            // Recomputed after every change so HasChildren follows the actual count.
            HasChildren = Children.Count > 0;
        }

        protected virtual void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Does a recursive pre-order traversal (deep first, top down) of 
        /// this node and all of its descendants, returning the results as
        /// an IEnumerable.
        /// </summary>
        public IEnumerable<ITreeModel> AllNodes
        {
            get
            {
                // This node itself is excluded; the walk covers only its descendants.
                if (this._children != null)
                {
                    foreach (ITreeModel child in this._children)
                    {
                        foreach (ITreeModel desc in child.SelfAndDescendants)
                        {
                            yield return desc;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does a pre-order traversal (bottom up, from parent to root) for the 
        /// ancestors of this node, returning the results as an IEnumerable.
        /// </summary>
        public IEnumerable<ITreeModel> Ancestors
        {
            get
            {
                for (ITreeModel parent = Parent; parent != null; parent = parent.Parent)
                {
                    yield return parent;
                }
            }
        }

        /// <summary>
        /// With no sorter this falls back to the unsorted pre-order walk. With a sorter each level
        /// is sorted before it is descended into, and every sorted level is walked recursively.
        /// </summary>
        public IEnumerable<ITreeModel> GetSortedSelfAndDescendants(ITreeListViewSorter sorter)
        {
            if (sorter == null)
            {
                foreach (ITreeModel child in SelfAndDescendants)
                {
                    yield return child;
                }
            }
            else
            {
                yield return this;
                if (this._children != null)
                {
                    if(this._children.Count > 0)
                    {
                        foreach (ITreeModel child in sorter.Sort(this._children))
                        {
                            foreach (ITreeModel desc in child.GetSortedSelfAndDescendants(sorter))
                            {
                                yield return desc;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does a pre-order traversal (deep first, top down) for the 
        /// descendants and this node, regardless of whether or not they are
        /// hidden by the search filter.  Returns the results as an IEnumerable.
        /// </summary>
        public IEnumerable<ITreeModel> NonfilteredSelfAndDescendants
        {
            get
            {
                // A node hidden by the filter is skipped together with its whole subtree.
                if (!this.IsHiddenByFilter)
                {
                    yield return this;
                    if (this._children != null)
                    {
                        if (this._children.Count > 0)
                        {
                            foreach (ITreeModel child in this._children)
                            {
                                if (child != null)
                                {
                                    foreach (ITreeModel desc in child.NonfilteredSelfAndDescendants)
                                    {
                                        yield return desc;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does a post-order traversal (deep first, bottom up) for the 
        /// descendants and this node, returning the results as an IEnumerable.
        /// </summary>
        public IEnumerable<ITreeModel> SelfAndDescendantsBottomUp
        {
            get
            {
                if (this._children != null)
                {
                    if (this._children.Count > 0)
                    {
                        foreach (var child in this._children)
                        {
                            if (child != null)
                            {
                                // Each child subtree is produced in post-order and this node comes
                                // last.
                                foreach (ITreeModel desc in child.SelfAndDescendantsBottomUp)
                                {
                                    yield return desc;
                                }
                            }
                        }
                    }
                }
                yield return this;
            }
        }

        /// <summary>
        /// Does a pre-order traversal (deep first, top down) for the 
        /// descendants and this node, returning the results as an IEnumerable.
        /// </summary>
        public IEnumerable<ITreeModel> SelfAndDescendants
        {
            get
            {
                yield return this;
                if (this._children != null)
                {
                    if (this._children.Count > 0)
                    {
                        foreach (var child in this._children)
                        {
                            if (child != null)
                            {
                                foreach (ITreeModel desc in child.SelfAndDescendants)
                                {
                                    yield return desc;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does a pre-order traversal (deep first, top down) for the 
        /// descendants and this node, returning the results as an IEnumerable.  Also
        /// does a pre-order traversal for each of this node's siblings and their
        /// children.
        /// </summary>
        public IEnumerable<ITreeModel> SelfAndDescendantsAndSiblings
        {
            get
            {
                yield return this;
                if (this._children != null)
                {
                    if (this._children.Count > 0)
                    {
                        foreach (var child in this._children)
                        {
                            if (child != null)
                            {
                                foreach (ITreeModel desc in child.SelfAndDescendants)
                                {
                                    yield return desc;
                                }
                            }
                        }
                    }
                }
                // Siblings are added with their subtrees; this node, already produced above, is
                // skipped.
                if (this.Parent != null && this.Parent.Children != null)
                {
                    foreach (ITreeModel sibling in this.Parent.Children)
                    {
                        if (sibling != null && sibling != this)
                        {
                            foreach (ITreeModel desc in sibling.SelfAndDescendants)
                            {
                                yield return desc;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does a pre-order traversal (deep first, top down) for this node its children,
        /// returning the results as an IEnumerable.
        /// </summary>
        public IEnumerable<ITreeModel> SelfAndChildren
        {
            get
            {
                yield return this;
                if (this._children != null)
                {
                    if (this._children.Count > 0)
                    {
                        foreach (var child in this._children)
                        {
                            yield return child;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the _isHiddenByFilter variable.
        /// </summary>
        private bool _isHiddenByFilter;
        /// <summary>
        /// Specifies whether or not this node is hidden by the search filter.
        /// Note that this only affects the current tree view if this model's
        /// parent model is registered with a tree view and was NOT as a result
        /// of a call from UpdateAndExtendTreeFilter, which registers its
        /// own search filter.
        /// </summary>
        public virtual bool IsHiddenByFilter
        {
            get
            {
                return _isHiddenByFilter;
            }
            set
            {
                _isHiddenByFilter = value;
            }
        }

        /// <summary>
        /// Holds the value for the HasChildren property.
        /// </summary>
        private bool hasChildren;
        /// <summary>
        /// Returns a boolean value indicating if the Children property has items
        /// in it which indicated this tree node is a parent node.  Not public to hide
        /// the setter.
        /// </summary>
        public bool HasChildren
        {
            get { return hasChildren; }
            private set
            {
                if (hasChildren != value)
                {
                    hasChildren = value;
                    if (!_isRootBatchLoading)
                    {
                        RaisePropertyChanged("HasChildren");
                    }
                }
            }
        }

        /// <summary>
        /// Stores the DisplayName property.
        /// </summary>
        private string _displayName;
        /// <summary>
        /// This is the name that is used in the tree view for the data item.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    RaisePropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// This method sets the value of the IsExpanded property
        /// to the specified value and all parents up the chain to ensure
        /// this node is visible in the tree view.
        /// </summary>
        /// <param name="treeModel">The tree model of the node whose IsExpanded
        /// property will be affected.</param>
        /// <param name="value">The value to set the IsExpanded property to.</param>
        public static void SetExpanded(ITreeModel treeModel, bool value, bool setParentsIsExpanded = true)
        {
            treeModel.IsExpanded = value;
            if (setParentsIsExpanded && treeModel.Parent != null)
            {
                // The recursion leaves setParentsIsExpanded at its default, so every ancestor up
                // to the top gets the same value; passing false, collapses the whole chain.
                SetExpanded(treeModel.Parent, value);
            }
        }

        public bool IsExpanded
        {
            get { return (this.State & TreeModelStateFlags.IsExpanded) != 0; }
            set
            {
                bool oldValue = IsExpanded;
                // Expanding is always allowed; collapsing is allowed only when CanExpandCollapse
                // is true.
                if(value || CanExpandCollapse)
                {
                    if(oldValue != value)
                    {
                        // XOR flips only the IsExpanded bit and leaves IsSelected untouched; this
                        // is correct because it runs only when the old and new values differ.
                        this.State = this.State ^ TreeModelStateFlags.IsExpanded;
                        if (!_isRootBatchLoading)
                        {
                            RaisePropertyChanged("IsExpanded");
                        }
                        OnIsExpandedChanged(value);
                    }
                }
            }
        }

        protected virtual void OnIsExpandedChanged(bool isExpanded)
        {
        }

        public virtual int Level
        {
            get
            {
                IEnumerable<ITreeModel> ancestors = this.Ancestors;
                // Ancestors is never null, so this gives the depth: 0 for a node with no parent, 2
                // for a grandchild.
                return (ancestors == null ? -1 : ancestors.Count());
            }
        }

        public bool IsSelected
        {
            get { return (this.State & TreeModelStateFlags.IsSelected) != 0; }
            set
            {
                if (IsSelected != value)
                {
                    // XOR toggles just the IsSelected bit, which is safe because the guard ensures
                    // the value actually changes.
                    this.State = this.State ^ TreeModelStateFlags.IsSelected;
                    RaisePropertyChanged("IsSelected");
                    OnIsSelectedChanged(value);
                }
            }
        }

        protected virtual bool PersistSelectedState
        {
            get
            {
                return true;
            }
        }

        protected virtual void OnIsSelectedChanged(bool isSelected)
        {
        }

        private Guid? _cancelTokenId;
        public Guid? CancelTokenId
        {
            get
            {
                if(!_cancelTokenId.HasValue)
                {
                    return null;
                }
                // This returns a new Guid built from the stored bytes and holding the same value.
                return new Guid(_cancelTokenId.Value.ToByteArray());
            }
            set { _cancelTokenId = value; RaisePropertyChanged("CancelTokenId"); }
        }

        private System.Windows.Media.ImageSource icon;
        /// <summary>
        /// This icon next to the display name.
        /// </summary>
        public virtual System.Windows.Media.ImageSource Icon
        {
            get { return icon; }
            set
            {
                if (icon != value)
                {
                    icon = value;
                    RaisePropertyChanged("Icon");
                }
            }
        }

        /// <summary>
        /// When doPropertyChanged is false the field is written directly and no change notification
        /// is raised.
        /// </summary>
        protected void SetIcon(System.Windows.Media.ImageSource newIcon, bool doPropertyChanged)
        {
            if (doPropertyChanged)
            {
                this.Icon = newIcon;
            }
            else
            {
                icon = newIcon;
            }
        }

        protected void SetDisplayName(string newDisplayName, bool doPropertyChanged)
        {
            if (doPropertyChanged)
            {
                DisplayName = newDisplayName;
            }
            else
            {
                _displayName = newDisplayName;
            }
        }

        public ITreeModel TreeModel
        {
            get { return this; }
        }

        public virtual bool CanExpandCollapse
        {
            get { return true; }
        }

        protected virtual string StateKey
        {
            get
            {
                return string.Empty;
            }
        }

        private System.Guid? entityID;
        public virtual System.Guid? EntityID
        {
            get
            {
                return this.entityID;
            }
            set
            {
                this.entityID = value;
            }
        }

        protected override void OnDispose()
        {
            if (_children != null)
            {
                _children.Dispose();
            }
            // The handler list is nulled only after the children have been disposed.
            _handlers = null;
            base.OnDispose();
        }

        public virtual void Refresh(bool refreshChildren)
        {
            if (refreshChildren && _children != null)
            {
                // Only TreeModelBase children are refreshed; other ITreeModel implementations are
                // skipped.
                foreach (TreeModelBase child in _children.OfType<TreeModelBase>())
                {
                    child.Refresh(refreshChildren);
                }
            }
        }

        private ITreeModelRoot _getTreeModelRoot()
        {
            ITreeModel current = null;
            // Walks up to the topmost ancestor; the node itself is never considered, so a root
            // model returns null here.
            for (ITreeModel parent = this.Parent; parent != null; parent = parent.Parent)
            {
                current = parent;
            }
            return current as ITreeModelRoot;
        }

        /// <summary>
        /// This is true when no ITreeModelRoot is found above the node, so a detached node or a top
        /// node raises no Parent, HasChildren or IsExpanded notifications. It walks the whole
        /// ancestor chain on every call.
        /// </summary>
        protected bool _isRootBatchLoading
        {
            get
            {
                ITreeModelRoot root = _getTreeModelRoot();
                return (root == null || root.IsBatchLoading);
            }
        }

        [Flags]
        public enum TreeModelStateFlags
        {
            Uninitialized = 0x40000000,
            None = 0,
            IsExpanded = 1,
            IsSelected = 2
        }

        public virtual TreeModelStateFlags DefaultState
        {
            get { return TreeModelStateFlags.IsExpanded; }
        }

        public void LoadState()
        {
            string stateKey = StateKey;
            // With no StateManager or a blank key there is nothing to read from, so the node falls
            // back to DefaultState.
            if (StateManager == null || string.IsNullOrWhiteSpace(stateKey))
            {
                _state = DefaultState;
                return;
            }
            object val = StateManager.GetViewAttribute(stateKey);
            // Anything stored under the key that is not a TreeModelStateFlags is ignored in favor
            // of DefaultState.
            if (val != null && val is TreeModelStateFlags)
            {
                _state = (TreeModelStateFlags)val;
            }
            else
            {
                _state = DefaultState;
            }
            // Without persisted selection only the IsExpanded bit survives loading, e.g. a stored
            // IsExpanded|IsSelected (3) becomes IsExpanded (1).
            if (!PersistSelectedState)
            {
                _state &= TreeModelStateFlags.IsExpanded;
            }
        }

        /// <summary>
        /// The Uninitialized sentinel makes the first read of State call LoadState, so saved or
        /// default flags are loaded lazily on first use rather than in the constructor.
        /// </summary>
        private TreeModelStateFlags _state =  TreeModelStateFlags.Uninitialized;
        public TreeModelStateFlags State
        {
            get
            {
                // Uninitialized (0x40000000) never matches a real combination of IsExpanded and
                // IsSelected, so LoadState replaces it with a concrete value and reloading happens
                // only once.
                if(_state == TreeModelStateFlags.Uninitialized)
                {
                    LoadState();
                }
                return _state;
            }
            set
            {
                // The backing field is updated even when saving is disabled or no StateManager
                // exists, so the in-memory state always follows the setter.
                if (_state == value) return;
                _state = value;

                if(!IsSaveStateDisabled)
                {
                    // The masked copy goes to storage only; _state keeps the IsSelected bit for
                    // the current session.
                    if (!PersistSelectedState)
                    {
                        value &= TreeModelStateFlags.IsExpanded;
                    }
                    if (StateManager != null)
                    {
                        SaveState(value);
                    }
                }
            }
        }

        private void SaveState(TreeModelStateFlags value)
        {
            // This compares the unmasked _state, not the saved value, with DefaultState; matching
            // the default removes the stored attribute instead of writing it, so only non-default
            // states take up space.
            if (_state == DefaultState)
            {
                StateManager.RemoveViewAttribute(StateKey);
            }
            else
            {
                StateManager.AddViewAttribute(StateKey, value);
            }
        }

        public virtual bool IsSaveStateDisabled { get; set; }

        /// <summary>
        /// This is a hack, but rather effective.  This occurs when trying to load in the initial IsSelected
        /// state of the model.  But if the model is loaded by another view (e.g. the navigation tree view)
        /// then when it is set in this view, nothing will happen since the model already thinks it is
        /// selected.  This method forces the issue.
        /// </summary>
        public void ForceSelectedAndNotify()
        {
            // When the node is already selected, the setter would do nothing, so the notification
            // is raised by hand to make a second view pick up the selection.
            if(!IsSelected)
            {
                IsSelected = true;
            }
            else
            {
                // this is the critical part to make the notify go through,
                // may cause some unnecessary extra events fired in the tree view, though.
                RaisePropertyChanged("IsSelected");
            }
        }
    }
}
