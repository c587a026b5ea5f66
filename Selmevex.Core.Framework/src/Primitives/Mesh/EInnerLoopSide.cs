namespace Selmevex.Core.Framework.Primitives.Mesh
{
   /// <summary>
   /// Determines if the inside of a loop region is inside or outside
   /// of the loop lines.  Can be useful when flattening meshes.
   /// </summary>
   public enum EInnerLoopSide
   {
      /// <summary>
      /// The side of a loop that counts as its interior.
      /// </summary>
      Inside, 
      Outside
   }
}
