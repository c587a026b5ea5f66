namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Filter for filtering tree models dynamically
    /// </summary>
    public interface ITreeListViewFilter
    {
        /// <summary>
        /// Evaluates the filter against the passed tree model and returns the filter state
        /// </summary>
        /// <param name="treeModel">current node to run the filter against</param>
        /// <returns>tree model's filter state</returns>
        TreeListViewFilterState GetFilterState(ITreeModel treeModel);
    }
}
