using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;


namespace Selmevex.Core.Framework.Kernel
{
   /// <summary>
   /// Interface to a kernel wrapper class that represents an Entity.
   /// </summary>
   public interface IKernelEdge
   {
      /// <summary>
      /// There are three ids per edge: the session id, a persistent id, and an XT entity id.
      /// </summary>
      int EdgeId { get; }
      int EdgePersistentId { get; }
      int EdgeXTEntityId { get; }

      /// <summary>
      /// Color channels are floats. GetColor returns no alpha, and HasColorAttribute reports
      /// whether alpha is stored.
      /// </summary>
      void SetColor(float inR, float inG, float inB);

      void SetName(string name);

      string GetName();

      void GetColor(out float outR, out float outG, out float outB);

      /// <summary>
      /// return true if the item has the a 4th float for alpha.
      /// </summary>
      bool HasColorAttribute();

      BBox GetBoundIngBox();

      Vector3d GetExtremePoint();

      /// <summary>
      /// The centroid is written into the vector that is passed in, so the caller must supply an
      /// instance.
      /// </summary>
      double GetBoxedCentroid(Vector3d outCentroid);
   }

}
