using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Zaltaren.Controls.WPFTreeListView.Behaviors
{
    /// <summary>
    /// Behavior to allow us to scroll the selected element
    /// into view in the treeListView
    /// </summary>
    public static class ListViewBehavior
    {
        /// <summary>
        /// Used to track what the last brought into view item is
        /// </summary>
        private static object _previousInViewItem;

        /// <summary>
        /// Used for IsBroughtIntoViewWhenSelected dependency property - making this a dependency property allows it to be set via binding
        /// </summary>
        public static readonly DependencyProperty IsBroughtIntoViewWhenSelectedProperty = DependencyProperty.RegisterAttached(
              "IsBroughtIntoViewWhenSelected", 
              typeof(bool), 
              typeof(ListViewBehavior),
              new UIPropertyMetadata(false, OnIsBroughtIntoViewWhenSelectedChanged));

        /// <summary>
        /// Getter method for the IsBroughtIntoViewWhenSelected dependency property
        /// </summary>
        public static bool GetIsBroughtIntoViewWhenSelected(ListView listView)
        {
            return (bool)listView.GetValue(IsBroughtIntoViewWhenSelectedProperty);
        }
        
        /// <summary>
        /// Setter method for the IsBroughtIntoViewWhenSelected dependency property
        /// </summary>
        public static void SetIsBroughtIntoViewWhenSelected(ListView listViewItem, bool value)
        {
            listViewItem.SetValue(IsBroughtIntoViewWhenSelectedProperty, value);
        }

        /// <summary>
        /// This event handler fires whenever our bound dependency property IsBroughtIntoViewWhenSelected is changed from the xaml
        /// </summary>
        /// <param name="depObj">We are expecting a System.Windows.Controls.ListView</param>
        /// <param name="e"></param>
        private static void OnIsBroughtIntoViewWhenSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            ListView listView = depObj as ListView;

            if (null == listView)
            {
                return;
            }

            // A non-bool value is ignored rather than treated as false, so the handler stays
            // attached.
            if (e.NewValue is bool == false)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // Setting true twice attaches the handler twice, so each selection queues two
                // scrolls.
                listView.SelectionChanged += OnLlistViewItemSelected;
            }
            else
            {
                listView.SelectionChanged -= OnLlistViewItemSelected;
            }
        }

        /// <summary>
        /// This method fires whenever a listViewItem we've set with the behavior IsBroughtIntoViewWhenSelected="True" 
        /// is selected - we bring it into view when it is selected during this method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnLlistViewItemSelected(object sender, RoutedEventArgs e)
        {
            // SelectionChanged bubbles, so a selection change in a nested selector also reaches
            // this handler; only the list view's own changes are handled.
            if (sender != e.OriginalSource)
            {
                return;
            }

            ListView item = e.OriginalSource as ListView;
            if (null == item)
            {
                return;
            }

            // The last scrolled item is held in one static field shared by every list view with
            // this behavior, so a selection in one list can suppress the scroll in another that
            // selects an equal item.
            if ((item.SelectedItem == null || !item.SelectedItem.Equals(_previousInViewItem)) )
            {
                // The scroll is queued at Background priority so it runs after the selection
                // change has finished and layout has caught up; the lambda reads SelectedItem when
                // it runs, not when it was queued.
                item.Dispatcher.BeginInvoke(
                    (Action)delegate()
                    {
                        item.ScrollIntoView(item.SelectedItem);
                    }
                    ,
                    DispatcherPriority.Background);

                _previousInViewItem = item.SelectedItem;
            }
        }

        /// <summary>
        /// Dependency property used for SelectedItemsSource - the list box updates will fire the get item - for now this is for single box usage.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsSourceProperty = DependencyProperty.RegisterAttached(
            "SelectedItemsSource",
            typeof(IList),
            typeof(ListViewBehavior),
            new PropertyMetadata(null, OnSelectedItemsSourceChanged));


        /// <summary>
        /// Getter method for the SelectedItemsSource dependency property
        /// </summary>
        public static IList GetSelectedItemsSource(DependencyObject element)
        {
            if (element == null) throw new ArgumentNullException("element");
            return (IList)element.GetValue(SelectedItemsSourceProperty);
        }

        /// <summary>
        /// Setter method for the SelectedItemsSource dependency property
        /// </summary>
        public static void SetSelectedItemsSource(DependencyObject element, IList value)
        {
            if (element == null) throw new ArgumentNullException("element");
            element.SetValue(SelectedItemsSourceProperty, value);
        }

        /// <summary>
        /// Handler to deal with custom selected items enumeration
        /// </summary>
        private static void OnSelectedItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBox listBox = d as ListBox;
            // Attaching this property to anything other than a ListBox or a subclass fails at once
            // instead of being silently ignored.
            if (listBox == null) throw new InvalidOperationException("This can only be applied to list boxes");
            //Remove first so the handler is not attached more than once
            listBox.SelectionChanged -= OnListBoxSelectionChanged;
            // Setting the source to null only detaches the handler; the list box selection is left
            // as it is.
            if (e.NewValue != null) ListenForChanges(listBox);
        }

        /// <summary>
        /// Handler to set event handler and sync initial selection after the ListBox has been loaded
        /// </summary>
        private static void ListenForChanges(ListBox listBox)
        {
            // Selection cannot be restored before the list box is initialized, so the work is
            // deferred to the Initialized event once and the callback then unhooks itself.
            if (!listBox.IsInitialized)
            {
                EventHandler callback = null;
                callback = delegate
                {
                    listBox.Initialized -= callback;
                    ListenForChanges(listBox);
                };
                listBox.Initialized += callback;
            }
            else
            {
                listBox.SelectionChanged += OnListBoxSelectionChanged;
                ResynchList(listBox);
            }
        }

        /// <summary>
        /// The Handler for the parent ListBox SelectionChanged event
        /// </summary>
        private static void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if(listBox != null && sender == e.OriginalSource)
            {
                // While ResynchList is writing the selection, the SelectionChanged events it
                // raises are ignored so that they are not copied back into the source list it is
                // reading from.
                object isResynching = listBox.GetValue(IsResynchingPropertyKey.DependencyProperty);
                if ((bool)isResynching)
                    return;
                var list = GetSelectedItemsSource(listBox);
                if(list != null)
                {
                    // Removals are applied before additions so that an item that moves within one
                    // change ends up in the list; the Contains checks keep the list free of
                    // duplicates.
                    foreach (var item in e.RemovedItems)
                    {
                        if( list.Contains(item))
                            list.Remove(item);
                    }
                    foreach (var item in e.AddedItems)
                    {
                        if( !list.Contains(item))
                            list.Add(item);
                    }
                }
            }
        }

        private static readonly DependencyPropertyKey IsResynchingPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "IsResynching", typeof(bool), typeof(ListViewBehavior), new PropertyMetadata(false));

        /// <summary>
        /// Set the selected items from the SelectedItemsSource
        /// </summary>
        private static void ResynchList(ListBox listBox)
        {
            if (listBox == null)
                return;
            // The flag is set before any selection is changed and cleared at the end; if the throw
            // below is reached, it stays true and further selection changes are no longer copied
            // to the list.
            listBox.SetValue(IsResynchingPropertyKey,true);
            var list = GetSelectedItemsSource(listBox);

            if (listBox.SelectionMode == SelectionMode.Single)
            {
                // The selection is cleared first, so an empty or null source leaves nothing
                // selected.
                listBox.SelectedItem = null;
                if (list != null)
                {
                    // A single-selection list box can show at most one item, so a source holding
                    // two or more is rejected.
                    if (list.Count > 1)
                        throw new InvalidOperationException("Single selection mode but given more than one to select");
                    if (list.Count == 1)
                        listBox.SelectedItem = list[0];
                }
            }
            else
            {
                listBox.SelectedItems.Clear();
                if (list != null)
                    foreach (var item in listBox.Items)
                        if (list.Contains(item))
                            listBox.SelectedItems.Add(item);
            }
            listBox.SetValue(IsResynchingPropertyKey, false);
        }
    }
}
