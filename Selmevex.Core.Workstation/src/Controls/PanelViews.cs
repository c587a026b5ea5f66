/*
 * Builds the workstation's panels in code from a few helpers that make lists, tables, button rows
 * and stacked layouts. Every binding path is a view model property name taken with nameof, and the
 * bindings resolve against the DataContext that each ViewModel property sets later. The
 * transformation inspector has one tab per recipe command and keeps the active command name and
 * the selected tab in step in both directions. The document viewer shows the page images of the
 * selected documents and builds those images once per document.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation;
using Selmevex.Core.Workstation.Interfaces;

namespace Selmevex.Core.Controls.Workstation
{
    /// <summary>
    /// The parts the panels are made of: lists, tables and buttons bound to a view model.
    /// </summary>
    internal static class PanelParts
    {
        public static ListBox List(string items, string display, string selected = null)
        {
            // DisplayMemberPath shows that property of each item; the items and selection bind
            // against the DataContext once it is set.
            var list = new ListBox { DisplayMemberPath = display };
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(items));
            // The selection binding is two-way so the view model sees the user's choice. Without a
            // path the list has no selection binding.
            if (selected != null)
                list.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(selected) { Mode = BindingMode.TwoWay });
            return list;
        }

        public static DataGrid Table(string items, string selected = null, bool readOnly = true)
        {
            // Columns are generated from the item type's public properties. CanUserAddRows is
            // false, so even an editable table shows no blank new row.
            var table = new DataGrid { AutoGenerateColumns = true, IsReadOnly = readOnly, CanUserAddRows = false };
            table.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(items));
            if (selected != null)
                table.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(selected) { Mode = BindingMode.TwoWay });
            return table;
        }

        /// <summary>
        /// A row of buttons, each given as its text and the path of its command.
        /// </summary>
        public static WrapPanel Buttons(params string[] textsAndCommands)
        {
            var panel = new WrapPanel();
            // Strings are read as text and path pairs. A trailing text with no command path is
            // dropped; for example, five strings give two buttons.
            for (int i = 0; i + 1 < textsAndCommands.Length; i += 2)
            {
                var button = new Button { Content = textsAndCommands[i], Margin = new Thickness(2) };
                // The Command binds to the path on the DataContext, so WPF enables each button
                // according to its command's CanExecute.
                button.SetBinding(System.Windows.Controls.Primitives.ButtonBase.CommandProperty, new Binding(textsAndCommands[i + 1]));
                panel.Children.Add(button);
            }

            return panel;
        }

        /// <summary>
        /// The parts above one another, the last filling what is left.
        /// </summary>
        public static DockPanel Stack(params UIElement[] parts)
        {
            var panel = new DockPanel();
            foreach (UIElement part in parts)
            {
                // Every part except the last docks to the top. The last is left undocked and fills
                // the remaining space, because DockPanel fills with its last child by default.
                if (part != parts.Last())
                    DockPanel.SetDock(part, Dock.Top);
                panel.Children.Add(part);
            }

            return panel;
        }

        /// <summary>
        /// Returns the same element, enabled only while the bound value is true; WPF disables its
        /// children along with it.
        /// </summary>
        public static UIElement Enabled(UIElement part, string path)
        {
            BindingOperations.SetBinding(part, UIElement.IsEnabledProperty, new Binding(path));
            return part;
        }
    }

    /// <summary>The Views panel: the user views, with their commands.</summary>
    public class ViewsView : UserControl, IViewsView
    {
        public ViewsView()
        {
            // The buttons and the list bind to ViewsViewModel properties by name. The list shows
            // each item's ViewName and writes the choice to SelectedItem.
            Content = PanelParts.Stack(
                PanelParts.Buttons("Capture", nameof(ViewsViewModel.CaptureCommand), "Update", nameof(ViewsViewModel.AddCommand),
                    "Delete", nameof(ViewsViewModel.DeleteCommand), "Default", nameof(ViewsViewModel.SetAsDefaultCommand),
                    "Rename", nameof(ViewsViewModel.InvokeRenameViewCommand), "Go to Camera", nameof(ViewsViewModel.GoToCameraPositionCommand),
                    "Select Placed", nameof(ViewsViewModel.SelectPlacedOccurrencesCommand), "Select Hidden", nameof(ViewsViewModel.SelectHiddenOccurrencesCommand),
                    "Camera...", nameof(ViewsViewModel.ShowNumericCameraEditorCommand), "Reset", nameof(ViewsViewModel.ResetViewCommand)),
                PanelParts.List(nameof(ViewsViewModel.ViewItems), nameof(ViewItem.ViewName), nameof(ViewsViewModel.SelectedItem)));
        }

        public ViewsViewModel ViewModel
        {
            get => DataContext as ViewsViewModel;
            set => DataContext = value;
        }
    }

    /// <summary>The Find panel: the text, the object type, and the entities found.</summary>
    public class FindView : UserControl, IFindView
    {
        public FindView()
        {
            var text = new TextBox();
            // The PropertyChanged trigger pushes each keystroke to SearchText instead of waiting
            // until focus is lost.
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(FindViewModel.SearchText)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var types = new ComboBox { DisplayMemberPath = nameof(IDynamicObjectType.DisplayName) };
            types.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(FindViewModel.ObjectTypes)));
            types.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(FindViewModel.SelectedObjectType)) { Mode = BindingMode.TwoWay });
            var values = new CheckBox { Content = "Search attribute values" };
            // IsChecked binds two-way by default in WPF, so no mode is given.
            values.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(nameof(FindViewModel.SearchAttributeValues)));
            Content = PanelParts.Stack(text, types, values,
                PanelParts.Buttons("Find", nameof(FindViewModel.FindCommand), "Select", nameof(FindViewModel.SelectResultsCommand)),
                PanelParts.Table(nameof(FindViewModel.Results)));
        }

        public FindViewModel ViewModel
        {
            get => DataContext as FindViewModel;
            set => DataContext = value;
        }
    }

    /// <summary>A view of the recipe's queries (the Queries panel, or its view queries).</summary>
    public class QueryView : UserControl, IQueryView
    {
        private bool showViewQueries;

        public QueryView()
        {
            // The setter builds the content, so this call creates the recipe-queries layout even
            // though the field already defaults to false.
            ShowViewQueries = false;
        }

        /// <summary>Whether the view lists the view queries instead of the recipe's queries.</summary>
        public bool ShowViewQueries
        {
            get => showViewQueries;
            set
            {
                // Every set rebuilds the whole content, even with an unchanged value; the new
                // bindings resolve against the DataContext already set.
                showViewQueries = value;
                // Only Add, Delete and Clear Actions follow CanEdit; Select Results is not tied to
                // that flag.
                Content = PanelParts.Stack(
                    PanelParts.Enabled(PanelParts.Buttons("Add", nameof(QueryViewModel.AddQueryCommand), "Delete", nameof(QueryViewModel.DeleteQueryCommand),
                        "Clear Actions", nameof(QueryViewModel.ClearActionsCommand)), nameof(QueryViewModel.CanEdit)),
                    PanelParts.Buttons("Select Results", nameof(QueryViewModel.SelectResultsCommand)),
                    PanelParts.List(value ? nameof(QueryViewModel.ViewQueries) : nameof(QueryViewModel.Queries), nameof(QueryItem.Name), nameof(QueryViewModel.SelectedQuery)));
            }
        }

        public QueryViewModel ViewModel
        {
            get => DataContext as QueryViewModel;
            set => DataContext = value;
        }
    }

    /// <summary>The Workspace panel: the recipe's data connectors and the workspace's attributes.</summary>
    public class WorkspaceView : UserControl, IWorkspaceView
    {
        public WorkspaceView()
        {
            // The connector table's selection binds to SelectedItem; the attributes table has no
            // selection binding.
            Content = PanelParts.Stack(
                PanelParts.Buttons("Add Attributes", nameof(WorkspaceViewModel.AddAttributesCommand), "Remove", nameof(WorkspaceViewModel.RemoveItemCommand)),
                PanelParts.Table(nameof(WorkspaceViewModel.Items), nameof(WorkspaceViewModel.SelectedItem)),
                PanelParts.Table(nameof(WorkspaceViewModel.Attributes)));
        }

        public WorkspaceViewModel ViewModel
        {
            get => DataContext as WorkspaceViewModel;
            set => DataContext = value;
        }
    }

    /// <summary>The annotation tools panel.</summary>
    public class AnnotationToolView : UserControl
    {
        public AnnotationToolView()
        {
            // Both placement buttons are disabled together while CanPlace is false.
            Content = PanelParts.Enabled(PanelParts.Buttons("Text Box", nameof(AnnotationToolViewModel.PlaceOverlayTextBoxCommand),
                "Arrow", nameof(AnnotationToolViewModel.PlaceArrowCommand)), nameof(AnnotationToolViewModel.CanPlace));
        }

        public AnnotationToolViewModel ViewModel
        {
            get => DataContext as AnnotationToolViewModel;
            set => DataContext = value;
        }
    }

    /// <summary>
    /// The transformation inspector: a tab for each kind of recipe action, the one shown named by
    /// its command.
    /// </summary>
    public class TransformationInspectorView : UserControl, ITransformationInspectorView
    {
        private readonly TabControl tabs = new TabControl();
        private readonly QueryView queryView = new QueryView();
        private readonly ContentControl reorganize = new ContentControl();
        private readonly ContentControl simplify = new ContentControl();
        private readonly ContentControl inspection = new ContentControl();
        private readonly ContentControl process = new ContentControl();
        /// <summary>
        /// Starts at QueryCmd to match the tab selected at construction.
        /// </summary>
        private string activeCommandName = CadCommandNames.QueryCmd;

        public TransformationInspectorView()
        {
            // Two separate panels come from the same factory, so each tool's DataContext reaches
            // only its own controls.
            reorganize.Content = ToolPanel();
            simplify.Content = ToolPanel();
            inspection.Content = PanelParts.Stack(
                PanelParts.Buttons("Add", nameof(InspectionPlanningViewModel.AddCharacteristicCommand), "Split", nameof(InspectionPlanningViewModel.SplitCharacteristicCommand),
                    "Delete", nameof(InspectionPlanningViewModel.DeleteCharacteristicCommand), "Assign", nameof(InspectionPlanningViewModel.AssignToCharacteristicCommand),
                    "Apply to Query", nameof(InspectionPlanningViewModel.ApplyCommand)),
                PanelParts.Table(nameof(InspectionPlanningViewModel.InspectionPlan), nameof(InspectionPlanningViewModel.SelectedCharacteristic), false));
            process.Content = PanelParts.Stack(
                PanelParts.Buttons("Expand", nameof(ProcessPlanningViewModel.ExpandMoreCommand), "Collapse", nameof(ProcessPlanningViewModel.ExpandLessCommand),
                    "Rename", nameof(ProcessPlanningViewModel.RenameStepCommand), "Fix Assignments", nameof(ProcessPlanningViewModel.FixAssignmentsCommand),
                    "Go to Camera", nameof(ProcessPlanningViewModel.GotoCameraCommand), "Reset View", nameof(ProcessPlanningViewModel.ResetViewCommand)),
                PanelParts.List(nameof(ProcessPlanningViewModel.AnimationSequences), nameof(IAnimationSequence.Name)),
                PanelParts.Table(nameof(ProcessPlanningViewModel.ProcessPlan), nameof(ProcessPlanningViewModel.SelectedProcessStep)));
            // Tab order matters: the index selected below is the Queries tab, matching the initial
            // command name, so reordering these calls means changing both.
            AddTab("Reorganize", CadCommandNames.RestructureProductCmd, reorganize);
            AddTab("Simplify", CadCommandNames.DeleteCmd, simplify);
            AddTab("Queries", CadCommandNames.QueryCmd, queryView);
            AddTab("Inspection Planning", CadCommandNames.InspectionPlanningCmd, inspection);
            AddTab("Process Planning", CadCommandNames.ProcessPlanningCmd, process);
            // Set before the handler is attached, so the initial selection changes no name and
            // raises no event.
            tabs.SelectedIndex = 2;
            tabs.SelectionChanged += (sender, e) =>
            {
                // SelectionChanged bubbles up from the combo boxes, lists and tables inside the
                // tabs. Only the tab control's own change is taken, and the tab's tag supplies the
                // command name.
                if (e.OriginalSource == tabs && tabs.SelectedItem is TabItem tab)
                    ActiveCommandName = (string)tab.Tag;
            };
            Content = tabs;
        }

        /// <summary>Raised when another kind of action is chosen.</summary>
        public event EventHandler ActiveCommandChanged;

        /// <summary>
        /// The command of the kind of action shown ("QueryCmd", ...); a name that has no tab is
        /// kept, and no tab changes.
        /// </summary>
        public string ActiveCommandName
        {
            get => activeCommandName;
            set
            {
                // An equal name does nothing. This also ends the round trip in which choosing a
                // tab sets the name, the setter selects that same tab, and the handler finds the
                // name unchanged.
                if (activeCommandName == value)
                    return;
                activeCommandName = value;
                TabItem tab = tabs.Items.OfType<TabItem>().FirstOrDefault(t => (string)t.Tag == value);
                if (tab != null)
                    tabs.SelectedItem = tab;
                // Raised even when no tab matched the new name.
                ActiveCommandChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The queries tab holds this QueryView directly, so its view model is set through the view
        /// and not through a ContentControl.
        /// </summary>
        public IQueryView QueryView => queryView;

        public ReorganizeToolViewModel ReorganizeToolViewModel
        {
            // Each tool's view model is the DataContext of its ContentControl, which the panel
            // inside inherits.
            get => reorganize.DataContext as ReorganizeToolViewModel;
            set => reorganize.DataContext = value;
        }

        public ReorganizeToolViewModel SimplifyToolViewModel
        {
            get => simplify.DataContext as ReorganizeToolViewModel;
            set => simplify.DataContext = value;
        }

        public InspectionPlanningViewModel InspectionPlanningViewModel
        {
            get => inspection.DataContext as InspectionPlanningViewModel;
            set => inspection.DataContext = value;
        }

        public ProcessPlanningViewModel ProcessPlanningViewModel
        {
            get => process.DataContext as ProcessPlanningViewModel;
            set => process.DataContext = value;
        }

        private void AddTab(string header, string commandName, UIElement content) =>
            tabs.Items.Add(new TabItem { Header = header, Tag = commandName, Content = content });

        private static UIElement ToolPanel()
        {
            // Each combo box lists every value of its enum, and its SelectedItem binding is
            // two-way by WPF default.
            var restructure = new ComboBox { ItemsSource = Enum.GetValues(typeof(RestructureType)) };
            restructure.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(ReorganizeToolViewModel.RestructureType)));
            var delete = new ComboBox { ItemsSource = Enum.GetValues(typeof(EPartDeletionMode)) };
            delete.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(ReorganizeToolViewModel.DeleteAction)));
            var threshold = new TextBox();
            // The text binding is two-way and updates on lost focus by default; WPF converts the
            // text to SizeThreshold's type.
            threshold.SetBinding(TextBox.TextProperty, new Binding(nameof(ReorganizeToolViewModel.SizeThreshold)));
            // The whole tool panel, the Apply button included, follows CanEdit.
            return PanelParts.Enabled(PanelParts.Stack(restructure, delete, threshold,
                PanelParts.Buttons("Apply", nameof(ReorganizeToolViewModel.ApplyCommand))), nameof(ReorganizeToolViewModel.CanEdit));
        }
    }

    /// <summary>
    /// The document viewer: the pages of the documents selected (or of the selected pages' documents).
    /// </summary>
    public class DocumentViewer : UserControl
    {
        private readonly ItemsControl pages = new ItemsControl();

        public DocumentViewer()
        {
            // The factory creates one Image per page item, bound to that item's ImageSource.
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding(nameof(DisplayedDocumentImageInfo.ImageSource)));
            pages.ItemTemplate = new DataTemplate { VisualTree = image };
            Content = new ScrollViewer { Content = pages };
        }

        public void Update(IRichSelection selection)
        {
            // The document comes from the toolkit factory. With no document nothing is listed and
            // the viewer is emptied.
            var document = CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument;
            var shown = new List<DisplayedDocumentImageInfo>();
            foreach (ICadDocDocument doc in document?.DocumentsNotDeleted ?? Enumerable.Empty<ICadDocDocument>())
            {
                // A document is shown when it or any of its pages is selected, and then all its
                // pages are shown.
                bool selected = selection.ContainsItemWithEntityId(doc.Id) || doc.Pages.Any(p => selection.ContainsItemWithEntityId(p.Id));
                if (!selected)
                    continue;
                // Page images are rendered once and stored on the document, so later updates reuse
                // the stored list. Pages whose image is not a Bitmap are left out, and each image
                // records whether its document is truncated.
                if (doc.CachedImageSource == null)
                {
                    doc.CachedImageSource = new System.ComponentModel.BindingList<DisplayedDocumentImageInfo>(doc.Pages
                        .Select(page => page.LazyLoadPageImage() as System.Drawing.Bitmap)
                        .Where(bitmap => bitmap != null)
                        .Select(bitmap => new DisplayedDocumentImageInfo(ImageHelpers.ConvertImageToBitmapImage(bitmap, ImageFormat.Png), doc.IsTruncated)).ToList());
                }

                // Images are listed in document order, each document's pages in page order.
                shown.AddRange(doc.CachedImageSource);
            }

            // A fresh list replaces the items each time, so an empty selection empties the viewer.
            pages.ItemsSource = shown;
        }
    }
}
