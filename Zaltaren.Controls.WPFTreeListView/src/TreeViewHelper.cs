using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Provides helper methods for working with <see cref="TreeView" />.
    /// </summary>
    public static class TreeViewHelper
    {
        /// <summary>
        /// Finds the visual child.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public static T FindVisualChild<T>(DependencyObject o) where T : DependencyObject
        {
            // This does a depth-first search in child order. A child's whole subtree is searched
            // before that child's next sibling.
            var child = default(T);

            var numVisuals = VisualTreeHelper.GetChildrenCount(o);

            for (var i = 0; i < numVisuals; i++)
            {
                var v = VisualTreeHelper.GetChild(o, i);
                child = v as T;

                if (child == null)
                {
                    // If this child is not a T, its own descendants are searched before moving on
                    // to the next sibling.
                    child = FindVisualChild<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }

            // The result is null when o has no children or when no T exists below it.
            return child;
        }

        /// <summary>
        /// Gets the <see cref="TreeViewItem" /> for the specified data object.
        /// </summary>
        /// <param name="container">The <see cref="TreeView" /> to search.</param>
        /// <param name="item">The data object whose <see cref="TreeViewItem" /> is to be found.</param>
        /// <param name="expand">Tells if the path to item is to expanded while locating it. Default value is False.</param>
        /// <returns>
        /// Returns the <see cref="TreeViewItem" /> for the item if its has been generated,
        /// otherwise returns null.
        /// </returns>
        public static TreeViewItem GetTreeViewItem(ItemsControl container, object item,
            bool expand = false)
        {
            // A null container yields null, and so does an item that is not found anywhere under
            // it.
            if (container != null)
            {
                var viewItem = container as TreeViewItem;

                // The match is on the container's DataContext, using reference equality on object.
                if (container.DataContext == item)
                {
                    return viewItem;
                }

                var treeViewItem = viewItem;
                var isExpanded = false;

                if (treeViewItem != null)
                {
                    // The original expansion state is kept so that a container expanded only for
                    // this search can be collapsed again afterwards.
                    isExpanded = treeViewItem.IsExpanded;

                    if (!treeViewItem.IsExpanded)
                    {
                        // Child containers are generated only for expanded items, so the item is
                        // expanded before its children are looked up.
                        treeViewItem.SetValue(TreeListViewItem.IsExpandedProperty, true);
                    }
                }

                // The template has to be applied before "ItemsHost" can be found by name. Without
                // it, FindName has nothing to search.
                container.ApplyTemplate();
                var itemsPresenter =
                    (ItemsPresenter) container.Template.FindName("ItemsHost", container);
                if (itemsPresenter != null)
                {
                    itemsPresenter.ApplyTemplate();
                }
                else
                {
                    // This is the fallback when the template has no part named "ItemsHost". If
                    // nothing is found, one layout pass is forced and the search runs again.
                    itemsPresenter = VisualHelper.FindVisualChild<ItemsPresenter>(container);
                    if (itemsPresenter == null)
                    {
                        container.UpdateLayout();
                        itemsPresenter = VisualHelper.FindVisualChild<ItemsPresenter>(container);
                    }
                }

                // Only containers that have already been generated are visited. Indexes whose
                // container is null are skipped.
                for (int i = 0, count = container.Items.Count; i < count; i++)
                {
                    var subContainer =
                        (TreeViewItem) container.ItemContainerGenerator.ContainerFromIndex(i);
                    if (subContainer != null)
                    {
                        // Each child's expansion state is remembered so that a branch that did not
                        // hold the item can be restored.
                        var wasExpanded = subContainer.IsExpanded;
                        subContainer.BringIntoView();
                        // The recursive call does not pass the expand argument on, so it uses the
                        // default of false.
                        var resultContainer = GetTreeViewItem(subContainer, item);
                        if (resultContainer != null)
                        {
                            return resultContainer;
                        }

                        // If the item was not found under this child, the child goes back to the
                        // expansion state it had before the search.
                        subContainer.IsExpanded = wasExpanded;
                    }
                }

                // This collapses the container again only if it was collapsed before the search
                // and the item was not found under it.
                if (!isExpanded)
                {
                    container.SetValue(TreeViewItem.IsExpandedProperty, false);
                }
            }

            return null;
        }
    }
}
