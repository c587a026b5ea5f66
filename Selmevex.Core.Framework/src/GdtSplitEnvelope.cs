/*
 * Stores the Vector3d array passed to the constructor in field p, without copying it.
 */
namespace Selmevex.Core.Framework
{
    using Selmevex.Core.Framework.Utility.Math;

    public class GdtSplitEnvelope
    {
        public Vector3d[] p;

        public GdtSplitEnvelope(Vector3d[] p)
        {
            this.p = p;
        }
    }
}
