/*
 * Group of 2D primitives with a color and a layer. Transform and Scale build a new group by
 * mapping each primitive through its own Transform or Scale, keeping the same color and layer.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.CoreSdkApi.Entities
{
    public class Sdk2DGeometryGroup : ISdk2DGeometryGroup
    {
        public Sdk2DGeometryGroup(ISdkColor4F color, IEnumerable<ISdk2DGeometryPrimitive> primitives, int layer = 0)
        {
            Color = color;
            Primitives = primitives;
            this.Layer = layer;
        }

        public ISdkColor4F Color { get; }

        public int Layer { get; }

        public IEnumerable<ISdk2DGeometryPrimitive> Primitives { get; }

        /// <summary>
        /// The mapped primitives form a deferred LINQ query, so each enumeration of the new group's
        /// Primitives calls primitive.Transform again.
        /// </summary>
        public ISdk2DGeometryGroup Transform(double translationX, double translationY) =>
            new Sdk2DGeometryGroup(Color, Primitives.Select(primitive => primitive.Transform(translationX, translationY)), Layer);

        public ISdk2DGeometryGroup Scale(double scaleX, double scaleY) => new Sdk2DGeometryGroup(Color, Primitives.Select(primitive => primitive.Scale(scaleX, scaleY)), Layer);
    }
}
