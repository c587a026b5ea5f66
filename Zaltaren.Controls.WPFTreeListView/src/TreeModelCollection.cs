using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Linq;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Represents a collection of tree models.
    /// </summary>
    public class TreeModelCollection : ObservableCollection<ITreeModel>, System.IDisposable
    {
        /// <summary>
        /// Unsubscribes every handler before the children are cleared, so listeners never see the
        /// removals that ClearWithDispose causes.
        /// </summary>
        public void Dispose()
        {
            // Without subscribers there is nothing to detach.
            if (CollectionChanged != null)
            {
                // Clean up subscribed collection changed helpers.
                foreach (var handler in CollectionChanged.GetInvocationList())
                {
                    CollectionChanged -= (NotifyCollectionChangedEventHandler)handler;
                }
            }

            // Clear all children and dispose of all child models for each item.
            ClearWithDispose();
        }

        /// <summary>
        /// Clear the contents of the collection and disposes of all collection members.
        /// </summary>
        public void ClearWithDispose()
        {
            if (Count > 0)
            {
                // Works on a snapshot, because disposing a model can change this collection while
                // it is being walked.
                var rootChildren = this.ToList();

                // Disable state saving on all items.
                rootChildren.ForEach(m => m.IsSaveStateDisabled = true);

                // Disposing the children collections also clears their collection changed handlers.
                if (rootChildren.Count > 0)
                {
                    // Every child collection is disposed before any model is, so no model is torn
                    // down while its children still raise change events.
                    foreach (var model in rootChildren)
                    {
                        model.Children.Dispose();
                    }
                }

                // Dispose of the tree models.
                if (rootChildren.Count > 0)
                {
                    foreach (var model in rootChildren)
                    {
                        model.Dispose();
                    }
                }

                // Clear the tree model collection.
                this.Clear();
            }
        }

        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raises the CollectionChanged event.
        /// </summary>
        /// <param name="args">The event data.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // BlockReentrancy makes any handler that tries to modify this collection during
            // notification throw instead of nesting changes.
            using (BlockReentrancy())
            {
                NotifyCollectionChangedEventHandler eventHandler = this.CollectionChanged;

                if (eventHandler == null)
                    return;

                foreach (NotifyCollectionChangedEventHandler handler in eventHandler.GetInvocationList())
                {
                    // A handler whose target is owned by another dispatcher thread is marshalled
                    // there; Invoke waits, so handlers still run in order.
                    var dispatcherObject = handler.Target as DispatcherObject;

                    if (dispatcherObject != null && !dispatcherObject.CheckAccess())
                    {
                        dispatcherObject.Dispatcher.Invoke(DispatcherPriority.DataBind, handler, this, args);
                    }
                    else
                    {
                        handler(this, args);
                    }
                }
            }
        }
    }
}
