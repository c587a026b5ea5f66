using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Kernel;

namespace Selmevex.Core.Component.Cad.Implementation.Toolkits
{
    /// <summary>
    /// The one geometry kernel of the process, kept as the toolkit factory's CadKernel.
    /// </summary>
    public static class Kernel
    {
        /// <summary>
        /// Creates the kernel on first use, and starts it again when a caller has shut it down.
        /// </summary>
        public static ICadKernel GetSingletonCadKernelCreateIfNeeded()
        {
            var factory = CoreToolkitFactory.Instance;
            if (!(factory.CadKernel is ICadKernel kernel))
                factory.CadKernel = kernel = new ParasolidKernel.PsKernel();
            else if (kernel.IsKernelStopped())
                kernel.KernelStartup(true);
            return kernel;
        }
    }
}
