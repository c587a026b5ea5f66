/*
 * Declares a copyable edge made of a list of position indices and a settable edge pid.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    public interface IEdgeCurve
    {
        List<int> EdgePositionIndices { get; }

        int EdgePid { get; set; }

        IEdgeCurve Copy();
    }
}
