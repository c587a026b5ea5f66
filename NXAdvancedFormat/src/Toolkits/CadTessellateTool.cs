using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Tessellates a document's parts from their b-reps. Init readies it for a document: the b-reps
    /// are tessellated in the process's geometry kernel, which it starts when it is not running.
    /// </summary>
    public class CadTessellateTool
    {
        public void Init(ICadDocument cadDocument)
        {
            Cad.Implementation.Toolkits.Kernel.GetSingletonCadKernelCreateIfNeeded();
        }
    }
}
