namespace Selmevex.Core.Framework.Toolkits
{
   /// <summary>
   /// Enumerates the types of process interfaces the Framework can call.
   /// </summary>
   public enum EProcessToExecute
   {
      /// <summary>
      /// None is 0 and so the default, which means no process has been chosen.
      /// </summary>
      None,
      CoreWrapper,
      PdfServiceHelper
   }
}
