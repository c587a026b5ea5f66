namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Sorting order options for tree lists
    /// </summary>
    public enum SortableGridViewColumnSortOrder
    {
        /// <summary>
        /// No sorting; rows keep their source order.
        /// </summary>
        None = 0x00,
        Ascending = 0x01,
        Descending = 0x02
    }
}
