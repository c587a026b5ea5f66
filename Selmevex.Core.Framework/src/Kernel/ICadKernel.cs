using System.Collections;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Kernel
{
	/// <summary>
	/// Numbering starts at 100, and later members count up from there, so EStep is 101 and EIges is
	/// 102.
	/// </summary>
	public enum EInteropFormats 
	{
		EParasolid = 100,
		EStep,
		EIges,
		EVda,
		ECatiaV4,
		ECatiaV5,
		EProE,  // all wildfire versions - both datamodules and assemblies
		EUnigraphics,
		EInventor, 
		ESolidWorks,  
		EAcis,
		ECollada,
      /// <summary>
      /// The removed members stay in place. Deleting them would shift the value of every later
      /// format.
      /// </summary>
      REMOVED_EVrml,
		REMOVED_EX3d,  // String nonconversion to obsolete vendor
		EDwg,
		EHsf,
		EFlt,
		EPrc,
      EPdf,
      EJt,
      ESpecial,
		E3dXml,
      E3dObj,
		/// <summary>
		/// ENone marks a native-to-native case in which no conversion happens.
		/// </summary>
		ENone  // String nonconversion from native format to itself
	} 

   /// <summary>
   /// Encoding of Parasolid data. It is passed to CreateKernelPart to say how to read a byte array.
   /// </summary>
   public enum EParasolidFormatType
   {
      Text,
      Binary,
      Neutral,
      XML,
      None
   }

   /// <summary>
   /// Wraps the geometry kernel session. Loaded assemblies stay in the session until
   /// DeleteRootAssembly, DeleteEntity or Clear frees them.
   /// </summary>
   public interface ICadKernel
   {
		/// <summary>
		/// Loads the native file into the kernel.
		/// </summary>
		/// <param name="inFileName">
		/// Path to a .x_t, .x_b, .asm.x, .prt.x, .asm.x_b, or .prt.x_b
		/// </param>
		/// <param name="inFormat">
		/// Native format of the file being read
		/// </param>
		/// <param name="inImportOptions">
		/// contains fields for sizeBox, etc...
		/// </param>
		/// <param name="outRootAssembly">
		/// This is a return value of the root assembly instance
		/// </param>
		/// <returns>Output arguments describing the result.</returns>
		/// <remarks>
		/// Only one root assembly may be read per call, so we need multiple calls when reading an instance image.
		/// Leaves the kernel session untouched after the call.
		/// </remarks>
		IOutputArgs LoadFile(string inFileName, EInteropFormats inFormat, ImportOptions inImportOptions, out IKernelAssembly outRootAssembly);

		/// <summary>
		/// Combine disjoint parasolid bodies in the same part, meaning the body is not attached to any other body
		/// and is not have non-manifold topology.
		/// </summary>
		/// <param name="inPartIds">The part Ids of the parts to check</param>
		/// <returns>0 if successful</returns>
		int CombineDisjointBodiesInSamePart(ArrayList inPartIds);

		/// <summary>
		/// Filter all unmeaningful small pieces of parasolid bodies and handle 
		/// other filter options in import options.
		/// </summary>
		/// <param name="inPartIds">The part Ids of the parts to check</param>
		/// <param name="inImportSettings">The import settings</param>
		/// <returns>Ids of all parasolid bodies not filtered out</returns>
		ArrayList FilterUnwantedParts(ArrayList inPartIds, ImportOptions inImportSettings);

		/// <summary>
		/// Saves the native file from the kernel.
		/// </summary>
		/// <param name="inFileName">
		/// Path to a .x_t, .x_b, .asm.x, .prt.x, .asm.x_b, or .prt.x_b
		/// </param>
		/// <param name="inFormat">
		/// Native format of the file being written.
		/// </param>
		/// <param name="inRootComponent">
		/// This is the root assembly instance/component
		/// </param>
		/// <param name="inExportOptions">
		/// Contains necessary settings for PDF etc.
		/// </param>
		/// <returns>Output arguments describing the result.</returns>
		/// <remarks>
		/// Leaves the kernel session untouched after the call.
		/// </remarks>
		IOutputArgs SaveFile(string inFileName, EInteropFormats inFormat, IKernelComponent inRootComponent, ExportOptions inExportOptions);

		/// <summary>
		/// Frees all memory that the kernel session allocated for the given assembly data.
		/// </summary>
		/// <param name="inRootAssembly"></param>
		void DeleteRootAssembly(IKernelAssembly inRootAssembly);

		/// <summary>
		/// Frees memory used by the requested entity.
		/// </summary>
		/// <param name="inEntityId"></param>
		void DeleteEntity(int inEntityId);

		/// <summary>
		/// Frees all entities
		/// </summary>
		void Clear();

		/// <summary>
		/// The factory for this kernel type.
		/// </summary>
		/// <returns>An IKernelFactory pointer</returns>
		IKernelFactory GetFactory();

      /// <summary>
      /// Shutdown and startup take a flag for whether to handle the session as well.
      /// KernelReStartup is the combined form.
      /// </summary>
      void KernelShutdown(bool inStartSession);

      void KernelStartup(bool inStartSession);

      void KernelReStartup();

      bool IsKernelStopped();

      /// <summary>
      /// These counters reflect the current session. They are useful after Clear or SessionTidy to
      /// confirm that memory was released.
      /// </summary>
      int GetParasolidMemoryUsage();

      int GetNumberOfParasolidPartsInSession();

      void SessionTidy();
   }

}
