using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Primitives.Mesh {
  /// <summary>
  /// A single feature is a set of outer loops circumscribing a set of boolean voids.
  ///
  /// The process of generating a feature, is more or less a graph reduction, starting with the graph that
  /// has no outer boundary, just a set of holes tiling over a surface. Then, taking each the sets of
  /// holes to be merged, merge them one by one until there's only one set left.
  /// </summary>
  public class Feature {
    /// <summary>
    /// Stores the lists by reference; later changes by the caller show up in this feature.
    /// </summary>
    public Feature(List<TriStrip> stripsThatMayBeRemoved, List<VertLoop> loops, FeatureType type, float inLoopSize) {
      this.RemovableStrips = stripsThatMayBeRemoved;
      this.BoundingLoops = loops;
      this.FeatureType = type;
      this.LoopSize = inLoopSize;
    }

    public override string ToString() {
      var desc = "Feature: ";
      desc += this.FeatureType.ToString();
      if (!this.AreInnerLoopsAllConvex()) {
        desc += " not";
      }
      desc += " all inner loops are convex,";
      desc += " number of removable polygons: " + PolyCount(RemovableStrips);
      return desc;
    }

    public static int PolyCount(IEnumerable<TriStrip> removableStrips) {
      return removableStrips.Sum(strip => {
        // Faces in a strip are vertex count minus two; a strip under 3 vertices gives zero or a
        // negative count.
        return strip.vertexList.Count - 2; // 3 verts = 1 face, 4 verts = 2 faces, etc. 
      });
    }

    /// <summary>
    /// Strips with the correct flipped-ness that are, one, circumscribed by a
    /// loop of this feature, and two, are fully outside of this loop. 
    /// 
    /// This is an interesting tension here between "valid because it doesn't touch a loop" versus "invalid because it has an edge outside the loop"
    /// </summary>
    public List<TriStrip> RemovableStrips { get; }
    public List<VertLoop> BoundingLoops { get; }
    public FeatureType FeatureType { get; }
    public float LoopSize { get; }

    public bool AreInnerLoopsAllConvex() {
      foreach (var loop in this.BoundingLoops) {
        // Outer loops are ignored; only inner loops must be convex.
        if (!loop.isOuterLoop && loop.shapeConvexity != EConvexity.Convex) {
          return false;
        }
      }
      return true;
    }
  }
}
