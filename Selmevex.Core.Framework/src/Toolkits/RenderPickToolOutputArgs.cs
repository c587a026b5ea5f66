using System;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Toolkits
{
   /// <summary>
   /// One pick result as the renderer hands it to the view: the picked object, its owner, the
   /// face persistent id (-1 for the whole object) and the kind of object hit.
   /// </summary>
   [Serializable]
   public class RenderPickToolOutputArgs : CoreOutputArgs, IRenderPickToolOutputArgs
   {
      public int ObjectId { get; set; }
      public int OwnerId { get; set; }
      public int FacePid { get; set; } = -1;
      public PickType Type { get; set; }
   }
}
