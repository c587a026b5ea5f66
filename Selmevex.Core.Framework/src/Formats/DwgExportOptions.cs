/*
 * Holds the settings for a DWG export as an ExportOptions subclass, with defaults set by property
 * initializers and the constructor, and a Set method that copies settings from another instance
 * onto this one.
 */
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
  public class DwgExportOptions : ExportOptions
  {
    public DwgExportOptions()
    {
      // Property initializers run before this body, so only the length unit needs setting here,
      // and it defaults to meters.
      LengthUnit = ELengthUnit.Meter;
    } // End of DwgExportOptions 

    public ELengthUnit LengthUnit{ get; set; }
    public EDwgPartMeshType PartMeshType { get; set; } = EDwgPartMeshType.Faces3D;
    public EDwgColorType ColorType { get; set; }
    public bool Rotate90AboutX { get; set; }
    public double HiddenEdgeAngleInDegrees { get; set; } = 0.5;
    public EDwgSaveVersion SaveVersion { get; set; } = EDwgSaveVersion.AutoCAD_2010;
    public bool UseBlockReferences { get; set; }
    public bool RepairMeshData { get; set; } = true; //comment from the Block Proxy developers: "looked like a safer default".
    public EDwgFaceColorScheme FaceColorScheme { get; set; }
    public bool UseDefaultViewPlacements { get; set; }

    public void Set(DwgExportOptions inOther)
    {
      // Inherited export options are copied first through the base Set, then the DWG-specific
      // values listed below.
      base.Set(inOther);
      LengthUnit = inOther.LengthUnit;
      PartMeshType = inOther.PartMeshType;
      ColorType = inOther.ColorType;
      FaceColorScheme = inOther.FaceColorScheme;
      Rotate90AboutX = inOther.Rotate90AboutX;
      HiddenEdgeAngleInDegrees = inOther.HiddenEdgeAngleInDegrees;
      SaveVersion = inOther.SaveVersion;
      UseBlockReferences = inOther.UseBlockReferences;
      UseDefaultViewPlacements = inOther.UseDefaultViewPlacements;
    } // End of Set()
  } // End of DwgExportOptions
}
