/*
 * The root model of a tree list. It holds tree-wide flags (auto-expand and batch loading), lazily
 * built commands that expand or collapse every model in AllNodes, and the current selection as a
 * read-only list. The selection is replaced as a whole through SetSelectedItems, which raises the
 * property notification and then calls the virtual OnSelectedItemsChanged hook for subclasses.
 * OnDispose sets IsDisposing before the base disposal runs, so code reached from that disposal can
 * already see the flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Zaltaren.Controls.WPFTreeListView.Commanding;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Represents the root node in the tree model.
    /// </summary>
    public class TreeModelRoot : TreeModelBase, ITreeModelRoot
    {
        #region [ Fields ]

        /// <summary>
        /// Auto-expand starts enabled, so a new root expands children whose parent is expanded
        /// until a caller turns it off.
        /// </summary>
        private bool _autoExpand = true;
        bool _isBatchLoading;
        ICommand _expandAll;
        ICommand _collapseAll;
        ReadOnlyCollection<ITreeModel> _selectedItems;
        #endregion

        #region [ Public Properties ]

        /// <summary>
        /// Gets and sets whether the tree will automatically be expanded when the parent of a item is expanded.
        /// </summary>
        public bool AutoExpand
        {
            get
            {
                return _autoExpand;
            }
            set
            {
                // Assigning the current value is a no-op and raises no notification.
                if (_autoExpand == value)
                {
                    return;
                }

                _autoExpand = value;

                // Like the nodes' notifications, this one is held back while batch loading.
                if (!IsBatchLoading)
                {
                    RaisePropertyChanged(() => this.AutoExpand);
                }
            }
        }

        public virtual string GetParentTypeName()
        {
            // The root returns the constant "none"; subclasses may override it.
            return "none";
        }

        /// <summary>
        /// Gets and sets whether the tree is batch loading.
        /// </summary>
        public bool IsBatchLoading
        {
            get { return _isBatchLoading; }
            set
            {
                if (_isBatchLoading != value)
                {
                    _isBatchLoading = value;
                    // Unlike AutoExpand, this notification is not suppressed while batch loading,
                    // so listeners see the flag switch both on and off.
                    RaisePropertyChanged(() => this.IsBatchLoading);
                }
            }
        }

        /// <summary>
        /// Gets the command that expands all nodes recursively.
        /// </summary>
        public ICommand ExpandAllNodes
        {
            get
            {
                // The command is built on first access and cached, so every later get returns the
                // same instance.
                return _expandAll ?? (_expandAll =
                    new RelayCommand(() =>
                    {
                        foreach (ITreeModel model in this.AllNodes)
                            model.IsExpanded = true;

                        // When several items are selected, only the first one gets
                        // ForceSelectedAndNotify after the expansion.
                        if (this.SelectedItems.Any())
                            this.SelectedItems.First().ForceSelectedAndNotify();
                    }));
            }
        }

        /// <summary>
        /// Gets the command that collapses all nodes recursively.
        /// </summary>
        public ICommand CollapseAllNodes
        {
            get
            {
                if (_collapseAll == null)
                {
                    _collapseAll = new RelayCommand(() =>
                        {
                            foreach (ITreeModel model in this.AllNodes)
                                model.IsExpanded = false;
                        });
                }

                return _collapseAll;
            }
        }

        public void SetSelectedItems(IList<ITreeModel> list)
        {
            // ReadOnlyCollection wraps the given list rather than copying it, so later changes to
            // that list show through SelectedItems.
            this.SelectedItems = new ReadOnlyCollection<ITreeModel>(list);
            this.OnSelectedItemsChanged(list);
        }

        public ReadOnlyCollection<ITreeModel> SelectedItems
        {
            get
            {
                // An empty list is created on first read, so SelectedItems never returns null.
                return _selectedItems ?? (_selectedItems = new ReadOnlyCollection<ITreeModel>(new List<ITreeModel>()));
            }
            private set
            {
                _selectedItems = value;
                RaisePropertyChanged(() => this.SelectedItems);
            }
        }

        /// <summary>
        /// Empty hook; it runs after the SelectedItems notification has been raised.
        /// </summary>
        protected virtual void OnSelectedItemsChanged(IList<ITreeModel> selectedItems)
        {
        }

        public bool IsDisposing { get; private set; }

        #endregion

        #region [ Base Class Override ]

        protected override void OnDispose()
        {
            // Set before base.OnDispose so anything reached during base disposal can already test
            // IsDisposing.
            IsDisposing = true;
            base.OnDispose();
        }
        #endregion
    }
}
