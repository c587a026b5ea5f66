/*
 * Pairs one color with a sequence of 3D primitives. The sequence is stored as passed and not
 * copied, so a lazy source is evaluated again each time Primitives is enumerated.
 */
using System.Collections.Generic;

namespace Selmevex.CoreSdkApi.Entities
{
    public class Sdk3DGeometryGroup : ISdk3DGeometryGroup
    {
        public Sdk3DGeometryGroup(ISdkColor4F color, IEnumerable<ISdk3DGeometryPrimitive> primitives)
        {
            Color = color;
            Primitives = primitives;
        }

        public ISdkColor4F Color { get; }

        public IEnumerable<ISdk3DGeometryPrimitive> Primitives { get; }
    }
}
