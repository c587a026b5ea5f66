/*
 * Gives a group's color and its primitives; TVertex is declared covariant (out), but TPrimitive is
 * not.
 */
using System.Collections.Generic;
using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdkGeometryGroup<TPrimitive, out TVertex>
        where TPrimitive : ISdkGeometryPrimitive<TVertex>
        where TVertex : ISdkVertex
    {
        ISdkColor4F Color { get; }

        IEnumerable<TPrimitive> Primitives { get; }
    }
}
