/*
 * Declares a face's edge lines keyed by EdgeLineIndices, along with an edge count.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    public interface IFaceEdges
    {
        int NumberOfEdges();
        Dictionary<EdgeLineIndices, EdgeLineData> EdgeLines { get; }
    }
}
