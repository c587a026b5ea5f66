namespace Selmevex.Core.Framework.Kernel
{
   /// <summary>
   /// Interface that contains ID, used by the kernel creation factory.
   /// </summary>
   public interface IKernelId
	{
		/// <summary>
		/// The id is settable, so the factory can be handed ids that the caller wraps.
		/// </summary>
		int Id { get; set; }
	}
}
