/*
 * Declares how tree nodes get sorted: a column index and an order, and Sort returns the given
 * nodes as a query.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zaltaren.Controls.WPFTreeListView
{
    public interface ITreeListViewSorter
    {
        int SortColumnIndex { get; set; }

        SortableGridViewColumnSortOrder SortOrder { get; set; }

        bool HasSortableChildren(ITreeModel currentNode);

        IQueryable<ITreeModel> Sort(IEnumerable<ITreeModel> treeModels);
    }
}
