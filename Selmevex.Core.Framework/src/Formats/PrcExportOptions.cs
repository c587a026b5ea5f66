using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility.Math;
using System;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Export options for the PRC export
  /// </summary>
  [Serializable]
  public class PrcExportOptions : ExportOptions
  {
    public PrcExportOptions()
    {
      CompressMesh = true;
      SoftwareStippling = false;
      PmiColorOverride = null;
      // The default kernel version number that goes to the exporter.
      PSKernelVersionNumber = 240;
    } // End of PrcExportOptions

    /// <summary>
    /// True to generate PRC export to embed in PDF
    /// </summary>
    public bool GeneratePrcToEmbedInPdf { get; set; }

    /// <summary>
    /// True to generate GD&T to face association in Prc for embedding in PDF 
    /// </summary>
    public bool IncludeGdtToFaceAssociation { get; set; }

    /// <summary>
    /// True to apply Acrobat Reader Version 11 specific hacks for GD&T leader line association
    /// </summary>
    public bool OptimizeGdtAssociationsForReader11 { get; set; }

    /// <summary>
    /// True to compress mesh colors, normals, and parameters.
    /// </summary>
    public bool CompressMesh { get; set; }
    
    /// <summary>
    /// True to always show GD&T annotation. When false, the value is read from the source 3DPDF or GD&T color alpha.
    /// </summary>
    public bool ShowGdtInFront { get; set; }

    /// <summary>
    /// True to apply Software Stippling if an annotation has hidden style (a.k.a dashed, dotted, etc.). 
    /// </summary>
    public bool SoftwareStippling { get; set; }

    /// <summary>
    /// Gets/sets the PMI color to override the value set in the Core. This can override the color from both the renderer and
    /// dim line color values. This will override the color even if render override is false
    /// </summary>
    public Color4f PmiColorOverride { get; set; }

    /// <summary>
    /// The graphic properties for GD&T rendering fill style. When set to 'None', the fill color property is read from the source document.
    /// </summary>
    public EGdtFillStyle GdtFillStyle { get; set; }

    /// <summary>
    /// Gets or sets the desired point font on export.
    /// </summary>
    public ReducedPointFont DesiredPointFontOnExport { get; set; }

    /// <summary>
    /// Sets the export options
    /// </summary>
    /// <param name="other">other to set this value to</param>
    public void Set(PrcExportOptions other)
    {
      // Copies the base options first, then every PRC setting, including the kernel version
      // number. PmiColorOverride is copied as a reference.
      base.Set(other);
      GeneratePrcToEmbedInPdf = other.GeneratePrcToEmbedInPdf;
      IncludeGdtToFaceAssociation = other.IncludeGdtToFaceAssociation;
      OptimizeGdtAssociationsForReader11 = other.OptimizeGdtAssociationsForReader11;
      CompressMesh = other.CompressMesh;
      SoftwareStippling = other.SoftwareStippling;
      ShowGdtInFront = other.ShowGdtInFront;
      PmiColorOverride = other.PmiColorOverride;
      GdtFillStyle = other.GdtFillStyle;
      PSKernelVersionNumber = other.PSKernelVersionNumber;
      DesiredPointFontOnExport = other.DesiredPointFontOnExport;
    }
  } // End of PrcExportOptions
}
