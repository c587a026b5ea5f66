/*
 * Adds tree-wide members to a node: expand and collapse commands, loading and expansion flags, and
 * a selection set from a list but exposed read-only.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Zaltaren.Controls.WPFTreeListView
{
    public interface ITreeModelRoot : ITreeModel
    {
        bool IsBatchLoading { get; set; }

        ICommand ExpandAllNodes { get; }

        ICommand CollapseAllNodes { get; }

        void SetSelectedItems(IList<ITreeModel> list);

        bool AutoExpand { get; set; }

        ReadOnlyCollection<ITreeModel> SelectedItems { get; }

        bool IsDisposing { get; }
    }
}
