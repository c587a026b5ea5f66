namespace Selmevex.Core.Framework.Primitives
{
   /// <summary>
   /// Stored as a byte. Members have implicit values, so inserting one in the middle renumbers
   /// every later member.
   /// </summary>
   public enum PrimitiveType : byte
   {
      Points,
      /// <summary>
      /// Verts, MiddleVert, Verts
      /// </summary>
      LineStrip,
      Triangles,
      /// <summary>
      /// First two verts plus middle verts
      /// </summary>
      TriangleStrip,
      /// <summary>
      /// First vert and succeeding vertex pair
      /// </summary>
      TriangleFan,
      /// <summary>
      /// Verts
      /// </summary>
      Lines,
      /// <summary>
      /// Verts, first vert
      /// </summary>
      LineStripOutline,
      /// <summary>
      /// Triangles that were previously flushed as "Trianges", which ownly rendered an outline
      /// </summary>
      TrianglesFill,
      /// <summary>
      /// Normals are supplied, one per cooresponding vert
      /// </summary>
      TrianglesWithNormals,
      /// <summary>
      /// One normal is supplied for all triangles
      /// </summary>
      TrianglesWithSingleNormal,
      /// <summary>
      /// PartMesh faces: each triangle is six indices, (normal, vertex) pairs for its three corners
      /// </summary>
      TRIANGLE_STRIP_NV,
      /// <summary>
      /// Triangles as vertex index triples, no normals
      /// </summary>
      TRIMESH2_NV,
      /// <summary>
      /// PartMesh edge curves: vertex indices of a polyline
      /// </summary>
      LINE_STRIP_NV,
      Line,
      PolygonStrip,
      QuadList,
      // Other names the SDK uses for the kinds above.
      Triangle = Triangles,
      TriangleList = TrianglesFill,
      LineList = Lines,
   }
}
