using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Utility;
using System.Drawing;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Import options used to control import of data from PRT file.
  /// </summary>
  public class NXAdvancedImportOptions : ImportOptions
  {
    /// <summary>
    /// Gets or sets the Filter to import specific Layer Categories.
    /// </summary>
    public string LayerCategoryFilter { get; set; }

    /// <summary>
    /// Gets or sets Sets Reference Sets to Order imporing Ref sets visuals.
    /// </summary>
    public string ImportReferenceSetsOrder { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to Apply Reference Sets to All Assembly levels
    /// </summary>
    public bool ApplyReferenceSetsToAllAssemblyLevels { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to Merge bodies
    /// </summary>
    public bool MergeBodies { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to Import Cut Views
    /// </summary>
    public bool ImportCutViews { get; set; }

    /// <summary>
    /// Gets or sets the Mesh Facet Angle
    /// </summary>
    public double MeshFacetAngle { get; set; }

    /// <summary>
    /// Gets or sets the Mesh Chord Height
    /// </summary>
    public double MeshChordHeight { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to Disable Tables and Legacy PMI
    /// </summary>
    public bool DisableTablesAndLegacyPMI { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to Generate Heavy Weight Mesh Sections
    /// </summary>
    public bool HeavyWeightMeshSections { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether Collaborate should only import UFEVisualization related data
    /// </summary>
    public bool ImportVisualizationOnly { get; set; }

    /// <summary>
    /// Gets or sets theColor to import the cross section caps for Clipping Planes.
    /// </summary>
    public Color CrossSectionCapColor { get; set; }

    /// <summary>
    /// Gets or sets whether we should use Part occurance color
    /// </summary>
    public bool UsePartOccurrenceColor { get; set; }

    /// <summary>
    /// Gets or sets whether we should Compress clipping plane caps
    /// </summary>
    public bool CompressClippingPlaneCaps { get; set; }

    /// <summary>
    /// Gets or sets the scope to import PMI entities.
    /// </summary>
    public EScope PmiImportScope { get; set; }

    /// <summary>
    /// Gets or sets the scope to import attributes.
    /// </summary>
    public EScope AttributeImportScope { get; set; }

    /// <summary>
    /// Gets or sets the scope to import SupplementalGeometry.
    /// </summary>
    public EScope SupplementalGeometryImportScope { get; set; }

    /// <summary>
    /// Gets or sets whether to clean control characters from Attribute Name/Value pairs
    /// </summary>
    public bool CleanControlCharactersFromAttributes { get; set; }

    /// <summary>
    /// Gets or sets whether to Import Filter Shown inviews
    /// </summary>
    public bool ImportFilterShownInViews { get; set; }
  } // End of NXAdvancedImportOptions
}
