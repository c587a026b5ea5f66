using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Kernel
{

   /// <summary>
   /// Interface to a cad kernel wrapper class that represents a face.
   /// </summary>
   public interface IKernelFace
	{
		/// <summary>
		/// These are the same three ids as on edges. FacePersistentId is the id used by
		/// FindFaceByPersistentId.
		/// </summary>
		int FaceId { get; }
		int FacePersistentId { get; }
      int FaceXTEntityId { get; }

		/// <summary>
		/// Color channels are floats, as on edges.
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

      double GetBoxedCentroid(Vector3d outCentroid);

      /// <summary>
      /// Looks up the persistent id of this face's edge that runs between the two given points.
      /// </summary>
      int FindEdgePidByTwoPoints(Vector3d p0, Vector3d p1);
   }

}
