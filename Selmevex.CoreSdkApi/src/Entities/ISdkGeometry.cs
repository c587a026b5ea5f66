/*
 * Root of a geometry hierarchy: geometry holds groups, groups hold primitives and primitives hold
 * vertices, and the constraints keep the three type parameters matched.
 */
using System.Collections.Generic;
using Selmevex.CoreSdkApi.Math;

namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdkGeometry<TGroup, TPrimitive, TVertex>
        where TGroup : ISdkGeometryGroup<TPrimitive, TVertex>
        where TPrimitive : ISdkGeometryPrimitive<TVertex>
        where TVertex : ISdkVertex
    {
        IEnumerable<TGroup> Geometry { get; }
    }
}
