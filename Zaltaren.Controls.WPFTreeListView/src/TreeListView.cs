/*
 * Shows a tree of ITreeModel objects as flat ListView rows. The model is wrapped in a
 * TreeRootNode, the nodes from its AllVisibleChildren go into a ListViewRowCollection that becomes
 * ItemsSource, and expanding or collapsing inserts or removes ranges of that collection. Selection
 * flows both ways: OnSelectionChanged writes IsSelected onto the models and UpdateSelectedItems
 * publishes the selected types, while the end of each load pushes model IsSelected flags back into
 * the list. Changing the filter or sorter rebuilds the rows; column order, width and visibility
 * are kept in TreeStateManager under each column's StateKey. The FindText attached property
 * highlights matching text in TextBlocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// A TreeListView is a list of rows that support a nested indent structure with columns.
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(TreeListView))]
    public class TreeListView : ListView, IDisposable
    {
        /// <summary>
        /// Set inside Dispose(true) so the teardown runs at most once per instance.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// One header style, built in the static constructor and shared by every instance, that
        /// collapses a column header. Reference equality with this object is how
        /// HandleColumnVisibilityChanged tells that a column is currently hidden.
        /// </summary>
        private static Style hiddenStyle;
        /// <summary>
        /// Prefix of the TreeStateManager key under which the column order is stored;
        /// GetColumnIndexKey appends the StateKey of the first declared column to it.
        /// </summary>
        private const string _columnIndexStateKey = "_columnIndexStateKey";
        /// <summary>
        /// A column whose StateKey equals this value is initialised by
        /// HandleShowPerCanShowColumnStateKey instead of the normal width and visibility path.
        /// </summary>
        private const string _columnShownPerCanShowColumn = "showColPerCanShowColumn";
        /// <summary>
        /// Both parts are looked up by name in the scroll viewer's template in sv_Loaded. They stay
        /// null when the template lacks them, and CheckHasRows then does nothing.
        /// </summary>
        private FrameworkElement _noItemsMessagePane;
        private FrameworkElement _noItemsMessageText;
        /// <summary>
        /// While true, UpdateSelectedItems returns at once. SuspendSelectedItemsNotifications and
        /// ResumeSelectedItemsNotifications toggle it so a bulk selection change is published once.
        /// </summary>
        private bool suspendOnSelectedItemsNotifications;

        #region UseTreeNodeContext
        /// <summary>
        /// Indicates that the TreeListViewItems are IsVirtualizing and are able to change to reflect the new data context that they
        /// are assigned to.
        /// </summary>
        /// <remarks>
        /// Uses the VirtualizationMode.Recycling feature of the Panel. This may cause issues for existing implementations.
        /// </remarks>

        public bool UseTreeNodeContext
        {
            get { return (bool)GetValue(UseTreeNodeContextProperty); }
            set { SetValue(UseTreeNodeContextProperty, value); }
        }
        /// <summary>
        /// Registered privately with default false. It also decides in
        /// PrepareContainerForItemOverride whether a row container is prepared with the TreeNode
        /// itself (true) or with its TreeModel (false).
        /// </summary>
        private static readonly DependencyProperty UseTreeNodeContextProperty = DependencyProperty.Register("UseTreeNodeContext", typeof(bool), typeof(TreeListView), new PropertyMetadata(false, OnUseTreeNodeContextPropertyChanged));
        private static void OnUseTreeNodeContextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeListView = d as TreeListView;
            if (treeListView != null)
            {
                // True switches the panel to Recycling and false to Standard, so containers are
                // reused for other nodes only when rows are prepared with the TreeNode.
                treeListView.SetValue(VirtualizingStackPanel.VirtualizationModeProperty, treeListView.UseTreeNodeContext ? VirtualizationMode.Recycling : VirtualizationMode.Standard);
            }
        }
        #endregion UseTreeNodeContext

        #region MultipleSelected
        /// <summary>
        /// Read-only outside the class: only UpdateSelectedItems writes it through the key, setting
        /// it true when SelectedItems holds more than one entry.
        /// </summary>
        private static readonly DependencyPropertyKey MultipleSelectedPropertyKey = DependencyProperty.RegisterReadOnly("MultipleSelected", typeof(bool), typeof(TreeListView), new PropertyMetadata());
        public static readonly DependencyProperty MultipleSelectedProperty = MultipleSelectedPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets value that indicates if the TreeListView has multiple items selected.
        /// </summary>
        public bool MultipleSelected
        {
            get { return (bool)GetValue(MultipleSelectedProperty); }
            private set { SetValue(MultipleSelectedPropertyKey, value); }
        }

        #endregion

        #region IsNodeSelected
        /// <summary>
        /// Written only by UpdateSelectedItems, which sets it true when SelectedItems holds at
        /// least one entry.
        /// </summary>
        private static readonly DependencyPropertyKey IsNodeSelectedKey = DependencyProperty.RegisterReadOnly("IsNodeSelected", typeof(bool), typeof(TreeListView), new PropertyMetadata());
        public static readonly DependencyProperty IsNodeSelectedProperty = IsNodeSelectedKey.DependencyProperty;

        /// <summary>
        /// Gets value that indicates if the TreeListView has at least one item selected.
        /// </summary>
        public bool IsNodeSelected
        {
            get { return (bool)GetValue(IsNodeSelectedProperty); }
            private set { SetValue(IsNodeSelectedKey, value); }
        }
        #endregion

        #region IsAUSelected
        public static readonly DependencyProperty IsAUSelectedProperty =
            DependencyProperty.RegisterAttached("IsAUSelected", typeof(bool), typeof(TreeListView), new PropertyMetadata());

        public bool IsAUSelected
        {
            get { return (bool)GetValue(IsAUSelectedProperty); }
            set { SetValue(IsAUSelectedProperty, value); }
        }

        #endregion

        #region SelectedType
        /// <summary>
        /// For a mixed selection this holds the nearest shared base class found by GetSelectedType
        /// rather than any one item's type.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedTypePropertyKey = DependencyProperty.RegisterReadOnly("SelectedType", typeof(Type), typeof(TreeListView), new PropertyMetadata());
        public static readonly DependencyProperty SelectedTypeProperty = SelectedTypePropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the Type of the Data for the ITreeModel that is selected.
        /// </summary>
        public Type SelectedType
        {
            get { return (Type)GetValue(SelectedTypeProperty); }
            private set { SetValue(SelectedTypePropertyKey, value); }
        }
        #endregion

        #region SelectedTypes
        /// <summary>
        /// UpdateSelectedItems assigns a new list each time, so bindings see a change on every
        /// update.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedTypesPropertyKey = DependencyProperty.RegisterReadOnly("SelectedTypes", typeof(List<Type>), typeof(TreeListView), new PropertyMetadata());
        public static readonly DependencyProperty SelectedTypesProperty = SelectedTypesPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the distinct Types of the Data for the ITreeModels that are selected.
        /// </summary>
        public List<Type> SelectedTypes
        {
            get { return (List<Type>)GetValue(SelectedTypesProperty); }
            private set { SetValue(SelectedTypesPropertyKey, value); }
        }


        #endregion

        #region SelectedTypeName
        private static readonly DependencyPropertyKey SelectedTypeNamePropertyKey = DependencyProperty.RegisterReadOnly("SelectedTypeName", typeof(string), typeof(TreeListView), new PropertyMetadata());
        public static readonly DependencyProperty SelectedTypeNameProperty = SelectedTypeNamePropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the name of the Type of the Data for the ITreeModel that is selected.
        /// </summary>
        public string SelectedTypeName
        {
            get { return (string)GetValue(SelectedTypeNameProperty); }
            private set { SetValue(SelectedTypeNamePropertyKey, value); }
        }

        #endregion

        #region InputBindings2

        /// <summary>
        /// The change callback clears the element's InputBindings and copies in the entries of the
        /// new collection, so bindings can be supplied through a style setter. The default
        /// collection is created once at registration, so every element that never sets the
        /// property shares that instance.
        /// </summary>
        public static readonly DependencyProperty InputBindings2Property =
            DependencyProperty.Register("InputBindings2", typeof(InputBindingCollection), typeof(TreeListView), new FrameworkPropertyMetadata(new InputBindingCollection(), (sender, e) =>
            {
                var fe = sender as UIElement;
                if (fe == null) return;
                fe.InputBindings.Clear();
                fe.InputBindings.AddRange((InputBindingCollection)e.NewValue);
            }
          ));
        public static InputBindingCollection GetInputBindings2(UIElement element)
        {
            return (InputBindingCollection)element.GetValue(InputBindings2Property);
        }
        public static void SetInputBindings2(UIElement element, InputBindingCollection inputBindings)
        {
            element.SetValue(InputBindings2Property, inputBindings);
        }
        #endregion

        #region LabelForeground
        /// <summary>
        /// Inherits, so a brush set on the TreeListView reaches every descendant. The callback acts
        /// only on Label elements, copying the brush into their Foreground.
        /// </summary>
        public static readonly DependencyProperty LabelForegroundProperty =
            DependencyProperty.RegisterAttached(
                "LabelForeground",
                typeof(Brush),
                typeof(TreeListView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnLabelForegroundChanged));


        public Brush LabelForeground
        {
            get { return (Brush)GetValue(LabelForegroundProperty); }
            set { SetValue(LabelForegroundProperty, value); }
        }
        private static void OnLabelForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Label;
            if (control == null) return;
            var tb = e.NewValue as Brush;
            // A null brush leaves the Label's Foreground unchanged, so clearing the property does
            // not revert labels that were already coloured.
            if (tb == null) return;
            control.Foreground = tb;
        }


        #endregion

        #region DoNotAllowMultipleSelection
        /// <summary>
        /// True maps to SelectionMode.Single and false to Extended. The callback does not run for
        /// the default, so SelectionMode is left alone until the property is first set.
        /// </summary>
        public static readonly DependencyProperty DoNotAllowMultipleSelectionProperty =
            DependencyProperty.RegisterAttached("DoNotAllowMultipleSelection", typeof(bool), typeof(TreeListView), new PropertyMetadata(false, OnDoNotAllowMultipleSelectionChanged));

        public bool DoNotAllowMultipleSelection
        {
            get { return (bool)GetValue(DoNotAllowMultipleSelectionProperty); }
            set { SetValue(DoNotAllowMultipleSelectionProperty, value); }
        }
        private static void OnDoNotAllowMultipleSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeListView = d as TreeListView;
            if (treeListView != null)
            {
                treeListView.SelectionMode = (bool)e.NewValue ? SelectionMode.Single : SelectionMode.Extended;
            }
        }
        #endregion

        #region Sorter
        /// <summary>
        /// Any change rebuilds the rows through ApplyFilter, and GetSortedChildren asks this sorter
        /// to order child models.
        /// </summary>
        public static readonly DependencyProperty SorterProperty =
            DependencyProperty.RegisterAttached("Sorter", typeof(ITreeListViewSorter), typeof(TreeListView), new PropertyMetadata(null, OnSorterChanged));

        public ITreeListViewSorter Sorter
        {
            get { return (ITreeListViewSorter)GetValue(SorterProperty); }
            set { SetValue(SorterProperty, value); }
        }
        private static void OnSorterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeListView treeListView = d as TreeListView;
            if (treeListView != null) treeListView.ApplyFilter();
        }
        public static ITreeListViewSorter GetSorter(DependencyObject d)
        {
            return (ITreeListViewSorter)d.GetValue(SorterProperty);
        }
        public static void SetSorter(DependencyObject d, ITreeListViewFilter value)
        {
            d.SetValue(SorterProperty, value);
        }
        #endregion

        #region Filter
        /// <summary>
        /// Filter and FilterDelegate share the coerce and change callbacks. Both call ApplyFilter,
        /// so setting a new value can rebuild the rows from each callback.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.RegisterAttached("Filter", typeof(ITreeListViewFilter), typeof(TreeListView), new PropertyMetadata(null, OnFilterChanged, OnFilterCoerce));

        public ITreeListViewFilter Filter
        {
            get { return (ITreeListViewFilter)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }
        #endregion

        #region FilterDelegate
        /// <summary>
        /// Evaluated per node through EvaluateFilterStateDelegate in ApplyFilterToChildrenNodes; it
        /// can be set together with Filter, in which case both are evaluated for each node.
        /// </summary>
        public static readonly DependencyProperty FilterDelegateProperty =
        DependencyProperty.RegisterAttached("FilterDelegate", typeof(Func<ITreeModel, TreeListViewFilterState>),
        typeof(TreeListView), new PropertyMetadata(null, OnFilterChanged, OnFilterCoerce));

        public Func<ITreeModel, TreeListViewFilterState> FilterDelegate
        {
            get { return (Func<ITreeModel, TreeListViewFilterState>)GetValue(FilterDelegateProperty); }
            set { SetValue(FilterDelegateProperty, value); }
        }
        #endregion

        private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeListView treeListView = d as TreeListView;
            if (treeListView != null) treeListView.ApplyFilter();
        }

        /// <summary>
        /// Returns the value unchanged, so coercion only triggers a rebuild and never alters what
        /// was set.
        /// </summary>
        private static object OnFilterCoerce(DependencyObject d, object basevalue)
        {
            TreeListView treeListView = d as TreeListView;
            if (treeListView != null) treeListView.ApplyFilter();
            return basevalue;
        }

        public static ITreeListViewFilter GetFilter(DependencyObject d)
        {
            return (ITreeListViewFilter)d.GetValue(FilterProperty);
        }
        public static void SetFilter(DependencyObject d, ITreeListViewFilter value)
        {
            d.SetValue(FilterProperty, value);
        }

        #region FindText
        public string FindText
        {
            get { return GetValue(FindTextProperty) as string; }
            set { SetValue(FindTextProperty, value); }
        }

        public static readonly DependencyProperty FindTextProperty =
            DependencyProperty.RegisterAttached("FindText", typeof(string), typeof(TreeListView), new PropertyMetadata(null, OnFindTextChanged));

        /// <summary>
        /// Acts only on TextBlocks; setting FindText on any other element stores the value and does
        /// nothing else.
        /// </summary>
        private static void OnFindTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d == null) return;
            if (d is TextBlock)
            {
                var tb = d as TextBlock;
                Action<TextBlock> highlightText = t =>
                {
                    HighLightText(t);
                };
                // The highlight is queued at ApplicationIdle, below data-binding priority, so
                // bindings already queued update Text before the inlines are rebuilt from it.
                tb.Dispatcher.BeginInvoke(highlightText, DispatcherPriority.ApplicationIdle, tb);
            }
        }

        /// <summary>
        /// Rewrites a Hyperlink's content as alternating plain and gold-background Runs. Text from
        /// inlines that are not Runs is dropped when the inlines are cleared. Example with "Order
        /// 12 order" and "order": the match at 0 adds an empty Run and a gold "Order"; lastPos
        /// becomes 5, the match at 9 adds " 12 " and a gold "order"; lastPos becomes 14, the
        /// length, so no tail is added.
        /// </summary>
        private static Hyperlink HighLightText(Hyperlink hl, string findString)
        {
            string docText = string.Empty;
            foreach (var inline in hl.Inlines)
            {
                var run = inline as Run;
                if (run != null)
                {
                    docText += run.Text;
                }
            }
            // The inlines are cleared before either branch, so even without a match the hyperlink
            // ends up holding one Run with the joined text.
            hl.Inlines.Clear();
            if (string.IsNullOrEmpty(findString) || docText.IndexOf(findString, StringComparison.OrdinalIgnoreCase) == -1)
            {
                hl.Inlines.Add(new Run(docText));
                return hl;
            }
            int pos;
            int lastPos = 0;
            int len = findString.Length;
            // findString is non-empty here, so lastPos grows by at least one each pass and the
            // loop ends. Matches do not overlap, and each gold Run keeps the original casing from
            // docText.
            while ((pos = docText.IndexOf(findString, lastPos, StringComparison.OrdinalIgnoreCase)) != -1)
            {
                hl.Inlines.Add(new Run(docText.Substring(lastPos, pos - lastPos)));
                hl.Inlines.Add(new Run(docText.Substring(pos, len)) { Background = Brushes.Gold });
                lastPos = pos + len;
            }

            if (lastPos < docText.Length)
            {
                hl.Inlines.Add(new Run(docText.Substring(lastPos)));
            }

            return hl;
        }

        /// <summary>
        /// Highlights FindText inside a TextBlock's own text or, when the block holds a Hyperlink,
        /// inside that hyperlink only. The original binding or text is stashed in Tag first so a
        /// later restore can undo the highlight.
        /// </summary>
        private static TextBlock HighLightText(TextBlock txt)
        {
            var findString = GetFindText(txt);

            // A null value or the sentinel "___IGNORE___" leaves the text and any saved binding
            // untouched.
            if (findString == null || findString == "___IGNORE___") return txt;

            var txtString = txt.Text;

            Hyperlink hyperlink = null;
            foreach (var child in txt.Inlines)
            {
                if (child is Hyperlink)
                {
                    hyperlink = child as Hyperlink;
                    break;
                }
            };
            // Only the first Hyperlink is rewritten. The TextBlock's binding is still saved, so
            // the DataContextChanged handler is attached and a new data context triggers
            // highlighting again.
            if (hyperlink != null)
            {
                SaveOriginalTextBinding(txt);
                hyperlink = HighLightText(hyperlink, findString);
                hyperlink.InvalidateProperty(StyleProperty);
                return txt;
            }

            // With no match, any earlier highlight is undone by putting back the saved binding or
            // text.
            if (string.IsNullOrEmpty(findString) || txtString.IndexOf(findString, StringComparison.OrdinalIgnoreCase) == -1)
            {
                RestoreOriginalTextBinding(txt);
                return txt;
            }

            // Saving must happen before Inlines are replaced, because the saved binding or text is
            // the only way RestoreOriginalTextBinding can bring back the unhighlighted content.
            SaveOriginalTextBinding(txt);
            txt.Inlines.Clear();
            int pos;
            int lastPos = 0;
            int len = findString.Length;
            while ((pos = txtString.IndexOf(findString, lastPos, StringComparison.OrdinalIgnoreCase)) != -1)
            {
                txt.Inlines.Add(new Run(txtString.Substring(lastPos, pos - lastPos)));
                txt.Inlines.Add(new Run(txtString.Substring(pos, len)) { Background = Brushes.Gold });
                lastPos = pos + len;
            }

            if (lastPos < txtString.Length)
            {
                txt.Inlines.Add(new Run(txtString.Substring(lastPos)));
            }

            return txt;
        }

        /// <summary>
        /// Runs its body only while Tag is null, so the first call records the original source and
        /// attaches the DataContextChanged handler once. Any Tag value already present makes this
        /// skip, so other code must not use Tag on a highlighted TextBlock.
        /// </summary>
        private static void SaveOriginalTextBinding(TextBlock txt)
        {
            if (txt.Tag == null)
            {
                // Order of preference: the existing Text binding; for a TextBlock generated by a
                // ContentPresenter, a Path-less binding to the data context using the presenter's
                // ContentStringFormat; otherwise the literal text.
                var bindingBase = BindingOperations.GetBindingBase(txt, TextBlock.TextProperty);
                if (bindingBase != null)
                    txt.Tag = bindingBase;
                else if (txt.TemplatedParent is ContentPresenter)
                    txt.Tag = new Binding { StringFormat = (txt.TemplatedParent as ContentPresenter).ContentStringFormat };
                else
                    txt.Tag = txt.Text;
                txt.DataContextChanged += txt_DataContextChanged;
            }
        }

        /// <summary>
        /// Keeps recycled TextBlocks from showing a highlight of the previous item's text: the
        /// original binding is reinstated first, then a new highlight is queued if FindText is set.
        /// </summary>
        private static void txt_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var txt = sender as TextBlock;
            // A null data context only restores the original content, with no highlight queued.
            if (txt.DataContext != null)
            {
                var findText = txt.GetValue(TreeListView.FindTextProperty) as string;
                RestoreOriginalTextBinding(txt);
                if (!String.IsNullOrEmpty(findText))
                {
                    Action<TextBlock> highlightText = t =>
                    {
                        HighLightText(t);
                    };

                    txt.Dispatcher.BeginInvoke(highlightText, DispatcherPriority.ApplicationIdle, txt);
                }
            }
            else
            {
                RestoreOriginalTextBinding(txt);
            }
        }

        /// <summary>
        /// Puts back what SaveOriginalTextBinding stored in Tag: a binding is re-applied, any other
        /// value is written as text, and a null Tag leaves the block alone.
        /// </summary>
        private static void RestoreOriginalTextBinding(TextBlock txt)
        {
            // A block containing a Hyperlink is skipped so the hyperlink is not replaced by plain
            // text.
            if (txt.Inlines.Any(il => il is Hyperlink))
            {
                return;
            }

            BindingBase bindingBase = null;
            if (txt.Tag != null && txt.Tag is BindingBase)
                bindingBase = txt.Tag as BindingBase;
            if (bindingBase != null)
                txt.SetBinding(TextBlock.TextProperty, bindingBase);
            else if (txt.Tag != null)
                txt.Text = txt.Tag.ToString();
        }

        public static string GetFindText(DependencyObject d)
        {
            return d.GetValue(FindTextProperty) as string;
        }
        public static void SetFindText(DependencyObject d, string value)
        {
            d.SetValue(FindTextProperty, value);
        }
        #endregion


        #region AutoExpand
        /// <summary>
        /// Read by Reload, which calls ExpandChildNodes on the new root after building the initial
        /// rows; the change callback does nothing.
        /// </summary>
        public bool AutoExpand
        {
            get { return (bool)GetValue(AutoExpandProperty); }
            set { SetValue(AutoExpandProperty, value); }
        }
        public static readonly DependencyProperty AutoExpandProperty =
            DependencyProperty.RegisterAttached("AutoExpand", typeof(bool), typeof(TreeListView), new PropertyMetadata(OnAutoExpandChanged));
        public static void OnAutoExpandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion AutoExpand

        #region IsDataLoading
        private bool _isDataLoading;
        /// <summary>
        /// The getter also reports true during batch loading. Setting true takes effect at once;
        /// setting false is queued at Render priority, and that queued step refreshes the
        /// empty-list pane and pulls model selection into the list.
        /// </summary>
        public bool IsDataLoading
        {
            get { return (_isDataLoading || this.IsBatchLoading); }
            set
            {
                // Synchronous, so OnSelectionChanged sees the flag immediately and ignores
                // selection churn caused by the rebuild that follows.
                if (value)
                {
                    _isDataLoading = value;
                }
                else
                {
                    // The flag stays true until this callback runs, so CheckHasRows and the
                    // selection sync below see rows that have already been attached as
                    // ItemsSource.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _isDataLoading = value;
                        CheckHasRows();
                        // Rechecked because a batch load may have started before the queued
                        // callback ran.
                        if (!(IsDataLoading || IsBatchLoading))
                        {
                            // Synchronize the selected items from the model into the TreeListView if necessary.

                            var selectedItems = (from TreeNode tn in Items
                                                 where tn.TreeModel != null && tn.TreeModel.IsSelected == true
                                                 select tn).ToList();

                            // Replaces the list's selection with the rows whose model is flagged
                            // selected; the query skips rows whose TreeModel is null.
                            SetSelectedItems(selectedItems);

                            // Focus is moved only in an active window, and is queued at
                            // ApplicationIdle so row containers exist by the time
                            // SetFocusToActiveItemInTree looks for one.
                            if (this.SetFocus)
                            {
                                var w = Window.GetWindow(this);
                                if (w != null && w.IsActive)
                                {
                                    Dispatcher.BeginInvoke(new Action(SetFocusToActiveItemInTree), DispatcherPriority.ApplicationIdle);
                                }
                            }
                        }
                    }), DispatcherPriority.Render);
                }
            }
        }

        #endregion IsDataLoading

        #region IsBatchLoading
        /// <summary>
        /// Reads from any thread by marshalling through Dispatcher.Invoke when called off the
        /// control's thread. The setter has no such marshalling, so it must be called on the
        /// dispatcher thread.
        /// </summary>
        public bool IsBatchLoading
        {
            get
            {
                if (CheckAccess())
                {
                    return (bool)GetValue(IsBatchLoadingProperty);
                }
                else
                {
                    // Invoke blocks the calling thread until the dispatcher thread has read the
                    // value.
                    return (bool)Dispatcher.Invoke(new Func<bool>(() =>
                    {
                        return (bool)GetValue(IsBatchLoadingProperty);
                    }));
                }
            }
            set
            {
                SetValue(IsBatchLoadingProperty, value);
            }
        }

        public static readonly DependencyProperty IsBatchLoadingProperty =
            DependencyProperty.RegisterAttached("IsBatchLoading", typeof(bool), typeof(TreeListView), new PropertyMetadata(false, OnIsBatchLoadingChanged));

        /// <summary>
        /// Does nothing until a root exists; a batch flag set before a model loads only makes
        /// Reload skip building rows.
        /// </summary>
        private static void OnIsBatchLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeListView = d as TreeListView;
            if (treeListView != null && treeListView._root != null)
            {
                treeListView.OnIsBatchLoadingChanged();
            }
        }
        /// <summary>
        /// Entering batch mode marks data as loading, flags each current row's model with
        /// IsSaveStateDisabled and detaches the rows. Leaving it rebuilds the rows from the
        /// existing root in one new collection and then clears the loading flag through the
        /// deferred setter.
        /// </summary>
        private void OnIsBatchLoadingChanged()
        {
            if (IsBatchLoading) IsDataLoading = true;
            if (IsBatchLoading)
            {
                if (ListViewRows != null)
                    foreach (var tn in ListViewRows.ToList()) tn.TreeModel.IsSaveStateDisabled = true;


                // Detaching the rows clears ItemsSource, so tree changes during the batch do not
                // update the list row by row.
                ListViewRows = null;
            }
            else
            {
                // Rows are built into a fresh collection before being attached, so the list sees a
                // single ItemsSource change instead of one insert per row.
                var listViewRows = new ListViewRowCollection();
                CreateListViewRows(listViewRows, _root);
                // _isDataLoading is set when a batch starts, so normally this is skipped and the
                // deferred callback queued by the IsDataLoading setter below does the sync once
                // the rows are attached.
                if (!IsDataLoading)
                {
                    // Synchronize the selected items from the model into the TreeListView if necessary.

                    var selectedItems = (from TreeNode tn in Items
                                         where tn.TreeModel.IsSelected == true
                                         select tn).ToList();

                    SetSelectedItems(selectedItems);
                }
                // Attaching the rows also moves the CollectionChanged subscription to the new
                // collection.
                ListViewRows = listViewRows;
            }
            // Setting false is deferred, so the loading flag stays on until the Render-priority
            // callback runs.
            if (!IsBatchLoading) IsDataLoading = false;
            // With loading still reported, this call keeps the empty-list pane collapsed; the
            // deferred callback checks again afterwards.
            CheckHasRows();
        }
        #endregion IsBatchLoading

        #region NoRowsDefaultMessage

        /// <summary>
        /// When non-null, CheckHasRows copies this text into the empty-list TextBlock each time the
        /// pane is shown.
        /// </summary>
        public static readonly DependencyProperty NoRowsDefaultMessageProperty =
            DependencyProperty.RegisterAttached("NoRowsDefaultMessage", typeof(string), typeof(TreeListView));

        public string NoRowsDefaultMessage
        {
            get { return (string)GetValue(NoRowsDefaultMessageProperty); }
            set { SetValue(NoRowsDefaultMessageProperty, value); }
        }
        #endregion

        #region ModelSource
        /// <summary>
        /// ModelSource is typed as ITreeModel, but only null or an ITreeModelRoot passes
        /// validation; any other value makes SetValue throw.
        /// </summary>
        private static bool OnModelValidate(object value)
        {
            return value == null || value is ITreeModelRoot;
        }

        /// <summary>
        /// Holds a model assigned before the control is loaded; TreeView_Loaded applies it and
        /// clears this field.
        /// </summary>
        private ITreeModelRoot initializeModelStorage;

        /// <summary>
        /// Read from the root node, so it returns null before load even when a model is pending.
        /// The setter compares references: assigning the same root does nothing, and assigning null
        /// once loaded reloads with an empty tree.
        /// </summary>
        public ITreeModelRoot Model
        {
            get { return _root == null ? null : (ITreeModelRoot)_root.TreeModel; }
            set
            {
                if (this.Model != value)
                {
                    // Before Loaded the model is only stored, because column state and template
                    // parts are set up in TreeView_Loaded.
                    if (IsLoaded)
                        Reload(value);
                    else
                        initializeModelStorage = value;
                }
            }
        }

        /// <summary>
        /// Forwards changes to Model. The callback casts the target to TreeListView, so setting the
        /// property on any other element type throws.
        /// </summary>
        public static readonly DependencyProperty ModelSourceProperty =
            DependencyProperty.RegisterAttached("ModelSource", typeof(ITreeModel), typeof(TreeListView), new PropertyMetadata(null, OnModelSourceChanged), OnModelValidate);

        public static void OnModelSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeListView treeView = (TreeListView)d;
            if (d.CheckAccess()) treeView.Model = (ITreeModelRoot)e.NewValue;
            else d.Dispatcher.Invoke(new Action(() => { treeView.Model = (ITreeModelRoot)e.NewValue; }));
        }

		public static void SetModelSource(DependencyObject d, ITreeModel value)
        {
            d.SetValue(ModelSourceProperty, value);
        }
		public static ITreeModel GetModelSource(DependencyObject d)
        {
            return (ITreeModel)d.GetValue(ModelSourceProperty);
        }
        #endregion

        #region Column Proerties
        /// <summary>
        /// Header_Click ignores clicks on columns where this is false, the default; a null column
        /// also reads as false.
        /// </summary>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
        public static bool GetIsSortEnabled(DependencyObject obj)
        {
            if (obj == null) return false;
            return (bool)obj.GetValue(IsSortEnabledProperty);
        }
        public static void SetIsSortEnabled(DependencyObject obj, bool isSortEnabled)
        {
            obj.SetValue(IsSortEnabledProperty, isSortEnabled);
        }
        public static readonly DependencyProperty IsSortEnabledProperty =
            DependencyProperty.RegisterAttached("IsSortEnabled", typeof(bool), typeof(TreeListView), new PropertyMetadata(false, null));

        /// <summary>
        /// Defaults to true, while InitializeColumnStateProperties forces the first column to
        /// false; a null column reads as true.
        /// </summary>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
        public static bool GetIsHideEnabled(DependencyObject obj)
        {
            if (obj == null) return true;
            return (bool)obj.GetValue(IsHideEnabledProperty);
        }
        public static void SetIsHideEnabled(DependencyObject obj, bool isHideEnabled)
        {
            obj.SetValue(IsHideEnabledProperty, isHideEnabled);
        }
        public static readonly DependencyProperty IsHideEnabledProperty =
            DependencyProperty.RegisterAttached("IsHideEnabled", typeof(bool), typeof(TreeListView), new PropertyMetadata(true, null));


        /// <summary>
        /// Prefix for the saved ColumnWidth and IsVisible entries and the name used in the saved
        /// column order; columns without one are not persisted.
        /// </summary>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
        public static string GetStateKey(DependencyObject obj)
        {
            if (obj == null) return null;
            return (string)obj.GetValue(StateKeyProperty);
        }
        public static void SetStateKey(DependencyObject obj, string stateKey)
        {
            obj.SetValue(StateKeyProperty, stateKey);
        }
        public static readonly DependencyProperty StateKeyProperty =
            DependencyProperty.RegisterAttached("StateKey", typeof(string), typeof(TreeListView), new PropertyMetadata(null, null));


        /// <summary>
        /// Stored on GridViewColumnHeader objects by Header_Click, not on the columns.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public static SortableGridViewColumnSortOrder GetSortOrder(DependencyObject element)
        {
            if (element == null) return SortableGridViewColumnSortOrder.None;
            return (SortableGridViewColumnSortOrder)element.GetValue(SortOrderProperty);
        }
        public static void SetSortOrder(DependencyObject element, SortableGridViewColumnSortOrder sortOrder)
        {
            element.SetValue(SortOrderProperty, sortOrder);
        }
        public static readonly DependencyProperty SortOrderProperty =
            DependencyProperty.RegisterAttached("SortOrder", typeof(SortableGridViewColumnSortOrder), typeof(TreeListView), new PropertyMetadata(SortableGridViewColumnSortOrder.None, null));

        /// <summary>
        /// The column's declared position, stamped before the saved order is restored. Header_Click
        /// passes it to Sorter.SortColumnIndex, so sorting addresses columns by declared position
        /// whatever the user's reordering.
        /// </summary>
        public static readonly DependencyProperty OriginalColumnIndexProperty =
            DependencyProperty.RegisterAttached("OriginalColumnIndex", typeof(int), typeof(TreeListView), new PropertyMetadata(0, null));


        /// <summary>
        /// These four hold a column's width, header style, cell template and selector while it is
        /// hidden, so showing it again restores exactly what was there.
        /// </summary>
        public static readonly DependencyProperty SavedWidthProperty =
            DependencyProperty.RegisterAttached("SavedWidth", typeof(double), typeof(TreeListView), new PropertyMetadata(Double.NaN, null));
        public static readonly DependencyProperty SavedHeaderContainerStyleProperty =
            DependencyProperty.RegisterAttached("SavedHeaderConatinerStyle", typeof(Style), typeof(TreeListView), new PropertyMetadata(null, null));
        public static readonly DependencyProperty SavedCellTemplateProperty =
            DependencyProperty.RegisterAttached("SavedCellTemplate", typeof(DataTemplate), typeof(TreeListView), new PropertyMetadata(null, null));
        public static readonly DependencyProperty SavedCellTemplateSelectorProperty =
            DependencyProperty.RegisterAttached("SavedCellTemplateSelector", typeof(DataTemplateSelector), typeof(TreeListView), new PropertyMetadata(null, null));


        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
        public static double GetDefaultWidth(DependencyObject element)
        {
            if (element == null) return 0;
            return (double)element.GetValue(DefaultWidthProperty);
        }
        public static void SetDefaultWidth(DependencyObject element, double defaultColumnWidth)
        {
            element.SetValue(DefaultWidthProperty, defaultColumnWidth);
        }
        /// <summary>
        /// Defaults to NaN, which as a GridViewColumn width means auto-size. It is the starting
        /// width when nothing is saved, and a user width equal to it removes the saved entry; a NaN
        /// default never compares equal, so any non-zero width is saved.
        /// </summary>
        public static readonly DependencyProperty DefaultWidthProperty =
            DependencyProperty.RegisterAttached("DefaultWidth", typeof(double), typeof(TreeListView), new PropertyMetadata(Double.NaN, null));




        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
        public static double GetMinColWidth(DependencyObject element)
        {
            if (element == null) return 0;
            return (double)element.GetValue(MinColWidthProperty);
        }
        public static void SetMinColWidth(DependencyObject element, double minColumnWidth)
        {
            element.SetValue(MinColWidthProperty, minColumnWidth);
        }
        /// <summary>
        /// Visible columns dragged narrower than this, 28 by default, are widened back to it by
        /// Column_PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty MinColWidthProperty =
            DependencyProperty.RegisterAttached("MinColWidth", typeof(double), typeof(TreeListView), new PropertyMetadata(28.0, null));



        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
        public static bool GetCanShowColumn(DependencyObject element)
        {
            if (element == null) return false;
            return (bool)element.GetValue(CanShowColumnProperty);
        }
        public static void SetCanShowColumn(DependencyObject element, bool canShowColumn)
        {
            element.SetValue(CanShowColumnProperty, canShowColumn);
        }
        /// <summary>
        /// Static permission to show the column: a column is shown only when both this and
        /// InternalIsColumnVisible are true. Changing it re-applies visibility without saving
        /// state.
        /// </summary>
        public static readonly DependencyProperty CanShowColumnProperty =
            DependencyProperty.RegisterAttached("CanShowColumn", typeof(bool), typeof(TreeListView), new PropertyMetadata(true, OnCanShowColumnChanged));

        private static void OnCanShowColumnChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            HandleColumnVisibilityChanged(obj as GridViewColumn, false);
        }

        /// <summary>
        /// State is saved only when the effective visibility changes. Example: with CanShowColumn
        /// false, InternalIsColumnVisible going from true to false gives old false and new false,
        /// so nothing is saved.
        /// </summary>
        private static void OnInternalIsColumnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = GetCanShowColumn(obj) && (bool)e.OldValue;
            var newValue = GetCanShowColumn(obj) && (bool)e.NewValue;
            HandleColumnVisibilityChanged(obj as GridViewColumn, oldValue != newValue);
        }

        /// <summary>
        /// Hides a column by zeroing its width, clearing its cell templates and swapping in
        /// hiddenStyle; shows it by restoring the saved values.
        /// </summary>
        private static void HandleColumnVisibilityChanged(DependencyObject obj, bool shouldSaveState)
        {
            GridViewColumn gridViewColumn = obj as GridViewColumn;
            bool canShow = GetCanShowColumn(gridViewColumn);
            bool internalIsVisible = GetInternalIsColumnVisible(gridViewColumn);

            if (canShow && internalIsVisible)
            {
                // Restores only from the hidden state, so showing an already visible column does
                // not overwrite its width with a stale saved one.
                if (gridViewColumn.HeaderContainerStyle == hiddenStyle)
                {
                    // Restore
                    gridViewColumn.Width = (double)gridViewColumn.GetValue(SavedWidthProperty);
                    gridViewColumn.HeaderContainerStyle = gridViewColumn.GetValue(SavedHeaderContainerStyleProperty) as Style;
                    gridViewColumn.CellTemplate = gridViewColumn.GetValue(SavedCellTemplateProperty) as DataTemplate;
                    gridViewColumn.CellTemplateSelector = gridViewColumn.GetValue(SavedCellTemplateSelectorProperty) as DataTemplateSelector;
                }
            }
            else
            {
                // Saves only when not already hidden, so hiding twice does not replace the saved
                // width with the zero width set below.
                if (gridViewColumn.HeaderContainerStyle != hiddenStyle)
                {
                    // Save
                    gridViewColumn.SetValue(SavedWidthProperty, gridViewColumn.Width);
                    gridViewColumn.SetValue(SavedHeaderContainerStyleProperty, gridViewColumn.HeaderContainerStyle);
                    gridViewColumn.SetValue(SavedCellTemplateProperty, gridViewColumn.CellTemplate);
                    gridViewColumn.SetValue(SavedCellTemplateSelectorProperty, gridViewColumn.CellTemplateSelector);
                }
                // Clearing the templates as well as the width keeps the hidden column's cells from
                // building content.
                gridViewColumn.CellTemplate = null;
                gridViewColumn.CellTemplateSelector = null;
                gridViewColumn.Width = 0;
                gridViewColumn.HeaderContainerStyle = hiddenStyle;
            }
            // The stored value is InternalIsColumnVisible alone, and only for columns allowed to
            // show, so a column blocked by CanShowColumn does not overwrite the user's choice.
            if (shouldSaveState)
            {
                TreeStateManager treeMgr = TreeStateManager.Instance;
                var stateKey = GetStateKey(gridViewColumn);
                if (treeMgr != null && stateKey != null && GetCanShowColumn(gridViewColumn))
                {
                    treeMgr.AddViewAttribute(stateKey + "IsVisible", internalIsVisible);
                }
            }
        }

        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        [AttachedPropertyBrowsableForType(typeof(GridViewColumn))]
        public static bool GetInternalIsColumnVisible(DependencyObject element)
        {
            if (element == null) return false;
            return (bool)element.GetValue(InternalIsColumnVisibleProperty);
        }
        public static void SetInternalIsColumnVisible(DependencyObject element, bool internalIsColumnVisible)
        {
            element.SetValue(InternalIsColumnVisibleProperty, internalIsColumnVisible);
        }

        /// <summary>
        /// The user-controlled half of column visibility, default true; it is persisted per
        /// StateKey and restored in InitializeColumnStateProperties.
        /// </summary>
        public static readonly DependencyProperty InternalIsColumnVisibleProperty =
            DependencyProperty.RegisterAttached("InternalIsColumnVisible", typeof(bool), typeof(TreeListView), new PropertyMetadata(true, OnInternalIsColumnVisibleChanged));


        #endregion

        #region Fields

        /// <summary>
        /// Wraps the current model; null before the first load and after Reload(null).
        /// </summary>
        private TreeRootNode _root;

        #endregion

        #region Properties
        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one and
        /// makes it the ItemsSource; assigning null empties the list.
        /// </summary>
        internal ListViewRowCollection ListViewRows
        {
            get { return listViewRows; }
            set
            {
                if (listViewRows != null) listViewRows.CollectionChanged -= ListViewRows_CollectionChanged;
                listViewRows = value;
                if (listViewRows != null) listViewRows.CollectionChanged += ListViewRows_CollectionChanged;
                ItemsSource = listViewRows;
            }
        }
        private ListViewRowCollection listViewRows;


        /// <summary>
        /// Focused and cleared once the item container generator reports that containers are
        /// generated.
        /// </summary>
        internal TreeNode PendingFocusNode { get; set; }

        /// <summary>
        /// When true, finishing a data load focuses the selected row, provided the window is
        /// active.
        /// </summary>
        public static readonly DependencyProperty SetFocusProperty =
            DependencyProperty.RegisterAttached("SetFocus", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));
        public bool SetFocus
        {
            get { return (bool)GetValue(SetFocusProperty); }
            set { SetValue(SetFocusProperty, value); }
        }
        /// <summary>
        /// Focuses the list first, so focus lands somewhere even when no row is selected or the
        /// selected row's container has not been generated.
        /// </summary>
        private void SetFocusToActiveItemInTree()
        {
            var treeView = this;
            treeView.Focus();

            if (treeView.SelectedIndex < 0) return;
            this.ScrollIntoView(treeView.SelectedItem);
            DependencyObject treeViewItem = treeView.ItemContainerGenerator.ContainerFromIndex(treeView.SelectedIndex);
            var item = treeViewItem as ListBoxItem;
            // After ScrollIntoView the container is usually generated; when it is not, focus stays
            // on the list itself.
            if (treeViewItem != null)
            {
                if (item != null) item.Focus();
            }
        }

        /// <summary>
        /// Returns a new array each call; Cast throws if a selected item is not a TreeNode.
        /// </summary>
        public ICollection<TreeNode> SelectedNodes { get { return SelectedItems.Cast<TreeNode>().ToArray(); } }
        /// <summary>
        /// The first entry of SelectedItems, or null when nothing is selected.
        /// </summary>
        public TreeNode SelectedNode { get { return SelectedItems.Count > 0 ? SelectedItems[0] as TreeNode : null; } }
        #endregion

        #region Constructors

        /// <summary>
        /// Kept in step by OnSelectionChanged: removed nodes are taken out before added nodes are
        /// put in.
        /// </summary>
        private readonly List<TreeNode> selectedItems = new List<TreeNode>();

        /// <summary>
        /// Runs once per type, building the shared hidden header style and pointing the default
        /// style key at this class.
        /// </summary>
        static TreeListView()
        {
            // The only setter collapses the header, so hidden columns show no header cell.
            hiddenStyle = new Style(typeof(GridViewColumnHeader));
            hiddenStyle.Setters.Add(new Setter { Property = UIElement.VisibilityProperty, Value = Visibility.Collapsed });
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TreeListView()
        {
            suspendOnSelectedItemsNotifications = false;
            // Lets a node queued in PendingFocusNode receive focus once its container exists.
            ItemContainerGenerator.StatusChanged += ItemContainerGeneratorStatusChanged;
            // Column state and any model assigned before load are applied in the one-shot Loaded
            // handler.
            Loaded += TreeView_Loaded;
            DataContextChanged += TreeView_DataContextChanged;
        }

        private void TreeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the empty-list pane current on every change. Outside loading, new rows whose model
        /// is already selected cause the whole list selection to be re-synced from the models; for
        /// example, expanding a node whose child model has IsSelected true selects that new row.
        /// </summary>
        private void ListViewRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckHasRows();
            if (!IsDataLoading)
            {
                if (e.NewItems != null)
                {
                    // Checked first so ordinary inserts do not trigger the full pass over all
                    // rows.
                    if (e.NewItems.Cast<TreeNode>().Any(tn => tn.TreeModel.IsSelected))
                    {
                        // Synchronize the selected items from the model into the TreeListView if necessary.
                        var selectedItems = (from TreeNode tn in Items
                                             where tn.TreeModel.IsSelected == true
                                             select tn).ToList();

                        SetSelectedItems(selectedItems);
                    }
                }
            }
        }
        /// <summary>
        /// The pane is shown only when there are no rows, no load is in progress and a model is
        /// set, so with no model at all it stays collapsed.
        /// </summary>
        internal void CheckHasRows()
        {
            // A null row collection counts as zero rows.
            if ((ListViewRows == null ? 0 : ListViewRows.Count) == 0 && !IsDataLoading && Model != null)
            {
                if (_noItemsMessagePane != null)
                {
                    // The named template part must be a TextBlock for the message to be written.
                    if (this.NoRowsDefaultMessage != null) ((TextBlock)_noItemsMessageText).Text = this.NoRowsDefaultMessage;
                    if (_noItemsMessagePane.Visibility != Visibility.Visible)
                    {
                        _noItemsMessagePane.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                if (_noItemsMessagePane != null && _noItemsMessagePane.Visibility != Visibility.Collapsed)
                {
                    _noItemsMessagePane.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs once: the handler removes itself, so reloading the control into the visual tree
        /// does not add column handlers a second time.
        /// </summary>
        private void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            // Columns are set up before the model loads so widths and order are in place when rows
            // are first generated.
            InitializeColumnStateForAllColumns();

            if (initializeModelStorage != null)
            {
                this.Model = initializeModelStorage;
                initializeModelStorage = null;
            }
            // IsLoaded is already true when the pending model is assigned above, so that
            // assignment goes straight to Reload.
            Loaded -= TreeView_Loaded;

        }
        private void TreeView_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= TreeView_Unloaded;
            Dispose();
        }

        /// <summary>
        /// The scroll viewer named "scrollContainer" has its own template, so its named parts can
        /// only be found after it has loaded.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var scrollViewer = GetTemplateChild("scrollContainer") as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.Loaded += sv_Loaded;
            }
        }

        /// <summary>
        /// One-shot: unsubscribes, looks up the empty-list pane and text in the scroll viewer's
        /// template, then applies the current empty state.
        /// </summary>
        private void sv_Loaded(object sender, RoutedEventArgs e)
        {
            var sv = sender as ScrollViewer;
            sv.Loaded -= sv_Loaded;
            _noItemsMessagePane = sv.Template.FindName("noItemsMessagePane", sv) as FrameworkElement;
            _noItemsMessageText = sv.Template.FindName("noItemsMessageText", sv) as FrameworkElement;
            CheckHasRows();
        }

        /// <summary>
        /// Tracks user resizing of a column: enforces the minimum width and saves the width under
        /// StateKey + "ColumnWidth", or removes the saved entry when the width equals the default.
        /// </summary>
        private void Column_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Width")
            {
                var column = sender as GridViewColumn;
                // Hidden columns are skipped, so the zero width set when hiding is neither clamped
                // nor saved.
                if (false == ((bool)column.GetValue(InternalIsColumnVisibleProperty) == true &&
                        (bool)column.GetValue(CanShowColumnProperty) == true))
                    return;
                var mw = GetMinColWidth(column);
                // Setting Width raises this handler again, and that nested call saves the clamped
                // value. Example: dragging to 20 with a minimum of 28 sets 28, and 28 is stored.
                if (!Double.IsNaN(mw) && column.Width < mw)
                    column.Width = mw;

                var colKey = GetStateKey(column);
                var dw = GetDefaultWidth(column);
                if (colKey == null) return;
                var treeMgr = TreeStateManager.Instance;
                if (treeMgr == null) return;
                // A width of zero is never stored, so a saved width always describes a visible
                // column.
                if (dw != column.Width)
                {
                    if (column.Width != 0)
                    {
                        treeMgr.AddViewAttribute(colKey + "ColumnWidth", column.Width);
                    }
                }
                else
                {
                    treeMgr.RemoveViewAttribute(colKey + "ColumnWidth");
                }
            }
        }

        #region Protected Methods
        /// <summary>
        /// While loading, nothing here runs, not even the base call that raises SelectionChanged,
        /// so rebuilds neither notify listeners nor change model flags.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // The model flags and the selectedItems list are updated only while rows are attached.
            if (IsDataLoading) return;
            base.OnSelectionChanged(e);
            if (listViewRows != null)
            {
                // Removed items are handled before added ones, so a node reported in both lists
                // ends up selected.
                foreach (var item in e.RemovedItems)
                {
                    var tn = item as TreeNode;
                    if (tn != null && tn.TreeModel != null)
                    {
                        tn.TreeModel.IsSelected = false;
                        try
                        {
                            selectedItems.Remove(tn);
                        }
                        catch
                        {
                        }
                    }
                }

                foreach (var item in e.AddedItems)
                {
                    var tn = item as TreeNode;
                    if (tn != null && tn.TreeModel != null)
                    {
                        tn.TreeModel.IsSelected = true;
                        try
                        {
                            selectedItems.Add(tn);
                        }
                        catch
                        {
                        }
                        // Focus follows the selection only for a single selection, so extending a
                        // multi-selection does not move focus.
                        if (SelectedItems.Count == 1) SetFocusToActiveItemInTree();
                    }
                }
            }

            // Runs even during suspension, where it returns without publishing anything.
            UpdateSelectedItems();
        }

        /// <summary>
        /// Scrolls while something is dragged near the top or bottom edge, so items outside the
        /// view can be reached.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);
            MakeNextItemVisibleInList(e.GetPosition(this));
        }

        /// <summary>
        /// The header presenter is looked up lazily and cached. When it is missing, 20 is returned
        /// and the lookup is retried on the next call.
        /// </summary>
        double HeaderHeight
        {
            get
            {
                if (m_header == null)
                    m_header = TreeViewHelper.FindVisualChild<GridViewHeaderRowPresenter>(this);

                if (m_header == null)
                {
                    // Used only as a fallback when no header row presenter is found.
                    return 20;
                }

                return m_header.ActualHeight;
            }
        }
        ScrollViewer ScrollViewer
        {
            get
            {
                if (m_scrollViewer == null)
                    m_scrollViewer = TreeViewHelper.FindVisualChild<ScrollViewer>(this);

                return m_scrollViewer;
            }
        }
        GridViewHeaderRowPresenter m_header;
        ScrollViewer m_scrollViewer;

        /// <summary>
        /// With item-based scrolling, VerticalOffset counts rows, so each call moves by one row.
        /// Example: at offset 10 with a 20-high header, a mouse Y of 30 is under 45, so it scrolls
        /// to offset 9.
        /// </summary>
        internal void MakeNextItemVisibleInList(Point mouseLocation)
        {
            if (ScrollViewer != null)
            {
                var offsetNextIndex = 0;

                // The top zone starts at the bottom of the header and is 25 units deep; the bottom
                // zone is the last 25 units of the control.
                if (mouseLocation.Y < 25 + HeaderHeight)
                {
                    offsetNextIndex = (int)(ScrollViewer.VerticalOffset - 1);
                }
                // mouse near bottom of listview; scroll so that next item down is visible
                else if ((ActualHeight - mouseLocation.Y) < 25)
                {
                    offsetNextIndex = (int)(ScrollViewer.VerticalOffset + 1);

                }
                else
                    return;

                // if we actually calculated an item to scroll to, do so
                if (offsetNextIndex >= 0 && offsetNextIndex < Items.Count)
                {
                    // Offsets outside 0 to Items.Count − 1 are ignored, so at offset 0 the upward
                    // step to −1 does nothing.
                    ScrollViewer.ScrollToVerticalOffset(offsetNextIndex);
                }
            }
        }

        /// <summary>
        /// Must be paired with ResumeSelectedItemsNotifications; until then the selection flags,
        /// types and model selection are not updated.
        /// </summary>
        public void SuspendSelectedItemsNotifications()
        {
            suspendOnSelectedItemsNotifications = true;
        }
        /// <summary>
        /// Pass false to skip the catch-up publish when the caller will publish later.
        /// </summary>
        public void ResumeSelectedItemsNotifications(bool updateSelectedItems = true)
        {
            suspendOnSelectedItemsNotifications = false;
            if (updateSelectedItems)
                UpdateSelectedItems();
        }

        /// <summary>
        /// Recomputes MultipleSelected, IsNodeSelected and the selected type properties from
        /// SelectedItems, then hands the selected models to the model root.
        /// </summary>
        public void UpdateSelectedItems()
        {
            if (suspendOnSelectedItemsNotifications) return;
            if (Model != null)
            {
                // Skipped while the model root is disposing, so nothing is pushed into a model
                // that is being torn down.
                if (Model.IsDisposing) return;
            }
            MultipleSelected = SelectedItems != null && SelectedItems.Count > 1;
            IsNodeSelected = SelectedItems != null && SelectedItems.Count > 0;

            if (this.SelectedItems != null)
            {
                // Distinct runtime types of the selected models, in order of first appearance.
                var selectedTypes = this.SelectedItems.OfType<TreeNode>().Select(n => n.TreeModel.GetType()).Distinct().ToList();
                this.SelectedTypes = selectedTypes;
                if (selectedTypes.Count == 0)
                {
                    this.SelectedTypeName = null;
                    this.SelectedType = null;
                }
                else if (selectedTypes.Count == 1)
                {
                    // Type.ToString gives the namespace-qualified type name.
                    this.SelectedTypeName = selectedTypes[0].ToString();
                    this.SelectedType = selectedTypes[0];
                }
                else
                {
                    // For two or more types the nearest class they all derive from is reported, at
                    // worst System.Object.
                    this.SelectedType = GetSelectedType(selectedTypes);
                    this.SelectedTypeName = this.SelectedType == null ? null : this.SelectedType.ToString();
                }
            }
            else
            {
                this.SelectedTypeName = null;
                this.SelectedType = null;
            }

            // Entries that are not TreeNode become null here and match nothing in the intersection
            // below.
            var selectedNodes = new List<TreeNode>(SelectedItems.Count);
            foreach (var i in SelectedItems) selectedNodes.Add(i as TreeNode);

            if (_root != null)
            {
                var rootChildren = _root.AllVisibleChildren;
                // Intersect keeps the order of the first sequence, so the model receives its
                // selected items in visible-tree order. Selected nodes outside AllVisibleChildren
                // are left out.
                IEnumerable<TreeNode> treeNodes = rootChildren.Intersect(selectedNodes);
                if (Model != null) Model.SetSelectedItems(treeNodes.Cast<TreeNode>().Select(s => s.TreeModel).ToList());
            }
        }

        /// <summary>
        /// Finds the nearest class shared by all selected types by trying the first type and then
        /// each of its base classes as a candidate. A candidate is accepted once every selected
        /// type reaches it by walking BaseType. Example: X and Y both deriving directly from Z:
        /// candidate X fails because Y's chain Y, Z, Object never meets X, and candidate Z succeeds
        /// for both.
        /// </summary>
        private static Type GetSelectedType(List<Type> selectedTypes)
        {
            var startingType = selectedTypes[0]; // Pick a type.

            // Initialize
            var commonBase = startingType;

            // Find all matching types for each type.
            var matches = new HashSet<Type>();
            // Each selected type's chain ends at Object, so the Object candidate is always
            // accepted and the loop stops there at the latest.
            while (commonBase != null)
            {
                bool isValidType = true;
                matches.Clear();
                matches.Add(commonBase);
                foreach (var t in selectedTypes)
                {
                    if (!matches.Contains(t))
                    {
                        bool matchFound = false;
                        var currentType = t;
                        var visited = new List<Type>(); // Cache the visited type to add all in the correct order.
                        // Walks the type's base chain until it meets a type already in matches or
                        // runs out of bases.
                        while (currentType != null)
                        {
                            visited.Add(currentType);
                            if (matches.Contains(currentType))
                            {
                                matchFound = true;
                                break;
                            }
                            currentType = currentType.BaseType;
                        }
                        if (matchFound)
                        {
                            foreach (var match in visited) if (!matches.Contains(match)) matches.Add(t);
                        }
                        else
                        {
                            isValidType = false;
                            break;
                        }
                    }
                }
                // The first candidate accepted by every selected type is the closest shared base
                // along the starting type's chain.
                if (isValidType)
                {
                    // This type is shared by all.
                    break;
                }
                // If the type did not match all, go up the chain from this type.
                commonBase = commonBase.BaseType;
            }

            // commonBase becomes null only if the chain runs out without acceptance, in which case
            // the first selected type is returned.
            return commonBase == null ? startingType : commonBase;
        }

        /// <summary>
        /// Detaches the rows, disposes the root node and unhooks the column and header handlers
        /// that InitializeColumnStateForAllColumns added.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    //managed-object disposing code goes here
                    ListViewRows = null;

                    if (_root != null)
                        _root.Dispose();
                    // The flag is set before handler removal, so a second Dispose call does
                    // nothing.
                    _disposed = true;
                    var gv = View as GridView;
                    if (gv != null)
                    {
                        gv.Columns.CollectionChanged -= Columns_CollectionChanged;
                        // A new delegate for the same method compares equal, so RemoveHandler
                        // removes the handler added at load.
                        RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Header_Click));
                        foreach (var col in gv.Columns)
                        {
                            if (GetStateKey(col) != null)
                            {
                                ((INotifyPropertyChanged)col).PropertyChanged -= Column_PropertyChanged;
                            }
                        }
                    }
                    m_header = null;
                    m_scrollViewer = null;
                }
            }
        }

        /// <summary>
        /// Once containers are generated, the pending node is scrolled into view if the list
        /// behaviour asks for it and its container is focused.
        /// </summary>
        private void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated && PendingFocusNode != null)
            {
                // Scrolling is deferred to the next layout pass because the container is not yet
                // in place.
                if (Behaviors.ListViewBehavior.GetIsBroughtIntoViewWhenSelected(this)) ScrollNodeIntoView(PendingFocusNode, true);
                var item = ItemContainerGenerator.ContainerFromItem(PendingFocusNode) as TreeListViewItem;
                if (item != null)
                {
                    item.Focus();
                }
                // Cleared even when no container was found, so a node is tried once only.
                PendingFocusNode = null;
            }
        }

        /// <summary>
        /// With doInvoke false the list scrolls immediately; otherwise the scroll waits for the
        /// next LayoutUpdated. A later deferred call before that pass replaces the target, so only
        /// the last node is scrolled to.
        /// </summary>
        public void ScrollNodeIntoView(TreeNode node, bool doInvoke)
        {
            if (node == null) return;
            if (!doInvoke)
            {
                ScrollIntoView(node);
            }
            else
            {
                nodeToScrollTo = node;
                // Removing before adding keeps a single subscription however many times this is
                // called.
                this.LayoutUpdated -= TreeView_LayoutUpdated;
                LayoutUpdated += TreeView_LayoutUpdated;
            }
        }

        private TreeNode nodeToScrollTo;

        /// <summary>
        /// One-shot: unsubscribes first and clears the target so the next layout pass does nothing.
        /// </summary>
        private void TreeView_LayoutUpdated(object sender, EventArgs e)
        {
            LayoutUpdated -= TreeView_LayoutUpdated;
            if (nodeToScrollTo != null)
            {
                ScrollIntoView(nodeToScrollTo);
            }
            nodeToScrollTo = null;
        }

        /// <summary>
        /// Every row is hosted in a TreeListViewItem, which also counts as its own container.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is TreeListViewItem);
        }

        /// <summary>
        /// Sets the container's Node and prepares it with either the TreeNode or its model. If the
        /// item is not a TreeNode or the element not a TreeListViewItem, base preparation is
        /// skipped entirely.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var tn = item as TreeNode;
            var tli = element as TreeListViewItem;
            var node = tn;
            if (tli != null && node != null)
            {
                tli.Node = tn;
                // Row templates bind to the TreeNode only when UseTreeNodeContext is true;
                // otherwise they bind straight to the model.
                if (this.UseTreeNodeContext)
                {
                    base.PrepareContainerForItemOverride(element, node);
                }
                else
                    base.PrepareContainerForItemOverride(element, node.TreeModel);
            }
        }

        /// <summary>
        /// Children are sorted only when a Sorter is set, its SortColumnIndex is not negative and
        /// it reports sortable children for this model; otherwise model order is kept.
        /// </summary>
        internal IQueryable<ITreeModel> GetSortedChildren(TreeNode treeNode)
        {
            var childTreeModel = treeNode.TreeModel;
            if (Sorter != null && Sorter.SortColumnIndex >= 0 && Sorter.HasSortableChildren(childTreeModel))
            {
                return Sorter.Sort(childTreeModel.Children);
            }

            return childTreeModel.Children.AsQueryable();
        }

        /// <summary>
        /// Re-evaluates filter state for every descendant of the given node, but not for the node
        /// itself. Each child's subtree is evaluated before the child, so a parent's state is
        /// computed after its children's.
        /// </summary>
        private void ApplyFilterToChildrenNodes(TreeNode treeNode)
        {
            if (treeNode.TreeModel == null)
                return;    // Dummy node
            foreach (var node in treeNode.Nodes)
            {
                // Recursing first makes the traversal post-order.
                ApplyFilterToChildrenNodes(node); // Depth-first traversal.
                if (Filter != null) node.EvaluateFilterState();
                if (FilterDelegate != null) node.EvaluateFilterStateDelegate();
                node.ApplyFilterState();
            }
        }

        /// <summary>
        /// Inserts one node's row after the row of its previous visible node, then its visible
        /// children when it is expanded. When the previous node has no row, IndexOf gives −1 and
        /// the node goes to the top.
        /// </summary>
        internal void CreateListViewRow(TreeNode node)
        {
            if (ListViewRows != null)
            {
                // Only acts while rows are attached; during batch loading rows are rebuilt later
                // as a whole.
                var index = ListViewRows.IndexOf(node.PreviousVisibleNode);
                ListViewRows.Insert(index + 1, node);

                if (node.IsExpanded)
                {
                    CreateListViewRows(ListViewRows, node);
                }
            }
        }
        /// <summary>
        /// Inserts the nodes from the parent's AllVisibleChildren directly after the parent's row.
        /// Example: a parent at row 4 with three such nodes puts them at rows 5 to 7.
        /// </summary>
        internal void CreateListViewRows(ListViewRowCollection rowCollection, TreeNode parentNode)
        {
            if (rowCollection != null)
            {
                var index = rowCollection.IndexOf(parentNode);
                // The root has no row of its own, so its index is −1 and its nodes are inserted
                // from row 0; any other parent without a row adds nothing.
                if (index >= 0 || parentNode == _root)
                {
                    IEnumerable<TreeNode> nodes = parentNode.AllVisibleChildren;
                    rowCollection.InsertRange(index + 1, nodes.ToList());
                }
            }
        }

        /// <summary>
        /// Removes the rows counted by VisibleChildrenCount under a node, and the node's own row
        /// when removeParent is true. Example: a node at row 4 with three visible children removes
        /// rows 5 to 7, or rows 4 to 7 with removeParent.
        /// </summary>
        internal void DropListViewRows(TreeNode node, bool removeParent)
        {
            if (ListViewRows != null)
            {
                var index = ListViewRows.IndexOf(node);
                if (index >= 0 || node == _root)
                {
                    // For the root, index −1 is raised to 0, so its rows are removed from the top.
                    var cnt = node.VisibleChildrenCount;
                    if (removeParent)
                        cnt++;
                    else
                        index++;
                    ListViewRows.RemoveRange(index, cnt);
                }
            }
        }

        /// <summary>
        /// Replaces the whole tree: marks loading, drops the old root and rows, and builds a new
        /// expanded root for the model.
        /// </summary>
        private void Reload(ITreeModelRoot model)
        {
            IsDataLoading = true;
            _root = null;
            ListViewRows = null;
            if (model != null)
            {
                // The root node is created even in batch mode, so leaving batch mode can build the
                // rows from it.
                _root = new TreeRootNode(this, model) { IsExpanded = true };
                // In batch mode child nodes and rows are not created here; OnIsBatchLoadingChanged
                // builds the rows when the batch ends.
                if (!IsBatchLoading)
                {
                    _root.CreateChildNodes();
                    var rowCollection = new ListViewRowCollection();
                    CreateListViewRows(rowCollection, _root);

                    if (AutoExpand)
                    {
                        _root.ExpandChildNodes();
                    }

                    // Rows are attached last, so the list sees one ItemsSource change carrying the
                    // full initial set.
                    ListViewRows = rowCollection;
                }
            }
            // Deferred, so model selection is synced into the new rows afterwards.
            IsDataLoading = false;
        }

        /// <summary>
        /// Re-filters the whole tree and rebuilds the rows, keeping the selection. It does nothing
        /// until the control is loaded, has a root and has a DataContext.
        /// </summary>
        private void ApplyFilter()
        {
            if (_root == null || DataContext == null) return;
            if (!IsLoaded) return;
            using (new OperationTimer("Filter"))
            {
                // Selection is remembered by model, because the TreeNode rows are replaced by the
                // rebuild.
                var selectedModels = ListViewRows == null ? null : ListViewRows.Where(rows => rows.IsSelected).Select(rows => rows.TreeModel).ToList();
                IsDataLoading = true;
                ListViewRows = null;
                ApplyFilterToChildrenNodes(_root);
                var rowCollection = new ListViewRowCollection();
                CreateListViewRows(rowCollection, _root);
                ListViewRows = rowCollection;
                if (selectedModels != null)
                {
                    // Rows whose model was selected before are reselected; selected models that
                    // are now filtered out are dropped.
                    ListViewRows.ForEach(item =>
                    {
                        if (selectedModels.Contains(item.TreeModel))
                        {
                            item.IsSelected = true;
                        }
                    });
                }
                IsDataLoading = false;
            }
        }

        /// <summary>
        /// Handles clicks bubbling from any button inside the list, acting only on headers of
        /// sort-enabled columns. Each click cycles the order None to Ascending, Ascending to
        /// Descending and Descending to Ascending, resets the other headers to None, and reloads
        /// the tree.
        /// </summary>
        private void Header_Click(object sender, RoutedEventArgs e)
        {
            var col = e.OriginalSource as GridViewColumnHeader;
            if (col == null) return;     // Filter out when the Scroll Bar part of the Viewer is selected.
            if (!GetIsSortEnabled(col.Column)) return;
            var headerRowPres = VisualTreeHelper.GetParent(col) as GridViewHeaderRowPresenter;

            var sortOrder = (SortableGridViewColumnSortOrder)col.GetValue(SortOrderProperty);
            // Unlike FindText, Sorter has to be set, because the matching header's branch below
            // writes to it.
            switch (sortOrder)
            {
                case SortableGridViewColumnSortOrder.Ascending:
                    sortOrder = SortableGridViewColumnSortOrder.Descending;
                    break;
                case SortableGridViewColumnSortOrder.Descending:
                    sortOrder = SortableGridViewColumnSortOrder.Ascending;
                    break;
                case SortableGridViewColumnSortOrder.None:
                    sortOrder = SortableGridViewColumnSortOrder.Ascending;
                    break;
            }
            for (int i = 0; i < headerRowPres.Columns.Count; i++)
            {
                // Column i's header is read from presenter child i + 1.
                GridViewColumnHeader child = VisualTreeHelper.GetChild(headerRowPres, i + 1) as GridViewColumnHeader;
                if (child == col)
                {
                    child.SetValue(SortOrderProperty, sortOrder);
                    var originalIndex = (int)child.Column.GetValue(OriginalColumnIndexProperty);
                    // The declared column position is passed to the sorter, not the current
                    // display position.
                    Sorter.SortColumnIndex = originalIndex;
                    Sorter.SortOrder = sortOrder;

                }
                else
                    child.SetValue(SortOrderProperty, SortableGridViewColumnSortOrder.None);
            }
            // A full Reload rebuilds every node so GetSortedChildren applies the new order
            // throughout.
            Reload(Model);


        }

        /// <summary>
        /// Builds the key for the saved column order from the StateKey of the column whose
        /// OriginalColumnIndex is 0. Example: a first column with StateKey "Name" gives
        /// "_columnIndexStateKey_Name". Without such a column the bare prefix is returned.
        /// </summary>
        private static string GetColumnIndexKey(GridView gv)
        {
            for (int i = 0; i < gv.Columns.Count; i++)
            {
                if ((int)gv.Columns[i].GetValue(OriginalColumnIndexProperty) == 0)
                {
                    return _columnIndexStateKey + "_" + GetStateKey(gv.Columns[i]);
                }
            }
            return _columnIndexStateKey;
        }

        #region GridView
        /// <summary>
        /// Set while a queued corrective Move is pending, so the change events it raises are
        /// ignored.
        /// </summary>
        bool handlingCollectionChanged;
        /// <summary>
        /// Keeps the first column fixed and saves any other reordering. A move into or out of index
        /// 0 is reversed by a queued Move(new, old); for example a drag from 3 to 0 is undone by
        /// Move(0, 3).
        /// </summary>
        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (handlingCollectionChanged) return;

            var gv = View as GridView;
            if (gv == null) return;
            var os = e.OldStartingIndex;
            var ns = e.NewStartingIndex;
            // Moving a collection while its CollectionChanged event is being raised is not
            // allowed, so the reversal is queued on the dispatcher.
            if (os == 0 || ns == 0)
            {
                if (ns < 0)
                {
                    ++os;
                    ++ns;
                }

                handlingCollectionChanged = true;
                // The flag is cleared inside the queued action, after the corrective Move has
                // raised its own event.
                gv.Dispatcher.BeginInvoke((Action)(() =>
                {
                    gv.Columns.Move(ns, os);
                    handlingCollectionChanged = false;
                }));

                return;
            }
            // The saved order is the list of StateKeys in display order; columns without a key
            // contribute null entries.
            var columns = new List<string>();
            for (var i = 0; i < gv.Columns.Count; i++)
            {
                var col = gv.Columns[i];
                columns.Add(GetStateKey(col));
            }

            // InitializeGridViewColumnOrder reads the list saved here to restore the order at the
            // next load.
            TreeStateManager.Instance.AddViewAttribute(GetColumnIndexKey(gv), columns);
        }

        /// <summary>
        /// Restores column order first, then each column's width and visibility, and only then
        /// subscribes to column changes, so the restoring moves are neither reversed nor saved
        /// again.
        /// </summary>
        private void InitializeColumnStateForAllColumns()
        {
            var gv = View as GridView;
            if (gv != null)
            {
                InitializeGridViewColumnOrder(gv);
                foreach (var col in gv.Columns)
                {
                    InitializeColumnStateProperties(gv, col);
                }

                // Subscribed after the restore, because the Clear and Add calls in
                // InitializeGridViewColumnOrder would otherwise be handled as user moves.
                gv.Columns.CollectionChanged += Columns_CollectionChanged;
                AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Header_Click));
            }
        }

        /// <summary>
        /// Applies saved width and visibility to one column, then starts tracking its width. The
        /// width is set before the PropertyChanged subscription, so loading it does not save it
        /// again.
        /// </summary>
        private void InitializeColumnStateProperties(GridView gv, GridViewColumn col)
        {
            var colKey = GetStateKey(col);
            if (gv.ColumnHeaderContextMenu != null)
                gv.ColumnHeaderContextMenu.DataContext = gv.Columns;

            // The first displayed column can never be hidden.
            if (gv.Columns[0] == col)
                SetIsHideEnabled(col, false);

            // DefaultWidth is the fallback when no saved width exists or the saved value is not a
            // double.
            double colWidth = (double)col.GetValue(DefaultWidthProperty);
            if (colKey != null)
            {
                // Show is determined per static configuration
                if (colKey == _columnShownPerCanShowColumn)
                {
                    // This path returns early and does its own width, visibility and subscription
                    // handling.
                    HandleShowPerCanShowColumnStateKey(colKey, col);
                    return;
                }

                // Saved values are used only when they are of the expected type; anything else is
                // ignored.
                var width = TreeStateManager.Instance.GetViewAttribute(colKey + "ColumnWidth");
                if (width != null && width is double)
                    colWidth = (double)width;
            }
            col.Width = colWidth;

            if (colKey != null)
            {
                var isVisible = TreeStateManager.Instance.GetViewAttribute(colKey + "IsVisible");
                // Setting a value that differs from the current one raises the change callback,
                // which hides or shows the column and saves the state.
                if (isVisible != null && isVisible is bool)
                    col.SetValue(InternalIsColumnVisibleProperty, (bool)isVisible);
            }

            // Called directly as well, because an unchanged value raises no callback, for example
            // when CanShowColumn is false from the start.
            HandleColumnVisibilityChanged(col, false);
            ((INotifyPropertyChanged)col).PropertyChanged += Column_PropertyChanged;
        }

        /// <summary>
        /// Stamps each column's declared position, then reorders the columns to the saved StateKey
        /// order. Example: declared [Name, Size, Date] with saved [Date, Name] becomes [Date, Name,
        /// Size]: saved keys come first, unknown keys are skipped, and the remaining columns are
        /// appended in declared order.
        /// </summary>
        private static void InitializeGridViewColumnOrder(GridView gv)
        {
            // The key is read before stamping; on a first load every OriginalColumnIndex is still
            // 0, so the key comes from the first declared column.
            var columns = TreeStateManager.Instance.GetViewAttribute(GetColumnIndexKey(gv)) as List<string>;
            for (var i = 0; i < gv.Columns.Count; i++)
            {
                // Stamped before any reordering, so OriginalColumnIndex always holds the declared
                // position.
                gv.Columns[i].SetValue(OriginalColumnIndexProperty, i);
            }
            if (columns != null)
            {
                // Columns are taken out and re-added in saved order, which leaves unmatched
                // columns in cols for the append below.
                var cols = gv.Columns.ToList();
                gv.Columns.Clear();
                foreach (var key in columns)
                {
                    var col = cols.FirstOrDefault(c => GetStateKey(c) == key);
                    if (col != null)
                    {
                        cols.Remove(col);
                        gv.Columns.Add(col);
                    }
                }

                // Columns missing from the saved list, such as ones declared since it was saved,
                // go to the end.
                foreach (var col in cols)
                {
                    gv.Columns.Add(col);
                }
            }
        }


        /// <summary>
        /// Every column with this shared state key reads and writes the same IsVisible and
        /// ColumnWidth entries. A column allowed to show gets its saved width and visibility;
        /// otherwise it is forced invisible.
        /// </summary>
        private void HandleShowPerCanShowColumnStateKey(string stateKey, GridViewColumn col)
        {
            if (GetCanShowColumn(col))
            {
                var tsm = TreeStateManager.Instance;
                var isVisible = tsm.GetViewAttribute(stateKey + "IsVisible");
                var colWidth = tsm.GetViewAttribute(stateKey + "ColumnWidth");

                // A missing or non-double saved width falls back to DefaultWidth.
                if (colWidth == null)
                    col.Width = (double)col.GetValue(DefaultWidthProperty);
                else
                    col.Width = colWidth is double ? (double)colWidth : (double)col.GetValue(DefaultWidthProperty);

                if (isVisible != null && isVisible is bool)
                    col.SetValue(InternalIsColumnVisibleProperty, (bool)isVisible);
            }
            else
            {
                col.SetValue(InternalIsColumnVisibleProperty, false);
            }
            // Seeding SavedWidth lets a column that starts hidden be shown later at this width.
            col.SetValue(SavedWidthProperty, col.Width);
            ((INotifyPropertyChanged)col).PropertyChanged += Column_PropertyChanged;
        }
        #endregion

        /// <summary>
        /// Disposes the managed state once; calls after the first do nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
    #endregion
}
