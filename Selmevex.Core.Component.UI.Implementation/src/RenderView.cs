/*
 * Wraps a Chromium-hosted 3D renderer as a view. It creates either an on-screen or an
 * external-process browser, builds an IRenderer on it in Initialize, and then forwards camera,
 * highlight, visibility, clipping, placement and annotation calls to that Renderer. Traffic in the
 * other direction arrives through a JavaScript-bound callback object (on-screen only) and through
 * renderer events, which this class turns into selection changes, its own public events and
 * PropertyChanged notifications. Shared state includes the externally supplied selection, the
 * repaint-suppression flags, the changingView flag that mutes dirty signals, sticky dirty flags
 * and a map of query highlights. Initialize must run before most other members, since Renderer
 * stays null until then.
 */
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.TextGeneration;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using CefSharp;
using SceneGraphRenderer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Selmevex.Core.Component.UI.Implementation.CommonControls.Render
{
    /// <summary>
    /// Implements the renderer-facing interfaces plus INotifyPropertyChanged. Property names passed
    /// to FirePropertyChanged are plain strings, so renaming a property means updating those
    /// strings as well.
    /// </summary>
    public class RenderView : ICoreRenderer, INotifyPropertyChanged, ITestBrowserExternalProcessRenderView
    {
        /// <summary>
        /// Static, so every instance returns this same value from ViewId.
        /// </summary>
        private static readonly SelmevexViewId viewId = new SelmevexViewId(new Guid("0618C985-3FFB-4f06-B0B6-C0B4C88E0516"), "3D View");
        /// <summary>
        /// Current manipulator mode. It is written through CameraMode, which also traces the
        /// change, and it is switched to the new default whenever DefaultCameraMode changes.
        /// </summary>
        private ERenderManipulatorMode cameraMode = ERenderManipulatorMode.RENDER_MANIPULATOR_WAND; // ERenderManipulatorMode
        /// <summary>
        /// Changed only through DefaultCameraMode, which also pushes the value to the renderer.
        /// </summary>
        private ERenderManipulatorMode defaultCameraMode = ERenderManipulatorMode.RENDER_MANIPULATOR_WAND;

        /// <summary>
        /// Captured in the constructor; CheckThreadId compares the calling thread against it, so
        /// Initialize is expected to run on the thread that built the view.
        /// </summary>
        private readonly int createdThreadId;
        private IRenderToolkit renderToolkit = null;
        /// <summary>
        /// Supplied from outside by SetSelectionObject. Pick handling, zooming, clipping and
        /// ClearQueryHighlighting all read it, so it must be set before any of them run.
        /// </summary>
        private IBasicSelection selection = null;
        /// <summary>
        /// Replaced by BrowserExternalProcessReplaceInstance; Initialize views it as
        /// IBrowserRenderer to build the render target.
        /// </summary>
        public Browser browser;

        /// <summary>
        /// Remembers the last mode requested per object through the query-highlight methods, so
        /// ClearQueryHighlighting can undo them. 4000 is only an initial capacity, and the
        /// dictionary grows beyond it.
        /// </summary>
        private readonly Dictionary<int, EHighlightMode> queryHighlightMap = new Dictionary<int, EHighlightMode>(4000);
        /// <summary>
        /// Together with repaintNeeded this implements deferral: while disableRepaint is set,
        /// RedrawScene only records that a redraw is owed, and ResumeRepaint replays one redraw.
        /// </summary>
        private bool disableRepaint = false;
        private bool repaintNeeded = false;
        /// <summary>
        /// True while a view is being applied. Placement and view-color dirty signals are ignored
        /// meanwhile, and visibility events carry its value.
        /// </summary>
        private bool changingView;

        /// <summary>
        /// One-shot timer: its handler stops it before asking the renderer for full detail, so each
        /// Start leads to at most one detailed redraw, 350 ms later.
        /// </summary>
        private readonly System.Windows.Forms.Timer manipulateTimer = new System.Windows.Forms.Timer();
        private bool enableCrossSectionTool = false;
        public ContextMenuStrip ContextMenu;

        /// <summary>
        /// Read by IsMultiOccurrenceSelectMode; when true, picks toggle items in the selection
        /// instead of replacing it.
        /// </summary>
        public bool ControlKeyDown;

        /// <summary>
        /// Several of these events are raised with null args, and some also with a null sender
        /// (AddedAnnotation, AddedOverlayTextBox, ViewChanged, FileDropEvent,
        /// RefreshViewOverrideColors), so handlers cannot rely on either.
        /// </summary>
        public event EventHandler<EventArgs> AddedAnnotation;
        public event EventHandler<EventArgs> AddedOverlayTextBox;
        public event EventHandler<EntityVisibilityChangedEventArgs> EntityVisibilityChanged;
        public event EventHandler<EventArgs> ViewColorDirty;
        public event EventHandler<EventArgs> ViewChanged;
        public event EventHandler<EventArgs> PlacementDirty;
        public event EventHandler<EventArgs> BoxCrossSectionDirty;
        public event EventHandler<MatrixEventArgs> PlacementWidgetMoved;
        public event EventHandler<RichTextStyleFontEventArgs> RichTextStyleFontChanged;
        public event EventHandler<RichTextStyleFontSizeEventArgs> RichTextStyleFontSizeChanged;
        public event EventHandler<RichTextStyleColorEventArgs> RichTextStyleColorChanged;
        public event EventHandler<RichTextStyleBoldEventArgs> RichTextStyleBoldChanged;
        public event EventHandler<RichTextStyleItalicEventArgs> RichTextStyleItalicChanged;
        public event EventHandler<RichTextStyleAlignmentEventArgs> RichTextStyleAlignmentChanged;
        public event EventHandler<TextBoxStyleBoxTypeEventArgs> TextBoxStyleBoxTypeChanged;
        public event EventHandler<TextBoxStyleLeaderLineTypeEventArgs> TextBoxStyleLeaderLineTypeChanged;
        public event EventHandler<TextBoxStyleBorderWidthEventArgs> TextBoxStyleBorderWidthChanged;
        public event EventHandler<TextBoxStyleBorderColorEventArgs> TextBoxStyleBorderColorChanged;
        public event EventHandler<TextBoxStyleBackgroundColorEventArgs> TextBoxStyleBackgroundColorChanged;
        public event EventHandler<EventArgs> SnapAnnotationToCameraPlaneEvent;
        public event EventHandler<EventArgs> SnapAnnotationToModelPlaneEvent;
        public event EventHandler<EventArgs> RefreshViewOverrideColors;
        public event EventHandler<Vector3d> AddAnnotation3DEvent;
        public event EventHandler<Tuple<IAnnotation3d, ICadGdtOccurrence>> EditAnnotation3DEvent;
        public event EventHandler<OverlayTextBoxData> PlaceOverlayTextBoxEvent;
        public event EventHandler<Tuple<OverlayTextBoxData, ICadOverlayTextBoxOccurrence>> BuildOverlayTextBoxEvent;
        public event EventHandler<Tuple<Vector3d, Vector3d>> PlaceArrowCharmEvent;
        public event EventHandler FileDropEvent;
        public event EventHandler<Tuple<int, int>> ShowRichTextStyleEditorEvent;
        public event EventHandler HideRichTextStyleEditorEvent;
        public event EventHandler<Tuple<int, int>> ShowTextBoxStyleEditorEvent;
        public event EventHandler HideTextBoxStyleEditorEvent;

        /// <summary>
        /// Starts true and is set back to true by HandleBuildAnnotation3d after the edit event is
        /// raised; it is public, so outside code can change it.
        /// </summary>
        public bool CanHandleBuildAnnotation3d = true;

        public RenderView(Browser.Type browserType, Grid gridControl, IKeyboardHandler keyHandler, IDragHandler dragHandler)
        {
            // Recorded before anything else, so CheckThreadId has a reference thread.
            createdThreadId = Thread.CurrentThread.ManagedThreadId;

            switch (browserType)
            {
                // On-screen browsers are hosted in the given grid. A finished page load triggers
                // InitBrowser, and the supplied keyboard and drag handlers are attached to the
                // underlying CefSharp control.
                case Browser.Type.ON_SCREEN:
                    browser = new BrowserOnScreen(gridControl);
                    ((BrowserOnScreen)browser).browser.LoadingStateChanged += OnLoadingStateChanged;
                    ((BrowserOnScreen)browser).browser.KeyboardHandler = keyHandler;
                    ((BrowserOnScreen)browser).browser.DragHandler = dragHandler;
                    break;
                case Browser.Type.EXTERNAL_PROCESS:
                    // This view is registered with the test manager before the shared
                    // external-process instance is taken. The grid and the handlers are not used
                    // on this path.
                    TestBrowserExternalProcessManager.SetTestBrowserExternalProcessRenderView(this);
                    browser = BrowserExternalProcess.Instance;
                    break;
                default:
                    // Any other browser type stops construction with an exception, so the
                    // constructor never finishes without a browser.
                    throw new Exception("Browser type " + browserType.ToString() + " not supported");
            }

            // The tick handler is attached once here; the constructor does not start the timer.
            manipulateTimer.Tick += ManipulateTimerHandler;
            manipulateTimer.Interval = 350;
        }

        /// <summary>
        /// HandlePick closes this menu and ShowContextMenu shows it, so it has to be set before the
        /// page sends picks or menu requests.
        /// </summary>
        public void SetContextMenu(ContextMenuStrip contextMenu)
        {
            ContextMenu = contextMenu;
        }

        /// <summary>
        /// The renderer reports placement edits here. While ChangingView is true the signal is
        /// ignored, so applying a view does not mark placements dirty. Otherwise IsPlacementDirty
        /// is set and stays set until ResetPlacementDirtyFlag.
        /// </summary>
        private void HandlePlacementDirty(object sender, EventArgs e)
        {
            if (changingView)
                return;

            IsPlacementDirty = true;
            if (PlacementDirty != null)
                PlacementDirty(this, new EventArgs());
        }

        /// <summary>
        /// Unlike HandlePlacementDirty, this is not muted during view changes. The flag stays set
        /// until ResetBoxCrossSectionDirtyFlag.
        /// </summary>
        private void HandleBoxCrossSectionDirty(object sender, EventArgs e)
        {
            IsBoxCrossSectionDirty = true;
            if (BoxCrossSectionDirty != null)
                BoxCrossSectionDirty(this, new EventArgs());
        }

        /// <summary>
        /// Ignored during view changes. It calls SetDirty, which dirties the renderer directly, so
        /// the redraw happens even while SuppressRepaint is in effect.
        /// </summary>
        public void FireViewColorDirty()
        {
            if (changingView) return;
            IsViewColorDirty = true;
            SetDirty();
            if (ViewColorDirty != null)
                ViewColorDirty(this, new EventArgs());
        }

        public void RefreshViewColorWithStrength(int occurrenceId, float strength)
        {
            // Passes the toolkit's current document, so Initialize must have stored a toolkit
            // first.
            Renderer.RefreshViewColorWithStrength(renderToolkit.GetDocument(), occurrenceId, strength);
        }

        /// <summary>
        /// Bypasses the disableRepaint check in RedrawScene; use RedrawScene when suppression
        /// should apply.
        /// </summary>
        public void SetDirty()
        {
            Renderer.Dirty();
        }

        public List<int> GetVisibleOccurrenceIds()
        {
            // The renderer fills the new list passed in, so each call returns a separate list.
            List<int> visibleOccurrenceIds = new List<int>();
            Renderer.GetVisibleOccurrenceIds(visibleOccurrenceIds);
            return visibleOccurrenceIds;
        }

        /// <summary>
        /// Forwards the capture settings to the renderer; RestoreSceneGraphStateAfterImageCapture
        /// is the matching call for after the capture.
        /// </summary>
        public void PrepareSceneGraphStateAfterImageCapture(bool restoreToDefaultColors, int width, int height, ERenderMode screenMode, Color backgroundColor,
            Color crossSectionCapColor, RenderMode renderModeOverride = RenderMode.None, ReducedPointFont pointFont = ReducedPointFont.Point, bool pmiInFront = false,
            bool removeUndesiredIllustrationLines = false)
        {
            Renderer.PrepareSceneGraphStateForImageCapture(restoreToDefaultColors, width, height, screenMode, backgroundColor, crossSectionCapColor, renderModeOverride, pmiInFront,
                pointFont, removeUndesiredIllustrationLines);
        }

        public void RestoreSceneGraphStateAfterImageCapture()
        {
            Renderer.RestoreSceneGraphStateAfterImageCapture();
        }

        /// <summary>
        /// Collects the ids of selected items of the listed entity types and leaves out the
        /// product's root occurrence, so clipping changes never target the root. It needs both a
        /// selection and a loaded product.
        /// </summary>
        private int[] GetSelectedOccurrenceIds()
        {
            return selection.GetFilteredItems(EntityType.Product | EntityType.PartOccurrence | EntityType.AssemblyOccurrence | EntityType.TableReadOut | EntityType.TableRow | EntityType.TableCell |
                EntityType.ValueInTableUnderEdit | EntityType.GdtOccurrence |
                EntityType.SupplementalGeometryOccurrence | EntityType.OverlayTextBoxOccurrence)
                .Where(item => item.EntityId != Product.RootOccurrence.Id).Select(item => item.EntityId).ToArray();
        }

        /// <summary>
        /// Runs on every loading-state change; only the change to not-loading, including after a
        /// reload, reinitialises the renderer's browser side.
        /// </summary>
        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs args)
        {
            if (!args.IsLoading)
            {
                InitBrowser();
            }
        }
        /// <summary>
        /// The style setters forward their text or flag values unchanged to the renderer; the
        /// matching Fire methods below carry changes the other way, from the renderer to listeners.
        /// </summary>
        public void SetRichTextStyleFont(string font)
        {
            Renderer.SetRichTextStyleFont(font);
        }
        public void SetRichTextStyleFontSize(string size)
        {
            Renderer.SetRichTextStyleFontSize(size);
        }
        public void SetRichTextStyleColor(string color)
        {
            Renderer.SetRichTextStyleColor(color);
        }
        public void SetRichTextStyleBold(bool bold)
        {
            Renderer.SetRichTextStyleBold(bold);
        }
        public void SetRichTextStyleItalic(bool italic)
        {
            Renderer.SetRichTextStyleItalic(italic);
        }
        public void SetRichTextStyleAlignment(string alignment)
        {
            Renderer.SetRichTextStyleAlignment(alignment);
        }
        public void SetTextBoxStyleBoxType(string boxType)
        {
            Renderer.SetTextBoxStyleBoxType(boxType);
        }
        public void SetTextBoxStyleLeaderLineType(string leaderLineType)
        {
            Renderer.SetTextBoxStyleLeaderLineType(leaderLineType);
        }
        public void SetTextBoxStyleBorderWidth(string borderWidth)
        {
            Renderer.SetTextBoxStyleBorderWidth(borderWidth);
        }
        public void SetTextBoxStyleBorderColor(string borderColor)
        {
            Renderer.SetTextBoxStyleBorderColor(borderColor);
        }
        public void SetTextBoxStyleBackgroundColor(string backgroundColor)
        {
            Renderer.SetTextBoxStyleBackgroundColor(backgroundColor);
        }

        /// <summary>
        /// Called from the renderer side to report a moved placement widget to listeners, wrapped
        /// in MatrixEventArgs.
        /// </summary>
        public void FirePlacementWidgetMoved(Matrix4x4 matrix)
        {
            PlacementWidgetMoved(this, new MatrixEventArgs(matrix));
        }

        /// <summary>
        /// Each Fire...Changed method wraps its value in the matching event args and raises the
        /// event with this view as the sender.
        /// </summary>
        public void FireRichTextStyleFontChanged(string font)
        {
            RichTextStyleFontChanged(this, new RichTextStyleFontEventArgs(font));
        }
        public void FireRichTextStyleFontSizeChanged(string size)
        {
            RichTextStyleFontSizeChanged(this, new RichTextStyleFontSizeEventArgs(size));
        }
        public void FireRichTextStyleColorChanged(string color)
        {
            RichTextStyleColorChanged(this, new RichTextStyleColorEventArgs(color));
        }
        public void FireRichTextStyleBoldChanged(bool bold)
        {
            RichTextStyleBoldChanged(this, new RichTextStyleBoldEventArgs(bold));
        }
        public void FireRichTextStyleItalicChanged(bool italic)
        {
            RichTextStyleItalicChanged(this, new RichTextStyleItalicEventArgs(italic));
        }
        public void FireRichTextStyleAlignmentChanged(string alignment)
        {
            RichTextStyleAlignmentChanged(this, new RichTextStyleAlignmentEventArgs(alignment));
        }
        public void FireTextBoxStyleBoxTypeChanged(string boxType)
        {
            TextBoxStyleBoxTypeChanged(this, new TextBoxStyleBoxTypeEventArgs(boxType));
        }
        public void FireTextBoxStyleLeaderLineTypeChanged(string leaderLineType)
        {
            TextBoxStyleLeaderLineTypeChanged(this, new TextBoxStyleLeaderLineTypeEventArgs(leaderLineType));
        }
        public void FireTextBoxStyleBorderWidthChanged(string borderWidth)
        {
            TextBoxStyleBorderWidthChanged(this, new TextBoxStyleBorderWidthEventArgs(borderWidth));
        }
        public void FireTextBoxStyleBorderColorChanged(string borderColor)
        {
            TextBoxStyleBorderColorChanged(this, new TextBoxStyleBorderColorEventArgs(borderColor));
        }
        public void FireTextBoxStyleBackgroundColorChanged(string backgroundColor)
        {
            TextBoxStyleBackgroundColorChanged(this, new TextBoxStyleBackgroundColorEventArgs(backgroundColor));
        }

        public void SetCameraToPlacementAxis(int axis, bool negate)
        {
            Renderer.SetCameraToPlacementAxis(axis, negate);
            // The CameraSettings notification lets bound camera UI re-read position and direction
            // after the snap.
            FirePropertyChanged("CameraSettings");
        }

        /// <summary>
        /// The selection is cleared before the renderer handles the double click, and
        /// EnableCrossSectionTool listeners are notified afterwards. The renderer's result code is
        /// returned unchanged.
        /// </summary>
        public int SetDoubleClick(int x, int y, bool negate)
        {
            selection.Clear();
            int resultCode = Renderer.SetDoubleClick(x, y, negate);
            FirePropertyChanged("EnableCrossSectionTool");
            return resultCode;
        }

        public Vector3d GetCameraUpVector()
        {
            return Renderer.GetCameraUpVector();
        }

        public Vector3d GetAnnotationPlaneDirection()
        {
            return Renderer.GetAnnotationPlaneDirection();
        }

        public int GetAnnotationOccurrenceId()
        {
            return Renderer.GetAnnotationStartOccurrenceId();
        }

        public bool GetControlKeyDown() => ControlKeyDown;

        public bool EditAnnotationMode { get; set; } = false;
        public bool EditPlacementMode { get; set; } = false;
        public bool EditClippingPlanePlacementMode { get; set; } = false;

        /// <summary>
        /// Setting false raises ViewChanged with null sender and args, and setting true raises
        /// nothing. There is no comparison, so setting false while already false still raises the
        /// event.
        /// </summary>
        public bool ChangingView
        {
            get => changingView;
            set
            {
                changingView = value;
                if (!changingView && ViewChanged != null)
                {
                    ViewChanged(null, null);
                }
            }
        }

        public bool ControlKey { get; set; } = false;
        public float HotkeyOpacity { get; set; }

        /// <summary>
        /// The three Reset methods are the only way to clear the dirty flags set by the dirty
        /// handlers and FireViewColorDirty.
        /// </summary>
        public void ResetPlacementDirtyFlag()
        {
            IsPlacementDirty = false;
        }

        public void ResetBoxCrossSectionDirtyFlag()
        {
            IsBoxCrossSectionDirty = false;
        }

        public void ResetViewColorDirtyFlag()
        {
            IsViewColorDirty = false;
        }

        public ICadGdtOccurrence GetGdtOccurrenceById(int gdtOccurrenceId)
        {
            return Renderer.GetGdtOccurrenceById(gdtOccurrenceId);
        }

        /// <summary>
        /// Returns false when the toolkit is null, in which case no renderer is created, or when
        /// the factory returns null, which is logged as fatal. On success the renderer is handed to
        /// the toolkit and its events are wired before true is returned.
        /// </summary>
        public Boolean Initialize(IRenderToolkit inRenderToolkit, ITreeObjectProvider inTreeObjectProvider)
        {
            // Breaks into the debugger when called from a thread other than the one that
            // constructed the view.
            CheckThreadId();
            renderToolkit = inRenderToolkit;
            if (renderToolkit != null)
            {
                // Built from the browser viewed as IBrowserRenderer; on the external-process path
                // this is the shared instance taken in the constructor.
                Renderer = new RenderTargetFactory().ExecuteTool(browser as IBrowserRenderer);
                // A global CefSharp setting, set here before the JavaScript object is registered
                // further down.
                CefSharpSettings.WcfEnabled = true;
                if (Renderer != null)
                {
                    Renderer.PlacementDirty += HandlePlacementDirty;
                    Renderer.BoxCrossSectionDirty += HandleBoxCrossSectionDirty;

                    // Gives the toolkit the same render target that this view drives.
                    renderToolkit.RenderTarget = Renderer;

                    Renderer.AddedAnnotation += renderScene_AddedAnnotation;
                    Renderer.AddedOverlayTextBox += renderScene_AddedOverlayTextBox;

                    // Only the on-screen browser gets a JavaScript bridge; the external-process
                    // path wires just the renderer events above.
                    if (browser.BrowserType == Browser.Type.ON_SCREEN)
                    {
                        ((BrowserOnScreen)browser).browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;

                        // The callback object receives calls from page script and raises events;
                        // each event is routed below to the matching handler in this class.
                        RenderViewCallback renderViewCallback = new RenderViewCallback(this);
                        renderViewCallback.ShowContextMenuRequest += ShowContextMenu;
                        renderViewCallback.ShowRichTextStyleEditorRequest += ShowRichTextStyleEditor;
                        renderViewCallback.HideRichTextStyleEditorRequest += HideRichTextStyleEditor;
                        renderViewCallback.ShowTextBoxStyleEditorRequest += ShowTextBoxStyleEditor;
                        renderViewCallback.HideTextBoxStyleEditorRequest += HideTextBoxStyleEditor;
                        renderViewCallback.HandlePickRequest += HandlePick;
                        renderViewCallback.HandleFirePropertyChangedRequest += HandleFirePropertyChanged;
                        renderViewCallback.HandleInitAnnotation3dEditDataRequest += HandleInitAnnotation3dEditData;
                        renderViewCallback.HandleBuildAnnotation3dRequest += HandleBuildAnnotation3d;
                        renderViewCallback.HandleAddAnnotation3dRequest += HandleAddAnnotation3d;
                        renderViewCallback.HandlePlaceOverlayTextBoxRequest += HandlePlaceOverlayTextBox;
                        renderViewCallback.HandleBuildOverlayTextBoxRequest += HandleBuildOverlayTextBox;
                        renderViewCallback.HandlePlaceCharm += HandlePlaceCharm;
                        renderViewCallback.HandleFileDropRequest += HandleFileDrop;
                        renderViewCallback.HandleFireAddedOverlayTextBox += FireAddedOverlayTextBox;

                        ((BrowserOnScreen)browser).browser.JavascriptObjectRepository.Register("renderView", renderViewCallback, false, BindingOptions.DefaultBinder);
                    }

                    return true;
                }
                else
                {
                    LoggingDocument.Instance.Log(LoggingLevel.Fatal, "fatal", "Could not create render target.");
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the id sent by the page to a GDT occurrence and its annotation, and raises
        /// EditAnnotation3DEvent with both.
        /// </summary>
        public void HandleInitAnnotation3dEditData(object sender, int occurrenceId)
        {
            ICadGdtOccurrence gdtOccurrence = Renderer.GetGdtOccurrenceById(occurrenceId);
            IAnnotation3d annotation = Renderer.Recipe().FindAnnotation3DFromGdtNode(gdtOccurrence);
            EditAnnotation3DEvent(this, new Tuple<IAnnotation3d, ICadGdtOccurrence>(annotation, gdtOccurrence));
        }

        /// <summary>
        /// The page sends layout as a flat number array that JsNumberArrayReader decodes. The
        /// occurrence id inside it selects the annotation, whose LayoutData is replaced before the
        /// edit event is raised.
        /// </summary>
        public void HandleBuildAnnotation3d(object sender, double[] data)
        {
            Annotation3dLayoutData layoutData = new JsNumberArrayReader(data).ReadAnnotation3dLayoutData();
            ICadGdtOccurrence gdtOccurrence = Renderer.GetGdtOccurrenceById(layoutData.occurrenceId);
            IAnnotation3d annotation3d = Renderer.Recipe().FindAnnotation3DFromGdtNode(gdtOccurrence);
            annotation3d.LayoutData = layoutData;
            EditAnnotation3DEvent(this, new Tuple<IAnnotation3d, ICadGdtOccurrence>(annotation3d, gdtOccurrence));
            // Set only after the event handlers have returned.
            CanHandleBuildAnnotation3d = true;
        }

        public void HandleAddAnnotation3d(object sender, double[] data)
        {
            // The number array is read as a single Vector3d pick point, which is passed on to
            // AddAnnotation3DEvent listeners.
            Vector3d pickPoint = new JsNumberArrayReader(data).ReadVector3d();
            AddAnnotation3DEvent(this, pickPoint);
        }

        public void HandlePlaceOverlayTextBox(object sender, double[] data)
        {
            // The decoded text-box data is passed on unchanged; the Build variant below also
            // resolves the existing occurrence by the decoded id.
            OverlayTextBoxData overlayTextBoxData = new JsNumberArrayReader(data).ReadOverlayTextBoxData();
            PlaceOverlayTextBoxEvent(this, overlayTextBoxData);
        }

        public void HandleBuildOverlayTextBox(object sender, double[] data)
        {
            OverlayTextBoxData overlayTextBoxData = new JsNumberArrayReader(data).ReadOverlayTextBoxData();
            ICadOverlayTextBoxOccurrence overlayTextBoxOccurrence = Renderer.GetOverlayTextBoxOccurrenceById(overlayTextBoxData.occurrenceId);
            BuildOverlayTextBoxEvent(this, new Tuple<OverlayTextBoxData, ICadOverlayTextBoxOccurrence>(overlayTextBoxData, overlayTextBoxOccurrence));
        }

        public void HandlePlaceCharm(object sender, PlaceCharmData data)
        {
            // The tuple order is (to, from): Item1 is the data's to point and Item2 its from
            // point.
            PlaceArrowCharmEvent(this, new Tuple<Vector3d, Vector3d>(new Vector3d(data.to), new Vector3d(data.from)));
        }

        private void ShowContextMenu(object sender, ContextMenuLocation location)
        {
            // Page coordinates go straight to the browser, which shows the menu set by
            // SetContextMenu.
            browser.ShowContextMenu(ContextMenu, location.x, location.y);
        }

        private void ShowRichTextStyleEditor(object sender, RichTextStyleEditorLocation location)
        {
            // The page position and device pixel ratio are converted to a screen coordinate pair
            // for listeners, then focus is returned to the renderer so keyboard input keeps
            // reaching it.
            ShowRichTextStyleEditorEvent(this, browser.GetScreenCoordinate(location.x, location.y, location.devicePixelRatio));
            Renderer.FocusRenderer();
        }

        private void HideRichTextStyleEditor(object sender, EventArgs e)
        {
            // Raised with null args, and focus is returned to the renderer as in the show handler.
            HideRichTextStyleEditorEvent(this, null);
            Renderer.FocusRenderer();
        }

        /// <summary>
        /// Same flow as the rich-text style editor, for text-box styles.
        /// </summary>
        private void ShowTextBoxStyleEditor(object sender, TextBoxStyleEditorLocation location)
        {
            ShowTextBoxStyleEditorEvent(this, browser.GetScreenCoordinate(location.x, location.y, location.devicePixelRatio));
            Renderer.FocusRenderer();
        }

        private void HideTextBoxStyleEditor(object sender, EventArgs e)
        {
            HideTextBoxStyleEditorEvent(this, null);
            Renderer.FocusRenderer();
        }

        private void FireAddedOverlayTextBox(object sender, EventArgs e)
        {
            // Forwards the page's notification back to the renderer.
            Renderer.FireAddedOverlayTextBox();
        }

        private void HandlePick(object sender, HandlePickData handlePickData)
        {
            // Any open context menu is closed before the pick changes the selection.
            ContextMenu.Close();
            HandlePick(handlePickData.outputArgs, handlePickData.mouseButtons);
        }

        private void HandleFileDrop(object sender, EventArgs e)
        {
            // No data from the drop is passed on here; sender and args are null.
            FileDropEvent?.Invoke(null, null);
        }

        private void HandleFirePropertyChanged(object sender, string propertyName)
        {
            // Lets page script raise PropertyChanged with any property name it sends.
            FirePropertyChanged(propertyName);
        }

        private void renderScene_AddedAnnotation(object sender, EventArgs e)
        {
            // Relays the renderer's event with null sender and args.
            if (AddedAnnotation != null)
            {
                AddedAnnotation(null, null);
            }
        }

        private void renderScene_AddedOverlayTextBox(object sender, EventArgs e)
        {
            if (AddedOverlayTextBox != null)
            {
                AddedOverlayTextBox(null, null);
            }
        }

        /// <summary>
        /// These setters change one renderer setting and redraw through RedrawScene, so their
        /// redraw is deferred while repaint is suppressed.
        /// </summary>
        public void SetPlacementWidgetSize(int sizeInPercent)
        {
            Renderer.SetPlacementWidgetSize(sizeInPercent);
            RedrawScene();
        }

        public void SetBackgroundGradientTopColor(Color color)
        {
            Renderer.SetBackgroundGradientTopColor(color);
            RedrawScene();
        }

        public void SetBackgroundGradientBottomColor(Color color)
        {
            Renderer.SetBackgroundGradientBottomColor(color);
            RedrawScene();
        }

        public void SetSelectionColor(Color color)
        {
            Renderer.SetSelectionColor(color);
            RedrawScene();
        }

        public void SetCrossSectionCapColor(Color color)
        {
            Renderer.SetCrossSectionCapColor(color);
            RedrawScene();
        }

        public void SetQueryColor(Color color)
        {
            Renderer.SetQueryColor(color);
            RedrawScene();
        }

        /// <summary>
        /// Before Initialize the getter returns a non-wireframe, non-transparent settings object.
        /// The setter compares with the renderer's current settings and does nothing when they are
        /// equal, avoiding a redraw and a notification.
        /// </summary>
        public RenderSettings RenderSettings
        {
            get
            {
                if (Renderer != null)
                    return Renderer.GetRenderSettings();
                else
                {
                    return new RenderSettings { Wireframe = false, Transparent = false };
                }
            }
            set
            {
                if (Renderer.GetRenderSettings().Equals(value) == false)
                {
                    Renderer.SetRenderSettings(value);
                    RedrawScene();
                    FirePropertyChanged("RenderSettings");
                }
            }
        }

        /// <summary>
        /// Same change-only pattern as RenderSettings: an equal value causes no redraw and no
        /// notification.
        /// </summary>
        public RenderMode RenderMode
        {
            get
            {
                return Renderer.GetRenderMode();
            }
            set
            {
                if (Renderer.GetRenderMode() != value)
                {
                    Renderer.SetRenderMode(value);
                    RedrawScene();
                    FirePropertyChanged("RenderMode");
                }
            }
        }

        public void SetAxisLabel(string compassAxisLabel, int axisId)
        {
            // The renderer receives both the generated axis coordinate text and the raw label for
            // the given axis id.
            Renderer.CompassAxisLabel(TextGenerator.AxisCoordinateText(compassAxisLabel), compassAxisLabel, axisId);
            RedrawScene();
        }

        public void SetAssociationColor(Color color)
        {
            Renderer.SetAssociationColor(color);
            RedrawScene();
        }

        /// <summary>
        /// A change also switches the current CameraMode and the renderer's default. Assigning the
        /// current value does nothing, so CameraMode is not reset in that case.
        /// </summary>
        public ERenderManipulatorMode DefaultCameraMode
        {
            get => defaultCameraMode;
            set
            {
                if (defaultCameraMode != value)
                {
                    defaultCameraMode = value;
                    CameraMode = value;
                    Renderer.SetDefaultCameraMode(value);
                    FirePropertyChanged("DefaultCameraMode");
                }
            }
        }

        /// <summary>
        /// These only raise PropertyChanged with a tool name; bound UI reacts to that name.
        /// </summary>
        public void ShowColorTool()
        {
            FirePropertyChanged("ShowColorTool");
        }

        public void ShowOpacityTool()
        {
            FirePropertyChanged("ShowOpacityTool");
        }

        public void IncludeBodyOccurrencesWithPartOccurrencesWhenApplyingShow(bool includeBodyOccurrencesWithPartOccurrences)
        {
            Renderer.IncludeBodyOccurrencesWithPartOccurrencesWhenApplyingShow(includeBodyOccurrencesWithPartOccurrences);
        }

        /// <summary>
        /// Called from many members and from page script. The name is a plain string, so it has to
        /// match what bindings listen for.
        /// </summary>
        public void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigned only in Initialize; it stays null if Initialize has not run or the factory
        /// returned null.
        /// </summary>
        public IRenderer Renderer { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Writes a console warning and calls Debugger.Break; it does not throw, so execution
        /// continues afterwards.
        /// </summary>
        private void CheckThreadId()
        {
            if (createdThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                System.Console.WriteLine("WARNING: CheckThreadId() - createdThreadId != Thread.CurrentThread.ManagedThreadId");
                Debugger.Break();
            }
        }

        /// <summary>
        /// Validates and forwards one highlight. A facePid of -1 means the whole object; any other
        /// value highlights that face. Object ids of zero or below are rejected before reaching the
        /// renderer, as is any call before Initialize.
        /// </summary>
        public void ExecuteHighlightTool(int objectId, int facePid,
            EHighlightMode highlightMode, EHighlightStyle highlightStyle)
        {
            if (Renderer == null)
            {
                RenderTrace.Write("Render target is null.");
                return;
            }
            if (objectId <= 0)
            {
                RenderTrace.Write("Invalid object index input.");
                return;
            }
            
            if (facePid != -1)
            {
                int retCode = Renderer.HighlightFace(objectId, facePid,
                    highlightMode, highlightStyle);
                // Negative codes mean failure: -1 is reported as a bad object, and any other
                // negative value as a bad face. Example: a return of -2 logs "Invalid face index".
                if (retCode < 0)
                {
                    RenderTrace.Write(retCode == -1
                        ? "Invalid object index"
                        : "Invalid face index");
                    return;
                }
            }
            else if(Renderer.HighlightObject(objectId, highlightMode, highlightStyle, Product) < 0)
            {
                RenderTrace.Write("Invalid object index.");
            }
        }

        /// <summary>
        /// When face ids are given they take precedence and objectIds is not used; otherwise all
        /// objects are highlighted in one renderer call. Unlike the single-object version, no id
        /// range check happens here.
        /// </summary>
        public void ExecuteMultiHighlightTool(List<int> objectIds, List<int> facePids,
            EHighlightMode highlightMode, EHighlightStyle highlightStyle)
        {
            if (Renderer == null)
            {
                RenderTrace.Write("Render target is null.");
                return;
            }

            if (facePids != null && facePids.Count > 0)
            {
                int retCode = Renderer.HighlightMultipleFaces(facePids, highlightMode, highlightStyle);
                if (retCode < 0)
                {
                    RenderTrace.Write(retCode == -1
                        ? "Invalid object index"
                        : "Invalid face index");
                    return;
                }
            }
            else
            {
                int retCode = Renderer.HighlightMultipleObjects(objectIds, highlightMode, highlightStyle, Product);
                if (retCode < 0)
                {
                    RenderTrace.Write("Invalid object index.");
                }
            }
        }

        /// <summary>
        /// Zooms to the selection when it holds a component, GDT or supplemental-geometry
        /// occurrence, and otherwise to the whole scene. It does nothing before Initialize.
        /// </summary>
        public void ZoomToSelectionExtents()
        {
            if (Renderer != null)
            {
                if (selection.IsAnyComponentOccurrenceSelected || selection.IsAnyGdtOccurrenceSelected
                    || selection.IsAnySupplementalGeometryOccurrenceSelected)
                    ZoomToCenterOfSelectedOccurrences();
                else
                    ZoomToSceneExtents();
            }
        }

        /// <summary>
        /// Fits to every selected item of the listed types, including the root occurrence when it
        /// is selected, then redraws and notifies camera listeners.
        /// </summary>
        private void ZoomToCenterOfSelectedOccurrences()
        {
            Renderer.ViewFit(selection
                .GetFilteredItems(EntityType.Product | EntityType.PartOccurrence | EntityType.AssemblyOccurrence | EntityType.TableReadOut | EntityType.TableRow | EntityType.TableCell | EntityType.ValueInTableUnderEdit | EntityType.GdtOccurrence | EntityType.SupplementalGeometryOccurrence | EntityType.OverlayTextBoxOccurrence).Select(item => item.EntityId).ToList());
            RedrawScene();
            FirePropertyChanged("CameraSettings");
        }

        public BBox GetBoundingBox(List<int> occurrenceIds)
        {
            return Renderer.GetBBox(occurrenceIds);
        }

        /// <summary>
        /// Checks for a missing renderer, unlike ViewFit further down, which forwards directly and
        /// neither redraws nor notifies.
        /// </summary>
        public void ZoomToSceneExtents()
        {
            if (Renderer != null)
            {
                Renderer.ViewFit();
                RedrawScene();
                FirePropertyChanged("CameraSettings");
            }
        }

        public bool IsObjectHidden(int inObjectId)
        {
            // Returns false before Initialize instead of reaching the renderer.
            return Renderer != null && Renderer.IsObjectHidden(inObjectId);
        }

        /// <summary>
        /// The renderer returns a map of substitute hide flags. Listeners receive it together with
        /// the current changingView value, so they can tell view-driven changes apart.
        /// </summary>
        public void ShowOrHideObjects(List<int> entityIds, EHideShowMode visibilityMode, bool suppressAssemblyHighlight)
        {
            if (Renderer == null)
                return;

            Dictionary<int, EHideFlag> hiddenSubstitutes = Renderer.SetObjectVisibility(entityIds, visibilityMode, suppressAssemblyHighlight);
            RedrawScene();
            if (EntityVisibilityChanged != null)
                EntityVisibilityChanged(this, new EntityVisibilityChangedEventArgs(hiddenSubstitutes, changingView));
        }

        /// <summary>
        /// Reports changes the same way as ShowOrHideObjects, but hides and shows in one renderer
        /// call, so one redraw and one event follow.
        /// </summary>
        public void HideThenShowObjects(List<int> idsToHide, List<int> idsToShow, bool suppressAssemblyHighlight, EHideShowMode showMode)
        {
            if (Renderer == null)
                return;
            Dictionary<int, EHideFlag> hiddenSubstitutes = Renderer.HideThenShowObjects(idsToHide, idsToShow, suppressAssemblyHighlight, showMode);
            RedrawScene();
            if (EntityVisibilityChanged != null)
                EntityVisibilityChanged(this, new EntityVisibilityChangedEventArgs(hiddenSubstitutes, changingView));
        }

        public void SetSelectionObject(IBasicSelection inList)
        {
            selection = inList;
        }

        /// <summary>
        /// Central redraw request: while suppressed it only sets repaintNeeded; otherwise it marks
        /// the renderer dirty. Calls before Initialize are ignored.
        /// </summary>
        public void RedrawScene()
        {
            if (disableRepaint)
            {
                repaintNeeded = true;
                return;
            }
            else if (Renderer != null)
                Renderer.Dirty();
        }

        public void SyncRendererForTest()
        {
            Renderer.SyncRendererForTest();
        }

        public void ResizeView(int width, int height)
        {
            Renderer.Resize(width, height);
        }

        private void ManipulateTimerHandler(object sender, EventArgs e)
        {
            // Stopped first, so the timer fires once per Start; then detailed rendering is forced
            // for the next frame.
            manipulateTimer.Stop();
            Renderer.SetForceRenderDetails(true);
            Renderer.Dirty();
        }

        /// <summary>
        /// Both reset entry points share DoResetPlacement; the flag chooses whether coordinate
        /// systems are reset as well.
        /// </summary>
        public void ResetPlacement(List<int> entityIds)
        {
            DoResetPlacement(false, entityIds);
        }

        public void ResetPlacementAndCoordinateSystems(List<int> entityIds)
        {
            DoResetPlacement(true, entityIds);
        }

        public void ResetCrossSectionBoundingBox()
        {
            Renderer.ResetCrossSectionBoundingBox();
            // The EnableCrossSectionTool notification makes bound cross-section UI re-read its
            // state after the box reset.
            FirePropertyChanged("EnableCrossSectionTool");
        }

        public void SetCurrentlySelectedClippingPlaneAsPrimary()
        {
            Renderer.SetCurrentlySelectedClippingPlaneAsPrimary();
        }

        public void DisableClippingForSelectedItems()
        {
            // Uses GetSelectedOccurrenceIds, so the root occurrence is never passed.
            Renderer.DisableClippingForSelectedOccurrences(GetSelectedOccurrenceIds());
        }

        public void EnableClippingForSelectedItems()
        {
            Renderer.EnableClippingForSelectedOccurrences(GetSelectedOccurrenceIds());
        }

        /// <summary>
        /// Resets all entities without the signal, then resets the last one again with it, so
        /// listeners get one placement-dirty notification per call. Example: ids [5, 8, 9] resets
        /// all three quietly, then resets 9 with the signal; an empty list resets nothing and sends
        /// no signal.
        /// </summary>
        private void DoResetPlacement(bool resetCoordinateSystem, List<int> entityIds)
        {
            // -1 for an empty list, which the guard below uses to skip the signalling reset.
            int lastEntityIndex = entityIds.Count - 1;

            // Reset placements of entites, do not emit the placement dirty signal
            Renderer.ResetPlacementMultiple(resetCoordinateSystem, entityIds, false);

            // Reset placement of the last entity only
            if (lastEntityIndex >= 0)
            {
                Renderer.ResetPlacement(resetCoordinateSystem, entityIds[lastEntityIndex], true); // Emit the placement dirty signal
            }
        }

        /// <summary>
        /// Acts only with a non-empty selection. The selection is then re-highlighted by turning
        /// highlighting off and back on through the HighlightSelection delegate, which must have
        /// been assigned.
        /// </summary>
        public void RealignCoordinateSystem()
        {
            if (selection != null && selection.Count > 0)
            {
                Renderer.RealignCoordinateSystem();

                HighlightSelection(selection, EHighlightMode.Off);
                HighlightSelection(selection, EHighlightMode.On);
            }
        }

        /// <summary>
        /// These raise their events with null args; listeners do the actual snapping.
        /// </summary>
        public void SnapAnnotationToCameraPlane() => SnapAnnotationToCameraPlaneEvent(this, null);
        public void SnapAnnotationToModelPlane() => SnapAnnotationToModelPlaneEvent(this, null);

        /// <summary>
        /// Write-only from outside; RealignCoordinateSystem is its only reader here.
        /// </summary>
        public Action<IBasicSelection, EHighlightMode> HighlightSelection { private get; set; }

        public void SetPlacements(List<int> entityIds, List<Matrix4x4> matrices)
        {
            Renderer.SetPlacements(entityIds, matrices);
        }

        public void SetAnimationPlacements(List<int> entityIds, List<Matrix4x4> matrices)
        {
            Renderer.SetAnimationPlacements(entityIds, matrices);
        }

        public void SetCoordinateSystems(List<int> entityIds, List<Matrix4x4> matrices)
        {
            Renderer.SetCoordinateSystems(entityIds, matrices);
        }

        public void SetAnimationCoordinateSystems(List<int> entityIds, List<Matrix4x4> matrices)
        {
            Renderer.SetAnimationCoordinateSystems(entityIds, matrices);
        }

        public void SetFlashing(List<int> entityIds, bool flashing)
        {
            Renderer.SetFlashing(entityIds, flashing);
        }

        public List<Matrix4x4> GetPlacements(List<int> entityIds)
        {
            return Renderer.GetPlacements(entityIds);
        }

        public List<Matrix4x4> GetAndResetAnimationPlacements(List<int> entityIds)
        {
            return Renderer.GetAnimationPlacements(entityIds);
        }

        public List<Matrix4x4> GetCoordinateSystems(List<int> entityIds)
        {
            return Renderer.GetCoordinateSystems(entityIds);
        }

        public List<Matrix4x4> GetAndResetAnimationCoordinateSystems(List<int> entityIds)
        {
            return Renderer.GetAndResetAnimationCoordinateSystems(entityIds);
        }

        public void ShowCrossSectionTool()
        {
            Renderer.ShowCrossSectionTool();
        }

        public void HideCrossSectionTool()
        {
            Renderer.HideCrossSectionTool();
        }

        public bool IsInScene(int occurrenceId)
        {
            return Renderer.IsInScene(occurrenceId);
        }

        public bool AllObjectsHaveVisibilityState(List<int> occurrenceIds, bool visible)
        {
            return Renderer.AllObjectsHaveVisibilityState(occurrenceIds, visible);
        }

        public EViewProjectionMode ViewProjectionMode
        {
            get => Renderer.GetCameraProjectionMode();
            set
            {
                Renderer.SetCameraProjectionMode(value);
                FirePropertyChanged("ViewProjectionMode");
            }
        }

        public bool OccurrenceIsDeletedInSceneGraph(int occurrenceId)
        {
            return Renderer.OccurrenceIsDeletedInSceneGraph(occurrenceId);
        }

        /// <summary>
        /// Each read builds a fresh snapshot from the renderer, so two reads return different
        /// objects. Assigning goes through SetCameraSettings without force.
        /// </summary>
        [Browsable(false)]
        public ICameraSettings CameraSettings
        {
            get
            {
                ICameraSettings cameraSettings = CameraSettingsFactory.CreateCameraSettings();
                cameraSettings.Projection = ViewProjectionMode;
                cameraSettings.Position = Renderer.GetCameraPosition();
                cameraSettings.UpVector = Renderer.GetCameraUpVector();
                cameraSettings.ViewDirection = Renderer.GetCameraViewDirection();
                cameraSettings.TargetDistance = TargetDistance;
                cameraSettings.WindowSize = Renderer.GetCameraWindowSize();
                cameraSettings.FieldOfView = Renderer.GetCameraFieldOfView();
                // Start at -1; because they are passed by ref, that value remains for any axis the
                // renderer does not overwrite.
                float clipX = -1.0f;
                float clipY = -1.0f;
                Renderer.HasXYClips(ref clipX, ref clipY);
                cameraSettings.ClipX = clipX;
                cameraSettings.ClipY = clipY;
                return cameraSettings;
            }
            set
            {
                SetCameraSettings(value, false);
            }
        }

        /// <summary>
        /// Null is ignored. Unless force is set, the call returns early when the current snapshot
        /// exactly equals the new settings, so neither the renderer nor listeners see a change that
        /// does nothing.
        /// </summary>
        public void SetCameraSettings(ICameraSettings settings, bool force = false)
        {
            if (settings == null)
                return;
            // check if camera settings have changed
            if (!force && CameraSettings.EqualsExact(settings))
                return;
            Renderer.SetCameraWithSettings(settings);
            FirePropertyChanged("CameraSettings");
        }

        /// <summary>
        /// Same equality check without a force option, but it uses the renderer's direct camera
        /// setter.
        /// </summary>
        public void SetCameraSettingsDirect(ICameraSettings cameraSettings)
        {
            if (CameraSettings.EqualsExact(cameraSettings))
                return;
            Renderer.SetCameraDirect(cameraSettings);
            FirePropertyChanged("CameraSettings");
        }

        /// <summary>
        /// Skips the equality check and the CameraSettings notification, but still redraws,
        /// deferred if repaint is suppressed.
        /// </summary>
        public void FastSetCameraSettings(ICameraSettings settings)
        {
            Renderer.SetCameraWithSettings(settings);
            RedrawScene();
        }

        public ICameraSettingsFactory CameraSettingsFactory { get; set; }

        /// <summary>
        /// Multi-select depends only on ControlKeyDown, not on the ControlKey property.
        /// </summary>
        private bool IsMultiOccurrenceSelectMode { get { return ControlKeyDown; } }
        public VerticalDirection MouseWheelZoomInDirection { get; set; }
        public float AnnotationTextHeight { get; set; }
        
        public void StartArrowCharmPlacement()
        {
            Renderer.StartArrowCharmPlacement();
        }

        public void StartOverlayTextBoxPlacement()
        {
            Renderer.StartOverlayTextBoxPlacement();
        }

        /// <summary>
        /// Entry point for pick results; null input does nothing. Otherwise results with object id
        /// 0 are dropped, the rest are split by pick type, and each non-empty group goes to its
        /// handler in a fixed order: supplemental geometry, GDT, overlay text box, occurrence.
        /// </summary>
        public void HandlePick(RenderPickToolOutputArgs[] outputArgs, MouseButtons mouseButton)
        {
            if (outputArgs != null)
            {
                // Only a lone zero result counts as a click in empty space; a zero mixed with real
                // hits is simply skipped in the loop below.
                if (outputArgs.Length == 1 && outputArgs[0].ObjectId == 0)
                {
                    HandlePickInEmptySpace(mouseButton);
                }
                else
                {
                    // Place occurrence pick outputs in separate lists
                    List<RenderPickToolOutputArgs> occurrencePickList = new List<RenderPickToolOutputArgs>();
                    List<RenderPickToolOutputArgs> gdtPickList = new List<RenderPickToolOutputArgs>();
                    List<RenderPickToolOutputArgs> gdtSubordinateGeometrysPickList = new List<RenderPickToolOutputArgs>();
                    List<RenderPickToolOutputArgs> overlayTextBoxPickList = new List<RenderPickToolOutputArgs>();
                    foreach (RenderPickToolOutputArgs pickOutput in outputArgs)
                    {
                        if (pickOutput.ObjectId != 0)
                        {
                            switch (pickOutput.Type)
                            {
                                case PickType.Occurrence:
                                    occurrencePickList.Add(pickOutput);
                                    break;
                                case PickType.Gdt:
                                    gdtPickList.Add(pickOutput);
                                    break;
                                case PickType.SupplementalGeometry:
                                    gdtSubordinateGeometrysPickList.Add(pickOutput);
                                    break;
                                // Clipping-plane and None picks are only logged to the console and
                                // leave the selection unchanged.
                                case PickType.CrossSectionClippingPlane:
                                    Console.WriteLine("PickType.CrossSectionClippingPlane encountered");
                                    break;
                                case PickType.OverlayTextBox:
                                    overlayTextBoxPickList.Add(pickOutput);
                                    break;
                                case PickType.None:
                                    Console.WriteLine("PickType.None encountered");
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // In single-select mode each handler may make its own pick the current
                    // selection, so when several groups are present this order decides which
                    // handler acts last; occurrences come last.
                    if (gdtSubordinateGeometrysPickList.Count > 0)
                    {
                        IRenderPickToolOutputArgs[] handledOutputArgs = gdtSubordinateGeometrysPickList.ToArray();
                        HandleSupplementalGeometryPick(handledOutputArgs, mouseButton);
                    }

                    if (gdtPickList.Count > 0)
                    {
                        IRenderPickToolOutputArgs[] handledOutputArgs = gdtPickList.ToArray();
                        HandleGdtPick(handledOutputArgs, mouseButton);
                    }
                    if (overlayTextBoxPickList.Count > 0)
                    {
                        IRenderPickToolOutputArgs[] handledOutputArgs = overlayTextBoxPickList.ToArray();
                        HandleOverlayTextBoxPick(handledOutputArgs, mouseButton);
                    }
                    if (occurrencePickList.Count > 0)
                    {
                        IRenderPickToolOutputArgs[] handledOutputArgs = occurrencePickList.ToArray();
                        HandleOccurrencePick(handledOutputArgs, mouseButton);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection only for a plain click with a button other than the right;
        /// right-clicks and Ctrl-clicks in empty space keep it.
        /// </summary>
        private void HandlePickInEmptySpace(MouseButtons mouseButton)
        {
            if (!IsMultiOccurrenceSelectMode && mouseButton != MouseButtons.Right)
            {
                // Selection has changed so remove individual SubOccurrence and Gdt selections as well, this will also clear the selection of face indices
                selection.Clear();
            }
        }

        private void HandleOccurrencePick(IRenderPickToolOutputArgs[] outputArgs, MouseButtons mouseButton)
        {
            HandleOccurrenceSelection(outputArgs, mouseButton);
        }

        /// <summary>
        /// In Ctrl mode every pick toggles. Already selected GDT items are removed unless the right
        /// button was used, and new items are added; both lists go to the selection in one call.
        /// Example: Ctrl+left on selected 40 and unselected 41 removes 40 and adds 41, while the
        /// right button keeps 40 and still adds 41. Otherwise only the first pick is used.
        /// </summary>
        private void HandleGdtPick(IRenderPickToolOutputArgs[] outputArgs, MouseButtons mouseButton)
        {
            if (IsMultiOccurrenceSelectMode)
            {
                List<ISelectedItem> addList = new List<ISelectedItem>();
                List<ISelectedItem> removeList = new List<ISelectedItem>();
                foreach (var pickToolOutputArgs in outputArgs)
                {
                    SelectedChildOccurrenceItem selectedGdtChildOccurrenceItem = new SelectedChildOccurrenceItem(EntityType.GdtOccurrence,
                        pickToolOutputArgs.OwnerId, pickToolOutputArgs.ObjectId);
                    if (selection.ContainsNonFaceItem(selectedGdtChildOccurrenceItem.EntityId))
                    {
                        if (mouseButton != MouseButtons.Right)
                        {
                            removeList.Add(selectedGdtChildOccurrenceItem);
                        }
                    }
                    else
                    {
                        addList.Add(selectedGdtChildOccurrenceItem);
                    }
                }
                selection.AddAndRemoveItemsInCurrentSelection(addList, removeList);
            }
            else
            {
                // Clicking an item that is already selected leaves a multi-item selection intact.
                if (!selection.ContainsNonFaceItem(outputArgs[0].ObjectId))
                {
                    // Selection has changed so remove everything else
                    IRenderPickToolOutputArgs pickToolOutputArgs = outputArgs[0];
                    SelectedChildOccurrenceItem selectedGdtChildOccurrenceItem = new SelectedChildOccurrenceItem(EntityType.GdtOccurrence,
                        pickToolOutputArgs.OwnerId, pickToolOutputArgs.ObjectId);
                    selection.MakeCurrentSelection(selectedGdtChildOccurrenceItem);
                }
            }
        }
        /// <summary>
        /// Uses the same toggle logic as GDT picks in Ctrl mode. In single mode the first pick
        /// always becomes the current selection, even when it is already selected.
        /// </summary>
        private void HandleOverlayTextBoxPick(IRenderPickToolOutputArgs[] outputArgs, MouseButtons mouseButton)
        {
            if (IsMultiOccurrenceSelectMode)
            {
                List<ISelectedItem> addList = new List<ISelectedItem>();
                List<ISelectedItem> removeList = new List<ISelectedItem>();
                foreach (var pickToolOutputArgs in outputArgs)
                {
                    SelectedChildOccurrenceItem selectedOverlayTextBoxChildOccurrenceItem = new SelectedChildOccurrenceItem(EntityType.OverlayTextBoxOccurrence,
                        pickToolOutputArgs.OwnerId, pickToolOutputArgs.ObjectId);
                    if (selection.ContainsNonFaceItem(selectedOverlayTextBoxChildOccurrenceItem.EntityId))
                    {
                        if (mouseButton != MouseButtons.Right)
                        {
                            removeList.Add(selectedOverlayTextBoxChildOccurrenceItem);
                        }
                    }
                    else
                    {
                        addList.Add(selectedOverlayTextBoxChildOccurrenceItem);
                    }
                }
                selection.AddAndRemoveItemsInCurrentSelection(addList, removeList);
            }
            else
            {
                // Selection has changed so remove everything else
                IRenderPickToolOutputArgs pickToolOutputArgs = outputArgs[0];
                SelectedChildOccurrenceItem selectedOverlayTextBoxChildOccurrenceItem = new SelectedChildOccurrenceItem(EntityType.OverlayTextBoxOccurrence,
                    pickToolOutputArgs.OwnerId, pickToolOutputArgs.ObjectId);
                selection.MakeCurrentSelection(selectedOverlayTextBoxChildOccurrenceItem);
            }
        }

        /// <summary>
        /// Same flow as HandleGdtPick, with items tagged as supplemental geometry occurrences.
        /// </summary>
        private void HandleSupplementalGeometryPick(IRenderPickToolOutputArgs[] outputArgs, MouseButtons mouseButton)
        {
            if (IsMultiOccurrenceSelectMode)
            {
                List<ISelectedItem> addList = new List<ISelectedItem>();
                List<ISelectedItem> removeList = new List<ISelectedItem>();
                foreach (var pickToolOutputArgs in outputArgs)
                {
                    SelectedChildOccurrenceItem selectedGdtChildOccurrenceItem = new SelectedChildOccurrenceItem(EntityType.SupplementalGeometryOccurrence,
                        pickToolOutputArgs.OwnerId, pickToolOutputArgs.ObjectId);
                    if (selection.ContainsNonFaceItem(selectedGdtChildOccurrenceItem.EntityId))
                    {
                        if (mouseButton != MouseButtons.Right)
                        {
                            removeList.Add(selectedGdtChildOccurrenceItem);
                        }
                    }
                    else
                    {
                        addList.Add(selectedGdtChildOccurrenceItem);
                    }
                }
                selection.AddAndRemoveItemsInCurrentSelection(addList, removeList);
            }
            else
            {
                if (!selection.ContainsNonFaceItem(outputArgs[0].ObjectId))
                {
                    // Selection has changed so remove everything else
                    IRenderPickToolOutputArgs pickToolOutputArgs = outputArgs[0];
                    SelectedChildOccurrenceItem selectedGdtChildOccurrenceItem = new SelectedChildOccurrenceItem(EntityType.SupplementalGeometryOccurrence,
                        pickToolOutputArgs.OwnerId, pickToolOutputArgs.ObjectId);
                    selection.MakeCurrentSelection(selectedGdtChildOccurrenceItem);
                }
            }
        }

        /// <summary>
        /// Returns null when there is no product, the id is unknown, or the occurrence's component
        /// is not a part, for example an assembly.
        /// </summary>
        private ICadPart GetPartFromOccurrenceId(int inOccurrenceId)
        {
            ICadProduct product = Product;
            if (product == null)
            {
                return null;
            }
            ICadComponentOccurrence occurrence = product.OccurrenceById(inOccurrenceId);
            if (occurrence == null)
            {
                return null;
            }
            return occurrence.DagComponent as ICadPart;
        }

        /// <summary>
        /// Read through the toolkit on each access and null when no document is loaded, so
        /// Initialize must have stored the toolkit.
        /// </summary>
        private ICadProduct Product
        {
            get
            {
                ICadDocument doc = renderToolkit.GetDocument();
                return doc == null ? null : doc.GetProduct();
            }
        }

        /// <summary>
        /// The setter only stores and traces the mode; it does not pass it to the renderer, unlike
        /// DefaultCameraMode.
        /// </summary>
        public ERenderManipulatorMode CameraMode
        {
            get
            {
                return cameraMode;
            }
            set
            {
                cameraMode = value;
                RenderTrace.Write("CameraMode set to {0}.", cameraMode);
            }
        }

        /// <summary>
        /// Ctrl mode builds child-occurrence items that carry the owner id and toggles them as in
        /// HandleGdtPick. Single mode builds a plain SelectedItem without the owner, and only when
        /// the first pick is not already selected. In both cases the entity type comes from
        /// GetEntityType.
        /// </summary>
        private void HandleOccurrenceSelection(IRenderPickToolOutputArgs[] outputArgs, MouseButtons mouseButton)
        {
            if (IsMultiOccurrenceSelectMode)
            {
                // ctrl-click mode, add to previous selection
                List<ISelectedItem> addList = new List<ISelectedItem>();
                List<ISelectedItem> removeList = new List<ISelectedItem>();
                foreach (var pickToolOutputArgs in outputArgs)
                {
                    SelectedChildOccurrenceItem selectedChildOccurrenceItem = new SelectedChildOccurrenceItem(GetEntityType(pickToolOutputArgs.ObjectId),
                        pickToolOutputArgs.OwnerId, pickToolOutputArgs.ObjectId);
                    if (selection.ContainsNonFaceItem(selectedChildOccurrenceItem.EntityId))
                    {
                        if (mouseButton != MouseButtons.Right)
                        {
                            removeList.Add(selectedChildOccurrenceItem);
                        }
                    }
                    else
                    {
                        addList.Add(selectedChildOccurrenceItem);
                    }
                }
                selection.AddAndRemoveItemsInCurrentSelection(addList, removeList);
            }
            else
            {
                if (!selection.ContainsNonFaceItem(outputArgs[0].ObjectId))
                {
                    // Selection has changed so remove everything else
                    IRenderPickToolOutputArgs pickToolOutputArgs = outputArgs[0];
                    SelectedItem selectedGdtChildOccurrenceItem = new SelectedItem(GetEntityType(pickToolOutputArgs.ObjectId), pickToolOutputArgs.ObjectId);
                    selection.MakeCurrentSelection(selectedGdtChildOccurrenceItem);
                }
            }
        }

        /// <summary>
        /// Anything not found as an assembly occurrence is typed as a part occurrence, including an
        /// id the product does not know, since null fails the is test.
        /// </summary>
        private EntityType GetEntityType(int occurrenceId)
        {
            var cadComponentOccurrence = Product.OccurrenceById(occurrenceId);

            if (cadComponentOccurrence is ICadAssemblyOccurrence)
                return EntityType.AssemblyOccurrence;
            else
                return EntityType.PartOccurrence;
        }

        public void ShowAll(int rootOccurrenceId)
        {
            // Applies the all-on visibility mode to the root id with assembly highlight
            // suppressed.
            ShowOrHideObjects(new List<int>() { rootOccurrenceId }, EHideShowMode.VS_ALL_OFF_ALL_ON_ALL_APPLY, true);
        }

        public void HighlightSelectionObjectId(int objectId, EHighlightMode highlightMode)
        {
            // A face id of -1 selects the whole-object branch of ExecuteHighlightTool.
            ExecuteHighlightTool(objectId, -1, highlightMode, EHighlightStyle.Selection);
        }

        public void HighlightSelectionMultipleObjects(List<int> objectIds, EHighlightMode highlightMode)
        {
            ExecuteMultiHighlightTool(objectIds, null, highlightMode, EHighlightStyle.Selection);
        }

        /// <summary>
        /// Face highlights go through GetPartFromOccurrenceId, so assemblies and unknown ids are
        /// skipped without any message.
        /// </summary>
        public void HighlightFace(int inOccurrenceId, int inFacePid, EHighlightMode highlightMode)
        {
            // Extra check to make sure we filter out face highlighting on assemblies
            ICadPart cadPart = GetPartFromOccurrenceId(inOccurrenceId);

            if (cadPart == null)
                return;

            ExecuteHighlightTool(inOccurrenceId, inFacePid, highlightMode, EHighlightStyle.Selection);
        }

        public void HighlightMultipleFaces(List<int> ofids, EHighlightMode inHighlightMode)
        {
            ExecuteMultiHighlightTool(null, ofids, inHighlightMode, EHighlightStyle.Selection);
        }

        public void HighlightQueryObjectId(int objectId, EHighlightMode highlightMode)
        {
            // The mode is recorded before highlighting, Off included, so ClearQueryHighlighting
            // knows which objects still carry a query highlight.
            queryHighlightMap[objectId] = highlightMode;
            ExecuteHighlightTool(objectId, -1, highlightMode, EHighlightStyle.Query);
        }

        public void HighlightQueryMultipleObjects(List<int> objectIds, EHighlightMode highlightMode)
        {
            foreach (var id in objectIds)
                queryHighlightMap[id] = highlightMode;
            ExecuteMultiHighlightTool(objectIds, null, highlightMode, EHighlightStyle.Query);
        }

        /// <summary>
        /// Turns off every recorded query highlight, re-applies the selection highlight to the ids
        /// that are still selected, then empties the map. Example: map {7: On, 9: On, 11: Off} with
        /// 9 selected switches 7 and 9 off in query style, turns 9 back on in selection style, and
        /// ignores 11.
        /// </summary>
        public void ClearQueryHighlighting()
        {
            // Distinct is needed because ToDictionary throws on duplicate keys; the dictionary
            // serves only as a fast lookup set.
            var selectedIds = selection
                .GetFilteredItems(EntityType.Product | EntityType.PartOccurrence | EntityType.AssemblyOccurrence | EntityType.GdtOccurrence | EntityType.TableReadOut | EntityType.TableRow | EntityType.TableCell | EntityType.ValueInTableUnderEdit | EntityType.SupplementalGeometryOccurrence | EntityType.OverlayTextBoxOccurrence)
                .Select(i => i.EntityId).Distinct()
                .ToDictionary(id => id, id => id);

            var stillSelected = new List<int>();
            var noLongerSelected = new List<int>();
            foreach (var mapItem in queryHighlightMap)
            {
                if (mapItem.Value != EHighlightMode.Off)
                {
                    if (selectedIds.ContainsKey(mapItem.Key))
                        stillSelected.Add(mapItem.Key);

                    noLongerSelected.Add(mapItem.Key);
                }
            }


            // The query-off pass runs first, so the selection highlight applied afterwards is not
            // undone by it.
            ExecuteMultiHighlightTool(noLongerSelected, null, EHighlightMode.Off, EHighlightStyle.Query);
            ExecuteMultiHighlightTool(stillSelected, null, EHighlightMode.On, EHighlightStyle.Selection);
            queryHighlightMap.Clear();
        }

        public Vector3d GetAnnotation3DTextLocationLeaderLineAnchor(ICadGdtOccurrence gdtOccurrence)
        {
            // These getters read the occurrence's Id before calling the renderer, so a null
            // occurrence throws here.
            return Renderer.GetAnnotation3DTextLocationLeaderLineAnchor(gdtOccurrence.Id);
        }

        public Vector3d GetAnnotation3DTextBox0(ICadGdtOccurrence gdtOccurrence)
        {
            return Renderer.GetAnnotation3DTextBox0(gdtOccurrence.Id);
        }

        public Vector3d GetAnnotation3DTextBox1(ICadGdtOccurrence gdtOccurrence)
        {
            return Renderer.GetAnnotation3DTextBox1(gdtOccurrence.Id);
        }

        public Vector3d GetAnnotation3DTextBox2(ICadGdtOccurrence gdtOccurrence)
        {
            return Renderer.GetAnnotation3DTextBox2(gdtOccurrence.Id);
        }

        public Vector3d GetAnnotation3DTextBox3(ICadGdtOccurrence gdtOccurrence)
        {
            return Renderer.GetAnnotation3DTextBox3(gdtOccurrence.Id);
        }

        /// <summary>
        /// Both plane methods update the annotation in the renderer, then raise
        /// EditAnnotation3DEvent with the annotation and its occurrence.
        /// </summary>
        public void SetToCurrentPrimaryPlane(IAnnotation3d annotation3D, ICadGdtOccurrence cadGdtOccurrence)
        {
            Renderer.SetToCurrentPrimaryPlane(annotation3D);
            EditAnnotation3DEvent(this, new Tuple<IAnnotation3d, ICadGdtOccurrence>(annotation3D, cadGdtOccurrence));
        }

        public void SetToCurrentCameraPlane(IAnnotation3d annotation3D, ICadGdtOccurrence cadGdtOccurrence)
        {
            Renderer.SetToCurrentCameraPlane(annotation3D);
            EditAnnotation3DEvent(this, new Tuple<IAnnotation3d, ICadGdtOccurrence>(annotation3D, cadGdtOccurrence));
        }

        public void SuppressRepaint()
        {
            // Not counted: a single ResumeRepaint ends any number of SuppressRepaint calls.
            disableRepaint = true;
        }

        public void ResumeRepaint()
        {
            // Cleared before RedrawScene; otherwise the owed redraw would just be deferred again.
            // Example: suppress, call RedrawScene three times, then resume, and the renderer is
            // marked dirty once.
            disableRepaint = false;
            if (repaintNeeded)
            {
                RedrawScene();
                repaintNeeded = false;
            }
        }

        public void RefreshSelectedViewOverrideColors()
        {
            RefreshViewOverrideColors?.Invoke(null, null);
        }

        public void SuspendRedraw()
        {
            // Forwards to the renderer's own redraw suspension, which is separate from the
            // SuppressRepaint flag.
            Renderer.SuspendRedraw();
        }

        public void ResumeRedraw()
        {
            Renderer.ResumeRedraw();
        }

        private float TargetDistance => Renderer.GetCameraTargetDistance();

        public SelmevexViewId ViewId => viewId;
        public IKeyHandler ShortcutKeyHandler { get; set; } = null;

        /// <summary>
        /// Change-only. The tool is shown or hidden only when the scene has a root node; without
        /// one, only the flag and the notification change.
        /// </summary>
        public bool EnableCrossSectionTool
        {
            get => enableCrossSectionTool;
            set
            {
                if (enableCrossSectionTool != value)
                {
                    enableCrossSectionTool = value;
                    if (HasRootNode)
                    {
                        if (enableCrossSectionTool)
                            Renderer.ShowCrossSectionTool();
                        else
                            Renderer.HideCrossSectionTool();
                    }
                    FirePropertyChanged("EnableCrossSectionTool");
                }
            }
        }

        public bool CrossSectionPlaneIsSelected => Renderer.CrossSectionPlaneIsSelected();

        public float BoxCrossSectionMargin => Renderer.GetBoxCrossSectionMargin();

        public void SetClippingPlaneEnabled(int clippingPlaneIndex, bool enabled)
        {
            // Compares with the renderer's current state and notifies listeners only on a real
            // change.
            if (Renderer.ClippingPlaneIsEnabled(clippingPlaneIndex) != enabled)
            {
                Renderer.SetClippingPlaneEnabled(clippingPlaneIndex, enabled);
                FirePropertyChanged("EnableCrossSectionTool");
            }
        }

        public void SetBoxCrossSectionMargin(float margin)
        {
            // Exact float comparison: any differing value is applied, however small the
            // difference.
            if (Renderer.GetBoxCrossSectionMargin() != margin)
            {
                Renderer.SetBoxCrossSectionMargin(margin);
                FirePropertyChanged("EnableCrossSectionTool");
            }
        }

        public bool ClippingPlaneIsEnabled(int clippingPlaneIndex) => Renderer.ClippingPlaneIsEnabled(clippingPlaneIndex);

        public bool EnablePlacementWidgets { get; private set; } = false;

        public void SetEnablePlacementWidgets(bool enableWidget)
        {
            // Change-only: the renderer and listeners hear about it only when the value differs.
            if (EnablePlacementWidgets != enableWidget)
            {
                EnablePlacementWidgets = enableWidget;
                Renderer.EnablePlacementWidget(EnablePlacementWidgets);
                FirePropertyChanged("EnablePlacementWidgets");
            }
        }

        /// <summary>
        /// Sticky flags: set by the dirty handlers and FireViewColorDirty, and cleared only by the
        /// Reset methods.
        /// </summary>
        public bool IsPlacementDirty { get; private set; } = false;
        public bool IsBoxCrossSectionDirty { get; private set; } = false;
        public bool IsViewColorDirty { get; private set; } = false;

        /// <summary>
        /// With clipping info, the tool is turned on first, the box info is applied, and planes 0
        /// to 5 are enabled or disabled one by one, so enabled needs at least six entries; a final
        /// notification is always sent. Without info, the box is cleared and the tool turned off.
        /// </summary>
        public void SetBoxCrossSectionClippingPlaneInfo(INamedView namedView)
        {
            if (namedView.ClippingPlaneInfo != null)
            {
                EnableCrossSectionTool = true;
                Renderer.SetBoxClippingPlaneInfo(namedView.ClippingPlaneInfo);
                SetClippingPlaneEnabled(0, namedView.ClippingPlaneInfo.enabled[0]);
                SetClippingPlaneEnabled(1, namedView.ClippingPlaneInfo.enabled[1]);
                SetClippingPlaneEnabled(2, namedView.ClippingPlaneInfo.enabled[2]);
                SetClippingPlaneEnabled(3, namedView.ClippingPlaneInfo.enabled[3]);
                SetClippingPlaneEnabled(4, namedView.ClippingPlaneInfo.enabled[4]);
                SetClippingPlaneEnabled(5, namedView.ClippingPlaneInfo.enabled[5]);
                FirePropertyChanged("EnableCrossSectionTool");
            }
            else
            {
                Renderer.ClearBoxClippingPlaneInfo();
                EnableCrossSectionTool = false;
            }
        }

        public void SetClippingPlanes(List<Plane3d> clippingPlanes)
        {
            Renderer.SetClippingPlanes(clippingPlanes);
        }

        public void ClearBoxClippingPlaneInfo()
        {
            Renderer.ClearBoxClippingPlaneInfo();
        }

        public List<Plane3d> GetClippingPlanes()
        {
            return Renderer.GetClippingPlanes();
        }

        public BoxClippingPlaneInfo GetBoxClippingPlaneInfo()
        {
            return Renderer.GetBoxClippingPlaneInfo();
        }

        public void SetBoxClippingPlaneInfo(BoxClippingPlaneInfo boxClippingPlaneInfo)
        {
            Renderer.SetBoxClippingPlaneInfo(boxClippingPlaneInfo);
        }

        public void SetupCameraWithView(INamedView namedView, bool fixedCameraSettings)
        {
            Renderer.SetCameraWithView(namedView, fixedCameraSettings);
        }

        public void ViewFit()
        {
            // Forwards directly with no redraw or notification, unlike ZoomToSceneExtents.
            Renderer.ViewFit();
        }

        public void ViewFit(List<int> objectIds)
        {
            Renderer.ViewFit(objectIds);
        }

        /// <summary>
        /// Queried live from the renderer; EnableCrossSectionTool uses it to decide whether to show
        /// or hide the tool.
        /// </summary>
        public bool HasRootNode => Renderer.HasRootNode();

        public Color4f GetColorOfFirstFaceOnPartOccurrence(int occurrenceId)
        {
            return Renderer.GetColorOfFirstFaceOnPartOccurrence(occurrenceId);
        }

        public void ShowDevTools()
        {
            browser.ShowDevTools(false);
        }

        public void InitBrowser()
        {
            // Reached through OnLoadingStateChanged each time the page finishes loading.
            Renderer.InitBrowser();
        }

        public void BrowserExternalProcessReplaceInstance(TestBrowserExternalProcessManager.BrowserExternalProcessPort port)
        {
            // Replaces the browser field with the object the renderer reports, so later browser
            // calls in this class go to that object.
            browser = (Browser) Renderer.GetBrowser(); 
        }
    }
}
