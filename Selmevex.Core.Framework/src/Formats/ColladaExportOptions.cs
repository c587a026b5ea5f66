using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Export options for Collada export.
  /// </summary>
  public class ColladaExportOptions : ExportOptions
  {
    public ColladaExportOptions()
    {
      // Meters is the default unit here, unlike the 3DXML exporter, which defaults to millimeters.
      DesiredLengthUnit = ELengthUnit.Meter;
      CreateTriangleStrips = false;
      UseDefaultViewPlacements = false;
      // Empty assemblies start hidden, and RestructureByLayer keeps the bool default of false.
      HideEmptyAssemblies = true;
      Rotate90AboutX = false;
    } // End of ColladaExportOptions

    /// <summary>
    /// Gets or sets the desired length unit
    /// </summary>
    public ELengthUnit DesiredLengthUnit { get; set; }

    public bool CreateTriangleStrips { get; set; }

    /// <summary>
    /// Gets or sets the View Placement
    /// </summary>
    public bool UseDefaultViewPlacements { get; set; }

    public bool HideEmptyAssemblies { get; set; }

    /// <summary>
    /// Gets or sets the Rotate90AboutX option
    /// </summary>
    public bool Rotate90AboutX { get; set; }

    /// <summary>
    /// Gets or sets the RestructureByLayer option
    /// </summary>
    public bool RestructureByLayer { get; set; }

    /// <summary>
    /// Copies the base export options first, then every Collada setting, so this instance ends up
    /// matching inOther in full.
    /// </summary>
    public void Set(ColladaExportOptions inOther)
    {
      // This call to the base keeps the shared export settings in step with the Collada ones
      // copied below.
      base.Set(inOther);
      DesiredLengthUnit = inOther.DesiredLengthUnit;
      CreateTriangleStrips = inOther.CreateTriangleStrips;
      UseDefaultViewPlacements = inOther.UseDefaultViewPlacements;
      HideEmptyAssemblies = inOther.HideEmptyAssemblies;
      Rotate90AboutX = inOther.Rotate90AboutX;
      RestructureByLayer = inOther.RestructureByLayer;
    } // End of Set()
  } // End of ColladaExportOptions
}
