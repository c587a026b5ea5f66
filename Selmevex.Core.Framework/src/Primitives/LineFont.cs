namespace Selmevex.Core.Framework.Primitives
{
   /// <summary>
   /// Stored as a byte. MaxLineFont equals 8, the number of real fonts, and is not itself a font.
   /// </summary>
   public enum LineFont : byte
   {
      Solid,
      Dashed,
      Phantom,
      Centerline,
      Dotted,
      LongDashed,
      DottedDashed,
      DotDotDotDash,
      MaxLineFont,
      // Appended for the Creo format's dash line style, after MaxLineFont so no value moves.
      PLF_SHORT_DASHED,
   }
}
