/*
 * Plain data holders describe a watermark request and a document-property request for the server.
 * PDFWaterMarkParameters bundles the PDF location and run fields with a PdfWatermarkTextParams for
 * the text's look and a PdfAddWatermarkParams for placement, visibility and pages, and the latter
 * owns a PdfPageRange. The constructors fill in the same defaults that the -watermarkpdf usage
 * text advertises, so a caller only has to overwrite the options a user supplied. Colour crosses
 * XML as an ARGB integer because the serializer skips the Color field itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace Selmevex.Core.Client.CoreSOAClient
{
   internal class PdfPageRange
   {
      #region Constructors

      public PdfPageRange()
      {
         startPage = 0;
         // int.MaxValue leaves the range open at the top, so together with startPage 0 every page
         // from the first onward is covered.
         endPage = int.MaxValue;
         pageSpec = PdfPageSpec.kPDAllPages;
      }

      #endregion Constructors

      #region Fields

      public int startPage;

      public int endPage;

      public PdfPageSpec pageSpec;

      #endregion Fields
   }

   internal class PdfAddWatermarkParams
   {
      #region Constructors

      public PdfAddWatermarkParams()
      {
         rotation = 0.0F;
         horizAlign = PdfHorizAlign.kPDHorizCenter;
         horizValue = 0.0F;
         vertAlign = PdfVertAlign.kPDVertCenter;
         vertValue = 0.0F;
         opacity = 1.0F;
         showOnPrint = true;
         showOnScreen = true;
         fixedPrint = false;
         zOrderTop = true;
         percentageVals = true;
         scale = 1.0F;
         opacity = 1.0F;
         // Each instance gets its own range object, so targetRange is non-null after construction
         // and changing one request's range does not reach another.
         targetRange = new PdfPageRange();
      }

      #endregion Constructors

      #region Fields

      public PdfPageRange targetRange;

      public bool fixedPrint;

      public bool zOrderTop;

      public bool showOnScreen;

      public bool showOnPrint;

      public PdfHorizAlign horizAlign;

      public PdfVertAlign vertAlign;

      public float horizValue;

      public float vertValue;

      public bool percentageVals;

      public float scale;

      public float rotation;

      public float opacity;

      #endregion Fields
   }

   internal class PdfWatermarkTextParams
   {
      #region Constructors

      public PdfWatermarkTextParams()
      {
         fontName = "Arial";
         fontSize = 72;
         color = Color.Black;
         textAlign = PdfHorizAlign.kPDHorizCenter;
      }

      #endregion Constructors

      #region Fields

      public string srcText;

      public PdfHorizAlign textAlign;

      public string fontName;

      public float fontSize;

      [XmlIgnore]
      public Color color;

      #endregion Fields

      #region Properties

      /// <summary>
      /// Serializable property needed because the Color type is not XML serializable.
      /// Using a property serializes and deserializes by ARGB value.
      /// </summary>
      public int TextColorARGB
      {
         get => color.ToArgb();
         // Black round-trips as 0xFF000000, which as a signed int is -16777216; the alpha byte
         // travels too, so transparency survives serialization.
         set => color = Color.FromArgb(value);
      }

      #endregion Properties
   }

   internal class AddOrUpdateDocumentPropertiesServiceInputParameters
   {
      #region Constructors

      public AddOrUpdateDocumentPropertiesServiceInputParameters()
      {
         RunId = Guid.Empty;
         RunMetaData = string.Empty;
         RunPriority = string.Empty;
         DocumentFilename = string.Empty;
      }

      #endregion Constructors

      #region Properties

      public Guid RunId { get; set; }

      public string RunMetaData { get; set; }

      public string RunPriority { get; set; }

      public string DocumentFilename { get; set; }

      /// <summary>
      /// Unlike the strings above, the list is not created in the constructor and stays null until
      /// a caller assigns it.
      /// </summary>
      public List<DocumentProperty> Properties { get; set; }

      #endregion Properties
   }

   internal class PDFWaterMarkParameters
   {
      #region Constructors

      public PDFWaterMarkParameters()
      {
         PdfFileLocation = string.Empty;
         RunId = Guid.Empty;
         RunMetaData = string.Empty;
         // Both parameter objects start null rather than with defaults, so a caller builds and
         // assigns them.
         PdfWatermarkTextParams = null;
         PdfAddWatermarkParams = null;
         RunPriority = string.Empty;
      }

      #endregion Constructors

      #region Properties

      public string PdfFileLocation { get; set; }

      public Guid RunId { get; set; }

      public string RunMetaData { get; set; }

      public string RunPriority { get; set; }

      public PdfWatermarkTextParams PdfWatermarkTextParams { get; set; }

      public PdfAddWatermarkParams PdfAddWatermarkParams { get; set; }

      #endregion Properties
   }
}
