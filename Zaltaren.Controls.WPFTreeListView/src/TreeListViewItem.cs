using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Represents an individual item of a <see cref="TreeListView" />. A TreeListViewItem is typically
    /// contained inside a <see cref="TreeListView" />. This control wraps a
    /// <see cref="System.Windows.Controls.ListViewItem" />.
    /// </summary>
    public class TreeListViewItem : ListViewItem, INotifyPropertyChanged,
        IDisposable
    {
        /// <summary>
        /// Identifies the <see cref="IsExpandedProperty" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.RegisterAttached("IsExpanded", typeof(bool), typeof(TreeListViewItem),
                new PropertyMetadata(OnIsExpandedChanged));

        private TreeNode _node;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeListViewItem" /> class.
        /// </summary>
        public TreeListViewItem()
        {
            // A change in visibility can change whether the tree has any rows, so the owning tree
            // is asked to check again.
            IsVisibleChanged += TreeViewItem_IsVisibleChanged;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // This removes the handler added in the constructor, so a disposed item no longer
            // triggers row checks.
            IsVisibleChanged -= TreeViewItem_IsVisibleChanged;
        }

        private void TreeViewItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // An item whose node has not been assigned, or whose node has no tree, is ignored.
            if (Node != null && Node.TreeView != null)
            {
                Node.TreeView.CheckHasRows();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is expanded; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpanded
        {
            get { return (bool) GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="TreeNode" /> for this item.
        /// </summary>
        /// <value>
        /// The <see cref="TreeNode" /> for this item.
        /// </value>
        public TreeNode Node
        {
            get { return _node; }
            internal set
            {
                _node = value;
                OnPropertyChanged("Node");
            }
        }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [is expanded changed].
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject" />.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        public static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.KeyDown" /> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        /// <exception cref="System.ArgumentNullException">
        /// e
        /// </exception>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (Node != null)
            {
                // Key handling applies only when a node is assigned. Otherwise every key goes to
                // the base ListViewItem.
                switch (e.Key)
                {
                    case Key.Right:
                        e.Handled = true;
                        // The first Right press expands the node and keeps the focus on it. A
                        // second press moves the focus to the first visible child, if there is
                        // one.
                        if (!Node.IsExpanded)
                        {
                            Node.IsExpanded = true;
                            ChangeFocus(Node);
                        }
                        else if (Node.FilteredNodes.Count > 0)
                        {
                            ChangeFocus(Node.FilteredNodes[0]);
                        }

                        break;
                    case Key.Left:
                        e.Handled = true;

                        // Left collapses an expanded, expandable node. Otherwise the focus moves
                        // up to the node's visible parent.
                        if (Node.IsExpanded && Node.IsExpandable)
                        {
                            Node.IsExpanded = false;
                            ChangeFocus(Node);
                        }
                        else
                        {
                            ChangeFocus(Node.FilteredParent);
                        }

                        break;
                    case Key.Subtract:
                        e.Handled = true;
                        Node.IsExpanded = false;
                        ChangeFocus(Node);
                        break;
                    case Key.Add:
                        e.Handled = true;
                        Node.IsExpanded = true;
                        ChangeFocus(Node);
                        break;
                    case Key.Return:
                        {
                            // Return toggles only expandable nodes. For any other node the key is
                            // left unhandled and goes to the base handler.
                            if (Node.IsExpandable)
                            {
                                Node.IsExpanded = !Node.IsExpanded;
                                e.Handled = true;
                            }

                            break;
                        }
                }
            }

            // The base handler runs only for keys not already handled here, so keys handled here
            // do not also trigger ListViewItem behaviour.
            if (!e.Handled)
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.MouseDoubleClick" /> event
        /// occurs.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // This relies on Node being assigned. An expandable node is toggled and the event is
            // marked handled, but the base handler is still called.
            if (Node.IsExpandable)
            {
                Node.IsExpanded = !Node.IsExpanded;
                e.Handled = true;
            }

            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Changes the focus any time a focus event occurs in the tree.
        /// </summary>
        /// <param name="node">The node.</param>
        private static void ChangeFocus(TreeNode node)
        {
            var treeListView = node.TreeView;
            if (treeListView != null)
            {
                // A container exists only if the node's row has been generated. If it has not, the
                // node is stored on the tree as pending focus.
                var item = treeListView.ItemContainerGenerator.ContainerFromItem(node) as TreeListViewItem;
                if (item != null)
                {
                    item.Focus();
                }
                else
                {
                    treeListView.PendingFocusNode = node;
                }
            }
        }

        /// <summary>
        /// Called when a property on this object has a new value.
        /// </summary>
        /// <param name="name">The name of the Property that changed its value.</param>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
