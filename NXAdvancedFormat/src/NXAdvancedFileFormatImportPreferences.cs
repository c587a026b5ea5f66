using System.ComponentModel;
using System.Configuration;
using System.Drawing;

using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  /// <summary>The NX advanced import options stored as user settings.</summary>
  public class NXAdvancedFileFormatImportPreferences : CoreApplicationSettings
  {
    private const string Category = "NX Advanced MBD Import Preferences";
    private const string KeyPrefix = "Selmevex.Core.CadAdapter.NXAdvanced.";

    /// <summary>Gets or sets the PMI import scope.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "PmiScope")]
    [Category(Category)]
    [DisplayName("Import GD&T")]
    [Description("Specifies whether to import GD&T data from top level component or all components or none.")]
    [DefaultSettingValue("All")]
    [UserScopedSetting]
    public EScope PmiImportScope
    {
      get => (EScope)this[nameof(PmiImportScope)];
      set => this[nameof(PmiImportScope)] = value;
    }

    /// <summary>Gets or sets the attribute import scope.</summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.AttributesScope")]
    [Category(Category)]
    [DisplayName("Import Attributes")]
    [Description("Specifies whether to import attributes data from top level component or all components or none.")]
    [DefaultSettingValue("All")]
    [UserScopedSetting]
    public EScope AttributeImportScope
    {
      get => (EScope)this[nameof(AttributeImportScope)];
      set => this[nameof(AttributeImportScope)] = value;
    }

    /// <summary>Gets or sets the supplemental geometry import scope.</summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.SupplementalGeometryScope")]
    [Category(Category)]
    [DisplayName("Import Supplemental Geometry")]
    [Description("Specifies whether to import supplemental geometry data (e.g. datum planes, coord systems, curves) from top level component or all components or none.")]
    [DefaultSettingValue("All")]
    [UserScopedSetting]
    public EScope SupplementalGeometryImportScope
    {
      get => (EScope)this[nameof(SupplementalGeometryImportScope)];
      set => this[nameof(SupplementalGeometryImportScope)] = value;
    }

    /// <summary>Gets or sets the layer categories to import; empty imports all layers.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "ImportLayers")]
    [Category(Category)]
    [DisplayName("Import Layer Categories")]
    [Description("Imports only the layers of the named layer categories. Leave it blank to import all layers.")]
    [DefaultSettingValue("")]
    [UserScopedSetting]
    public string ImportLayers
    {
      get => (string)this[nameof(ImportLayers)];
      set => this[nameof(ImportLayers)] = value;
    }

    /// <summary>Gets or sets the order in which reference sets are tried.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "ImportReferenceSetsOrder")]
    [Category(Category)]
    [DisplayName("Reference Sets Order")]
    [Description("The reference sets to load, in order of preference, separated by commas.")]
    [DefaultSettingValue("")]
    [UserScopedSetting]
    public string ImportReferenceSetsOrder
    {
      get => (string)this[nameof(ImportReferenceSetsOrder)];
      set => this[nameof(ImportReferenceSetsOrder)] = value;
    }

    /// <summary>Gets or sets whether the reference sets apply at all assembly levels.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "ApplyReferenceSetsToAllAssemblyLevels")]
    [Category(Category)]
    [DisplayName("Apply Reference Sets To All Assembly Levels")]
    [Description("Applies the reference sets order to the components of every assembly level, not only the top level.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool ApplyReferenceSetsToAllAssemblyLevels
    {
      get => (bool)this[nameof(ApplyReferenceSetsToAllAssemblyLevels)];
      set => this[nameof(ApplyReferenceSetsToAllAssemblyLevels)] = value;
    }

    /// <summary>Gets or sets whether components whose reference set is empty are left out.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "DeleteComponentsWithEmptyReferenceSets")]
    [Category(Category)]
    [DisplayName("Delete Components With Empty Reference Sets")]
    [Description("Leaves out the components whose reference set is empty.")]
    [DefaultSettingValue("true")]
    [UserScopedSetting]
    public bool DeleteComponentsWithEmptyReferenceSets
    {
      get => (bool)this[nameof(DeleteComponentsWithEmptyReferenceSets)];
      set => this[nameof(DeleteComponentsWithEmptyReferenceSets)] = value;
    }

    /// <summary>Gets or sets whether the bodies of a part are merged into one.</summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.NXAdvancedMergeBodiesOn")]
    [Category(Category)]
    [DisplayName("Merge Bodies")]
    [Description("Merges the solid and sheet bodies of each part into one. Importing cut views turns this off.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool MergeBodies
    {
      get => (bool)this[nameof(MergeBodies)];
      set => this[nameof(MergeBodies)] = value;
    }

    /// <summary>Gets or sets whether section views are imported as cut views.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "ImportCutViews")]
    [Category(Category)]
    [DisplayName("Import Cut Views")]
    [Description("Imports the section views of the model with their cut bodies.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool ImportCutViews
    {
      get => (bool)this[nameof(ImportCutViews)];
      set => this[nameof(ImportCutViews)] = value;
    }

    /// <summary>Gets or sets the largest angle between facets, in degrees.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "MeshFacetAngle")]
    [Category(Category)]
    [DisplayName("Mesh Facet Angle")]
    [Description("Maximum angle between two facets in degrees. Lower numbers give a more detailed tessellation.")]
    [DefaultSettingValue("15")]
    [UserScopedSetting]
    public double MeshFacetAngle
    {
      get => (double)this[nameof(MeshFacetAngle)];
      set => this[nameof(MeshFacetAngle)] = value;
    }

    /// <summary>Gets or sets the largest chord height, in millimetres.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "MeshChordHeight")]
    [Category(Category)]
    [DisplayName("Mesh Chord Height")]
    [Description("Maximum chord height in millimeters; smaller values give finer tessellation. Set to 0 to disable this constraint.")]
    [DefaultSettingValue("0")]
    [UserScopedSetting]
    public double MeshChordHeight
    {
      get => (double)this[nameof(MeshChordHeight)];
      set => this[nameof(MeshChordHeight)] = value;
    }

    /// <summary>Gets or sets whether the tessellation is cut by the views' clipping planes.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "IncorporateClippingPlanes")]
    [Category(Category)]
    [DisplayName("Incorporate Clipping Planes")]
    [Description("Tessellates the parts with the edges of the views' clipping planes built in.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool IncorporateClippingPlanes
    {
      get => (bool)this[nameof(IncorporateClippingPlanes)];
      set => this[nameof(IncorporateClippingPlanes)] = value;
    }

    /// <summary>Gets or sets whether the mesh vertices of neighbouring faces are joined.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "JoinVertexData")]
    [Category(Category)]
    [DisplayName("Join Vertex Data")]
    [Description("Joins the mesh vertices that neighbouring faces share.")]
    [DefaultSettingValue("true")]
    [UserScopedSetting]
    public bool JoinVertexData
    {
      get => (bool)this[nameof(JoinVertexData)];
      set => this[nameof(JoinVertexData)] = value;
    }

    /// <summary>Gets or sets whether tables and legacy PMI are left out.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "DisableTablesAndLegacyPMI")]
    [Category(Category)]
    [DisplayName("Disable Tables And Legacy PMI")]
    [Description("Leaves out tables and legacy PMI, which are built from supplemental geometry.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool DisableTablesAndLegacyPMI
    {
      get => (bool)this[nameof(DisableTablesAndLegacyPMI)];
      set => this[nameof(DisableTablesAndLegacyPMI)] = value;
    }

    /// <summary>Gets or sets whether the caps of the views' sections are made as geometry.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "HeavyWeightMeshSections")]
    [Category(Category)]
    [DisplayName("Generate Heavy Weight Mesh Sections")]
    [Description("Adds the caps of the views' cross sections to the model as geometry.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool HeavyWeightMeshSections
    {
      get => (bool)this[nameof(HeavyWeightMeshSections)];
      set => this[nameof(HeavyWeightMeshSections)] = value;
    }

    /// <summary>Gets or sets the colour of the cross-section caps.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "CrossSectionCapColor")]
    [Category(Category)]
    [DisplayName("Cross Section Cap Color")]
    [Description("The color of the cross section caps.")]
    [DefaultSettingValue("-7876870")]
    [UserScopedSetting]
    public Color CrossSectionCapColor
    {
      get => (Color)this[nameof(CrossSectionCapColor)];
      set => this[nameof(CrossSectionCapColor)] = value;
    }

    /// <summary>Gets or sets whether a cap takes the colour of the part it cuts.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "UsePartOccurrenceColor")]
    [Category(Category)]
    [DisplayName("Use Part Occurrence Color")]
    [Description("Colors each cross section cap as the part it cuts instead of with the cap color.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool UsePartOccurrenceColor
    {
      get => (bool)this[nameof(UsePartOccurrenceColor)];
      set => this[nameof(UsePartOccurrenceColor)] = value;
    }

    /// <summary>Gets or sets whether the outlines of the caps are simplified.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "CompressClippingPlaneCaps")]
    [Category(Category)]
    [DisplayName("Compress Clipping Plane Caps")]
    [Description("Simplifies the outlines of the cross section caps.")]
    [DefaultSettingValue("true")]
    [UserScopedSetting]
    public bool CompressClippingPlaneCaps
    {
      get => (bool)this[nameof(CompressClippingPlaneCaps)];
      set => this[nameof(CompressClippingPlaneCaps)] = value;
    }

    /// <summary>Gets or sets whether only what the views show is imported.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "ImportFilterShownInViews")]
    [Category(Category)]
    [DisplayName("Import Only What Views Show")]
    [Description("Leaves out the entities that no view shows.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool ImportFilterShownInViews
    {
      get => (bool)this[nameof(ImportFilterShownInViews)];
      set => this[nameof(ImportFilterShownInViews)] = value;
    }

    /// <summary>Gets or sets whether control characters are removed from attribute names and values.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "CleanControlCharactersFromAttributes")]
    [Category(Category)]
    [DisplayName("Clean Control Characters From Attributes")]
    [Description("Removes typesetting control characters from the names and values of attributes.")]
    [DefaultSettingValue("true")]
    [UserScopedSetting]
    public bool CleanControlCharactersFromAttributes
    {
      get => (bool)this[nameof(CleanControlCharactersFromAttributes)];
      set => this[nameof(CleanControlCharactersFromAttributes)] = value;
    }

    /// <summary>Gets or sets the width to height ratio of the window the cut views are fitted to; 0 uses the default.</summary>
    [PreferenceKeyAttribute(KeyPrefix + "WindowXYRatio")]
    [Category(Category)]
    [DisplayName("Window Width To Height Ratio")]
    [Description("The width to height ratio of the window the clipped views are fitted to. Set to 0 to use the default.")]
    [DefaultSettingValue("0")]
    [UserScopedSetting]
    public double WindowXYRatio
    {
      get => (double)this[nameof(WindowXYRatio)];
      set => this[nameof(WindowXYRatio)] = value;
    }
  }
}
