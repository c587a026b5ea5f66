/*
 * Internal struct holding one symbol's outline count, vertex offsets and triangle indices for text
 * generation.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives.TextGeneration
{
    struct SymbolData
    {
        public int outlineCount;
        public double[] firstVertexOffset;
        public List<List<double[]>> vertexOffsets;
        public List<int> triangleIndices;
    }
 
 
}
