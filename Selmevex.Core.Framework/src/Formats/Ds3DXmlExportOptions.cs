using System.Runtime.Serialization;
using Selmevex.Core.Framework.Kernel;
using ExportOptions = Selmevex.Core.Framework.Kernel.ExportOptions;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Primitives;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Export options for the 3DXML export
  /// </summary>
  public class Ds3dXmlExportOptions : ExportOptions
  {
    public Ds3dXmlExportOptions()
    {
      // Millimeters is the default unit for 3DXML, unlike the Collada and DWG exporters, which use
      // meters.
      LengthUnit = ELengthUnit.Millimeter;
      RestructureByLayer = false;
      UseDefaultViewPlacements = false;
    } // End of Ds3dXmlExportOptions

    /// <summary>
    /// Gets / sets the Length Unit to convert on export
    /// </summary>
    public ELengthUnit LengthUnit { get; set; }

    /// <summary>
    /// Gets / sets whether we should restructure the data model when export to 3DXML
    /// </summary>
    public bool RestructureByLayer { get; set; }

    /// <summary>
    /// Gets or sets the View Placement
    /// </summary>
    public bool UseDefaultViewPlacements { get; set; }

    /// <summary>
    /// Gets or sets the Rotate90AboutX option
    /// </summary>
    public bool Rotate90AboutX { get; set; }

    /// <summary>
    /// Copies the base options first and then each 3DXML setting, including Rotate90AboutX.
    /// </summary>
    public void Set(Ds3dXmlExportOptions inOther)
    {
      base.Set(inOther);
      LengthUnit = inOther.LengthUnit;
      RestructureByLayer = inOther.RestructureByLayer;
      UseDefaultViewPlacements = inOther.UseDefaultViewPlacements;
      Rotate90AboutX = inOther.Rotate90AboutX;
    } // End of Set()
  } // End of Ds3dXmlExportOptions
}
