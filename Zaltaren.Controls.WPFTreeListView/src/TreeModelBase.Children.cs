using System.Collections.Specialized;

namespace Zaltaren.Controls.WPFTreeListView
{
    public abstract partial class TreeModelBase
    {
        /// <summary>
        /// The children of this node. The collection is made on first use; its own handler
        /// (parent links, HasChildren) is hooked first, then every ChildrenCollectionChanged
        /// subscriber that came before it.
        /// </summary>
        public TreeModelCollection Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new TreeModelCollection();
                    _children.CollectionChanged += _children_CollectionChanged;
                    if (_handlers != null)
                    {
                        foreach (var handler in _handlers)
                        {
                            _children.CollectionChanged += handler;
                        }
                    }
                }
                return _children;
            }
        }

        /// <summary>
        /// Raised when the Children collection of this node changes. Subscribers are kept in
        /// _handlers, so a subscription made before Children exists still reaches it.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ChildrenCollectionChanged
        {
            add
            {
                if (_handlers != null)
                {
                    _handlers.Add(value);
                }
                if (_children != null)
                {
                    _children.CollectionChanged += value;
                }
            }
            remove
            {
                if (_handlers != null)
                {
                    _handlers.Remove(value);
                }
                if (_children != null)
                {
                    _children.CollectionChanged -= value;
                }
            }
        }
    }
}
