namespace Selmevex.Core.Framework.Primitives
{
   // MBIT SPEC:  Keep in sync with MBIT
   public enum ReducedPointFont : byte
   {
      // Keep in Sync with ReducedPointFont
      Point,
      /// <summary>
      /// The values 0 to 2 must match the other definition that this one is kept in sync with. Do
      /// not reorder or insert.
      /// </summary>
      CrossHair,
      Starburst,
   }
}
