/*
 * General settings on top of ICoreApplicationSettings: server address and credentials, caching,
 * scene colours, view and widget options, product-structure columns, default folders and window
 * layout. Values change through the properties and are persisted or restored by the inherited
 * Save, Reload and Reset.
 */
using Selmevex.Core.Framework.Utility;
using System;
using System.Drawing;

namespace Selmevex.Core.Framework.Preferences
{
    /// <summary>
    /// Settings holder interface
    /// </summary>
    public interface IGeneralApplicationPreferences : ICoreApplicationSettings
    {
        Uri SelmevexCoreServerUrl { get; set; }

        bool UseX509ClientCertificate { get; set; }

        string X509IssuerName { get; set; }

        string UserName { get; set; }

        string Password { get; set; }

        bool CachingEnabled { get; set; }

        bool EnableMeshOptimizationCache { get; set; }

        float AnnotationTextHeight { get; set; }

        /// <summary>
        /// The two gradient colours give the scene background's top and bottom ends.
        /// </summary>
        Color SceneBackgroundGradientTopColor { get; set; }

        Color SceneBackgroundGradientBottomColor { get; set; }

        Color SceneSelectionColor { get; set; }

        Color QueryHighlightColor { get; set; }

        Color SceneAssociationColor { get; set; }

        /// <summary>
        /// Which vertical wheel direction zooms in.
        /// </summary>
        VerticalDirection MouseWheelZoomInDirection { get; set; }

        Color SceneCrossSectionCapColor { get; set; }

        float HotkeyOpacity { get; set; }

        bool AutoRefreshExports { get; set; }

        string SelectedCadCommandName { get; set; }

        string BarAndDockLayout5 { get; set; }

        RenderSettings RenderSettings { get; set; }

        /// <summary>
        /// Custom colours are read and written as a whole array through this method pair.
        /// </summary>
        Color[] GetCustomColors();
        void SetCustomColors(Color[] customColors);

        EViewProjectionMode ViewProjectionMode { get; set; }

        bool EnablePlacementWidgets { get; set; }

        PlacementWidgetScreenSize PlacementWidgetSize { get; set; }

        string ProductStructureColumns { get; set; }

        bool ProductStructureHideDeletedItems { get; set; }

        bool ProductStructureHideHiddenItems { get; set; }

        string DefaultExportDirectory { get; set; }

        string DefaultImportDirectory { get; set; }

        Point IdeLocation { get; set; }

        Size IdeSize { get; set; }

        bool CheckForUpdates { get; set; }

        string IdeWindowState4 { get; set; }

        string XAxisLabel { get; set; }

        string YAxisLabel { get; set; }

        string ZAxisLabel { get; set; }

    }
}
