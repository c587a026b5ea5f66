using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.CommonControls.Render;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Controls.Workstation;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Licensing;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.CustomEventArgs;
using Selmevex.Core.License;
using Selmevex.Core.Workstation.Controllers;
using Selmevex.Core.Workstation.LegacyCommands;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using ICommand = Selmevex.Core.Framework.CommandSets.ICommand;

namespace Selmevex.Core.Workstation;

/// <summary>
/// The main window's own part: its state, its handlers, its start (the render target and the
/// preferences once it is loaded, then the command line or SELMEVEX_AUTO_OPEN_PROJECT once the 3D
/// view's page has loaded), its bars, and its licence (licensed features turned off while no
/// Workstation licence is held).
/// </summary>
public partial class MainWindow
{
    /// <summary>The windows (panels) the Window bar can show and hide.</summary>
    private static readonly string[] PanelWindowNames =
    {
        "ProductStructure", "DocumentStructure", "Workspace", "TransformationInspector", "Find", "Views",
        "AnnotationSettings", "Queries", "ViewQueries", "ThreeD", "DocumentViewer", "TableViewer"
    };

    private LicenseWatcher pipe;
    private readonly AppController _appController;
    private SynchronizationContext _synchronizationContext;
    private KeyHandlerWpf _keyboardHelper;
    private AcwDragHandler _dragHandler;
    private CameraSettings _customCameraSettings;
    private bool _f1ReloadsBrowser;
    private IGeneralApplicationPreferences _preferences;
    private ICommand _applyDeleteActionCommand;
    private ICommand _zoomToExtentsCommand;
    private ICommand _resetViewCommand;
    private ICommand _saveProjectCommand;
    private ViewsController _viewsController;
    private FindController _findController;
    private QueryController _queryController;
    private DocumentStructureController _documentStructureController;
    private TransformationInspectorController _transformationInspectorController;
    private AnnotationController _annotationController;
    private WorkspaceController _workspaceController;
    private RenderController _renderController;

    private bool _userIsClosingApp;
    private bool _ignoreUpdateDisplay;
    private bool _disableHelpKeys = true;
    private readonly string _saveProjectCommandName = "Trans_SaveProject";
    private IReorganizeSettings _assemblyTreeDragDropSettings;
    private ICommand _assemblyTreeDragDropCommand;

    private readonly ToolStripMenuItem contextMenu_Restructure = new ToolStripMenuItem("Restructure");
    private readonly ToolStripMenuItem contextMenu_Transform = new ToolStripMenuItem("Transform");
    private readonly Dictionary<string, ShowWindowCommand> windowCommands = new Dictionary<string, ShowWindowCommand>();
    private string factoryLayout;
    private bool windowLoaded;
    private bool browserInitialized;
    private bool licensedFeaturesOn = true;

    public event EventHandler<object> HandleCommandLineRequest;
    public event EventHandler<object> HandleReloadBrowserRequest;
    public event EventHandler<object> HandleAutoOpenProjectRequest;

    #region State

    public AppController AppController => _appController;

    /// <summary>The state table: the shared variables and the UI commands.</summary>
    public IScriptDocument CommandContainer => AppController.CommandContainer;

    public RenderView RenderView { get; private set; }

    public RenderController RenderController => _renderController;

    /// <summary>What is selected; the commands find it as CoreSelectionList.</summary>
    public IBasicSelection Selection
    {
        get => selection;
        private set
        {
            selection = value;
            CommandContainer.SetVariable(VariableNames.CoreSelectionList, value);
        }
    }

    private IBasicSelection selection;

    public TreeObjectProvider TreeObjectProvider { get; private set; }

    public ProductStructureTree AssemblyTree { get; private set; }

    public IUserInputService UserInputService
    {
        get => userInputService;
        private set
        {
            userInputService = value;
            CommandContainer.SetVariable(VariableNames.UserInputService, value);
        }
    }

    private IUserInputService userInputService;

    public MainWindowViewModel ViewModel => mainWindowViewModel;

    public IGeneralApplicationPreferences Preferences => _preferences;

    public Interfaces.ITransformationInspectorView InspectorView => transformationInspectorView;

    public bool IsProjectSaved
    {
        get => AppController.IsProjectSaved;
        set => AppController.SetVariableInCommandContainer(VariableNames.IsProjectSaved, value);
    }

    public string CurrentProjectFileName
    {
        get => AppController.CurrentProjectFileName;
        set => AppController.SetVariableInCommandContainer(VariableNames.CurrentProjectFileName, value);
    }

    /// <summary>
    /// The id of the tree object a drag is over, -1 while none; the commands find it as
    /// TargetLocation.
    /// </summary>
    public int TargetLocation
    {
        get => targetLocation;
        set
        {
            targetLocation = value;
            CommandContainer.SetVariable(VariableNames.TargetLocation, value);
        }
    }

    private int targetLocation;

    public QueryViewModel QueryViewModel => _queryController.ViewModel;

    public WorkspaceViewModel WorkspaceViewModel => _workspaceController.ViewModel;

    private IScriptDocument GetStateVariableTable() => CommandContainer;

    private IGeneralApplicationPreferences GetPreferences() => Preferences;

    private ICadProduct GetCurrentProduct() => AppController.CadProduct;

    private IScriptDocument GetViewModelDocument() => AppController.CadScriptDocument;

    /// <summary>The data connectors' source of entities: the project's CAD product.</summary>
    private object GetCadProduct() => AppController.CadProduct;

    /// <summary>A connector's value for an entity while the connector is offline.</summary>
    private object GetOfflineValue(IDynamicObject dynamicObject, DynamicAttributeId attributeId) =>
        AppController.CadProduct?.GetOfflineValue(dynamicObject, attributeId);

    private void RegisterWindowManager(ICoreWindowManager windowManager) =>
        CommandContainer.SetVariable(VariableNames.WindowManager, windowManager);

    private TransformationInspectorView GetActiveCommandSource() => transformationInspectorView;

    #endregion

    #region Window

    private void MainWindowLoaded(object sender, RoutedEventArgs e)
    {
        InitializeRenderTarget();
        SetUpAll();
        windowLoaded = true;
        UpdateTitleBar();
        // A test browser loads no page of its own, so nothing else starts the command line.
        if (RenderView.browser.BrowserType != Browser.Type.IdeMain)
            _synchronizationContext.Post(BrowserInit, null);
    }

    private void MainWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is true && new ApplicationCommandLine().StartMinimized)
        {
            IsVisibleChanged -= MainWindowIsVisibleChanged;
            WindowState = WindowState.Minimized;
        }
    }

    /// <summary>
    /// Runs after Window_Closing: once the close goes ahead the panels are no longer updated.
    /// </summary>
    private void MainWindowClosing(object sender, CancelEventArgs e)
    {
        if (!e.Cancel)
            _ignoreUpdateDisplay = true;
    }

    private void MainWindowClosed(object sender, EventArgs e) => _ideController_Shutdown(sender, e);

    private void MainWindowDragOver(object sender, System.Windows.DragEventArgs e)
    {
        e.Effects = licensedFeaturesOn && e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop) ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.None;
        e.Handled = true;
    }

    private void MainWindowDrop(object sender, System.Windows.DragEventArgs e)
    {
        if (licensedFeaturesOn && e.Data.GetData(System.Windows.DataFormats.FileDrop) is string[] files)
            OpenDroppedFiles(files);
    }

    private void MainWindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (!e.Handled && licensedFeaturesOn)
            e.Handled = SendKeyMessageToExtComponents(Convert(e.Key));
    }

    /// <summary>
    /// F1 and Escape reach the window before the focused control takes them; F1 is always the
    /// window's own.
    /// </summary>
    private void MainWindowPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (licensedFeaturesOn && (e.Key == Key.F1 || e.Key == Key.Escape))
            e.Handled = SendKeyMessageToExtComponents(Convert(e.Key)) || e.Key == Key.F1;
    }

    private void MainWindowDockItemClosed(object sender, DockItemClosedEventArgs e)
    {
        string windowName = PanelWindowNames.FirstOrDefault(name => GetLayoutPanel(name) == e.Item);
        if (windowName != null)
            BarItems_TrackMadeVisibleOrHidden(windowName);
    }

    private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        LoggingDocument.Instance.Log(LoggingLevel.MessageFatal, "error", "Unhandled exception: " + e.ExceptionObject);
        if (windowLoaded)
            return;
        // A crash while starting leaves the window recorded off screen; the next start finds it
        // so and opens maximized.
        try
        {
            Preferences.IdeLocation = new System.Drawing.Point(-21, -21);
            Preferences.Save();
        }
        catch (Exception exception)
        {
            LoggingDocument.LogError(exception.Message);
        }
    }

    private void PreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(IGeneralApplicationPreferences.EnableMeshOptimizationCache):
                CoreToolkitFactory.Instance.EnableMeshOptimizationCache = Preferences.EnableMeshOptimizationCache;
                break;
            case nameof(IGeneralApplicationPreferences.AnnotationTextHeight):
                RenderController.MvcView.AnnotationTextHeight = Preferences.AnnotationTextHeight / 1000f;
                break;
            case nameof(IGeneralApplicationPreferences.AutoRefreshExports):
                WorkspaceController.AutoRefreshExports = Preferences.AutoRefreshExports;
                break;
            case nameof(IGeneralApplicationPreferences.SceneSelectionColor):
                RenderView.SetSelectionColor(Preferences.SceneSelectionColor);
                break;
            case nameof(IGeneralApplicationPreferences.SceneBackgroundGradientTopColor):
            case nameof(IGeneralApplicationPreferences.SceneBackgroundGradientBottomColor):
                RenderView.SetBackgroundGradientTopColor(Preferences.SceneBackgroundGradientTopColor);
                RenderView.SetBackgroundGradientBottomColor(Preferences.SceneBackgroundGradientBottomColor);
                break;
        }
    }

    #endregion

    #region Start

    /// <summary>
    /// Once the 3D view's page has loaded the first time: the command line is applied, then the
    /// project SELMEVEX_AUTO_OPEN_PROJECT names is opened; neither without the licence.
    /// </summary>
    private void BrowserInit(object state)
    {
        if (browserInitialized)
            return;
        browserInitialized = true;
        if (!licensedFeaturesOn)
            return;
        HandleCommandLineRequest?.Invoke(this, null);
        HandleAutoOpenProjectRequest?.Invoke(this, null);
    }

    /// <summary>
    /// After the 3D view's page has (re)loaded: the editing lock is applied again and the panels
    /// and the scene show the project.
    /// </summary>
    private void UiRenderOptimizer(object state)
    {
        OptimizeUiRenders();
        UpdateDisplay(true);
    }

    /// <summary>
    /// True when the command line asks the Workstation to exit once it has been applied.
    /// </summary>
    private bool OpenCommandLineRequest() => ApplyStartUpCommandLineArguments();

    /// <summary>
    /// Imports (into the project) or exports (from its document) the files of the command line,
    /// each by the format its name fits, with the options given for it.
    /// </summary>
    private void ApplyStartUpCommandLineArguments(IEnumerable<CommandlineImportExport> files, bool import)
    {
        var actions = files.Where(file => !string.IsNullOrEmpty(file.Filename)).Select(file =>
        {
            var action = new ImportExportCmdArgs(import ? CadCommandNames.ImportCmd : CadCommandNames.ExportCmd)
            {
                Filename = Path.GetFullPath(file.Filename),
                SpecifiedFormatId = file.FormatId
            };
            foreach (KeyValuePair<string, string> option in file.Options)
                action.SetOption(option.Key, option.Value);
            return (ICommandArgs)action;
        }).ToList();
        if (actions.Count == 0)
            return;
        ECadCommandType stage = import ? ECadCommandType.None : ECadCommandType.Export;
        AppController.AddActionsAndRun(actions, stage, import ? AppController.LastDocumentStage : ECadCommandType.Export);
    }

    private void OpenDroppedFiles(IEnumerable<string> files)
    {
        string file = files.FirstOrDefault();
        if (file == null)
            return;
        if (IsCgxCaxCpx(file))
            CommandContainer.ExecuteCommand("Trans_OpenProject", file);
        else
            ApplyStartUpCommandLineArguments(new[] { new CommandlineImportExport(1) { Filename = file } }, true);
    }

    private void RenderViewFileDrop(object sender, EventArgs e)
    {
        if (licensedFeaturesOn)
            OpenDroppedFiles(_dragHandler.FileNames);
    }

    /// <summary>
    /// F1: the 3D view's page is loaded again when SELMEVEX_F1_RELOADS_BROWSER is "1".
    /// </summary>
    private void ShowHelpCallback(object state)
    {
        if (_f1ReloadsBrowser)
            HandleReloadBrowserRequest?.Invoke(this, null);
    }

    /// <summary>
    /// The layout kept in the preferences; the window's own layout (from its XAML) is kept first
    /// as the factory layout that Reset Layout goes back to.
    /// </summary>
    private void Set_BarAndDockLayout_From_Prefs(string layout) => LoadLayout(layout);

    private void InitializeFactoryResets()
    {
        using (var stream = new MemoryStream())
        {
            DockLayoutManager.SaveLayoutToStream(stream);
            factoryLayout = System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    private void ClipboardInfoInit() =>
        CommandContainer.SetVariable(VariableNames.Clipboard, new CadTransformerClipboardInfo());

    private static int ConvertFromPlacmentWidgetSizeToHandleSize(PlacementWidgetScreenSize size)
    {
        FieldInfo field = typeof(PlacementWidgetScreenSize).GetField(size.ToString());
        var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
        return description != null && int.TryParse(description.Description, NumberStyles.Integer, CultureInfo.InvariantCulture, out int percent) ? percent : 100;
    }

    #endregion

    #region Tools and bars

    /// <summary>
    /// The state variables the commands are bound to that no panel sets, the bars' commands, the
    /// tree's context menu, and the Window bar's check items.
    /// </summary>
    private void RegisterToolStatesAndRibbons()
    {
        CommandContainer.SetVariable<bool?>(VariableNames.SetInitialPosition, null);
        CommandContainer.SetVariable(VariableNames.ContextView, ViewId.InvalidId);
        CommandContainer.SetVariable(VariableNames.ContextAnimationFrame, ViewId.InvalidId);
        SetupToolbarCommands();

        var binder = new CommandBinderWpf(CommandContainer, Dispatcher);
        ReorganizeCommandInfo dragDrop = SetupReorganizeCommand(RestructureType.MoveInstanceToAssembly, VariableNames.AssemblyTreeDragDropSettings, null, "Trans_AssemblyTreeDragDrop", binder);
        AssemblyTreeDragDropSettings = dragDrop.Settings;
        AssemblyTreeDragDropCommand = dragDrop.Command;
        bindableMenuItem1.Text = "Create Assembly";
        bindableMenuItem2.Text = "Collapse Assembly";
        SetupReorganizeCommand(RestructureType.CreateAssembly, VariableNames.CreateAssemblySettings, bindableMenuItem1, "Trans_CreateAssembly", binder);
        SetupReorganizeCommand(RestructureType.CollapseAssembly, VariableNames.CollapseAssemblySettings, bindableMenuItem2, "Trans_CollapseAssembly", binder);
        contextMenu_Restructure.DropDownItems.AddRange(new ToolStripItem[] { bindableMenuItem1, bindableMenuItem2 });
        var setInitialPosition = new BindableToolstripMenuItem { Text = "Set Initial Position" };
        ICommand setInitialPositionCommand = CommandContainer.AddCommand("Trans_SetInitialPosition", new ApplyReorganizeActionCommand(reorganizeToolViewModel));
        CommandContainer.OverrideBinding(setInitialPositionCommand, CommandParameterNames.UIReorganizeSettings, VariableNames.Null);
        CommandContainer.OverrideBinding(setInitialPositionCommand, CommandParameterNames.UIDeleteSettings, VariableNames.NoDeleteSettings);
        CommandContainer.OverrideBinding(setInitialPositionCommand, CommandParameterNames.SetInitialPosition, VariableNames.True);
        binder.BindCommandToMenuItemWithoutTextBinding(setInitialPositionCommand, setInitialPosition);
        contextMenu_Transform.DropDownItems.Add(setInitialPosition);
        var delete = new BindableToolstripMenuItem { Text = "Delete" };
        binder.BindCommandToMenuItemWithoutTextBinding(_applyDeleteActionCommand, delete);
        AssemblyTree.ContextMenuStrip.Items.AddRange(new ToolStripItem[] { delete, contextMenu_Restructure, contextMenu_Transform });

        newProjectItem.Command = new CoreCommandWrapper(CommandContainer, CommandContainer.GetCommandInstance("Trans_NewProject"), Dispatcher, null);
        openProjectItem.Command = new CoreCommandWrapper(CommandContainer, CommandContainer.GetCommandInstance("Trans_OpenProject"), Dispatcher, null);
        saveProjectItem.Command = new CoreCommandWrapper(CommandContainer, _saveProjectCommand, Dispatcher, null);
        zoomToExtentsItem.Command = new CoreCommandWrapper(CommandContainer, _zoomToExtentsCommand, Dispatcher, null);
        resetViewItem.Command = new CoreCommandWrapper(CommandContainer, _resetViewCommand, Dispatcher, null);
        preferencesItem.Command = new DumbCommand(OpenPreferences);
        resetLayoutItem.Command = new DumbCommand(() => LoadLayout(factoryLayout));
        activateLicenseItem.Command = new DumbCommand(() => ExecuteLicenseManagementCommand(LicenseManagementFrontend.Activate));
        buyLicenseItem.Command = new DumbCommand(() => ExecuteLicenseManagementCommand(LicenseManagementFrontend.Buy));
        qipAddQuery.Command = QueryViewModel.AddQueryCommand;
        qipHideUnchanged.Command = new DumbCommand(() =>
        {
            AssemblyTree.TreeVisibilityFilter = qipHideUnchanged.IsChecked == true ? (Func<ITreeObject, bool>)(o => (o as TreeObject)?.HasSticker ?? true) : null;
            AssemblyTree.RefreshTreeFilter();
        });

        foreach (string windowName in PanelWindowNames)
        {
            var command = new ShowWindowCommand(windowName);
            CommandContainer.AddCommand("Trans_ShowWindow_" + windowName, command);
            windowCommands[windowName] = command;
            var item = new BarCheckItem { Content = GetWindowTitle(windowName) };
            // The 3D view is only ever shown from here; it can't be hidden.
            if (windowName == "ThreeD")
                BindCommandPairToCheckItem(CommandContainer.GetCommandInstance("Trans_Show3D"), command, item);
            else
                BindCommandToCheckBoxMenu(command, item);
            windowBar.Items.Add(item);
        }
    }

    /// <summary>
    /// The bars and tabs as the window opens: the query inspector's items only where it is
    /// enabled, and the inspector on its queries.
    /// </summary>
    private void SetInitialButtonAndTabToolStates()
    {
        qipAddQuery.IsVisible = CoreToolkitFactory.Instance.IsQipEnabled;
        qipHideUnchanged.IsVisible = CoreToolkitFactory.Instance.IsQipEnabled;
        transformationInspectorView.ActiveCommandName = CadCommandNames.QueryCmd;
    }

    /// <summary>
    /// The Window bar's check item of the window follows whether it is shown.
    /// </summary>
    private void BarItems_TrackMadeVisibleOrHidden(string windowName)
    {
        if (windowCommands.TryGetValue(windowName, out ShowWindowCommand command))
            command.Refresh();
    }

    private void ActiveCommandChanged(object sender, EventArgs e) => RefreshActiveCommand();

    /// <summary>
    /// The tree marks the objects with actions of the kind the inspector shows; restructuring in
    /// the tree is on while the inspector shows restructuring.
    /// </summary>
    private void RefreshActiveCommand()
    {
        string commandName = transformationInspectorView.ActiveCommandName;
        ECadCommandType commandType;
        try
        {
            commandType = CadCommandNames.GetCommandEnumFromStringName(commandName);
        }
        catch (Exception)
        {
            commandType = ECadCommandType.None;
        }

        AssemblyTree.UpdateImageInfo(commandType);
        EnableRestructure(commandType == ECadCommandType.RestructureProduct);
    }

    #endregion

    #region Panels and the project

    private void StateVariableTableCommandExecuting(object sender, CommandExecuteEventArgs e) => _ignoreUpdateDisplay = true;

    /// <summary>
    /// After each command the panels and the title show the project as it now is.
    /// </summary>
    private void StateVariableTableCommandExecuted(object sender, CommandExecuteEventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (_userIsClosingApp)
                return;
            _ignoreUpdateDisplay = false;
            UpdateDisplay(true);
            UpdateTitleBar();
        }));
    }

    private void StateVariableTableVariableSet(object sender, VariableSetEventArgs e)
    {
        if (e.VariableName == VariableNames.IsProjectSaved || e.VariableName == VariableNames.CurrentProjectFileName)
            Dispatcher.BeginInvoke(new Action(UpdateTitleBar));
    }

    private void AppControllerCommandRemoved(object sender, EventArgs e) => _workspaceController?.Update();

    private void OnTreeObjectsUpdated() => Dispatcher.BeginInvoke(new Action(() => AssemblyTree.UpdateTree()));

    private void AssemblyTreeFilterChanged(object sender, EventArgs e) => SaveAssemblyTreeSettings();

    private void _selection_SelectionChanged(object sender, SelectionChangedEventArgs<ISelectedItem> e) => SynchronizeRenderWindows(Selection.Count);

    /// <summary>
    /// The document viewer and the table viewer show what is selected (the table viewer the
    /// workspace's tables when nothing is).
    /// </summary>
    private void SynchronizeRenderWindows(int selectedCount)
    {
        IRichSelection richSelection = CreateRichSelection();
        DocumentTree.Update(richSelection);
        ViewModel.TableViewerModel.Update(richSelection, !IsWindowHidden("AnnotationSettings"));
    }

    private void RenderViewPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "RenderMode")
            ViewModel.RenderStyleSolidButtonIsChecked = RenderView.RenderMode == RenderMode.Solid;
    }

    private void AnimationEngine_StartedPlaying(object sender, AnimationSequenceEventArgs e) => RenderController.DisableViewSelectionUpdate();

    private void AnimationEngineFinishedPlaying(object sender, AnimationSequenceFinishedEventArgs e) => RenderController.EnableViewSelectionUpdate();

    /// <summary>
    /// Asks whether what is dragged in the tree may be dropped where it is: onto another object,
    /// while the tree's restructure command can run.
    /// </summary>
    private void TransformerImageListView1DragOverNode(object sender, SelmevexTreeDragDropEventArgs e)
    {
        TargetLocation = e.TargetId;
        e.AllowDrop = e.SourceId != e.TargetId && AssemblyTreeDragDropCommand != null && AssemblyTreeDragDropCommand.CanExecute;
    }

    /// <summary>
    /// Restructures the product as dragged: what is selected is moved to the target assembly,
    /// or copied in place.
    /// </summary>
    private void TransformerImageListView1DragDropOccurred(object sender, SelmevexTreeDragDropEventArgs e)
    {
        TargetLocation = e.TargetId;
        if (AssemblyTreeDragDropSettings is ReorganizeSettings settings)
            settings.RestructureType = e.IsCopy ? RestructureType.DeepCopyInPlace : RestructureType.MoveInstanceToAssembly;
        ICommandOutputArgs output = CommandContainer.ExecuteCommand(AssemblyTreeDragDropCommand);
        if (!output.Success)
            UserInputService.ShowErrorMessage(output.ErrorMessage, "Restructure");
        TargetLocation = -1;
    }

    #endregion

    #region Licence

    /// <summary>
    /// Whether the window may open: the licence client must answer for this machine (it says
    /// whether a licence is active now; the base licence check that follows decides the licensed
    /// features). A licence client that can't be used closes the window.
    /// </summary>
    private bool doLicenseCheck()
    {
        try
        {
            using (var licenseManager = new Selmevex.Core.License.LicenseManager(MachineLicenseInfo.Instance))
            {
                if (!licenseManager.CheckLicenseStatus())
                    LoggingDocument.Instance.Log(LoggingLevel.Info, "info", "No license is active on this machine yet.");
            }

            return true;
        }
        catch (Exception exception)
        {
            LoggingDocument.Instance.Log(LoggingLevel.MessageFatal, "error", "The license client could not be used: " + exception.Message);
            return false;
        }
    }

    /// <summary>
    /// True while a licence (the Workstation's, or an app licence) is held on this machine, or it
    /// runs in trial mode.
    /// </summary>
    private bool IsLicensed() => MachineLicenseInfo.Instance.Bit != 0 || MachineLicenseInfo.Instance.TrialMode;

    /// <summary>
    /// Without the Workstation licence its tools and panels are turned off: only activating or
    /// buying a licence, and closing, remain. The message says why.
    /// </summary>
    private void TurnOffLicensedFeatures(string message)
    {
        LoggingDocument.Instance.Log(LoggingLevel.Warn, "license", message);
        SetLicensedFeatures(false, message);
    }

    private void SetLicensedFeatures(bool on, string message)
    {
        licensedFeaturesOn = on;
        mainBar.IsEnabled = on;
        windowBar.IsEnabled = on;
        DockLayoutManager.IsEnabled = on;
        licenseMessage.Text = message ?? string.Empty;
        licenseBar.Visibility = on ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// The licence changed (another program got one): the Workstation licence is checked out
    /// again, and the licensed features follow.
    /// </summary>
    public void onLicenseChanged() => CheckOutAgain();

    public void onLicenseRectified() => CheckOutAgain();

    public void onLicenseDeactivated() =>
        Dispatcher.BeginInvoke(new Action(() => TurnOffLicensedFeatures(LicenseMessages.BaseLicenseUnavailable)));

    public void onLicenseError(string licenseError) =>
        Dispatcher.BeginInvoke(new Action(() => TurnOffLicensedFeatures(licenseError)));

    /// <summary>
    /// The watcher calls on its own thread; the checkout runs there, the window's change on its
    /// own thread.
    /// </summary>
    private void CheckOutAgain()
    {
        bool licensed = pipe.TryCheckoutBaseWorkstationLicense();
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (licensed)
                SetLicensedFeatures(true, null);
            else
                TurnOffLicensedFeatures(LicenseMessages.BaseLicenseUnavailable);
        }));
    }

    /// <summary>
    /// The weekly update check: the Selmevex Core Server the Workstation is set up with says which
    /// Workstation version it offers (coreservice/api/workstation/version); a newer one than this
    /// is told to the user. A server that can't be reached or does not say is only logged.
    /// </summary>
    private void CheckForUpdatesFromServer()
    {
        try
        {
            Uri server = (Preferences as CoreIdePreferences)?.SelmevexCoreServerUrl;
            if (server == null)
                return;
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            {
                string text = client.GetStringAsync(new Uri(server, "coreservice/api/workstation/version")).Result.Trim().Trim('"');
                if (Version.TryParse(text, out Version offered) && offered > ApplicationInfo.AppVersion)
                {
                    Dispatcher.BeginInvoke(new Action(() => UserInputService.ShowInformationMessage(string.Format(CultureInfo.CurrentCulture,
                        "Selmevex Core Workstation {0} is available from your Selmevex Core Server.", offered))));
                }
            }
        }
        catch (Exception exception)
        {
            LoggingDocument.Instance.Log(LoggingLevel.Info, "info", "The update check failed: " + exception.GetBaseException().Message);
        }
    }

    #endregion
}
