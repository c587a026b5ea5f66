namespace Selmevex.Core.Framework.Primitives.Mesh
{
   /// <summary>
   /// Enum that stores some special constants for CrunchedMesh.
   /// </summary>
   public enum ECrunchedMesh
   {
      /// <summary>
      /// The smallest Id value we accept for our CrunchedMesh representation.
      /// The rational for this value is that Unigraphic tags can't
      /// genreate this low of an Id, so we are safe when we're generating
      /// crunching Ids.  Also, we are generating 7 digit Ids, we are only
      /// seeing a 5 digit Id, so I guess we want to begin at a 
      /// higher place with Ids just to be safe.
      /// </summary>
      StartFacePid = 9999999
   }
}
