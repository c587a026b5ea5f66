using Selmevex.Core.Framework.Documents;
using System.Drawing;


namespace Selmevex.Core.Framework.Formats
{
   /// <summary>
   /// Stores info regarding the PDF Acrobat 7+ preferences (this will be stored in the preferences, and exposed in the UI
   /// </summary>
   public interface IPdfAcroTemplateData
   {
      /// <summary>
      /// PDF template settings that are stored in preferences and shown in the UI.
      /// </summary>
      int SelmevexCoreDataJavascriptIndex { get; set; }

      ETemplateTypes TemplateType { get; set; }

      int ImageWidth { get; set; }
      int ImageHeight { get; set; }
      Color ImageBackground { get; set; }

      /// <summary>
      /// This supplies the images for views when the template embeds them.
      /// </summary>
      IViewImageGenerator ViewImageGenerator { get; set; }
   }
}
