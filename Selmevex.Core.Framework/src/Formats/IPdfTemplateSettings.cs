using System.Drawing;
using System.Xml.Serialization;

namespace Selmevex.Core.Framework.Formats
{
   /// <summary>
   /// Implementers handle their own XML reading and writing through IXmlSerializable. Any new
   /// property must be added to that code, or it will not persist.
   /// </summary>
   public interface IPdfTemplateSettings : IXmlSerializable
   {
      /// <summary>
      /// The name of the template file saved on the system.
      /// </summary>
      string TemplateFile { get; set; }
      /// <summary>
      /// The JavaScript file that goes with TemplateFile. EmbedXmlAttributeData controls whether
      /// attribute XML is placed inside it.
      /// </summary>
      string JavaScriptFile { get; set; }

      /// <summary>
      /// Do we embed XML attribute data in the JavaScript file?
      /// </summary>
      bool EmbedXmlAttributeData { get; set; }

      /// <summary>
      /// Flag to create bitmap images of the available views in SELMEVEX and embed in the PDF
      /// </summary>
      bool EmbedViewImages { get; set; }

      /// <summary>
      /// Width of the view image to generate in pixels.
      /// </summary>
      int ViewImageWidth { get; set; }

      /// <summary>
      /// Height of the view image to generate in pixels.
      /// </summary>
      int ViewImageHeight { get; set; }

      /// <summary>
      /// Background color of the view image
      /// </summary>
      Color ViewImageBackgroundColor { get; set; }

      /// <summary>
      /// The names of each attached file, table, etc., enumerated explicitly during registration
      /// </summary>
      /// <remarks>
      /// Preferred Mechanism
      /// </remarks>
      /// Order matches Index Number
      string[] AttachedFileNames { get; set; }

      /// <summary>
      /// The names of each embedded file explicitly installed as an attachment
      /// </summary>
      /// <remarks>Supported Mechanism</remarks>
      /// Order matches Index Number
      string[] EmbeddedFileNames { get; set; }
   }
}
