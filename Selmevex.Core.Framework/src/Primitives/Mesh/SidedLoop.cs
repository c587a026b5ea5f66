/*
 * Groups mesh strips into regions: a SidedLoop pairs a loop with a side, a MeshRegion holds strips
 * and loops under an id from IdGenerator, and a GraphNode links a region to the regions listed as
 * outside it.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives.Mesh {
  public class SidedLoop {

    public VertLoop loop;
    public EInnerLoopSide side;

    public SidedLoop(VertLoop l, EInnerLoopSide s) {
      this.loop = l;
      this.side = s;
    }
  }

  public class MeshRegion {

    public MeshRegion() {
      this.id = IdGenerator.NewId();
      this.SidedLoops = new List<SidedLoop>();
      this.Strips = new List<TriStrip>();
      this.Loops = new List<VertLoop>();
    }

    public override string ToString() {
      return "Region " + this.id + ", #polys " + Feature.PolyCount(this.Strips);
    }

    /// <summary>
    /// Adds the pairing to SidedLoops and its loop to Loops, so Loops keeps every loop that
    /// GetSidedLoop can find.
    /// </summary>
    public void AddSidedLoop(SidedLoop sloop) {
      this.SidedLoops.Add(sloop);
      this.Loops.Add(sloop.loop);
    }

    public readonly int id;

    public List<VertLoop> Loops { get; }

    private List<SidedLoop> SidedLoops { get; }

    public List<TriStrip> Strips { get; }

    public bool HasKnifeEdges { get; set; }

    public void AddStrips(IEnumerable<TriStrip> superStrip) {
      this.Strips.AddRange(superStrip);
    }

    /// <summary>
    /// Matches by reference only and returns null for any loop not added through AddSidedLoop.
    /// </summary>
    public SidedLoop GetSidedLoop(VertLoop loop) {
      foreach (var sloop in this.SidedLoops) {
        if (ReferenceEquals(sloop.loop, loop)) {
          return sloop;
        }
      }
      return null;
    }
  }

  public class GraphNode {
    public MeshRegion region;

    public List<MeshRegion> outerRegions = new List<MeshRegion>();

    public GraphNode(MeshRegion r) {
      this.region = r;
    }
  }
}
