/*
 * Mutable integer identifier for IKernelId; the parameterless constructor sets Id to 0.
 */
namespace Selmevex.Core.Framework.Kernel
{
    public class KernelId : IKernelId
    {
        public KernelId()
        {
            Id = 0;
        }

        public KernelId(int inId)
        {
            Id = inId;
        }

        public int Id { get; set; }
    }
}
