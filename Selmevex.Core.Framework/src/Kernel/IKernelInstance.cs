using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;


namespace Selmevex.Core.Framework.Kernel
{
	/// <summary>
	/// Interface for an instance of an assembly
	/// </summary>
	public interface IKernelInstance
	{
		/// <summary>
		/// The instance of the assembly
		/// </summary>
		int InstanceId { get; }

		/// <summary>
		/// Get the instance name.
      /// Warning:  This may not be the assembly name like you expect.
		/// </summary>
		/// <returns>Name</returns>
		string GetName();

		/// <summary>
		/// Set the instance name.
		/// </summary>
		/// <param name="inName"></param>
		void SetName(string inName);

		/// <summary>
		/// The assembly or part the instance refers to.
		/// </summary>
		/// <returns>Referneng assemblye</returns>
		IKernelAssembly GetInstancedAssembly();

		/// <summary>
		/// The rererred instance if referring to a part
		/// </summary>
		/// <returns>rederred part</returns>
		IKernelPart GetInstancedPart();

		/// <summary>
		/// This is the raw id of the referenced part or assembly. The setter re-points the instance
		/// without changing its placement.
		/// </summary>
		int GetInstancedEntityId();
		void SetInstancedEntityId(int inReferencedPartId);

      /// <summary>
      /// Gets the assembly that owns the instance.  NOT the part or assembly that the instance refers to.
      /// </summary>
      /// <returns>parent assembly</returns>
		IKernelAssembly GetParentAssembly();

      /// <summary>
      /// Gets the location of the instance.
      /// </summary>
      /// <returns>Location</returns>
      Matrix4x4 GetPlacement();

      /// <summary>
      /// Set the location of the instance.
      /// </summary>
      /// <param name="inMatrix"></param>
      void SetPlacement(Matrix4x4 inMatrix);
      
   }

}
