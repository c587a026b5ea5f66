/*
 * Builds and wires the workstation's main window. The constructor first sets up logging and starts
 * a background license checkout. It then fills the tree image lists and, after
 * InitializeComponent, creates the AppController, render view, selection, commands and
 * controllers, all of which share one state variable table holding named variables and commands.
 * The order is fixed: image lists come before the XAML controls, the controls before the
 * controllers that wrap them, and the RenderController before the animation engine. The license
 * task is waited on only after window layout is restored. Later handlers react to browser loading,
 * reload, auto-open, command-line and brokered events, and OptimizeUiRenders applies one edit lock
 * across the view models.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.CommonControls.Render;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Logging.Formats;
using Selmevex.Core.Framework.Licensing;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.License;
using Selmevex.Core.Workstation.Controllers;
using Selmevex.Core.Workstation.LegacyCommands;
using CefSharp;
using DevExpress.Xpf.Core;
using Microsoft.Win32;

namespace Selmevex.Core.Workstation;

public partial class MainWindow : Window, ICoreWindowManager, ILicensedComponent, ILicenseEventHandler, IKeyboardHandler
{
    /// <summary>
    /// Column header images for the assembly tree. The column methods in the constructor pick
    /// entries by index: 0 is "reorganize.png", 6 "#.png", 7 "polygons.png" and 8 "face count.png".
    /// The same list is also handed to QueryController.
    /// </summary>
    private readonly System.Windows.Forms.ImageList treeColumnsImageList = new();
    /// <summary>
    /// Node state images for the assembly tree, installed as its SelectImageList once the keys are
    /// named.
    /// </summary>
    private readonly System.Windows.Forms.ImageList treeNodeImageList = new();

    private readonly BindableToolstripMenuItem bindableMenuItem1 = new BindableToolstripMenuItem();
    private readonly BindableToolstripMenuItem bindableMenuItem2 = new BindableToolstripMenuItem();

    /// <summary>
    /// Passed to ApplyReorganizeActionCommand when "Trans_Context_ApplyDeleteAction" is registered,
    /// and locked or unlocked together with the other tool view models in OptimizeUiRenders.
    /// </summary>
    private readonly ReorganizeToolViewModel reorganizeToolViewModel = new ReorganizeToolViewModel();
    /// <summary>
    /// In the code shown, only its CanEdit flag is set, in OptimizeUiRenders.
    /// </summary>
    private readonly ReorganizeToolViewModel simplifyToolViewModel = new ReorganizeToolViewModel();

    private readonly MainWindowViewModel mainWindowViewModel = new MainWindowViewModel();

    /// <summary>
    /// preferences supplies colors, caching, window geometry, dock layout and update-check
    /// settings, and its PropertyChanged is observed afterwards. browserType decides which browser
    /// the RenderView creates and whether the render target runs in test mode.
    /// </summary>
    public MainWindow(IGeneralApplicationPreferences preferences, Browser.Type browserType)
    {
        // Logging is configured before anything else, so failures during the rest of construction
        // go through the event log, file connector and entry format set just below.
        LoggingLevel normalLevel = LoggingLevel.Error;
        LoggingDocument.Instance.LoggingLevel = normalLevel;
        LoggingDocument.Instance.SetApplicationType(LoggingApplicationType.Workstation);
        
        IEventLogConnector eventLogConnector = new CoreEventLogConnector();
        LoggingDocument.Instance.SetEventLogConnector(eventLogConnector);

        IDataConnector fileLogConnector = new CoreFileConnector();
        LoggingDocument.Instance.SetFileLogConnector(fileLogConnector);

        IFormat logEntryFormat = new CoreLogEntryFormat();
        LoggingDocument.Instance.SetLogEntryFormat(logEntryFormat);

        // Only the exact value "1" turns on browser reload via F1. Any other value, or no
        // variable, leaves _f1ReloadsBrowser unchanged.
        var envVariable = Environment.GetEnvironmentVariable("SELMEVEX_F1_RELOADS_BROWSER");
        if (envVariable != null)
        {
            if (envVariable == "1")
            {
                _f1ReloadsBrowser = true;
            }
        }

        // The watcher receives this window, which implements ILicenseEventHandler. It must exist
        // before the task below, which calls it.
        pipe = new LicenseWatcher(this);
        
        // check for base license async
        bool licensed = false;

        // The task is started rather than awaited, so the base license checkout overlaps with
        // building the UI. Its result lands in the local licensed, which is read only after the
        // Wait near the end of the constructor.
        Task licenseFileCheckTask = new Task(() =>
        {
            licensed = pipe.TryCheckoutBaseWorkstationLicense();
        });
        licenseFileCheckTask.Start();
        
        _preferences = preferences;

        // Set the name of the window
        Name = "Transformer";
        // The DataContext is assigned before InitializeComponent, so XAML bindings resolve against
        // ViewModel as soon as the controls are created.
        DataContext = ViewModel;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

        CustomColorSingleton.CustomColors = preferences.GetCustomColors();

        // The connector model receives delegates rather than values. Attribute lookups therefore
        // read whichever document and product are current at call time, not those present during
        // construction.
        CoreToolkitFactory.Instance.DataConnectorModel = new AttributeDataConnectorModel(
            GetViewModelDocument,
            GetCadProduct,
            (obj, attId) => GetOfflineValue(obj, attId));

        System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Resources));

        // ImageStream loads the images first; SetKeyName then only names existing indices, so it
        // has to come after the stream is set.
        treeColumnsImageList.ImageStream = resources.GetObject("treeColumnsImageListImageStream") as System.Windows.Forms.ImageListStreamer;
        treeColumnsImageList.TransparentColor = System.Drawing.Color.White;
        treeColumnsImageList.Images.SetKeyName(0, "reorganize.png");
        treeColumnsImageList.Images.SetKeyName(1, "change-attributes.png");
        treeColumnsImageList.Images.SetKeyName(2, "tessellate.png");
        treeColumnsImageList.Images.SetKeyName(3, "annotate.bmp");
        treeColumnsImageList.Images.SetKeyName(4, "inspectionplanning.png");
        treeColumnsImageList.Images.SetKeyName(5, "blank.png");
        treeColumnsImageList.Images.SetKeyName(6, "#.png");
        treeColumnsImageList.Images.SetKeyName(7, "polygons.png");
        treeColumnsImageList.Images.SetKeyName(8, "face count.png");

        treeNodeImageList.ImageStream = resources.GetObject("treeNodeImageListImageStream") as System.Windows.Forms.ImageListStreamer;
        // These three overlay images are appended after the images loaded from the stream.
        treeNodeImageList.Images.Add(resources.GetObject("overlaytextbox_visible") as System.Drawing.Image);
        treeNodeImageList.Images.Add(resources.GetObject("overlaytextbox_partial") as System.Drawing.Image);
        treeNodeImageList.Images.Add(resources.GetObject("overlaytextbox_hidden") as System.Drawing.Image);
        treeNodeImageList.TransparentColor = System.Drawing.Color.White;
        treeNodeImageList.Images.SetKeyName(0, @"assembly2 full.bmp");
        treeNodeImageList.Images.SetKeyName(1, @"assembly2 half.bmp");
        treeNodeImageList.Images.SetKeyName(2, @"assembly2 ghosted.bmp");
        treeNodeImageList.Images.SetKeyName(3, @"assembly full.bmp");
        treeNodeImageList.Images.SetKeyName(4, @"assembly half.bmp");
        treeNodeImageList.Images.SetKeyName(5, @"assembly ghosted.bmp");
        treeNodeImageList.Images.SetKeyName(6, "part full.bmp");
        treeNodeImageList.Images.SetKeyName(7, "part half.bmp");
        treeNodeImageList.Images.SetKeyName(8, "part ghosted.bmp");
        treeNodeImageList.Images.SetKeyName(9, "pmi-visible.bmp");
        treeNodeImageList.Images.SetKeyName(10, "pmi-partial.bmp");
        treeNodeImageList.Images.SetKeyName(11, "pmi-hidden.bmp");
        treeNodeImageList.Images.SetKeyName(12, "views-14x14.png");
        treeNodeImageList.Images.SetKeyName(13, "views-14x14.png");
        treeNodeImageList.Images.SetKeyName(14, "views-14x14.png");
        treeNodeImageList.Images.SetKeyName(15, "3d-geometry full.png");
        treeNodeImageList.Images.SetKeyName(16, "3d-geometry half.png");
        treeNodeImageList.Images.SetKeyName(17, "3d-geometry ghosted.png");
        treeNodeImageList.Images.SetKeyName(18, @"overlaytextbox-visible.bmp");
        treeNodeImageList.Images.SetKeyName(19, @"overlaytextbox-partial.bmp");
        treeNodeImageList.Images.SetKeyName(20, @"overlaytextbox-hidden.bmp");

        // The image lists must be filled before this point. The XAML-created controls
        // (productStructureTree, viewsView, transformationInspectorView and so on) exist only after
        // it, and everything below depends on them.
        InitializeComponent();
        // Captures the UI thread's synchronization context, so BrowserLoadingStateChanged can post
        // work back to the UI thread from browser callbacks.
        _synchronizationContext = AsyncOperationManager.SynchronizationContext;
        
        HandleCommandLineRequest += OnHandleCommandLineRequest;
        HandleReloadBrowserRequest += OnHandleReloadBrowserRequest;
        HandleAutoOpenProjectRequest += OnHandleAutoOpenProjectRequest;
        Name = "Transformer";
        IsVisibleChanged += MainWindowIsVisibleChanged;
        Loaded += MainWindowLoaded;
        Closing += MainWindowClosing;
        Closed += MainWindowClosed;

        DragOver += MainWindowDragOver;
        Drop += MainWindowDrop;
        KeyDown += MainWindowKeyDown;
        PreviewKeyDown += MainWindowPreviewKeyDown;
        
        // Only the exact value "off" overrides the caching preference; any other value, or no
        // variable, leaves preferences.CachingEnabled in charge.
        string cacheEnv = Environment.GetEnvironmentVariable("SELMEVEX_CACHE");
        bool enableCache = preferences.CachingEnabled;
        if (cacheEnv == "off") {
            Console.WriteLine("Disabling AppController Cache");
            enableCache = false;
        }
        
        _appController = new AppController(enableCache);
        AppController.ImportExportCommandRemoved += AppControllerCommandRemoved;
        AppController.BrokeredEvent += AppControllerBrokeredEvent;

        UserInputService = new CadTransformerUserInputService(this);
        Selection = new BasicSelection();
        ViewSelection viewSelection = new ViewSelection();
        // This one ViewSelection instance is stored in the table and also passed to
        // ViewsController and AnnotationController, so all of them see the same view selection.
        GetStateVariableTable().SetVariable<ViewSelection>("ViewSelection", viewSelection);

        TargetLocation = -1;

        // The "Clipboard" variable is registered with null so it exists before ClipboardInfoInit
        // runs.
        GetStateVariableTable().SetVariable<CadTransformerClipboardInfo>("Clipboard", null);
        ClipboardInfoInit();
        
        // A single keyboard handler bound to the state variable table, later shared by the product
        // structure tree and the render view.
        _keyboardHelper = new KeyHandlerWpf(GetStateVariableTable(), Dispatcher);
        _dragHandler = new AcwDragHandler();

        RenderView = new RenderView(browserType, renderViewGrid, this, _dragHandler);
        // Only the IdeMain browser hooks loading-state and file-drop events. With any other
        // browser type, BrowserLoadingStateChanged never runs and BrowserInit is not posted from
        // it.
        if (RenderView.browser.BrowserType == Browser.Type.IdeMain)
        {
            ((BrowserOnScreen)RenderView.browser).browser.LoadingStateChanged += BrowserLoadingStateChanged;
            RenderView.FileDropEvent += RenderViewFileDrop;
        }

        GetStateVariableTable().CommandExecuting += StateVariableTableCommandExecuting;
        GetStateVariableTable().CommandExecuted += StateVariableTableCommandExecuted;
        GetStateVariableTable().VariableSet += StateVariableTableVariableSet;
        AssemblyTree = productStructureTree;
        AssemblyTree.Selection = Selection;

        // The provider is shared with the assembly tree, RenderController, ViewsController and
        // TransformationInspectorController, and OnTreeObjectsUpdated is its update callback.
        TreeObjectProvider = new TreeObjectProvider(productStructureTree, Selection, productStructureTree, OnTreeObjectsUpdated);
        AssemblyTree.TreeObjectProvider = TreeObjectProvider;
        AssemblyTree.ColumnsImageList = treeColumnsImageList;
        AssemblyTree.SelectImageList = treeNodeImageList;
        AssemblyTree.FilterChanged += AssemblyTreeFilterChanged;


        // The image info is updated for the restructure command before any columns are added.
        ECadCommandType commandType = CadCommandNames.GetCommandEnumFromStringName("RestructureProductCmd");
        AssemblyTree.UpdateImageInfo(commandType);
        AssemblyTree.AddTheNameColumn("DisplayName");
        // The last argument indexes treeColumnsImageList: 6 is "#.png", 7 is "polygons.png" and 8
        // is "face count.png". The Action Type column below uses index 0, "reorganize.png".
        AssemblyTree.AddNumberColumn("Use Count", "PostDeleteUseCount", false, 6);
        AssemblyTree.AddNumberColumn("Number of Polygons", "PolygonCount", false, 7);
        AssemblyTree.AddNumberColumn("Number of Faces", "FaceCount", false, 8);
        AssemblyTree.AddTheImageColumn("Action Type", "HasSticker", imageRight: true, imageIndex: 0);    

        productStructureTree.AutosizeColumns();
        // When this check fails, Close() is requested, but the rest of this constructor still
        // runs.
        if (!doLicenseCheck())
        {
            Close();
        }

        // Must be created before the AnimationEngine, which takes it, and before
        // RenderController.MvcView is used further down.
        _renderController = new RenderController(RenderView, AppController, ViewModel, TreeObjectProvider, Selection);

        IAnimationEngine animationEngine = new AnimationEngine(RenderController, new UiTimer(8));
        animationEngine.StartedPlaying += AnimationEngine_StartedPlaying;
        animationEngine.FinishedPlaying += AnimationEngineFinishedPlaying;
        GetStateVariableTable().SetVariable<IAnimationEngine>("AnimationEngine", animationEngine);

        CurrentProjectFileName = string.Empty;
        IsProjectSaved = true;
        RegisterWindowManager(this);

        GetStateVariableTable().SetVariable<DeleteSettings>("DeleteSettings", new DeleteSettings { DeleteAction = EPartDeletionMode.EnableDeleteAllParts});
        GetStateVariableTable().SetVariable<RenderView>("RenderView", this.RenderView);

        GetStateVariableTable().SetVariable<IGeneralApplicationPreferences>("Ide_GeneralPreferences", GetPreferences());
        
        // Constant values are registered under names, so command parameter bindings can refer to
        // them like any other state variable.
        GetStateVariableTable().SetVariable<bool>("True", true);
        GetStateVariableTable().SetVariable<bool>("False", false);
        GetStateVariableTable().SetVariable<bool?>("Null", null);

        // The returned command handles are kept in fields. For example, _resetViewCommand is
        // passed to ViewsController.
        _applyDeleteActionCommand =
            GetStateVariableTable().AddCommand("Trans_Context_ApplyDeleteAction", new ApplyReorganizeActionCommand(reorganizeToolViewModel));
        GetStateVariableTable().OverrideBinding(_applyDeleteActionCommand, CommandParameterNames.UIReorganizeSettings, VariableNames.Null);
        _zoomToExtentsCommand =
            GetStateVariableTable().AddCommand("Trans_ZoomToExtents", new ZoomToExtentsCommand());
        _resetViewCommand =
            GetStateVariableTable().AddCommand("Trans_ResetView", new ResetViewCommand());
        _saveProjectCommand =
            GetStateVariableTable().AddCommand("Trans_SaveProject", new SaveProjectCommand());

        DockLayoutManager.DockItemClosed += MainWindowDockItemClosed;

        // One filter instance is shared by the find, query and transformation inspector
        // controllers, so all three filter by the same object types.
        ObjectTypeFilter labelFilter = new ObjectTypeFilter(this);

        // Add the views controller
        _viewsController = new ViewsController(viewsView, AppController, RenderView,
            Selection, _resetViewCommand, UserInputService, viewSelection, TreeObjectProvider, this);

        // Add the find controller
        _findController = new FindController(findView, AppController, Selection, new FindViewModel(), labelFilter, ViewModel.DocumentStructureViewModel);

        // Add the query controller
        _queryController = new QueryController(InspectorView.QueryView, queriesView, viewQueriesView,
            AppController, treeColumnsImageList, Selection, labelFilter, ViewModel.DocumentStructureViewModel, ViewModel);

        // Add the Document Structure Controller
        _documentStructureController = new DocumentStructureController(ViewModel.DocumentStructureViewModel, AppController, Selection, this);

        _transformationInspectorController = new TransformationInspectorController(productStructureTree, productStructureTree, RenderController, GetStateVariableTable(), transformationInspectorView, TreeObjectProvider,
            AppController, UserInputService, new ReorganizeSettingsMapper(GetCurrentProduct), Selection, animationEngine, labelFilter, ViewModel);

        // The handler fires only on later changes, so RefreshActiveCommand syncs with the command
        // active now.
        GetActiveCommandSource().ActiveCommandChanged += ActiveCommandChanged;
        RefreshActiveCommand();

        RenderView.PropertyChanged += RenderViewPropertyChanged;

        annotationToolView.ViewModel = new AnnotationToolViewModel();
        _annotationController = new AnnotationController(GetStateVariableTable(), annotationToolView.ViewModel, Selection, AppController, viewSelection);

        // WORKSPACE
        _workspaceController = new WorkspaceController(workspaceView, AppController, UserInputService, Selection, ViewModel);	
        // These run only after every controller exists, and restructuring starts disabled.
        InitializeFactoryResets();
    	RegisterToolStatesAndRibbons();	
    	SetInitialButtonAndTabToolStates();
        EnableRestructure(false);

        // Setup the shortcut keys
        productStructureTree.ShortcutKeyHandler = _keyboardHelper;
        RenderView.ShortcutKeyHandler = _keyboardHelper;

        // Setup Drag/drop
        AssemblyTree.TreeDragDropOccurred += TransformerImageListView1DragDropOccurred;
        AssemblyTree.TreeDragOverNode += TransformerImageListView1DragOverNode;
        
        ((INotifyPropertyChanged)preferences).PropertyChanged += PreferencesPropertyChanged;

        // The preference holds the text height scaled by 1000. For example, a stored 5 becomes
        // 0.005 on the MVC view.
        CoreToolkitFactory.Instance.EnableMeshOptimizationCache = preferences.EnableMeshOptimizationCache;
        RenderController.MvcView.AnnotationTextHeight = preferences.AnnotationTextHeight / 1000f;

        System.Drawing.Point ideLocation = preferences.IdeLocation;
        if (ideLocation.X == -21 && ideLocation.Y == -21)
        {
            // If we crashed at initialization time the ide window system is recorded as
            // off screen. We can find the prefs updated that way and set it back to
            // maximized.
            WindowState = WindowState.Maximized;
        }
        else
        {
            // Set the Main Windows size and state from preferences
            WindowState = (WindowState) Enum.Parse(typeof (WindowState), preferences.IdeWindowState4);
            // Position and size are restored from preferences only in this branch. The maximized
            // fallback above leaves them at their defaults.
            Left = ideLocation.X;
            Top = ideLocation.Y;
            System.Drawing.Size ideSize = preferences.IdeSize;
            this.SetSize(new Size(ideSize.Width, ideSize.Height));
        }

        // Set the locations of bars/docks from Preferences
        Set_BarAndDockLayout_From_Prefs(preferences.BarAndDockLayout5);

        // License check
        if (!licenseFileCheckTask.Wait(TimeSpan.FromSeconds(30)))
        {
            // After a timeout, the warning is logged and shown, and execution continues to the
            // licensed test below with whatever value the task has set by then.
            LoggingDocument.Instance.Log(
                LoggingLevel.MessageFatal, "error",
                "The license check did not complete within the expected time. Please report this to support@vendor.example");
            UserInputService.ShowWarningMessage(
                "The license check did not complete within the expected time. Please report this to support@vendor.example",
                "License Check Timeout");
        }
        // Without the base license, licensed features are switched off and an app license checkout
        // is still attempted.
        if (!licensed)
        {
            LoggingDocument.Instance.Log(
                LoggingLevel.MessageFatal, "error",
                "Core Workstation license could not be obtained.");

            TurnOffLicensedFeatures(LicenseMessages.BaseLicenseUnavailable);

            // check if we can still check out a app license
            pipe.TryCheckoutAppLicense(false);

        }

        // The update check is considered only when a license is held and the CheckForUpdates
        // preference is on.
        if (IsLicensed() && preferences.CheckForUpdates )
        {
            bool checkForUpdates = true;
            try
            {
                // If the value is missing, the default is the ticks of 1 Jan 1970, which is older
                // than a week, so the check runs. If the key is missing, GetValue returns null,
                // long.Parse throws, the exception is caught and checkForUpdates stays true. A
                // value stored 3 days ago is newer than oneWeekAgo and skips the check.
                long epoch = long.Parse((string) Registry.GetValue(@"HKEY_CURRENT_USER\Software\Selmevex",
                    "LastWorkstationSoftwareUpdateCheck", new DateTime(1970, 01, 01).Ticks.ToString(CultureInfo.InvariantCulture)));
                DateTime lastCheckDate = new DateTime(epoch);
                DateTime oneWeekAgo = DateTime.Now - new TimeSpan(7, 0, 0, 0);
                if (lastCheckDate > oneWeekAgo)
                {
                    checkForUpdates = false;
                }
            }
            catch
            {
                // it is what it is
            }
            
            if (checkForUpdates)
            {
                try
                {
                    // The timestamp is written before the thread starts, so a check that later
                    // fails still waits a full week before the next attempt.
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\Selmevex", "LastWorkstationSoftwareUpdateCheck", DateTime.Now.Ticks);
                }
                catch
                {
                    // Whatever- its fine
                }
                // The check runs on its own STA thread, so constructing the window does not wait
                // for the server.
                Thread thread = new Thread(CheckForUpdatesFromServer) {Name = "Auto Check For Updates Thread"};
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        // The render target enters test mode only for the IdeTest browser type.
        AppController.RenderTK.RenderTarget.SetIsTestMode(browserType == Browser.Type.IdeTest);
        
        OptimizeUiRenders();

        // Runs last, so a new project opens only once all controllers and commands are registered.
        ExecuteCommandInstance("Trans_NewProject");
    }

    private void OnHandleReloadBrowserRequest(object sender, object e)
    {
        // A new project is started before the page reloads. Reload(true) asks CefSharp to ignore
        // cached content.
        ExecuteCommandInstance("Trans_NewProject");
        ((BrowserOnScreen)RenderView.browser).browser.GetBrowser().Reload(true);
    }

    private void OnHandleAutoOpenProjectRequest(object sender, object e)
    {
        // A null or empty variable does nothing. Otherwise the path is stored on the input
        // service, where Trans_OpenProject picks it up as if it had come from the command line.
        var file = Environment.GetEnvironmentVariable("SELMEVEX_AUTO_OPEN_PROJECT");
        if (file != null)
        {
            if (file != "")
            {
                var ui = (CadTransformerUserInputService)this.UserInputService;
                ui.ProjectFileToOpenFromCommandline = file;
                ExecuteCommandInstance("Trans_OpenProject");
            }
        }
    }

    private void BrowserLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
    {
        // This runs on every completed load, including reloads from OnHandleReloadBrowserRequest,
        // so scene colors, camera settings and placement widgets are reapplied to each fresh page.
        if (!e.IsLoading)
        {
            RenderView.SetBackgroundGradientTopColor(GetPreferences().SceneBackgroundGradientTopColor);
            RenderView.SetBackgroundGradientBottomColor(GetPreferences().SceneBackgroundGradientBottomColor);
            RenderView.SetCameraSettings(_customCameraSettings, true);
            RenderView.SetEnablePlacementWidgets(GetPreferences().EnablePlacementWidgets);
            // Posting defers UiRenderOptimizer, and BrowserInit below, to the captured UI context,
            // where they run after this browser callback returns.
            _synchronizationContext.Post(UiRenderOptimizer, null);
            if (RenderView.browser.BrowserType == Browser.Type.IdeMain)
            {
                // Only complete the readiness check when the browser has been initialized
                _synchronizationContext.Post(BrowserInit, null);
            }
        }
    }

    private void OnHandleCommandLineRequest(object sender, object e)
    {
        // When OpenCommandLineRequest returns true, the window closes.
        if (OpenCommandLineRequest())
        {
            Close();
        }
    }

    private void AppControllerBrokeredEvent(object sender, BrokeredEventArgs e)
    {
        if (e.EventType == BrokeredEventType.PostChanges)
        {
            // Data that is not an ECadCommandType array is ignored. When a presentation layer was
            // created by a transformer command, the inspector switches to the query command.
            var keys = e.Data as ECadCommandType[];
            if (keys != null)
            {
                if (keys.Any(x => x == CadCommandType.PresentationLayerCreatedByTransformerCommandType))
                {
                    InspectorView.ActiveCommandName = "QueryCmd";
                }
            }
        }
    }

    /// <summary>
    /// Valid only after the constructor has created _viewsController.
    /// </summary>
    public ViewsViewModel ViewsViewModel => _viewsController.ViewModel;

    private void OptimizeUiRenders()
    {
        // canEdit is true, meaning editing is allowed, unless the variable is exactly "1". Setting it
        // to "1" locks recipe, query, tool and attribute editing together.
        var canEdit = System.Environment.GetEnvironmentVariable("SELMEVEX_LIMIT_RECIPE_EDITING") != "1";
        WorkspaceViewModel.CanEditSettings = canEdit;
        WorkspaceViewModel.CanRemoveItems = canEdit;
        QueryViewModel.CanEdit = canEdit;
        
        // Both the tool view models held by transformationInspectorView and this window's own
        // copies are locked, so every place that edits these settings follows the same flag.
        transformationInspectorView.SimplifyToolViewModel.CanEdit = canEdit;
        transformationInspectorView.ReorganizeToolViewModel.CanEdit = canEdit;
        reorganizeToolViewModel.CanEdit = canEdit;
        simplifyToolViewModel.CanEdit = canEdit;
        // Attribute editing and clearing actions on the window's view model follow the same lock
        // as the tool settings.
        ViewModel.CanEditAttributes = canEdit;
        ViewModel.CanClearActions = canEdit;
    }
}
