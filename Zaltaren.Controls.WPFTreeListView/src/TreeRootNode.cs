namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Represents a root node in a tree list view.
    /// </summary>
	public class TreeRootNode : TreeNode
    {
        #region Constructors
        internal TreeRootNode(TreeListView treeList, ITreeModel treeModel)
            : base(treeList, treeModel)
        {
        }
        #endregion
    }
}
