/*
 * Runs the main window's non-layout behaviour: it launches the license app and the preferences
 * dialog, binds commands to menu check items, applies command-line files at startup, saves and
 * restores preferences and the dock layout, refreshes the trees and render view, routes keys, and
 * shows or hides docked panels by name. Most methods share the CommandContainer, whose named
 * variables and commands link the UI to the CAD commands, and the Preferences object, which holds
 * state between sessions. Window_Closing sets _userIsClosingApp before anything else, so
 * documentsVisibilityChanged ignores panel changes during shutdown. Keys from WPF and from the
 * embedded Chromium browser are converted to WinForms Keys and end in _keyboardHelper. Panel names
 * are mapped to layout panels in GetLayoutPanel, which ShowWindow, HideWindow, FocusWindow and
 * IsWindowHidden all use.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Threading;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Licensing;
using Selmevex.Core.License;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Controls.Workstation;
using Selmevex.Core.Workstation.Controllers;
using Selmevex.Core.Workstation.LegacyCommands;
using CefSharp;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using Zaltaren.Controls.WPFTreeListView;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Application = System.Windows.Forms.Application;
using Keyboard = System.Windows.Input.Keyboard;
using Key = System.Windows.Input.Key;

namespace Selmevex.Core.Workstation;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : ICoreWindowManager, IKeyboardHandler
{
    /// <summary>
    /// Starts the external license app with "/workstation", a "/centerwindow=x,y" position and, for
    /// the Buy frontend only, "/autoquit". It then blocks the calling thread until that process
    /// exits. Failures are logged at Info level and are not rethrown.
    /// </summary>
    private void ExecuteLicenseManagementCommand(LicenseManagementFrontend frontend)
    {
        try
        {
            var parameters = new List<String> { "/workstation" };

            // Find the center of the main window, so the license dialog can pop up near the center of Core Workstation.
            var x = (int)(this.Left + (this.Width / 2));
            // Example: Left 100 and Width 800 give x = 500, and Top 50 and Height 600 give y =
            // 350, so the argument is "/centerwindow=500,350". The int casts drop any fractional
            // part.
            var y = (int)(this.Top + (this.Height / 2));
            parameters.Add(String.Format("/centerwindow={0},{1}", x, y));

            if (frontend == LicenseManagementFrontend.Buy)
            {
                parameters.Add("/autoquit");
            }

            string licensingEXE = Path.Combine(CoreFileUtility.GetRootPath(), "LicenseManagementApp.exe");
            // Example: for Buy, the joined string is "/workstation /centerwindow=500,350
            // /autoquit".
            string argumentString = string.Join(" ", parameters.ToArray());

            // Process.Start returns null when it starts no new process, so that case is logged
            // instead of waited on.
            Process licensingProcess = Process.Start(licensingEXE, argumentString);
            if (licensingProcess != null)
            {
                // The window does not respond while the license app is open, because this wait
                // runs on the calling thread.
                licensingProcess.WaitForExit();
            }
            else
            {
                 LoggingDocument.Instance.Log(LoggingLevel.Info, "info", "Failed to launch LicenseManagementApp.exe");
            }
        }
        catch (Exception ex)
        {
            // Any exception, such as a missing executable, is only logged.
            LoggingDocument.Instance.Log(LoggingLevel.Info, "info", ex.Message);
        }
    }

    /// <summary>
    /// The application's own preferences come first, followed by the toolkit's items. After the
    /// modal dialog closes, each item with non-null Preferences is saved if OK was clicked and
    /// reloaded otherwise.
    /// </summary>
    private void OpenPreferences()
    {
        var preferenceItems = new List<PreferencesItem>()
        {
            new PreferencesItem("Core Workstation", "Application", Preferences),
        };
        preferenceItems.AddRange(CoreToolkitFactory.Instance.GetPreferenceItems());

        var preferencesDialog = new PreferencesDialog { PreferenceItems = preferenceItems };

        // ShowDialog blocks, so OkClicked is read only after the user has closed the dialog.
        preferencesDialog.ShowDialog();
        foreach (var preferencesItem in preferenceItems)
        {
            if (preferencesItem.Preferences != null)
            {
                if (preferencesDialog.OkClicked)
                {
                    preferencesItem.Preferences.Save();
                }
                else
                {
                    // Reloading throws away the in-memory edits the dialog made when it was not
                    // confirmed.
                    preferencesItem.Preferences.Reload();
                }
            }
        }
    }

    /// <summary>
    /// Keeps the check mark equal to the command's CanExecute. Clicking the item runs the command
    /// with a null argument.
    /// </summary>
    private void BindCommandToCheckBoxMenu(Framework.CommandSets.ICommand checkBoxCommand, BarCheckItem menuCheckBox)
    {
        // Dispatcher.Invoke runs the update synchronously on the window's thread, so
        // PropertyChanged may be raised from another thread.
        PropertyChangedEventHandler updateCheckState = (sender, args) =>
            Dispatcher.Invoke(() => { menuCheckBox.IsChecked = checkBoxCommand.CanExecute; });
        checkBoxCommand.PropertyChanged += updateCheckState;
        menuCheckBox.Command = new DumbCommand(() => checkBoxCommand.Execute(null));
        // Force a property changed event to get the initial state set
        updateCheckState(null, null);
    }

    /// <summary>
    /// Uses two commands: checkEnabledCommand's CanExecute supplies the check mark, and
    /// executorCommand's CanExecute supplies the enabled state. A click runs executorCommand. Both
    /// values refresh only when checkEnabledCommand raises PropertyChanged.
    /// </summary>
    private void BindCommandPairToCheckItem(Framework.CommandSets.ICommand executorCommand, Framework.CommandSets.ICommand checkEnabledCommand, BarCheckItem toggle)
    {
        // This handler updates the item directly, without a dispatcher hop, so it relies on the
        // event being raised on the UI thread.
        PropertyChangedEventHandler updateToggleState = (sender, args) => { toggle.IsChecked = checkEnabledCommand.CanExecute; toggle.IsEnabled = executorCommand.CanExecute; };
        checkEnabledCommand.PropertyChanged += updateToggleState;
        toggle.Command = new DumbCommand(() => executorCommand.Execute());
        // Sets the initial state before any change event has arrived.
        updateToggleState(null, null);
    }

    /// <summary>
    /// Registers the attribute editor commands and seeds the container variables they bind to.
    /// </summary>
    private void SetupToolbarCommands()
    {
        var showAttributeEditorCommand = CommandContainer.AddCommand(
            "Trans_ShowAttributeEditor",
            new ShowAttributeEditorCommand());

        // The wrapper routes the toolbar button through the container and the window's dispatcher
        // to the registered command.
        addAttributeEditor.Command = new CoreCommandWrapper(CommandContainer, showAttributeEditorCommand, Dispatcher, null);

        AppController.SetVariableInCommandContainer("UserInterfaceAttributeSettings", (IAddAttributesCmdArgs)null);
        // -1 is the starting value of the deployment settings action id.
        AppController.SetVariableInCommandContainer("SelectedDeploymentSettingsActionId", -1);

        CommandContainer.AddCommand("Trans_RemoveSelectedDataConnector", new RemoveAttributesCommand());
        CommandContainer.AddCommand("Trans_AddUpdateAttributes", new AddUpdateAttributesInRecipeCommand());
    }

    /// <summary>
    /// Creates settings for one restructure type and stores them under the given variable name. It
    /// registers an apply command, rebinds that command's inputs to the variable, and returns both,
    /// so callers can change the settings later.
    /// </summary>
    private ReorganizeCommandInfo SetupReorganizeCommand(RestructureType restructureType,
        string reorganizeSettingsTarget, BindableToolstripMenuItem bindMenu,
        string commandName, CommandBinderWpf commandBinderWpf)
    {
        var settings = new ReorganizeSettings { RestructureType = restructureType };
        CommandContainer.SetVariable(reorganizeSettingsTarget, settings);
        var command = CommandContainer.AddCommand(commandName, new ApplyReorganizeActionCommand(new ReorganizeToolViewModel()));

        // Each reorganize command reads its own settings variable instead of the default inspector
        // settings.
        CommandContainer.OverrideBinding(command, "InspectorReorganizeSettings", reorganizeSettingsTarget);
        CommandContainer.OverrideBinding(command, "UIDeleteSettings", "NoDeleteSettings");
        CommandContainer.OverrideBinding(command, "SetInitialPosition", "Null");
        // CreateAssembly is bound to "True" only for the exact target name
        // "CreateAssemblySettings".
        if (reorganizeSettingsTarget == "CreateAssemblySettings")
        {
            CommandContainer.OverrideBinding(command, "CreateAssembly", "True");
        }

        // A null bindMenu registers the command without attaching it to a menu.
        if (bindMenu != null)
        {
            commandBinderWpf.BindCommandToMenuItemWithoutTextBinding(command, bindMenu);
        }
        return new ReorganizeCommandInfo(settings, command);
    }

    /// <summary>
    /// Opens the project file from the command line, or imports CAD files, and then runs any
    /// exports. It returns AutoExit so the caller can decide whether to close, even when no file
    /// was given.
    /// </summary>
    private bool ApplyStartUpCommandLineArguments()
    {
        var cmdLine = new ApplicationCommandLine();
        if (cmdLine.FileToOpen != null)
        {
            // Project extensions are checked first. A file that matches them is opened as a
            // project and never imported.
            if (IsCgxCaxCpx(cmdLine.FileToOpen))
            {
                ((CadTransformerUserInputService)UserInputService).ProjectFileToOpenFromCommandline = cmdLine.FileToOpen;
                // The project path reaches the open command through the input service property set
                // just above.
                ExecuteCommandInstance("Trans_OpenProject");
            }
            else if (IsCadFileTranslate(cmdLine.FileToOpen))
            {
                // Imports come from cmdLine.Imports, not from FileToOpen. The true flag selects
                // import handling.
                ApplyStartUpCommandLineArguments((IEnumerable<CommandlineImportExport>)cmdLine.Imports, true);
            }

            // Exports run only when FileToOpen is set, whichever branch was taken above.
            if (cmdLine.Exports.Count > 0)
            {
                ApplyStartUpCommandLineArguments((IEnumerable<CommandlineImportExport>)cmdLine.Exports, false);
            }
        }
        return cmdLine.AutoExit;
    }

    private static bool IsCadFileTranslate(string filename)
    {
        // Case-insensitive, so "Part.SLDPRT" and "model.PRC" both match.
        return filename.EndsWith(".prc", StringComparison.InvariantCultureIgnoreCase) ||
            IsSolidWorksFile(filename);
    }

    private static bool IsSolidWorksFile(string filename)
    {
        return filename.EndsWith(".sldasm", StringComparison.InvariantCultureIgnoreCase) ||
            filename.EndsWith(".sldprt", StringComparison.InvariantCultureIgnoreCase);
    }


    private static bool IsCgxCaxCpx(string filename)
    {
        // Example: "model.CAX" matches, and "model.cax.bak" does not, because only the final
        // suffix is compared.
        return filename.EndsWith(".cpx", StringComparison.OrdinalIgnoreCase) ||
               filename.EndsWith(".cax", StringComparison.OrdinalIgnoreCase) ||
               filename.EndsWith(".cgx", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Skipped while the app is closing, so shutdown does not touch panels or commands. Otherwise
    /// it applies the QIP flag to two items, closes Find, and runs Trans_Show3D when that command
    /// can execute.
    /// </summary>
    private void documentsVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (!_userIsClosingApp)
        {

            qipAddQuery.IsVisible = CoreToolkitFactory.Instance.IsQipEnabled;
            qipHideUnchanged.IsVisible = CoreToolkitFactory.Instance.IsQipEnabled;
            HideWindow("Find");

            // The command instance is looked up by name in the container.
            var cmd = CommandContainer.GetCommandInstance("Trans_Show3D") as Framework.CommandSets.ICommand;
            if (cmd.CanExecute)
            {
                CommandContainer.ExecuteCommand("Trans_Show3D");
            }
        }
    }

    /// <summary>
    /// Returns false, after a fatal log and an error box, when the render view cannot initialize.
    /// Selection and render events are attached only on success.
    /// </summary>
    private bool InitializeRenderTarget( )
    {
        bool initialized = false;
        if (!RenderView.Initialize(AppController.RenderTK, TreeObjectProvider))
        {
            LoggingDocument.Instance.Log(LoggingLevel.Fatal, "fatal", "Could not create or initialize render target.");
            System.Windows.MessageBox.Show("Could not initialize the render subsystem. Typically this is caused by trying to use Core Workstation via Remote Desktop, or simply not having the latest NVidia graphics drivers installed. You can download the latest graphics drivers from nvidia.com.", "Transformer", MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }
        else
        {
            Selection.SelectionChanged += _selection_SelectionChanged;
            // The render view and the window share one selection object, so picks in 3D raise
            // SelectionChanged here.
            RenderView.SetSelectionObject(Selection);
            this.RenderView.EntityVisibilityChanged += _renderView_EntityVisibilityChanged;
            RenderView.AddedAnnotation += RenderView_AddedAnnotation;
            RenderView.AddedOverlayTextBox += RenderView_AddedOverlayTextBox;
            initialized = true;
        }
        return initialized;
    }

    /// <summary>
    /// Pauses the tree while visibility changes are applied, so the tree catches up once on resume.
    /// The filter is re-run only under ExcludeHidden, where visibility decides which rows are
    /// shown.
    /// </summary>
    private void _renderView_EntityVisibilityChanged(object sender, EntityVisibilityChangedEventArgs e)
    {
        TreeObjectProvider.PauseTreeUpdates();
        TreeObjectProvider.UpdateVisibility(e.AffectedIds);
        if (AssemblyTree.TreeVisibilityFilter == SimpleTreeFilters.ExcludeHidden)
        {
            AssemblyTree.RefreshTreeFilter();
        }
        TreeObjectProvider.ResumeTreeUpdates();
    }

    private void CleanupSelmevexCore ()
    {
        // Does nothing when AppController was never created.
        AppController?.Shutdown(RenderView);
    }

    /// <summary>
    /// Returns true when closing may go on: after "No", or after "Yes" when the save succeeds. A
    /// save that leaves the project unsaved is treated as Cancel.
    /// </summary>
    private bool SaveProjectOnExitProcess ()
    {
        ConfirmationResponse response = UserInputService.AskWhetherToSaveTheProjectOrCancelTheAction();
        if (response == ConfirmationResponse.Yes)
        {
            CommandContainer.ExecuteCommand(_saveProjectCommandName);
            if (!IsProjectSaved)
                response = ConfirmationResponse.Cancel; // The save failed for some reason (probably unwritable project file)
        }
        return response != ConfirmationResponse.Cancel;
    }

    /// <summary>
    /// Refreshes every view from the current document unless _ignoreUpdateDisplay is set.
    /// Repainting is suppressed until the end, so the render view paints once.
    /// </summary>
    internal void UpdateDisplay(bool updateAssemblyTree)
    {
        if(_ignoreUpdateDisplay)
        {
            return;
        }
        RenderView.SuppressRepaint();

        // The assembly tree is rebuilt only on request and only when a product with a root
        // assembly is loaded.
        if (updateAssemblyTree && AppController.CadProduct?.RootAssembly != null )
        {
            UpdateAssemblyTree();
            AssemblyTree.RefreshTreeFilter();
        }
        // One selection snapshot feeds both the document tree and the table viewer.
        var selection = CreateRichSelection();
        ViewModel.DocumentStructureViewModel.Update(true);
        DocumentTree.Update(selection);
        RenderController.Update();
        // The table viewer is told whether the annotation settings panel is open.
        ViewModel.TableViewerModel.Update(selection, !IsWindowHidden("AnnotationSettings"));

        RenderView.ResumeRepaint();
    }

    private void UpdateAssemblyTree()
    {
        // Rebuilds the tree source from every entity that has actions in the current product.
        TreeObjectProvider.Update(AppController.CadScriptDocument.GetAllEntitiesWithActions(AppController.CadProduct));
    }


    /// <summary>
    /// An annotation or overlay added in the render view, or by a command, rebuilds the tree so the
    /// new item appears.
    /// </summary>
    private void RenderView_AddedAnnotation(object sender, EventArgs e)
    {
        UpdateAssemblyTree();
    }

    private void RenderView_AddedOverlayTextBox(object sender, EventArgs e)
    {
        UpdateAssemblyTree();
    }

    private void OnAddedAnnotationFromCmd(object sender, EventArgs e)
    {
        UpdateAssemblyTree();
    }

    /// <summary>
    /// Title is not bound to the project state, so it changes only when this method runs.
    /// </summary>
    private void UpdateTitleBar()
    {
        // Example: version 4.2.1234.0 with unsaved project "C:\p\a.cpx" gives "Selmevex Core
        // Workstation 4.2.1234 - a.cpx*".
        var projectFile = string.IsNullOrEmpty(CurrentProjectFileName) ? "New Project" : CurrentProjectFileName;
        var unsavedIndicator = IsProjectSaved ? "" : "*";
        var version = ApplicationInfo.AppVersion;
        var displayVersion = string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
        // Only the file name is shown. "New Project" appears when no file name is set.
        Title = string.Format(CultureInfo.CurrentCulture, "Selmevex Core Workstation {0} - {1}{2}", displayVersion,
            Path.GetFileName(projectFile), unsavedIndicator);
    }
    /// <summary>
    /// Runs the save prompt and saves the layout and preferences before the window closes. The pipe
    /// is shut down before the prompt.
    /// </summary>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        _userIsClosingApp = true;

        if (pipe != null)
            pipe.ShutDown();

        // Only save the project if the project has never been saved. Specifically, do not ask after opening the project.
        if (!IsProjectSaved && !new ApplicationCommandLine().SaveProjectPromptDisabled)
        {
            // Only ask if there is a change.
            if (!SaveProjectOnExitProcess())
            {
                // Cancelling keeps the window open and clears the flag, so the visibility handler
                // works again.
                e.Cancel = true;
                _userIsClosingApp = false;
            }
        }

        // Preferences are saved even when the close was cancelled.
        SaveApplicationPreferences();
        SaveIdePreferences();
    }

    /// <summary>
    /// Stores the window state, position, size and custom colors, then saves. Position and size are
    /// truncated: Left 10.7 is stored as 10.
    /// </summary>
    private void SaveIdePreferences()
    {
        Preferences.IdeWindowState4 = this.WindowState.ToString();
        Preferences.IdeLocation = new System.Drawing.Point((int)this.Left, (int)this.Top);
        Preferences.IdeSize = new System.Drawing.Size((int)this.Width, (int)this.Height);
        Preferences.SetCustomColors(CustomColorSingleton.CustomColors);
        Preferences.Save();
    }

    /// <summary>
    /// Gathers the layout, render, tree, variable and inspector state into Preferences and then
    /// saves once.
    /// </summary>
    private void SaveApplicationPreferences()
    {
        SaveLayout();
        SaveRenderPreferences();
        SaveAssemblyTreeSettings();
        SaveVariables();
        Preferences.SelectedCadCommandName = transformationInspectorView.ActiveCommandName;
        Preferences.Save();
    }

    /// <summary>
    /// Startup counterpart of the save methods. It loads preferences into the render view, the
    /// trees and the inspector, forces solid rendering, and fixes the server URL.
    /// </summary>
    private void SetUpAll()
    {
        LoadRenderPreferences();
        LoadAssemblyTreeSettings();
        LoadVariables();

        try
        {
            // Used as a check only: if the name lookup throws, the assignment is skipped and the
            // inspector keeps its current command.
            CadCommandNames.GetCommandEnumFromStringName(Preferences.SelectedCadCommandName);
            transformationInspectorView.ActiveCommandName = Preferences.SelectedCadCommandName;
        }
        catch (Exception)
        {
        }

        // Sync preferences with render views
        RenderView.SetPlacementWidgetSize(ConvertFromPlacmentWidgetSizeToHandleSize(Preferences.PlacementWidgetSize));
        RenderView.SetSelectionColor(Preferences.SceneSelectionColor);
        System.Drawing.Color highlightColor = Preferences.QueryHighlightColor;
        AssemblyTree.SetHighlightColor(highlightColor);
        // FromRgb makes the color fully opaque, so any alpha in the preference is dropped.
        System.Windows.Media.Color queryHighlightColor = System.Windows.Media.Color.FromRgb(highlightColor.R, highlightColor.G, highlightColor.B);
        ViewModel.DocumentStructureViewModel.HighlightColor = queryHighlightColor;
        RenderView.SetQueryColor(highlightColor);
        RenderView.SetAssociationColor(Preferences.SceneAssociationColor);
        RenderView.SetCrossSectionCapColor(Preferences.SceneCrossSectionCapColor);
        RenderView.MouseWheelZoomInDirection = Preferences.MouseWheelZoomInDirection;
        // Indices 0, 1 and 2 select the X, Y and Z axes.
        RenderView.SetAxisLabel(Preferences.XAxisLabel, 0);
        RenderView.SetAxisLabel(Preferences.YAxisLabel, 1);
        RenderView.SetAxisLabel(Preferences.ZAxisLabel, 2);
        // Always default to solid render mode - it is just too hard to see in wireframe mode
        ViewModel.RenderModeSolidCommand.Execute(null);
        ViewModel.RenderStyleSolidButtonIsChecked = true;
        
        WorkspaceController.AutoRefreshExports = Preferences.AutoRefreshExports;

        // If the server url is out of date, but the server isn't set, fix up the base URL.

        var corePreferences = Preferences as CoreIdePreferences;
        // The try wraps only this if, and the as-cast skips the URL fix for other preference
        // types.
        if (corePreferences != null) try
        {
            // The Selmevex Core server URL is rebuilt from the automation server's scheme and host
            // only when the automation server holds a real host name and the core server still has
            // the placeholder; the port and path are not copied.
            if (!corePreferences.AutomationServerURL.Host.ToUpperInvariant().Contains("YOUR_SERVER_NAME") &&
                corePreferences.SelmevexCoreServerUrl.Host.ToUpperInvariant().Contains("YOUR_SERVER_NAME"))
            {
                corePreferences.SelmevexCoreServerUrl = 
                    new Uri(corePreferences.AutomationServerURL.Scheme + "://" + corePreferences.AutomationServerURL.Host);
                corePreferences.Save();
            }
        }
        catch (Exception exception)
        {
            // Any exception here is logged, and startup goes on.
            LoggingDocument.LogError(exception.Message);
        }
    }

    private void SaveLayout()
    {
        // Closes AnimationTools first, so the saved layout records it as closed.
        HideWindow("AnimationTools");


        // The manager writes into the stream, which leaves its position at the end. Position is
        // reset to 0 so ReadToEnd returns the XML and not an empty string.
        MemoryStream layoutStream = new MemoryStream();
        using (StreamReader reader = new StreamReader(layoutStream))
        {
            DockLayoutManager.SaveLayoutToStream(layoutStream);
            layoutStream.Position = 0;
            string layoutXml = reader.ReadToEnd();
            Preferences.BarAndDockLayout5 = layoutXml;
        }
    }

    /// <summary>
    /// An empty layout changes nothing. A layout that lacks "ViewQueryPanel" is not restored:
    /// ViewQueries is closed instead and the current layout is kept. Then every panel is locked and
    /// the bar items are refreshed.
    /// </summary>
    private void LoadLayout(string layout)
    {
        if (string.IsNullOrEmpty(layout))
        {
            return;
        }

        if (layout.Contains("ViewQueryPanel"))
        {
            // The saved string is turned back into UTF-8 bytes, because the restore call reads a
            // stream.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(layout);
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                DockLayoutManager.RestoreLayoutFromStream(stream);
            }
        }
        else
        {
            HideWindow("ViewQueries");
        }

        // Runs on both paths, after any restore.
        SynchronizeRenderWindows(Selection.Count);

        // Every panel is made unhideable and loses its context menu. These flags are set after the
        // restore, so the loaded layout cannot override them.
        ProductStructureLayoutPanel.AllowHide = false;
        ProductStructureLayoutPanel.AllowContextMenu = false;
        DocumentStructureLayoutPanel.AllowHide = false;
        DocumentStructureLayoutPanel.AllowContextMenu = false;
        FindLayoutPanel.AllowHide = false;
        FindLayoutPanel.AllowContextMenu = false;
        ViewsLayoutPanel.AllowHide = false;
        ViewsLayoutPanel.AllowContextMenu = false;
        TransformationInspectorLayoutPanel.AllowHide = false;
        TransformationInspectorLayoutPanel.AllowContextMenu = false;
        AnnotationToolsLayoutPanel.AllowHide = false;
        AnnotationToolsLayoutPanel.AllowContextMenu = false;
        QueriesLayoutPanel.AllowHide = false;
        QueriesLayoutPanel.AllowContextMenu = false;
        ViewQueriesLayoutPanel.AllowHide = false;
        ViewQueriesLayoutPanel.AllowContextMenu = false;
        ThreeDLayoutPanel.AllowHide = false;
        ThreeDLayoutPanel.AllowContextMenu = false;
        DocumentViewerLayoutPanel.AllowHide = false;
        DocumentViewerLayoutPanel.AllowContextMenu = false;
        TableViewerLayoutPanel.AllowHide = false;
        TableViewerLayoutPanel.AllowContextMenu = false;
        WorkspaceLayoutPanel.AllowHide = false;
        WorkspaceLayoutPanel.AllowContextMenu = false;

        // The bar items are refreshed for all twelve names that GetLayoutPanel knows.
        BarItems_TrackMadeVisibleOrHidden("ProductStructure");
        BarItems_TrackMadeVisibleOrHidden("TransformationInspector");
        BarItems_TrackMadeVisibleOrHidden("Workspace");
        BarItems_TrackMadeVisibleOrHidden("Find");
        BarItems_TrackMadeVisibleOrHidden("Views");
        BarItems_TrackMadeVisibleOrHidden("AnnotationSettings");
        BarItems_TrackMadeVisibleOrHidden("Queries");
        BarItems_TrackMadeVisibleOrHidden("ViewQueries");
        BarItems_TrackMadeVisibleOrHidden("ThreeD");
        BarItems_TrackMadeVisibleOrHidden("DocumentViewer");
        BarItems_TrackMadeVisibleOrHidden("DocumentStructure");
        BarItems_TrackMadeVisibleOrHidden("TableViewer");
    }

    private void SaveRenderPreferences()
    {
        // Only copies values into Preferences. The caller saves them.
        Preferences.RenderSettings = RenderView.RenderSettings;
        Preferences.ViewProjectionMode = RenderView.CameraSettings.Projection;
        Preferences.EnablePlacementWidgets = RenderView.EnablePlacementWidgets;
    }

    private void LoadRenderPreferences()
    {
        RenderView.RenderSettings = Preferences.RenderSettings;
        // Takes a copy of the live camera instead of sharing it. A target distance below 1e-8,
        // such as 0, becomes 1.0, and the saved projection is applied to the copy only.
        _customCameraSettings = new CameraSettings();
        _customCameraSettings.CopySettingsFrom(RenderView.CameraSettings);
        if (_customCameraSettings.TargetDistance < 1.0e-8)
        {
            _customCameraSettings.TargetDistance = 1.0f;
        }

        _customCameraSettings.Projection = Preferences.ViewProjectionMode;
    }

    private void SaveAssemblyTreeSettings()
    {
        Preferences.ProductStructureColumns = AssemblyTree.VisibleColumns;
        // Both flags come from one filter value, so at most one is true. ExcludeHidden gives false
        // and true.
        Preferences.ProductStructureHideDeletedItems = AssemblyTree.TreeVisibilityFilter == SimpleTreeFilters.ExcludeDeleted;
        Preferences.ProductStructureHideHiddenItems = AssemblyTree.TreeVisibilityFilter == SimpleTreeFilters.ExcludeHidden;
    }

    private void LoadAssemblyTreeSettings()
    {
        // Only the columns are restored here. The hide flags saved above are not read back in this
        // method.
        String cachedColumns = Preferences.ProductStructureColumns;

        AssemblyTree.VisibleColumns = cachedColumns;
    }

    private void SaveVariables()
    {
        // Both variables are cast to string, and a null variable becomes a null preference.
        Preferences.DefaultImportDirectory = (string)CommandContainer.GetVariable("DefaultImportDirectory");
        Preferences.DefaultExportDirectory = (string)CommandContainer.GetVariable("DefaultExportDirectory");
    }

    private void LoadVariables()
    {
        SetVariableIfFileExists(Preferences.DefaultImportDirectory, "DefaultImportDirectory");
        SetVariableIfFileExists(Preferences.DefaultExportDirectory, "DefaultExportDirectory");
    }

    /// <summary>
    /// A null or empty value falls back to the user's Personal folder. Any other value is stored as
    /// given.
    /// </summary>
    private void SetVariableIfFileExists(String prefValue, String varName)
    {
        if (string.IsNullOrEmpty(prefValue))
        {
            prefValue = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        CommandContainer.SetVariable(varName, prefValue);
    }

    private void _ideController_Shutdown(object sender, EventArgs e)
    {
        // Runs the core cleanup when the controller signals shutdown.
        CleanupSelmevexCore();
    }

    /// <summary>
    /// Enables or disables restructuring in the tree, the context menu and the inspector. Enabling
    /// creates a new clipboard that the container and the tree share. Disabling sets both to null,
    /// so each enable starts with an empty clipboard.
    /// </summary>
    public void EnableRestructure(bool state)
    {
        AssemblyTree.DragAndDropEnabled = state;
        contextMenu_Restructure.Visible = state;
        contextMenu_Transform.Visible = state;
        InspectorView.ReorganizeToolViewModel.LegacyControlsVisible = state;

        var clipboard = state ? new CadTransformerClipboardInfo() : null;
        CommandContainer.SetVariable("Clipboard", clipboard);
        AssemblyTree.Clipboard = clipboard;
    }

    private Keys Convert(Key wpfKey)
    {
        // Needed for special keys: delete, backspace, arrows
        Keys convertedKey = (Keys)KeyInterop.VirtualKeyFromKey(wpfKey);
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            convertedKey |= Keys.Control;
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            convertedKey |= Keys.Alt;
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            convertedKey |= Keys.Shift;
        return convertedKey;
    }

    private void RenderViewPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        var key = Convert(e.Key);
        // Only Ctrl+A is taken in the preview. Every other key keeps routing normally.
        if (key == (Keys.A | Keys.Control))
            e.Handled = _keyboardHelper.HandleKeys(key);
    }

    private void Window_Zoom(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Every key is forwarded, and the helper's result decides whether the event counts as
        // handled.
        e.Handled = SendKeyMessageToExtComponents(Convert(e.Key));
    }


    /// <summary>
    /// Handles the conditions where we want to separate the handling of the 
    /// Delete key versus other key sequences.  
    /// </summary>
    private bool SendKeyMessageToExtComponents(Keys key)
    {
        // Special case for F1: WinForms offers a ToolTip-like extension for F1 pressed
        // We want to cancel it because we provide our own F1 support in MessageBoxes 
        // so we treat it as a common global F1.
        if (_disableHelpKeys && key == Keys.F1)
        {
            // Wait for message to get to end of queue so that windows forms doesn't
            // ask the help provider for a topic when receiving the F1 keystroke.
            _synchronizationContext.Post(ShowHelpCallback, null);
        }

        // While the tree's context menu is open, Escape closes and repaints it and is consumed.
        // Any other key falls through to the helper.
        if (AssemblyTree.ContextMenuStrip.Visible)
        {
            if (key == Keys.Escape)
            {
                AssemblyTree.ContextMenuStrip.Visible = false;
                AssemblyTree.ContextMenuStrip.Invalidate(null, true);
                return true;
            }
        }

        return _keyboardHelper.HandleKeys(key);
    }


    private System.Windows.Forms.Keys ConvertChromiumKeyToKeys(int wpfKey, CefEventFlags modifiers)
    {
        // Needed for special keys: delete, backspace, arrows
        var convertedKey = (System.Windows.Forms.Keys)wpfKey;
        if ((modifiers & CefEventFlags.ControlDown) == CefEventFlags.ControlDown)
            convertedKey |= System.Windows.Forms.Keys.Control;
        if ((modifiers & CefEventFlags.AltDown) == CefEventFlags.AltDown)
            convertedKey |= System.Windows.Forms.Keys.Alt;
        if ((modifiers & CefEventFlags.ShiftDown) == CefEventFlags.ShiftDown)
            convertedKey |= System.Windows.Forms.Keys.Shift;
        return convertedKey;
    }

    //Used by Chromium, but similar to SendKeyMessageToExtComponents
    public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
    {
        // Preview stage: only raw key-down events are examined. Ctrl+A is taken here, before the
        // browser sees it. For other keys, false lets the browser handle them, and
        // isKeyboardShortcut flags the keys the helper would accept.
        isKeyboardShortcut = false;

        if (type != KeyType.RawKeyDown)
            return false;

        var key = ConvertChromiumKeyToKeys(windowsKeyCode, modifiers);

        if (key == (System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control))
        {
            isKeyboardShortcut = true;
            return _keyboardHelper.HandleKeys(key);
        }

        isKeyboardShortcut = _keyboardHelper.IsKeyHandled(key);

        return false;
    }

    //Used by Chromium, but similar to SendKeyMessageToExtComponents
    public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
    {
        // Only raw key-down events reach the shared handler. Char and key-up events are ignored.
        if (type != KeyType.RawKeyDown)
            return false;

        var key = ConvertChromiumKeyToKeys(windowsKeyCode, modifiers);

        return SendKeyMessageToExtComponents(key);
    }

    /// <summary>
    /// Tests whether a tree node matches any id in the set's keys; the values are ignored. A null
    /// node counts as visible, and node types other than the two occurrence kinds count as not
    /// visible.
    /// </summary>
    private static bool IsNodeVisible(Dictionary<Int32, Int32> idSet, object node)
    {
        if (node == null)
            return true;

        if (node is ICadComponentOccurrence occurrence)
        {
            // An occurrence matches on its own id, its DAG component id or its instance id, when
            // it has an instance.
            if (idSet.ContainsKey(occurrence.Id) ||
                idSet.ContainsKey(occurrence.DagComponent.Id) ||
                (occurrence.Instance != null && idSet.ContainsKey(occurrence.Instance.Id)))
                return true;

            // Otherwise it matches if any occurrence below it does. Any stops at the first hit.
            return occurrence.GetSubtreeOccurrences().Any(o => idSet.ContainsKey(o.Id));
        }

        if (!(node is ICadChildOccurrence childOccurrence))
        {
            return false;
        }
        
        // A child occurrence matches on its own id or on the id of the entity it references.
        if (idSet.ContainsKey(childOccurrence.Id) || idSet.ContainsKey(childOccurrence.ReferencedEntity.Id))
            return true;
        
        return false;
    }

    
    /// <summary>
    /// Create a selection from the selection manager.
    /// </summary>
    private IRichSelection CreateRichSelection()
    {
        // A new snapshot is built on each call from the selection, the product and the script
        // document.
        return new RichSelection(Selection, AppController.CadProduct, AppController.CadScriptDocument);
    }

    public Framework.CommandSets.ICommandOutputArgs ExecuteCommandInstance(string commandInstanceName)
    {
        return CommandContainer.ExecuteCommand(commandInstanceName);
    }

    /// <summary>
    /// A panel counts as hidden when it is not Visible or when it is in ClosedPanels. A null
    /// ClosedPanels list counts as not closed.
    /// </summary>
    public bool IsWindowHidden(string windowName)
    {
        LayoutPanel layoutPanel = GetLayoutPanel(windowName);

        bool isClosed = DockLayoutManager.ClosedPanels != null && DockLayoutManager.ClosedPanels.Contains(layoutPanel);
        bool isHidden = layoutPanel.Visibility != Visibility.Visible || isClosed;
        return isHidden;
    }

    private LayoutPanel GetLayoutPanel(string windowName)
    {
        // The name "AnnotationSettings" maps to AnnotationToolsLayoutPanel. An unknown name
        // returns null.
        switch (windowName)
        {
            case "ProductStructure":
                return ProductStructureLayoutPanel;
            case "DocumentStructure":
                return DocumentStructureLayoutPanel;
            case "Workspace":
                return WorkspaceLayoutPanel;
            case "TransformationInspector":
                return TransformationInspectorLayoutPanel;
            case "Find":
                return FindLayoutPanel;
            case "Views":
                return ViewsLayoutPanel;
            case "AnnotationSettings":
                return AnnotationToolsLayoutPanel;
            case "Queries":
                return QueriesLayoutPanel;
            case "ViewQueries":
                return ViewQueriesLayoutPanel;
            case "ThreeD":
                return ThreeDLayoutPanel;
            case "DocumentViewer":
                return DocumentViewerLayoutPanel;
            case "TableViewer":
                return TableViewerLayoutPanel;
        }

        return null;
    }

    public void ShowWindow(string windowName)
    {
        // "AddAttributes" is not a panel: it opens a modal attribute editor built over the current
        // document.
        if (windowName == "AddAttributes")
        {
            var form = new AttributeEditorForm();
            var controller = new AttributeEditorController(AppController.CadScriptDocument, -1, form, AppController.CommandContainer, CoreToolkitFactory.Instance, UserInputService);
            form.ShowDialog();
        }
        else
        {
            LayoutPanel layoutPanel = GetLayoutPanel(windowName);
            if (layoutPanel != null)
            {
                // Both the visibility and the closed state are cleared, because IsWindowHidden
                // checks both.
                if (layoutPanel.Visibility != Visibility.Visible)
                {
                    layoutPanel.Visibility = Visibility.Visible;
                }

                if (DockLayoutManager.ClosedPanels.Contains(layoutPanel))
                {
                    DockLayoutManager.DockController.Restore(layoutPanel);
                }
            }
        }

        // The bar items are refreshed on every path, including the modal editor and unknown names.
        BarItems_TrackMadeVisibleOrHidden(windowName);
    }

    public void HideWindow(string windowName)
    {
        LayoutPanel layoutPanel = GetLayoutPanel(windowName);
        if (layoutPanel != null)
        {
            // Closing through the dock controller puts the panel into ClosedPanels, which
            // ShowWindow later restores from.
            DockLayoutManager.DockController.Close(layoutPanel);
        }

        BarItems_TrackMadeVisibleOrHidden(windowName);
    }

    public void FocusWindow(string windowName)
    {
        // A hidden panel is shown first and then made the active panel.
        if (IsWindowHidden(windowName))
        {
            ShowWindow(windowName);
        }

        LayoutPanel panel = GetLayoutPanel(windowName);
        if (panel != null)
        {
            panel.IsActive = true;
        }

        BarItems_TrackMadeVisibleOrHidden(windowName);
    }

    public String GetWindowTitle(string windowName)
    {
        var panel = GetLayoutPanel(windowName);
        // Returns null for an unknown name. Otherwise the caption is cast to string.
        return (string)panel?.Caption;
    }


    /// <summary>
    /// Readers outside the class can only get this value. It is set only from inside MainWindow.
    /// </summary>
    public IReorganizeSettings AssemblyTreeDragDropSettings
    {
        get { return _assemblyTreeDragDropSettings; }
        private set { _assemblyTreeDragDropSettings = value; }
    }

    public Framework.CommandSets.ICommand AssemblyTreeDragDropCommand
    {
        get { return _assemblyTreeDragDropCommand; }
        private set { _assemblyTreeDragDropCommand = value; }
    }


} // End MainWindow class
