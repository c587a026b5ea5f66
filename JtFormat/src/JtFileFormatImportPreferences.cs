using System;
using System.ComponentModel;
using System.Configuration;

using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  /// <summary>Encapsulate importer reader options stored as user settings.</summary>
  public class JtFileFormatImportPreferences : CoreApplicationSettings
  {
    /// <summary>
    /// Key for attribute import scope.
    /// </summary>
    public const string AttributeImportScopeKey = "Selmevex.Core.CadAdapter.Import.AttributesScope";
    /// <summary>
    /// Key read by SetNamedOptions to pick the client format type; it has no matching user setting
    /// property here.
    /// </summary>
    public const string EClientFormatType = "Selmevex.Core.CadAdapter.Import.EClientFormatType";
    /// <summary>
    /// Key for JT load geometry type.
    /// </summary>
    public const string LoadGeometryTypeKey = "Selmevex.Core.CadAdapter.Import.Jt.LoadGeometryType";
    /// <summary>
    /// Key for JT for import part color from product structure.
    /// </summary>
    public const string UsePartColorFromProductStructureKey = "Selmevex.Core.CadAdapter.Import.Jt.UsePartColorFromProductStructure";

    /// <summary>
    /// Gets or sets what type of data is extracted from the JT file.
    /// </summary>
    [PreferenceKeyAttribute(LoadGeometryTypeKey)]
    [Category("JT Import Preferences")]
    [DisplayName("Read Geometry Data")]
    [Description("Option to read only the Brep data, or only the mesh data, or a mixture (part Brep data is read if available, otherwise mesh data is read).  Tessellated Brep is only the mesh data, and is fast, but may lack associations.")]
    [DefaultSettingValue("BrepIfAvailableElseMesh")]
    [UserScopedSetting]
    [TypeConverter(typeof(EnumDescriptionConverter))]
    public ELoadGeometryType LoadGeometryType
    {
      get => (ELoadGeometryType)this["LoadGeometryType"];
      set => this["LoadGeometryType"] = value;
    }

    /// <summary>
    /// Gets or sets whether to use the part color from the product structure of the JT file if available.
    /// </summary>
    [PreferenceKeyAttribute(UsePartColorFromProductStructureKey)]
    [Category("JT Import Preferences")]
    [DisplayName("Use Part Color From Product Structure")]
    [Description("Specifies whether to use the part color from the product structure of the JT file if available. By default, colors applied to the product structure are overridden by any material attributes applied to the b-rep or mesh faces. If this setting is enabled, the final part color used is derived from the product structure as opposed to the underlying b-rep or mesh face.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool UsePartColorFromProductStructure
    {
      get => (bool)this["UsePartColorFromProductStructure"];
      set => this["UsePartColorFromProductStructure"] = value;
    }

    /// <summary>
    /// Gets or sets the PMI import scope.
    ///</summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.PmiScope")]
    [Category("JT Import Preferences")]
    [DisplayName("Import GD&T")]
    [Description("Specifies whether to import GD&T data from top level component or all components or none.")]
    [DefaultSettingValue("TopLevel")]
    [UserScopedSetting]
    public EScope PmiImportScope
    {
      get => (EScope)this["PmiImportScope"];
      // Boxed as nullable, so the store receives the plain enum value; the getter unboxes it back
      // to EScope.
      set => this["PmiImportScope"] = value as EScope?;
    }

    /// <summary>
    /// Gets or sets the attribute import scope.
    /// </summary>
    [PreferenceKeyAttribute(AttributeImportScopeKey)]
    [Category("JT Import Preferences")]
    [DisplayName("Import Attributes")]
    [Description("Specifies whether to import attributes data from top level component or all components or none.")]
    [DefaultSettingValue("All")]
    [UserScopedSetting]
    public EScope AttributeImportScope
    {
      get => (EScope)this["AttributeImportScope"];
      set => this["AttributeImportScope"] = value as EScope?;
    }

    /// <summary>
    /// Get or sets the value specifying whether or not to preserve the names of imported top-level attributes in assemblies.
    /// </summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.PreserveImportedAttributeNames")]
    [Category("JT Import Preferences")]
    [DisplayName("Preserve Top-Level Attribute Names")]
    [Description("Enable this option to preserve the names of imported top-level attributes if child components contain attributes "
      + "of the same name and a different attribute type. In an assembly, components may have attributes that share the same name "
      + "but may have different data types due to attribute schema changes over the lifecycle of a product where an attribute data "
      + "type may be changed from (for example) Float to String. This option is disabled by default.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool PreserveImportedAttributeNames
    {
      get => (bool)this["PreserveImportedAttributeNames"];
      set => this["PreserveImportedAttributeNames"] = value as bool?;
    }

    /// <summary>
    /// Gets or sets the supplemental geometry (e.g. coordinate systems) import scope.
    /// </summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.SupplementalGeometryScope")]
    [Category("JT Import Preferences")]
    [DisplayName("Import Supplemental Geometry")]
    [Description("Specifies whether to import supplemental geometry data (e.g. datum planes, coord systems) from top level component or all components or none.")]
    [DefaultSettingValue("TopLevel")]
    [UserScopedSetting]
    public EScope SupplementalGeometryImportScope
    {
      get => (EScope)this["SupplementalGeometryImportScope"];
      set => this["SupplementalGeometryImportScope"] = value as EScope?;
    }

    /// <summary> Gets or sets whether the translator should differentiate different
    /// the geometric shapes of mesh faces. </summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.DifferentiateMeshFacesByFeature")]
    [Category("JT Import Preferences")]
    [DisplayName("Subdivide Mesh Faces By Shape")]
    [Description("Mesh faces may be subdivided by their shape into a set of more granular mesh faces.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool DifferentiateMeshFacesByFeature
    {
      get => (bool)this["DifferentiateMeshFacesByFeature"];
      set => this["DifferentiateMeshFacesByFeature"] = value as bool?;
    }

    /// <summary> Gets or sets whether the importer should expand multiply instanced
    /// assemblies into singly instanced copies.</summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.ExpandAssembliesToTree")]
    [Category("JT Import Preferences")]
    [DisplayName("Expand multiply-instanced assemblies")]
    [Description("Multiply-instanced assemblies may be expanded into singly-instanced copies to ease some restructuring operations.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool ExpandAssembliesToTree
    {
      get => (bool)this["ExpandAssembliesToTree"];
      set => this["ExpandAssembliesToTree"] = value as bool?;
    }

    /// <summary>
    /// Gets or sets whether to repair disjoint mesh vertices
    /// </summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.RepairMeshData")]
    [Category("JT Import Preferences")]
    [DisplayName("Repair Mesh Data")]
    [Description("Repairs disjoint mesh vertices.")]
    [DefaultSettingValue("true")]
    [UserScopedSetting]
    public bool RepairMeshData
    {
      get => (bool)this["RepairMeshData"];
      set => this["RepairMeshData"] = value as bool?;
    }

    /// <summary>
    /// Gets or sets the maximum chord height used for tessellation.
    /// </summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.ChordHeight")]
    [Category("JT Import Preferences")]
    [DisplayName("Chord Height")]
    [Description(
      "Maximum Chord Height specified in millimeters, smaller values give finer tessellation.  "
      + "Be careful, setting this value too small for your model could result in extremely large tessellation sizes.\r\n"
      + "Set to 0 to disable this constraint")]
    [DefaultSettingValue("0")]
    [UserScopedSetting]
    [RefreshProperties(RefreshProperties.All)]
    public float ChordHeight
    {
      // Zero is the default and means no chord height limit; negative values are not rejected
      // here.
      get => (float)this["ChordHeight"];
      set => this["ChordHeight"] = value;
    }

    /// <summary>
    /// Gets or sets the maximum angle between two facets used for tessellation.
    /// </summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.AngleTolerance")]
    [Category("JT Import Preferences")]
    [DisplayName("Angle Tolerance")]
    [Description(
      "Maximum angle between two facets in tessellation.  Lower numbers give a more detailed tessellation.\r\n"
      + "Set to 0 to disable this constraint")]
    [DefaultSettingValue("0")]
    [UserScopedSetting]
    [RefreshProperties(RefreshProperties.All)]
    public float AngleTolerance
    {
      get => (float)this["AngleTolerance"];
      // Clamps to 0..90, so -5 is stored as 0 (constraint disabled) and 120 as 90; ChordHeight has
      // no such clamp.
      set => this["AngleTolerance"] = Math.Min(Math.Max(value, 0.0f), 90.0f);
    }
  }
}
