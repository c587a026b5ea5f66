using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Collections.Specialized;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Basic model for all objects that will appear on the tree
    /// </summary>
    public interface ITreeModel : IDisposable
    {
        /// <summary>
        /// Name of the object that is to be displayed on the tree
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Icon (image) that is to be displayed next to object name
        /// </summary>
        ImageSource Icon { get; }

        /// <summary>
        /// Set of children assigned to this node
        /// (null if no children are to be added to this node)
        /// </summary>
        TreeModelCollection Children { get; }

        /// <summary>
        /// Indicates whether a tree node has been expanded or not
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Indicates whether a tree node has been selected or not
        /// It's also possible to select node through tree structure
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Indicates whether node has passed filters or not
        /// (only effects how a node is displayed / not displayed)
        /// </summary>
        bool IsHiddenByFilter { get; set; }

        /// <summary>
        /// Indicates level of the node (how far node is nested within reversed tree-view hierarchy)
        /// </summary>
        int Level { get; }

        /// <summary>
        /// Whether the node shows an expand or collapse control.
        /// </summary>
        bool CanExpandCollapse { get; }

        /// <summary>
        /// Determines whether the view state (IsExpanded/IsSelected) will be saved for this item
        /// </summary>
        bool IsSaveStateDisabled { get; set; }

        /// <summary>
        /// Gets or sets a cancellation token id.  This is used to track a long running task and cancel it.
        /// </summary>
        Guid? CancelTokenId { get; set; }

        /// <summary>
        /// Parent node; Ancestors walks up the chain of parents from it.
        /// </summary>
        ITreeModel Parent { get; }

        IEnumerable<ITreeModel> Ancestors { get; }

        IEnumerable<ITreeModel> AllNodes { get; }

        /// <summary>
        /// The sorter decides the order of each node's children during the walk.
        /// </summary>
        IEnumerable<ITreeModel> GetSortedSelfAndDescendants(ITreeListViewSorter sorter);

        IEnumerable<ITreeModel> SelfAndDescendants { get; }

        /// <summary>
        /// Same nodes as SelfAndDescendants, but children come before their parents, so they can be
        /// handled first.
        /// </summary>
        IEnumerable<ITreeModel> SelfAndDescendantsBottomUp { get; }

        /// <summary>
        /// Nodes of this subtree that are not hidden by the current filter.
        /// </summary>
        IEnumerable<ITreeModel> NonfilteredSelfAndDescendants { get; }

        IEnumerable<ITreeModel> SelfAndDescendantsAndSiblings { get; }

        IEnumerable<ITreeModel> SelfAndChildren { get; }

        bool HasChildren { get; }

        /// <summary>
        /// Raised when the Children collection of this node changes.
        /// </summary>
        event NotifyCollectionChangedEventHandler ChildrenCollectionChanged;

        /// <summary>
        /// Set while the node is busy with work, for example the task tracked by CancelTokenId.
        /// </summary>
        bool IsBusy { get; set; }

        void ForceSelectedAndNotify();

        /// <summary>
        /// Id of the entity this node stands for; null when the node stands for none.
        /// </summary>
        Guid? EntityID { get; }
    }
}
