namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Used to work correctly with filtering - when iterating the tree model structure, determines what
    /// to do with currently iterated object
    /// </summary>
    public enum TreeListViewFilterState
    {
        /// <summary>
        /// Default action - node is to be shown on the tree view and node's descendants are to be iterated during filtering
        /// </summary>
        Include,

        /// <summary>
        /// Node is to be hidden on the tree view
        /// </summary>
        Exclude,

        /// <summary>
        /// Node and node's entire tree will be displayed only if current node or any of it's descendants have a child
        /// </summary>
        OnlyWithChildren
    }
}
