using System.Collections;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Kernel
{
	/// <summary>
	/// We wrap assembly so that we can add Customer specific functionality
	/// Interface for an Kernel Assembly.
	/// </summary>
	public interface IKernelAssembly : IKernelComponent
	{
		/// <summary>
		/// Get the entity id of the assembly.
		/// Note: This is designed to actually work.  The root assembly has a real id even though it has no
		/// parents and is never referenced.
		/// </summary>
		int AssemblyId { get; }


      /// <summary>
      /// Get any instances of this assembly.
      /// Not intended to get any instances that this assembly maybe an instance of.
      /// Note that this list should include many "empty" instances that are used as placeholders
      /// for transformations of assemblies.
      /// </summary>
      /// <returns>List of instances</returns>
      List<IKernelInstance> GetInstances();

      /// <summary>
      /// This removes the instances of this assembly only. The referenced parts and assemblies are
      /// not deleted.
      /// </summary>
      void ClearAllInstances();
		
		/// <summary>
		/// Gets all assembly ids recursively.  Very slow because it creates a collection of all the
		/// entities every time.
		/// </summary>
		/// <returns></returns>
		ArrayList GetAllAssemblyIds();

		/// <summary>
		/// Gets all the assembly instance ids.
		/// </summary>
		/// <returns></returns>
		ArrayList GetAllAssemblyInstanceIds();

		/// <summary>
		/// Gets all part ids.
		/// </summary>
		/// <returns></returns>
		ArrayList GetAllPartIds();
		
		/// <summary>
		/// If this assembly has no children, it is really a part.  
		/// This method will convert the assembly to a part and remove unnessary meta data.
		/// It must stage the changes to the parent assembly, the caller may not modify
		/// stuff in between.
		/// </summary>
		/// <returns></returns>
		IKernelPart ConvertAssemblyToPart();
	}
}
