namespace Selmevex.Core.Framework.Primitives.Mesh
{
   /// <summary>
   /// Enum that denotes where the meshing controls came from and when they
   /// were generated.
   /// </summary>
   public enum EMeshGeneration
   {
      /// <summary>
      /// The mesh was created from an unknown location, for example, importing an MBIT and
      /// reading the mesh data out.
      /// </summary>
      Undefined,

      /// <summary>
      /// The SELMEVEX system automatically performed the a temporary tessellation
      /// operaton at the best settings known.
      /// </summary>
      SystemDefined,

      /// <summary>
      /// The user manually re-tessellated the tool with different settings from what
      /// was previously used or exported with.
      /// </summary>
      UserDefined,

      /// <summary>
      /// Appended for the NX format: a tessellation whose normals are smoothed across the edges
      /// of neighbouring faces.
      /// </summary>
      SmoothNormalAcrossEdge,
   }
}
