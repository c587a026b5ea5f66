/*
 * Defines the workstation's per-user preferences as typed properties over a keyed store inherited
 * from CoreApplicationSettings, and exposes them through IGeneralApplicationPreferences. Most
 * properties are thin wrappers that cast this[key] to the declared type. Attributes on each
 * property supply its default text, its category and display name, and whether a property grid
 * shows it. Three cases depart from that pattern. Password runs through Encrypt and Decrypt over
 * the stored EncryptedPassword string. RenderWireframe and RenderTransparent forward to the
 * RenderSettings object held in a field. Custom colors are stored as an int array that a Set and
 * Get method pair converts to and from Color.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// Each persisted entry is declared once as an attributed property. Adding a preference means
    /// adding a property whose indexer key is spelled like its name and whose DefaultSettingValue
    /// text matches its type. Encrypt and Decrypt come from the base class, not from this class.
    /// </summary>
    public class CoreIdePreferences : CoreApplicationSettings, IGeneralApplicationPreferences
    {
        /// <summary>
        /// The indexer never touches this field. RenderWireframe and RenderTransparent forward to
        /// the object assigned here, so replacing it through RenderSettings changes what both
        /// return.
        /// </summary>
        private RenderSettings myRenderSettings;
        /// <summary>
        /// These names group properties in a property grid. Several properties use inline category
        /// strings such as "Annotations" or "Axis Labels" instead. Entries share a group only when
        /// their text matches exactly.
        /// </summary>
        const string SERVER_CONNECTION_CATEGORY = "Server Connection";
        const string APPEARANCE_CATEGORY = "Appearance";
        const string MOUSE_CATEGORY = "Mouse";
        const string WORKSTATION_CATEGORY = "Workstation";
        const string ADVANCED_CATEGORY = "Advanced";
        const string PERFORMANCE_CATEGORY = "Performance";

        /// <summary>
        /// Browsable(false) keeps this URL out of a property grid even though it carries a
        /// description and category, so it can only be changed from code or the stored settings.
        /// </summary>
        [UserScopedSetting()]
        [Browsable(false)]
        [Description("Location of the automation web service.")]
        [DefaultSettingValue("http://YOUR_SERVER_NAME/Automation/AutomationServiceInterface.asmx")]
        [DisplayName("Automation Server URL")]
        [Category(SERVER_CONNECTION_CATEGORY)]
        public Uri AutomationServerURL
        {
            // The key string equals the property name. The cast assumes the stored object already
            // has the declared type: another type throws InvalidCastException, and for value-type
            // properties such as bool a null stored value throws NullReferenceException.
            get { return (Uri)this["AutomationServerURL"]; }
            set { this["AutomationServerURL"] = value; }
        }

        /// <summary>
        /// Unlike AutomationServerURL, this entry has no Browsable attribute, so a property grid
        /// shows it. Because Uri is a reference type, a null stored value simply returns null.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("http://YOUR_SERVER_NAME")]
        [DisplayName("Selmevex Core Server URL")]
        [Description("Base address of your Selmevex Core Server. This is needed in order to deploy recipes from Selmevex Core Workstation.")]
        [Category(SERVER_CONNECTION_CATEGORY)]
        public Uri SelmevexCoreServerUrl
        {
            get { return (Uri)this["SelmevexCoreServerUrl"]; }
            set { this["SelmevexCoreServerUrl"] = value; }
        }

        /// <summary>
        /// This flag and X509IssuerName are separate entries. Nothing in this class checks that an
        /// issuer name is present when the flag is true.
        /// </summary>
        [DefaultSettingValue("false")]
        [UserScopedSetting()]
        [DisplayName("X509 Client Certificate Enable")]
        [Description("Enable this to use an X509 client certificate to authenticate this client machine with Selmevex Core Server.")]
        [Category(SERVER_CONNECTION_CATEGORY)]
        public bool UseX509ClientCertificate
        {
            get { return (bool)this["UseX509ClientCertificate"]; }
            set { this["UseX509ClientCertificate"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [DisplayName("X509 Client Certificate Issuer Distinguished Name")]
        [Description("Fully qualified Issuer Distinguished Name for the X509 certificate. " +
            "This is used to select the correct certificate from the current user or local machine certificate store.")]
        [Category(SERVER_CONNECTION_CATEGORY)]
        public string X509IssuerName
        {
            get { return (string)this["X509IssuerName"]; }
            set { this["X509IssuerName"] = value; }
        }

        /// <summary>
        /// Stored exactly as given, whereas Password passes through Encrypt before it reaches the
        /// store.
        /// </summary>
        [UserScopedSetting()]
        [Description("The domain user login for IIS Basic authentication.")]
        [DefaultSettingValue("")]
        [DisplayName("User Login")]
        [Category(SERVER_CONNECTION_CATEGORY)]
        public string UserName
        {
            get { return (string)this["UserName"]; }
            set { this["UserName"] = value; }
        }

        /// <summary>
        /// Has no store key of its own. Each read decrypts EncryptedPassword, and each write
        /// replaces EncryptedPassword with Encrypt(value), so the two always stay in step.
        /// PasswordPropertyText masks the text in a property grid.
        /// </summary>
        [UserScopedSetting()]
        [Description("The user password for IIS Basic authentication.")]
        [PasswordPropertyText(true)]
        [DisplayName("User Password")]
        [Category(SERVER_CONNECTION_CATEGORY)]
        public string Password
        {
            get { return this.Decrypt(this.EncryptedPassword); }
            set { this.EncryptedPassword = this.Encrypt(value); }
        }

        /// <summary>
        /// The persisted side of Password, hidden from the grid. Its default is an opaque string.
        /// Assigning this property directly skips Encrypt, so whatever is stored here is exactly
        /// what Password later hands to Decrypt.
        /// </summary>
        [UserScopedSetting()]
        [Browsable(false)]
        [DefaultSettingValue("z41bMv0FeN5pC/werllZkg==")]
        public string EncryptedPassword
        {
            get { return (string)this["EncryptedPassword"]; }
            set { this["EncryptedPassword"] = value; }
        }

        [DefaultSettingValue("true")]
        [Description("Check online for new Selmevex Core software updates when Core Workstation starts up.")]
        [DisplayName("Automatically Check For Updates")]
        [Category("Software Update")]
        [UserScopedSetting()]
        public bool CheckForUpdates
        {
            get { return (bool)this["CheckForUpdates"]; }
            set { this["CheckForUpdates"] = value; }
        }

        /// <summary>
        /// The window geometry entries are hidden from the grid and typed as Point, FormWindowState
        /// and Size. This default text becomes a Point whose X and Y are both -21.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("-21, -21")]
        [Browsable(false)]
        [Description("The start location of the IDE.")]
        [DisplayName("Location")]
        [Category(WORKSTATION_CATEGORY)]
        public System.Drawing.Point IdeLocation
        {
            get { return ((System.Drawing.Point)(this["IdeLocation"])); }
            set { this["IdeLocation"] = value; }
        }

        /// <summary>
        /// Typed as the FormWindowState enum, so the default text Maximized must name one of its
        /// members.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("Maximized")]
        [Browsable(false)]
        [Description("The window state of the IDE.")]
        [DisplayName("WindowState")]
        [Category(WORKSTATION_CATEGORY)]
        public System.Windows.Forms.FormWindowState IdeWindowState
        {
            get { return (System.Windows.Forms.FormWindowState)(this["IdeWindowState"]); }
            set { this["IdeWindowState"] = value; }
        }

        /// <summary>
        /// A separate key from IdeWindowState that holds the same kind of value as a string, under
        /// the same display name and description. Writing one leaves the other unchanged, so code
        /// must read the same entry it wrote.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("Maximized")]
        [Browsable(false)]
        [Description("The window state of the IDE.")]
        [DisplayName("WindowState")]
        [Category(WORKSTATION_CATEGORY)]
        public string IdeWindowState4
        {
            get { return (string)(this["IdeWindowState4"]); }
            set { this["IdeWindowState4"] = value; }
        }

        /// <summary>
        /// The default text becomes a Size with Width 800 and Height 600.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("800, 600")]
        [Browsable(false)]
        [Description("The IDE window size.")]
        [DisplayName("Size")]
        [Category(WORKSTATION_CATEGORY)]
        public System.Drawing.Size IdeSize
        {
            get { return ((System.Drawing.Size)(this["IdeSize"])); }
            set { this["IdeSize"] = value; }
        }

        /// <summary>
        /// Packs each color into one int with ToArgb, keeping the order, and replaces
        /// CustomColorData with the new array. For example, Color.Red becomes -65536 (alpha 255,
        /// red 255, green 0, blue 0). An empty array stores an empty int array. A null array throws
        /// NullReferenceException at value.Length.
        /// </summary>
        public void SetCustomColors(System.Drawing.Color[] value)
        {
            int[] data = new int[value.Length];
            for (int i = 0; i < value.Length; i++)
                data[i] = value[i].ToArgb();
            this.CustomColorData = data;
        }
        /// <summary>
        /// Reverses SetCustomColors. A null CustomColorData yields an empty array instead of
        /// throwing. Each int goes through Color.FromArgb, so -65536 returns the ARGB values of
        /// Color.Red, but as an unnamed color that Color equality does not treat as equal to
        /// Color.Red.
        /// </summary>
        public System.Drawing.Color[] GetCustomColors()
        {
            int[] data = this.CustomColorData ?? new int[0];
            System.Drawing.Color[] colors = new System.Drawing.Color[data.Length];
            for (int i = 0; i < data.Length; i++)
                colors[i] = System.Drawing.Color.FromArgb(data[i]);
            return colors;
        }

        /// <summary>
        /// Raw storage behind the two color methods, hidden from the grid. Each element is one
        /// 32-bit ARGB value, in the order SetCustomColors received the colors.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [Description("User-specified color values that can be used to select colors.")]
        [Browsable(false)]
        [DisplayName("Custom Color Data")]
        [Category(ADVANCED_CATEGORY)]
        public int[] CustomColorData
        {
            get { return (int[])this["CustomColorData"]; }
            set { this["CustomColorData"] = value; }
        }

        /// <summary>
        /// Holds window layout as a single string, empty by default. Its format is set by whichever
        /// code writes it; this class does not parse it.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [Description("The window layout information.")]
        [Browsable(false)]
        [DisplayName("Bar and Dock Window Layout")]
        [Category(ADVANCED_CATEGORY)]
        public string BarAndDockLayout5
        {
            get { return (string)(this["BarAndDockLayout5"]); }
            set { this["BarAndDockLayout5"] = value; }
        }

        /// <summary>
        /// The only property that uses the Performance category, yet it is hidden from the grid, so
        /// that category does not appear in a grid while Browsable stays false.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        [Description("When this is enabled, more memory will be used to store the mesh optimization data, which will improve interactive performance when changing the mesh optimization parameters. Set this to false if you experience out of memory problems when optimizing the mesh data.")]
        [Browsable(false)]
        [DisplayName("Cache Mesh Optimization Data")]
        [Category(PERFORMANCE_CATEGORY)]
        public bool EnableMeshOptimizationCache
        {
            get { return (bool)(this["EnableMeshOptimizationCache"]); }
            set { this["EnableMeshOptimizationCache"] = value; }
        }

        /// <summary>
        /// The cast unboxes to float, so the stored object must be a float, not a double or an int.
        /// The unit is millimetres.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("5.0")]
        [Description("The text height in millimeters.")]
        [DisplayName("Text Height (mm)")]
        [Category("Annotations")]
        [Browsable(true)]
        public float AnnotationTextHeight
        {
            get { return (float)(this["AnnotationTextHeight"]); }
            set { this["AnnotationTextHeight"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        [Description("When this is enabled, disk based storage will be used to enable loading of large assemblies. Core Workstation must be restarted before changes to this setting take effect.")]
        [Browsable(false)]
        [DisplayName("Memory Management Enabled")]
        [Category(ADVANCED_CATEGORY)]
        public bool CachingEnabled
        {
            get { return (bool)(this["CachingEnabled"]); }
            set { this["CachingEnabled"] = value; }
        }

        /// <summary>
        /// All visible columns live in one string, defaulting to PostDeleteUseCount. Splitting it
        /// into column names is left to whoever reads it.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("PostDeleteUseCount")]
        [Description("The columns that are visible in the product structure.")]
        [Browsable(false)]
        [DisplayName("Visible Product Structure Columns")]
        [Category(ADVANCED_CATEGORY)]
        public string ProductStructureColumns
        {
            get { return (string)(this["ProductStructureColumns"]); }
            set { this["ProductStructureColumns"] = value; }
        }

        /// <summary>
        /// This flag and ProductStructureHideHiddenItems are independent filters, and both default
        /// to false, so nothing is hidden until a user turns one on.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        [Description("Hides items that have been deleted.")]
        [Browsable(false)]
        [DisplayName("Hide Deleted Items")]
        [Category(ADVANCED_CATEGORY)]
        public bool ProductStructureHideDeletedItems
        {
            get { return (bool)(this["ProductStructureHideDeletedItems"]); }
            set { this["ProductStructureHideDeletedItems"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        [Description("Hides items that have been hidden in the 3D view.")]
        [Browsable(false)]
        [DisplayName("Hide Hidden Items")]
        [Category(ADVANCED_CATEGORY)]
        public bool ProductStructureHideHiddenItems
        {
            get { return (bool)(this["ProductStructureHideHiddenItems"]); }
            set { this["ProductStructureHideHiddenItems"] = value; }
        }

        /// <summary>
        /// Neither directory entry is checked here: the string is stored and returned with no test
        /// that the path exists or is valid.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [Description("The directory that will be used as the default location when importing files.")]
        [Browsable(false)]
        [DisplayName("Default Import Directory")]
        [Category(ADVANCED_CATEGORY)]
        public string DefaultImportDirectory
        {
            get { return (string)(this["DefaultImportDirectory"]); }
            set { this["DefaultImportDirectory"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [Description("The directory that will be used as the default location when exporting files.")]
        [Browsable(false)]
        [DisplayName("Default Export Directory")]
        [Category(ADVANCED_CATEGORY)]
        public string DefaultExportDirectory
        {
            get { return (string)(this["DefaultExportDirectory"]); }
            set { this["DefaultExportDirectory"] = value; }
        }

        /// <summary>
        /// Not persisted. It has no UserScopedSetting attribute, reads and writes only the field,
        /// and is hidden from the grid.
        /// </summary>
        [Browsable(false)]
        public RenderSettings RenderSettings
        {
            get { return myRenderSettings; }
            set { myRenderSettings = value; }
        }

        /// <summary>
        /// Carries settings attributes but forwards to the RenderSettings object instead of the
        /// indexer, so its value comes from that object. If no object has been assigned and
        /// RenderSettings is a class, access throws NullReferenceException. The same holds for
        /// RenderTransparent.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Description("Render mesh tessellation.")]
        [Browsable(false)]
        [Category(ADVANCED_CATEGORY)]
        [DisplayName("View Facets")]
        public bool RenderWireframe
        {
            get { return myRenderSettings.Wireframe; }
            set { myRenderSettings.Wireframe = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Description("Render all content as transparent.")]
        [Browsable(false)]
        [Category(ADVANCED_CATEGORY)]
        [DisplayName("Transparent")]
        public bool RenderTransparent
        {
            get { return myRenderSettings.Transparent; }
            set { myRenderSettings.Transparent = value; }
        }

        /// <summary>
        /// The default text Parallel must name a member of EViewProjectionMode, so renaming that
        /// member breaks the default.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("Parallel")]
        [Description("The 3D view projection style.")]
        [Browsable(false)]
        [Category(ADVANCED_CATEGORY)]
        [DisplayName("View Projection Mode")]
        public EViewProjectionMode ViewProjectionMode
        {
            get { return (EViewProjectionMode)this["ViewProjectionMode"]; }
            set { this["ViewProjectionMode"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Description("If set to true, this shows the occurrence placement controls on selected occurrences.")]
        [Browsable(false)]
        [Category(ADVANCED_CATEGORY)]
        [DisplayName("Enable Placement Widgets")]
        public bool EnablePlacementWidgets
        {
            get { return (bool)this["EnablePlacementWidgets"]; }
            set { this["EnablePlacementWidgets"] = value; }
        }

        /// <summary>
        /// A free-form command name, QueryCmd by default. Nothing here checks it against the
        /// available commands.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("QueryCmd")]
        [Description("The selected command type")]
        [Browsable(false)]
        [Category(ADVANCED_CATEGORY)]
        [DisplayName("Selected Cad Command Name")]
        public string SelectedCadCommandName
        {
            get { return (string)(this["SelectedCadCommandName"]); }
            set { this["SelectedCadCommandName"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        [Description("Set to true to enable auto-hiding of the annotation panel when it is not docked and there is no annotation selected.")]
        [Browsable(false)]
        [DisplayName("Auto hide annotation panel")]
        [Category(ADVANCED_CATEGORY)]
        public bool AutoHideAnnotationPanel
        {
            get { return (bool)this["AutoHideAnnotationPanel"]; }
            set { this["AutoHideAnnotationPanel"] = value; }
        }

        /// <summary>
        /// The appearance entries are shown in the grid and typed as Color. The cast unboxes a
        /// Color struct, so the stored object must already be a Color.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("-1")]
        [Description("The color to use for gradient starting at top of 3D view.")]
        [Browsable(true)]
        [DisplayName("3D Background Gradient Color from Top")]
        [Category(APPEARANCE_CATEGORY)]
        public Color SceneBackgroundGradientTopColor
        {
            get { return (Color)(this["SceneBackgroundGradientTopColor"]); }
            set { this["SceneBackgroundGradientTopColor"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("-3613456")]
        [Description("The color to use for gradient ending at bottom of 3D view.")]
        [Browsable(true)]
        [DisplayName("3D Background Gradient Color to Bottom")]
        [Category(APPEARANCE_CATEGORY)]
        public Color SceneBackgroundGradientBottomColor
        {
            get { return (Color)(this["SceneBackgroundGradientBottomColor"]); }
            set { this["SceneBackgroundGradientBottomColor"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("-32768")]
        [Description("The color to use for selection.")]
        [Browsable(true)]
        [DisplayName("Selection Color")]
        [Category(APPEARANCE_CATEGORY)]
        public Color SceneSelectionColor
        {
            get { return (Color)(this["SceneSelectionColor"]); }
            set { this["SceneSelectionColor"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("-7876870")]
        [Description("The color to use for cross-section caps.")]
        [Browsable(true)]
        [DisplayName("Cross-section Cap Color")]
        [Category(APPEARANCE_CATEGORY)]
        public Color SceneCrossSectionCapColor
        {
            get { return (Color)(this["SceneCrossSectionCapColor"]); }
            set { this["SceneCrossSectionCapColor"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("-10562817")]
        [Description("Query results will be highlighted in this color when a query is selected.")]
        [Browsable(true)]
        [DisplayName("Query Result Highlight Color")]
        [Category(APPEARANCE_CATEGORY)]
        public Color QueryHighlightColor
        {
            get { return (Color)(this["QueryHighlightColor"]); }
            set { this["QueryHighlightColor"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("-16711936")]
        [Description("The color to use for association.")]
        [Browsable(true)]
        [DisplayName("Association Color")]
        [Category(APPEARANCE_CATEGORY)]
        public Color SceneAssociationColor
        {
            get { return (Color)(this["SceneAssociationColor"]); }
            set { this["SceneAssociationColor"] = value; }
        }

        /// <summary>
        /// Stored as a float with default 5. This class places no limit on its range.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("5")]
        [Description("The opacity to apply with the transparency hotkey Ctrl+T.")]
        [Browsable(true)]
        [DisplayName("Hotkey Opacity")]
        [Category(APPEARANCE_CATEGORY)]
        public float HotkeyOpacity
        {
            get { return (float)(this["HotkeyOpacity"]); }
            set { this["HotkeyOpacity"] = value; }
        }

        /// <summary>
        /// The default text Down must name a member of VerticalDirection.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("Down")]
        [Description("This specifies the direction to rotate the mouse wheel to zoom the 3D scene closer.")]
        [Browsable(true)]
        [DisplayName("Scroll Wheel Zoom In Direction")]
        [Category(MOUSE_CATEGORY)]
        public VerticalDirection MouseWheelZoomInDirection
        {
            get { return (VerticalDirection)(this["MouseWheelZoomInDirection"]); }
            set { this["MouseWheelZoomInDirection"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Description("When this is enabled, project exports will be automatically refreshed when their respective template (if any) is modified. This makes it easier to develop templates.")]
        [Browsable(true)]
        [DisplayName("Auto-refresh exports")]
        [Category("Template Development")]
        public bool AutoRefreshExports
        {
            get { return (bool)this["AutoRefreshExports"]; }
            set { this["AutoRefreshExports"] = value; }
        }

        /// <summary>
        /// EnumDescriptionConverter is the converter a property grid uses for this enum. The
        /// default Hundred names an enum member, so renaming that member breaks the default.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("Hundred")]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        [Description("Controls the screen size of the placement widget.")]
        [Browsable(true)]
        [DisplayName("Placement Widget Size (%)")]
        [Category("Placement Widget")]
        public PlacementWidgetScreenSize PlacementWidgetSize
        {
            get { return (PlacementWidgetScreenSize)this["PlacementWidgetSize"]; }
            set { this["PlacementWidgetSize"] = value; }
        }

        /// <summary>
        /// X, Y and Z labels are three independent strings. None is checked for empty or duplicate
        /// text.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("X")]
        [Description("Label the X axis on the compass.")]
        [Browsable(true)]
        [DisplayName("X Axis Label")]
        [Category("Axis Labels")]
        public string XAxisLabel
        {
            get { return (string)(this["XAxisLabel"]); }
            set { this["XAxisLabel"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("Y")]
        [Description("Label the Y axis on the compass.")]
        [Browsable(true)]
        [DisplayName("Y Axis Label")]
        [Category("Axis Labels")]
        public string YAxisLabel
        {
            get { return (string)(this["YAxisLabel"]); }
            set { this["YAxisLabel"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("Z")]
        [Description("Label the Z axis on the compass.")]
        [Browsable(true)]
        [DisplayName("Z Axis Label")]
        [Category("Axis Labels")]
        public string ZAxisLabel
        {
            get { return (string)(this["ZAxisLabel"]); }
            set { this["ZAxisLabel"] = value; }
        }

        /// <summary>
        /// Only a flag. The ratio it refers to is held separately in ViewAspectRatio.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        [Description("Preserve 3D view aspect ratio with value set in 'View Aspect Ratio' field.")]
        [Browsable(true)]
        [DisplayName("Preserve 3D View Aspect Ratio")]
        [Category("View Aspect Ratio")]
        public bool PreserveViewAspectRatio
        {
            get { return (bool)this["PreserveViewAspectRatio"]; }
            set { this["PreserveViewAspectRatio"] = value; }
        }

        /// <summary>
        /// Kept as text, not a number, so readers must parse it. The default 1 means width equals
        /// height, and this class also accepts text that is not a number.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("1")]
        [Description("View aspect ratio when 'Preserve 3D View Aspect Ratio' is enabled.")]
        [Browsable(true)]
        [DisplayName("View Aspect Ratio (width / height)")]
        [Category("View Aspect Ratio")]
        public string ViewAspectRatio
        {
            get { return (string)(this["ViewAspectRatio"]); }
            set { this["ViewAspectRatio"] = value; }
        }
    }
}
