namespace Selmevex.Core.Framework.Primitives.Mesh
{
   /// <summary>
   /// Enumerates the 3 types of concavity.
   /// </summary>
   public enum EConvexity
   {
       /// <summary>
       /// Not calculated or undetermined
       /// </summary>
      Unknown = 0,

      /// <summary>
      /// We label all downward facing curves convex
      /// </summary>
      Convex,
      
      /// <summary>
      /// We label all upward facing curves concave
      /// </summary>
      Concave,
      
      /// <summary>
      /// We label orthoginal curves knifes
      /// </summary>
      Knife
   }  
}
