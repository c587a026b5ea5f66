using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using System.Drawing;


namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// Sections of the generated PDF. None means that no section applies.
    /// </summary>
    public enum PdfSectionId
    {
        None,
        TitleBlock,
        Template,
        BomTables,
        Objects,
        ExternalContent,
    }

    public enum NudgeClipPlaneMethodType
    {
        Automatic,
        Manual
    }



    /// <summary>
    /// Preferences for PDF export. Template-related settings come from GetTemplateSettings.
    /// </summary>
    public interface IPdfExportPreferences
   {
      IPdfTemplateSettings GetTemplateSettings();

      /// <summary>
      /// Are we podding the toolbar to be visible when the PDF file loads?
      /// </summary>
      bool ToolbarVisible { get; set; }

      /// <summary>
      /// Do we create the XML attribute file in this PDF?
      /// </summary>
      bool CreateAttributeXmlFile { get; set; }
      bool CreateJsFileForAnimation { get; set; }
      PdfLengthUnit DisplayUnits { get; set; }
      /// <summary>
      /// Frames per second for exported animation. It is only relevant when
      /// CreateJsFileForAnimation is set.
      /// </summary>
      int FpsForAnimation { get; set; }
      bool IncludeGdtToFaceAssociation { get; set; }
      bool CompressMesh { get; set; }
      /// <summary>
      /// The background color of the scene in the PDF
      /// </summary>
      Color SceneBackgroundColor { get; set; }

      /// <summary>
      /// Include Cross section caps in the PDF
      /// </summary>
      bool GenerateCrossSectionCaps { get; set; }

      /// <summary>
      /// Nudge the clip plane off the mesh surface
      /// </summary>
      bool NudgeClipPlane { get; set; }

      /// <summary>
      /// Method to nudge the clip plane off the face
      /// </summary>
      NudgeClipPlaneMethodType NudgeClipPlaneMethod { get; set; }

      /// <summary>
      /// The offset value to nudge the clip plane by; positive number is further off the mesh, negative is closer to the mesh.
      /// </summary>
      double NudgeClipPlaneOffset { get; set; }

      /// <summary>
      /// Stippling is done in software instead of relying on the PDF viewer.
      /// </summary>
      bool SoftwareStippling { get; set; }

      /// <summary>
      /// PDF hard coded V3D Point font setting
      /// </summary>
      ReducedPointFont DesiredPointFontOnExport { get; set; }
   }
}
