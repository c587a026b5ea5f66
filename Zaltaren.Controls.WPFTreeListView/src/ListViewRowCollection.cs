/*
 * Holds TreeNode rows in an ObservableCollection with range insert and remove built from
 * single-item operations. Each CollectionChanged handler whose target is a DispatcherObject
 * without thread access is invoked synchronously on that object's dispatcher.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using System.Collections.Specialized;

namespace Zaltaren.Controls.WPFTreeListView
{
    public class ListViewRowCollection : ObservableCollection<TreeNode>
    {
        /// <summary>
        /// Removes from the last position down, so lower indexes don't shift during the loop. For
        /// example, index 2 and count 3 remove positions 4, 3 and then 2. A count of zero or less
        /// removes nothing.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            CheckReentrancy();
            while (--count >= 0)
            {
                RemoveAt(index + count);
            }
        }

        /// <summary>
        /// Inserts at increasing positions so the items keep their sequence, and each insert raises
        /// its own notification.
        /// </summary>
        public void InsertRange(int index, IEnumerable<TreeNode> collection)
        {
            CheckReentrancy();
            foreach (var item in collection)
                Insert(index++, item);
        }

        private void OnReset()
        {
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
        }

        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Keeps a separate handler list so that OnCollectionChanged can call the handlers one by
        /// one.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            using (BlockReentrancy())
            {
                NotifyCollectionChangedEventHandler eventHandler = CollectionChanged;
                if (eventHandler != null)
                {
                    foreach (NotifyCollectionChangedEventHandler handler in eventHandler.GetInvocationList())
                    {
                        var dispacherHandler = handler.Target as DispatcherObject;
                        if ((dispacherHandler != null) && (dispacherHandler.CheckAccess() == false))
                        {
                            // Invoke blocks until the handler has run on its own thread.
                            dispacherHandler.Dispatcher.Invoke(DispatcherPriority.DataBind, handler, this, e);
                        }
                        else
                        {
                            handler(this, e);
                        }
                    }
                }
            }
        }
    }
}
