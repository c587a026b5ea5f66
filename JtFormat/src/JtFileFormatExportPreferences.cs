using System;
using System.ComponentModel;
using System.Configuration;

using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  /// <summary>Encapsulate exporter writer options stored as user settings.</summary>
  public class JtFileFormatExportPreferences : CoreApplicationSettings
  {
    /// <summary>
    /// Key for JT export type.
    /// </summary>
    public const string ExportTypeKey = "Selmevex.Core.CadAdapter.Export.Jt.ExportType";

    /// <summary>
    /// If true, export entity names may be concealed (e.g. blank name written to file)
    /// </summary>
    [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Export.ConcealNames")]
    [Category("JT Export Preferences")]
    [DisplayName("Conceal Names")]
    [Description("Entity names may be concealed. If checked, blank names are written to the file.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    public bool ExportConcealNames
    {
      // The setting is read and written under the property name, not the preference key; renaming
      // the property orphans stored values.
      get => (bool)this["ExportConcealNames"];
      set => this["ExportConcealNames"] = value;
    }

    /// <summary>
    /// Gets or sets the export type.
    /// </summary>
    [PreferenceKeyAttribute(ExportTypeKey)]
    [Category("JT Export Preferences")]
    [DisplayName("Export Type")]
    [Description("Option to export as a single, 'monolithic' JT file, or as a particular hierarchy of JT files.")]
    [DefaultSettingValue("Monolithic")]
    [UserScopedSetting]
    public EJtExportType ExportType
    {
      // Cast unboxes the stored enum; a value of another type in the store throws
      // InvalidCastException here.
      get => (EJtExportType)this["ExportType"];
      set => this["ExportType"] = value;
    }
  }
}
