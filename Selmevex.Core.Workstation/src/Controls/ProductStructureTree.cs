/*
 * Shows the tree object provider's objects as rows of a tree list view, each row a TreeObjectNode
 * that builds its own children, all under a ProductStructureRoot that UpdateTree makes the new
 * Model. Selection runs both ways: rows the user picks go through the root to OnRowsSelected and
 * into the IBasicSelection, and selection changes set IsSelected on every node, with
 * settingSelection stopping each direction from echoing the other. PauseUpdates and ResumeUpdates
 * nest, and a rebuild asked for while paused runs once, when the last pause ends. A drag carries
 * the source entity id under a private data format, and handlers of the drag events decide whether
 * it is allowed and what it does.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.CustomEventArgs;
using Selmevex.Core.Workstation.Controllers;
using Zaltaren.Controls.WPFTreeListView;

namespace Selmevex.Core.Controls.Workstation
{
    /// <summary>
    /// The filters the product-structure tree offers its user: all objects, all but the deleted
    /// ones, all but the hidden ones.
    /// </summary>
    public static class SimpleTreeFilters
    {
        /// <summary>
        /// Only a TreeObject can count as deleted; any other ITreeObject always passes this filter.
        /// </summary>
        public static readonly Func<ITreeObject, bool> ExcludeDeleted = treeObject => !(treeObject is TreeObject o && o.IsDeleted);

        /// <summary>
        /// Partly hidden objects still pass; only fully hidden ones fail.
        /// </summary>
        public static readonly Func<ITreeObject, bool> ExcludeHidden = treeObject => treeObject.Visibility != EHideFlag.Hidden;
    }

    /// <summary>
    /// The product-structure (assembly) tree: the tree object provider's objects in a tree list
    /// with a name column and optional number and image columns. Its rows follow the selection
    /// both ways; its keys go to the shortcut key handler; its context menu (WinForms) opens on a
    /// right click; an object dragged onto another asks (TreeDragOverNode) and tells
    /// (TreeDragDropOccurred) what is dragged where, when drag and drop is enabled.
    /// </summary>
    public class ProductStructureTree : TreeListView, ISelmevexTreeControl, ISelmevexTreeControlObsolete
    {
        /// <summary>
        /// The data format a drag stores the source entity id under; DragArgs reads it back by the
        /// same name, so drags from elsewhere give no event.
        /// </summary>
        private const string TreeObjectFormat = "SelmevexTreeObjectId";
        private readonly GridView gridView = new GridView();
        /// <summary>
        /// Keyed by property name; a column is kept here while it is hidden, so VisibleColumns can
        /// add it back.
        /// </summary>
        private readonly Dictionary<string, GridViewColumn> optionalColumns = new Dictionary<string, GridViewColumn>();
        /// <summary>
        /// The converters of the image columns: UpdateImageInfo sets the index they show,
        /// UpdateTree hands them the image list.
        /// </summary>
        private readonly List<ImageColumn> imageColumns = new List<ImageColumn>();
        private IBasicSelection selection;
        /// <summary>
        /// How many PauseUpdates calls have no ResumeUpdates yet; UpdateTree rebuilds only at zero.
        /// </summary>
        private int pauseCount;
        private bool rebuildWhenResumed;
        /// <summary>
        /// True while one direction of the selection sync is running, so the other direction
        /// ignores the change it causes.
        /// </summary>
        private bool settingSelection;
        /// <summary>
        /// Where the left button went down; OnPreviewMouseMove measures the drag distance from
        /// here.
        /// </summary>
        private Point dragStart;

        public ProductStructureTree()
        {
            View = gridView;
            // A WinForms strip, shown by OnMouseRightButtonUp only when something has added items
            // to it.
            ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            // Drag and drop is off until DragAndDropEnabled is set.
            AllowDrop = false;
        }

        public event EventHandler FilterChanged;
        public event EventHandler<SelmevexTreeDragDropEventArgs> TreeDragOverNode;
        public event EventHandler<SelmevexTreeDragDropEventArgs> TreeDragDropOccurred;

        /// <summary>The images of the column headers and of the image columns.</summary>
        public System.Windows.Forms.ImageList ColumnsImageList { get; set; }

        /// <summary>The images of the rows, by kind of object and visibility.</summary>
        public System.Windows.Forms.ImageList SelectImageList { get; set; }

        public System.Windows.Forms.ContextMenuStrip ContextMenuStrip { get; }

        public IKeyHandler ShortcutKeyHandler { get; set; }

        /// <summary>What was copied or cut in the tree, to be pasted; null while restructuring is off.</summary>
        public CadTransformerClipboardInfo Clipboard { get; set; }

        public ITreeObjectProvider TreeObjectProvider { get; set; }

        public Func<ITreeObject, bool> TreeVisibilityFilter { get; set; }

        public bool DragAndDropEnabled
        {
            get => AllowDrop;
            set => AllowDrop = value;
        }

        public IBasicSelection Selection
        {
            get => selection;
            set
            {
                // The old selection is unsubscribed before the new one is subscribed, so only the
                // current selection drives the rows.
                if (selection != null)
                    selection.SelectionChanged -= Selection_SelectionChanged;
                selection = value;
                if (selection != null)
                    selection.SelectionChanged += Selection_SelectionChanged;
            }
        }

        /// <summary>
        /// The optional columns shown, by property name, separated by ';'.
        /// </summary>
        public string VisibleColumns
        {
            // Lists only optional columns that are in the view now; the name and image columns
            // never appear, since they are not in optionalColumns.
            get => string.Join(";", optionalColumns.Where(c => gridView.Columns.Contains(c.Value)).Select(c => c.Key));
            set
            {
                // Null counts as empty and hides every optional column; empty entries and unknown
                // names are ignored. Given "PolygonCount;;FaceCount", those two columns are shown
                // and all other optional columns are hidden.
                var shown = new HashSet<string>((value ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                foreach (var column in optionalColumns)
                    ShowColumn(column.Value, shown.Contains(column.Key));
            }
        }

        #region Columns

        /// <summary>
        /// The first column: the expander, the object's image and the property's text.
        /// </summary>
        public void AddTheNameColumn(string propertyName)
        {
            var cell = new FrameworkElementFactory(typeof(StackPanel));
            cell.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            cell.AppendChild(new FrameworkElementFactory(typeof(RowExpander)));
            var image = new FrameworkElementFactory(typeof(Image));
            // Binds to the Icon each TreeObjectNode sets from RowImage when it is built.
            image.SetBinding(Image.SourceProperty, new Binding(nameof(TreeObjectNode.Icon)));
            cell.AppendChild(image);
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(propertyName));
            cell.AppendChild(text);
            // The header's context menu carries the filter choices built by FilterMenu.
            var header = new GridViewColumnHeader { Content = "Name", ContextMenu = FilterMenu() };
            // Inserting at index 0 keeps the name column first, whichever column was added before
            // it.
            gridView.Columns.Insert(0, new GridViewColumn { Header = header, CellTemplate = new DataTemplate { VisualTree = cell } });
        }

        /// <summary>
        /// An optional column of a number, its header the image of the column image list.
        /// </summary>
        public void AddNumberColumn(string header, string propertyName, bool visible, int imageIndex)
        {
            // The header is the column image when one can be found, else the plain text.
            var column = new GridViewColumn { Header = ColumnHeader(header, imageIndex), DisplayMemberBinding = new Binding(propertyName) };
            // Registering the column under its property name is what lets VisibleColumns show or
            // hide it later.
            optionalColumns[propertyName] = column;
            ShowColumn(column, visible);
        }

        /// <summary>
        /// A column that shows an image of the column image list where the property is true.
        /// </summary>
        public void AddTheImageColumn(string header, string propertyName, bool imageRight, int imageIndex)
        {
            // Each image column gets its own converter; its Images stay null, and the column
            // empty, until UpdateTree runs.
            var imageColumn = new ImageColumn { ImageIndex = imageIndex };
            imageColumns.Add(imageColumn);
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetValue(FrameworkElement.HorizontalAlignmentProperty, imageRight ? HorizontalAlignment.Right : HorizontalAlignment.Left);
            image.SetBinding(Image.SourceProperty, new Binding(propertyName) { Converter = imageColumn });
            // Image columns are not registered as optional, so they are always shown and
            // VisibleColumns never names them.
            gridView.Columns.Add(new GridViewColumn { Header = header, CellTemplate = new DataTemplate { VisualTree = image } });
        }

        /// <summary>
        /// The image columns show the image of the kind of action given (the one the user works
        /// with in the inspector).
        /// </summary>
        public void UpdateImageInfo(ECadCommandType commandType)
        {
            int index;
            // Maps the command kind to an index in the column image list: Tessellate gives 2, a
            // kind not listed gives 5.
            switch (commandType)
            {
                case ECadCommandType.RestructureProduct:
                case ECadCommandType.Delete:
                    index = 0;
                    break;
                case ECadCommandType.AddAttributes:
                case ECadCommandType.ChangeAttributes:
                    index = 1;
                    break;
                case ECadCommandType.Tessellate:
                    index = 2;
                    break;
                case ECadCommandType.AddAnnotations:
                    index = 3;
                    break;
                case ECadCommandType.InspectionPlanning:
                    index = 4;
                    break;
                default:
                    index = 5;
                    break;
            }

            foreach (ImageColumn column in imageColumns)
                column.ImageIndex = index;
            // The converters are only called again when the items are refreshed, so without this
            // the old images would stay.
            Items.Refresh();
        }

        public void AutosizeColumns()
        {
            foreach (GridViewColumn column in gridView.Columns)
            {
                // Setting the width to 0 and then back to NaN makes the column measure its content
                // again; setting NaN alone over NaN would change nothing.
                column.Width = 0;
                column.Width = double.NaN;
            }
        }

        /// <summary>
        /// The rows of the objects the query or search found are drawn in this colour.
        /// </summary>
        public void SetHighlightColor(System.Drawing.Color color)
        {
            // Replaces the system highlight brush for this control only; the colour's alpha is
            // dropped.
            Resources[SystemColors.HighlightBrushKey] = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
        }

        private object ColumnHeader(string header, int imageIndex)
        {
            // Without an image list, or with an index out of range, no image is made and the
            // header falls back to text.
            var image = ColumnsImageList != null && imageIndex >= 0 && imageIndex < ColumnsImageList.Images.Count
                ? ToImageSource(ColumnsImageList.Images[imageIndex])
                : null;
            // The tooltip keeps the header text visible when the image replaces it.
            return image == null ? (object)header : new Image { Source = image, ToolTip = header };
        }

        private void ShowColumn(GridViewColumn column, bool show)
        {
            // Adds only when absent, so showing twice never duplicates the column; hiding a column
            // that is not shown changes nothing.
            if (show && !gridView.Columns.Contains(column))
                gridView.Columns.Add(column);
            else if (!show)
                gridView.Columns.Remove(column);
        }

        private ContextMenu FilterMenu()
        {
            var menu = new ContextMenu();
            // Each item, when clicked, stores its filter, applies it and raises FilterChanged.
            void Add(string text, Func<ITreeObject, bool> filter)
            {
                var item = new MenuItem { Header = text };
                item.Click += (sender, e) =>
                {
                    TreeVisibilityFilter = filter;
                    RefreshTreeFilter();
                    FilterChanged?.Invoke(this, EventArgs.Empty);
                };
                menu.Items.Add(item);
            }

            // A null filter means no row is filtered out.
            Add("Show All Items", null);
            Add("Hide Deleted Items", SimpleTreeFilters.ExcludeDeleted);
            Add("Hide Hidden Items", SimpleTreeFilters.ExcludeHidden);
            return menu;
        }

        /// <summary>
        /// Only bitmaps are converted; any other image gives null and so no image is shown.
        /// </summary>
        private static ImageSource ToImageSource(System.Drawing.Image image) =>
            image is System.Drawing.Bitmap bitmap ? ImageHelpers.ConvertImageToBitmapImage(bitmap, ImageFormat.Png) : null;

        /// <summary>
        /// Turns a true value into the image of the column image list the column shows.
        /// </summary>
        private class ImageColumn : IValueConverter
        {
            public int ImageIndex;
            public System.Windows.Forms.ImageList Images;

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                value is true && Images != null && ImageIndex < Images.Images.Count ? ToImageSource(Images.Images[ImageIndex]) : null;

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                throw new NotSupportedException();
        }

        #endregion

        #region Rows

        /// <summary>
        /// Builds the rows again from the tree object provider's objects.
        /// </summary>
        public void UpdateTree()
        {
            // While paused, the rebuild is only remembered; ResumeUpdates runs it later.
            if (pauseCount > 0)
            {
                rebuildWhenResumed = true;
                return;
            }

            // Image columns get the current column image list here, so an image list set after
            // this is used only from the next rebuild.
            foreach (ImageColumn column in imageColumns)
                column.Images = ColumnsImageList;
            var root = new ProductStructureRoot(this);
            // Only a TreeObjectProvider supplies rows; with no provider, or another kind of
            // provider, the tree is left empty.
            if (TreeObjectProvider is TreeObjectProvider provider)
            {
                foreach (TreeObject treeObject in provider.RootObjects)
                    root.Children.Add(new TreeObjectNode(treeObject, this));
            }

            // The new root replaces every old row; each TreeObjectNode builds its whole subtree
            // when it is made.
            Model = root;
            RefreshTreeFilter();
        }

        public void RefreshTreeFilter()
        {
            // Captured at the time of the call, so a later change to TreeVisibilityFilter takes
            // effect only at the next RefreshTreeFilter.
            Func<ITreeObject, bool> filter = TreeVisibilityFilter;
            // With no filter, and for rows that are not TreeObjectNodes, the state is Include; a
            // row that fails the filter gets OnlyWithChildren.
            FilterDelegate = model => filter == null || !(model is TreeObjectNode node) || filter(node.TreeObject)
                ? TreeListViewFilterState.Include
                : TreeListViewFilterState.OnlyWithChildren;
        }

        public void PauseUpdates() => pauseCount++;

        public void ResumeUpdates()
        {
            // Extra resumes at zero are ignored; the rebuild runs only when the last pause ends
            // and an UpdateTree call was deferred.
            if (pauseCount > 0 && --pauseCount == 0 && rebuildWhenResumed)
            {
                rebuildWhenResumed = false;
                UpdateTree();
            }
        }

        internal ImageSource RowImage(TreeObject treeObject)
        {
            int baseIndex;
            EntityType type = treeObject.CadEntityType;
            // The flags are tested in this order and the first match wins; an assembly with no
            // parent is the root and uses a base of its own.
            if ((type & EntityType.AssemblyOccurrence) != 0)
                baseIndex = treeObject.Parent == null ? 0 : 3;
            else if ((type & EntityType.PartOccurrence) != 0)
                baseIndex = 6;
            else if ((type & EntityType.GdtOccurrence) != 0)
                baseIndex = 9;
            else if ((type & EntityType.ViewOccurrence) != 0)
                baseIndex = 12;
            else if ((type & EntityType.SupplementalGeometryOccurrence) != 0)
                baseIndex = 15;
            else if ((type & EntityType.OverlayTextBoxOccurrence) != 0)
                baseIndex = 18;
            else
                return null;
            // Each kind has three images in a row: visible, partial, then any other state. A
            // partly hidden part occurrence gives 6 + 1 = 7, and a hidden root assembly gives 0 +
            // 2 = 2.
            int index = baseIndex + (treeObject.Visibility == EHideFlag.Visible ? 0 : treeObject.Visibility == EHideFlag.Partial ? 1 : 2);
            // With no image list, or an index past its end, the row has no image.
            return SelectImageList != null && index < SelectImageList.Images.Count ? ToImageSource(SelectImageList.Images[index]) : null;
        }

        /// <summary>
        /// The rows the user selects become the selection.
        /// </summary>
        internal void OnRowsSelected(IEnumerable<ITreeModel> rows)
        {
            // Ignores row changes made by Selection_SelectionChanged, so it does not write them
            // back into the selection.
            if (settingSelection || selection == null)
                return;
            settingSelection = true;
            try
            {
                // Rows that are not TreeObjectNodes are skipped; the whole selection is replaced,
                // so an empty row set gives an empty selection.
                selection.MakeCurrentSelection(rows.OfType<TreeObjectNode>()
                    .Select(node => RichSelection.MakeSelectedItemFromOccurrence(node.TreeObject.Entity)).ToArray());
            }
            finally
            {
                settingSelection = false;
            }
        }

        private void Selection_SelectionChanged(object sender, SelectionChangedEventArgs<ISelectedItem> e)
        {
            // Does nothing before UpdateTree has set a ProductStructureRoot as the model.
            if (settingSelection || !(Model is ProductStructureRoot root))
                return;
            settingSelection = true;
            try
            {
                // Rows are matched by entity id, and every row is set, so rows not in the
                // selection are deselected.
                var selected = new HashSet<int>(selection.Select(item => item.EntityId));
                foreach (TreeObjectNode node in root.AllNodes.OfType<TreeObjectNode>())
                    node.IsSelected = selected.Contains(node.TreeObject.EntityId);
            }
            finally
            {
                settingSelection = false;
            }
        }

        #endregion

        #region Keys, menu, drag and drop

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Turns the WPF key into a WinForms Keys value; with Alt held, WPF reports Key.System
            // and the real key is in SystemKey.
            var key = (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(e.Key == Key.System ? e.SystemKey : e.Key);
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                key |= System.Windows.Forms.Keys.Control;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                key |= System.Windows.Forms.Keys.Shift;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
                key |= System.Windows.Forms.Keys.Alt;
            // A key the shortcut handler takes is marked handled and never reaches the tree's own
            // key handling.
            if (ShortcutKeyHandler != null && ShortcutKeyHandler.HandleKeys(key))
                e.Handled = true;
            else
                base.OnKeyDown(e);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            if (ContextMenuStrip.Items.Count == 0)
                return;
            // The WinForms strip takes screen coordinates, so the mouse position is converted
            // first.
            Point screen = PointToScreen(e.GetPosition(this));
            ContextMenuStrip.Show((int)screen.X, (int)screen.Y);
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            dragStart = e.GetPosition(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (!DragAndDropEnabled || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(this) - dragStart;
            // A drag starts only once the mouse has moved at least the system's minimum drag
            // distance along one of the axes.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            // Only a press on a row starts a drag; the data is just the row's entity id.
            if (NodeAt(e.OriginalSource) is TreeObjectNode source)
                DragDrop.DoDragDrop(this, new DataObject(TreeObjectFormat, source.TreeObject.EntityId), DragDropEffects.Move | DragDropEffects.Copy);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Handlers may set AllowDrop and IsCopy on the arguments; the cursor effect follows
            // them.
            SelmevexTreeDragDropEventArgs args = DragArgs(e);
            if (args != null)
                TreeDragOverNode?.Invoke(this, args);
            // Without arguments, or when no handler allowed the drop, no drop is offered here.
            e.Effects = args != null && args.AllowDrop ? (args.IsCopy ? DragDropEffects.Copy : DragDropEffects.Move) : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            SelmevexTreeDragDropEventArgs args = DragArgs(e);
            if (args != null)
            {
                // The drop is checked again with TreeDragOverNode, and TreeDragDropOccurred is
                // raised only if it is still allowed.
                TreeDragOverNode?.Invoke(this, args);
                if (args.AllowDrop)
                    TreeDragDropOccurred?.Invoke(this, args);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Ctrl copies what is dragged, Ctrl+Shift copies it deep; else it is moved.
        /// </summary>
        private SelmevexTreeDragDropEventArgs DragArgs(DragEventArgs e)
        {
            // Null when drag and drop is off, when the data holds no id in this tree's format, or
            // when the pointer is not over a row.
            if (!DragAndDropEnabled || !(e.Data.GetData(TreeObjectFormat) is int sourceId) || !(NodeAt(e.OriginalSource) is TreeObjectNode target))
                return null;
            bool copy = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
            // The last flag is true only with both Ctrl and Shift held: Ctrl+Shift gives copy and
            // true, Shift alone gives a move.
            return new SelmevexTreeDragDropEventArgs(sourceId, target.TreeObject.EntityId, copy, copy && (e.KeyStates & DragDropKeyStates.ShiftKey) != 0);
        }

        /// <summary>
        /// The row is found through the data context of the element under the pointer; any other
        /// source gives null.
        /// </summary>
        private static ITreeModel NodeAt(object originalSource) => (originalSource as FrameworkElement)?.DataContext as ITreeModel;

        #endregion

        /// <summary>
        /// The tree's root: it passes the rows the user selects on to the tree.
        /// </summary>
        private class ProductStructureRoot : TreeModelRoot
        {
            private readonly ProductStructureTree tree;

            public ProductStructureRoot(ProductStructureTree tree)
            {
                this.tree = tree;
            }

            /// <summary>
            /// This override is how row selection made in the tree list reaches the selection.
            /// </summary>
            protected override void OnSelectedItemsChanged(IList<ITreeModel> selectedItems) => tree.OnRowsSelected(selectedItems);
        }
    }

    /// <summary>
    /// A row of the product-structure tree: a tree object, with the columns' properties.
    /// </summary>
    public class TreeObjectNode : TreeModelBase
    {
        private readonly ProductStructureTree tree;

        public TreeObjectNode(TreeObject treeObject, ProductStructureTree tree)
        {
            TreeObject = treeObject;
            this.tree = tree;
            SetDisplayName(treeObject.DisplayName, false);
            // The icon is set once here, so a new SelectImageList shows only after UpdateTree
            // builds the rows again.
            SetIcon(tree.RowImage(treeObject), false);
            // New rows start out with the selection state stored on the tree object.
            IsSelected = treeObject.IsSelected;
            foreach (TreeObject child in treeObject.Children)
                Children.Add(new TreeObjectNode(child, tree));
        }

        public TreeObject TreeObject { get; }

        /// <summary>
        /// These are the property names the number and image columns can bind to.
        /// </summary>
        public bool HasSticker => TreeObject.HasSticker;
        public int PostDeleteUseCount => TreeObject.PostDeleteUseCount;
        public int PolygonCount => TreeObject.PolygonCount;
        public int FaceCount => TreeObject.FaceCount;
    }
}
