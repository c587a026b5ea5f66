using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.Toolkits
{
   /// <remarks>
   /// Publisher = SELMEVEX.Core.CADVisualizationToolkit
   /// </remarks>
   public interface IRenderToolkit
   {
      /// <summary>
      /// The bool overload reports success. The other sets whether the scene is shared.
      /// </summary>
      bool SetDocument(IDocument inDocument);

      void SetDocument(IDocument inDocument, bool inSharedScene);

      ICadDocument GetDocument();

      /// <summary>
      /// This property is set-only and suppresses reactions to document change notifications.
      /// </summary>
      bool IgnoreDocumentUpdateNotifications { set; }

      IRenderer RenderTarget { get; set; }
   }

   /// <summary>
   /// Enumeration to translate a requested render mode; used to control whether the
   /// calling code needs or can paint onto a GDI device.
   /// </summary>
   public enum ERenderMode
   {
      /// <summary>
      /// OnScreen is 0 and so the default. OffScreen rendering does not paint to a GDI device.
      /// </summary>
      OnScreen = 0,
      OffScreen
   }
}
