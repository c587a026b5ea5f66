/*
 * Declares a group of primitives that share one primitive type, color, line style, entity id and
 * group type. Vertex index lists are added one at a time and read back together through
 * VertexIndexData.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives
{
    public interface IPrimitiveGroup
    {
        void AddVertexIndexList2(List<int> vertexIndexList);

        IList<IList<int>> VertexIndexData { get; }
        PrimitiveType GroupPrimitiveType { get; }
        LineFont LineFont { get; }
        float LineWidth { get; }
        uint EntityId { get; }
        GroupType GroupType { get; }
        Utility.Math.Color4f Color { get; }

        IPrimitiveGroup Copy();
        bool InvisibleHighlight { get; }
    }
}
