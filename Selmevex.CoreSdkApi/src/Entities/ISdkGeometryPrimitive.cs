/*
 * Lists a primitive's vertices; because TVertex is declared out, a primitive of ISdkVertex2D can
 * be used as a primitive of ISdkVertex.
 */
using System.Collections.Generic;
using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdkGeometryPrimitive<out TVertex> where TVertex : ISdkVertex
    {
        IEnumerable<TVertex> Vertices { get; }
    }
}
