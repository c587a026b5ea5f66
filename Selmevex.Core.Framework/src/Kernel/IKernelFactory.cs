namespace Selmevex.Core.Framework.Kernel
{
    /// <summary>
    /// Used for creation of Kernel Assembly and Instance.  I don't know of another way to have the 
    /// KernelAssembly open up files in Unigraphics.
    /// </summary>
    public interface IKernelFactory
	{
		/// <summary>
		/// Creates a new IKernelAssembly object.
		/// </summary>
		/// <param name="inKernel"></param>
		/// <returns></returns>
		IKernelAssembly CreateKernelAssembly(ICadKernel inKernel);

		/// <summary>
		/// Creates a new IKernelAssembly object.
		/// </summary>
		/// <param name="inKernel"></param>
		/// <param name="inAssemblyId"></param>
		/// <returns></returns>
		IKernelAssembly CreateKernelAssembly(ICadKernel inKernel, IKernelId inAssemblyId);

		/// <summary>
		/// Creates a new IKernelInstance object.
		/// </summary>
		/// <param name="inKernel"></param>
		/// <param name="inOwnerAssy"></param>
		/// <param name="inReferencedEntity"></param>
		/// <param name="inPlacement"></param>
		/// <returns></returns>
		IKernelInstance CreateKernelInstance(ICadKernel inKernel, IKernelAssembly inOwnerAssy, IKernelId inReferencedEntity, Utility.Math.Matrix4x4 inPlacement);

		/// <summary>
		/// Creates a new IKernelInstance object.
		/// </summary>
		/// <param name="inKernel"></param>
		/// <param name="inInstanceId"></param>
		/// <returns></returns>
		IKernelInstance CreateKernelInstance(ICadKernel inKernel, IKernelId inInstanceId);

		/// <summary>
		/// Creates a new IKernelPart object.
		/// </summary>
		/// <param name="inKernel"></param>
		/// <param name="inPartId"></param>
		/// <returns></returns>
		IKernelPart CreateKernelPart(ICadKernel inKernel, IKernelId inPartId);

		/// <summary>
		/// Creates a new IKernelPart object.
		/// </summary>
		/// <param name="inKernel"></param>
		/// <param name="inBrepData">Byte array of Brep data</param>
		/// <param name="inDataSize">Size of the byte array</param>
      /// <param name="inParasolidFormatType">Type of Parasolid format to seek for from the byte array</param>
		/// <returns></returns>
		IKernelPart CreateKernelPart(ICadKernel inKernel, byte[] inBrepData, int inDataSize, EParasolidFormatType inParasolidFormatType);
        
        /// <summary>
		/// Creates a new IKernelPart object.
		/// </summary>
		/// <param name="inKernel"></param>
		/// <returns></returns>
		IKernelPart CreateEmptyKernelPart(ICadKernel inKernel);
      
	}

}
