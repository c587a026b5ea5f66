/*
 * Analyzes a triangle-strip part mesh to find holes, and can fill selected ones in. The
 * constructor welds mesh vertices by exact position into shared vertices and edges, grows coplanar
 * strips into planar face sets, and traces each set's outline into closed loops that it
 * classifies. It then flood-fills all strips into regions bounded by convex inner loops, and
 * labels qualifying regions and knife-edged planar loops as through, blind or sheet holes. The
 * welded vertex and edge maps, keyed by probed position hashes, are shared state that every later
 * lookup depends on, so all analysis runs once before any public call. RemoveHoles then caps the
 * chosen loops with triangle fans, deletes the feature strips from the mesh and returns an
 * estimated savings count.
 */
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("unitTests")]

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    /// <summary>
    /// Holds the analysis results in public lists and the weld maps in private fields. The PartMesh
    /// passed in is edited in place by RemoveHoles, CapInnerLoops, PullLoopsTight and the painting
    /// methods, while the maps are built only at construction, so they describe the mesh as it
    /// stood then.
    /// </summary>
    public class FeatureMesh
    {
        /// <summary>
        /// The mesh being analyzed and later edited; every int vertex used in this class indexes
        /// its Vertex2PositionMap and Vertex2NormalMap.
        /// </summary>
        private readonly PartMesh mesh;
        /// <summary>
        /// Planar face sets that survive the transfer step; their loops drive sheet-hole detection
        /// and the savings count.
        /// </summary>
        public List<FaceSet> AllPlanarFacesets { get; } = new List<FaceSet>();
        /// <summary>
        /// Features in the order they were found: solid holes from regions first, then sheet holes
        /// from planar face sets.
        /// </summary>
        public List<Feature> AllFeatures { get; } = new List<Feature>();
        /// <summary>
        /// One region per flood fill in AnalyzeMesh, in strip registration order; the painting and
        /// face-division methods read each region's Strips.
        /// </summary>
        public List<MeshRegion> AllMeshRegions { get; } = new List<MeshRegion>();

        /// <summary>
        /// Welded edges keyed by a probed hash of their two end positions (see
        /// GetNonCollidingEdgeHash); each edge gathers the directed sides of every triangle that
        /// lies on it, across strips.
        /// </summary>
        private readonly Dictionary<uint, Edge> allEdges = new Dictionary<uint, Edge>();
        /// <summary>
        /// Welded vertices keyed by a probed hash of exact position; mesh vertex indices at the
        /// same position share one entry through CoincidentMeshVerts.
        /// </summary>
        private readonly Dictionary<uint, Vertex> allVertices = new Dictionary<uint, Vertex>();
        /// <summary>
        /// Every strip of the mesh mapped to its registration order, so strips can be walked in a
        /// fixed order; registering the same strip object twice would make the Add in
        /// BuildAllEdgesAndVertices throw.
        /// </summary>
        private readonly Dictionary<TriStrip, int> allStrips = new Dictionary<TriStrip, int>();
        /// <summary>
        /// Cosine threshold: two unit normals whose dot product exceeds it are treated as parallel,
        /// so a larger value means a stricter planarity test.
        /// </summary>
        private float angleTol;
        /// <summary>
        /// Distance tolerance for coincident positions and for the plane-side and containment tests
        /// in ProjectedStripsAreContainedByLoop.
        /// </summary>
        private const float sizeTol = 0.00001f;

        /// <summary>
        /// Runs the whole analysis eagerly. An exception inside AnalyzeMesh is only written to the
        /// console, so the object can come back with partly filled lists, and the caller cannot
        /// tell whether analysis finished.
        /// </summary>
        public FeatureMesh(PartMesh inMesh, double planarAngleTolInDegrees)
        {
            InitTimer();
            TimerPrint("Start FeatureMesh");
            mesh = inMesh;
            // Placeholder value; the next call replaces it with the cosine of the requested
            // tolerance.
            angleTol = 0.999962f;
            SetAngleToleranceInDegrees(planarAngleTolInDegrees);
            try
            {
                AnalyzeMesh();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            TimerPrint("End FeatureMesh");
        }

        /// <summary>
        /// The steps depend on their order: face sets need the weld maps, loops need face sets, the
        /// transfer step needs loops from all face sets registered on edges, and region growth
        /// stops only at edges that still carry convex inner loops after the transfer.
        /// </summary>
        private void AnalyzeMesh()
        {
            TimerPrint("Start AnalyzeMesh");
            BuildAllEdgesAndVertices();
            TimerPrint("   Done BuildAllEdgesAndVertices");

            FindPlanarFacesSets();
            TimerPrint("   Done FindPlanarFacesSets");

            // Loops must exist for every face set before the transfer step, because candidate
            // detection looks at loops of other face sets registered on shared edges.
            foreach (var faceSet in AllPlanarFacesets)
            {
                FindLoops(faceSet);
            }
            TimerPrint("   Done FindLoops");

            // Drops face sets whose single outer loop touches another set's inner loop and
            // unregisters their loops from the edges, so the flood fill below is no longer stopped
            // at those edges.
            TransferPlanarFacesetsThatAreAdjacentToInnerLoops();

            // Working copy of the strip order; an entry set to -1 marks a strip already claimed by
            // a region, and GrowStripToInnerHoleLoops writes the same mark into this map.
            var orderLookup = new Dictionary<TriStrip, int>();
            foreach (var pair in allStrips)
            {
                orderLookup.Add(pair.Key, orderLookup.Count);
            }
            // Strips are visited in registration order, so regions come out in a repeatable order
            // for a given mesh.
            var unclassifiedStrips = allStrips.Keys.OrderBy(k => allStrips[k]);
            TimerPrint("   Done unclassifiedStrips");

            foreach (var strip in unclassifiedStrips)
            {
                // Strips claimed while growing an earlier region are skipped, so each strip ends
                // up in exactly one region.
                if (orderLookup[strip] != -1)
                {
                    orderLookup[strip] = -1;
                    var meshRegion = GrowStripToInnerHoleLoops(strip, orderLookup);
                    AllMeshRegions.Add(meshRegion);
                }
            }

            // The graph has to be complete before classification, because IsSealedHole follows
            // outer-region links transitively.
            var graph = GraphMeshRegions(AllMeshRegions);
            foreach (var meshRegion in AllMeshRegions)
            {
                ClassifySolidFeature(meshRegion, graph);
            }
            TimerPrint("   Done ClassifySolidFeatures");

            // Sheet holes come from planar face sets alone and need no region data.
            foreach (var faceSet in AllPlanarFacesets)
            {
                ClassifyPlanarFeature(faceSet);
            }
            TimerPrint("   Done ClassifyPlanarFeature");

            TimerPrint("End AnalyzeMesh");
        }


        /// <summary>
        /// Turns a tolerance in degrees into its cosine. Example: 1 degree gives 1/360 * 2 * pi =
        /// 0.017453 radians and a cosine of about 0.999848, so normals more than about 1 degree
        /// apart fail the dot-product tests.
        /// </summary>
        private void SetAngleToleranceInDegrees(double degrees)
        {
            var radians = (degrees / 360) * 2 * Math.PI;
            angleTol = (float)Math.Cos(radians);
        }


        /// <summary>
        /// Keeps the face sets that are not transfer candidates, in their original order;
        /// candidates leave AllPlanarFacesets, and their loops no longer block region growth.
        /// </summary>
        private void TransferPlanarFacesetsThatAreAdjacentToInnerLoops()
        {
            var goodFaceSets = new List<FaceSet>();
            foreach (var faceSet in AllPlanarFacesets)
            {
                if (IsFaceCandidateForTranfer(faceSet))
                {
                    // Must happen before the set is dropped, since its loops are reachable only
                    // through the face set.
                    RemovePlanarLoopsFromEdges(faceSet);
                    continue;
                }

                goodFaceSets.Add(faceSet);
            }

            AllPlanarFacesets.Clear();
            AllPlanarFacesets.AddRange(goodFaceSets);
        }


        /// <summary>
        /// Detaches every loop of the face set from the edges it was registered on, walking each
        /// loop as a closed ring in which the last vertex pairs back with the first.
        /// </summary>
        private void RemovePlanarLoopsFromEdges(FaceSet faceset)
        {
            foreach (var loop in faceset.Loops)
            {
                for (var loopIdx = 0; loopIdx < loop.vertList.Count; loopIdx++)
                {
                    var vert1 = loop.vertList[loopIdx];
                    var vert2 = loopIdx == (loop.vertList.Count - 1) ? loop.vertList[0] : loop.vertList[loopIdx + 1];
                    // GrowLoop only appends a vertex when an edge joins it to the previous one,
                    // and closes only when an edge joins the ends, so each consecutive pair of a
                    // loop has an edge to find here.
                    var edge = GetEdge(vert1, vert2);
                    edge.PlanarLoops.Remove(loop);
                }
            }
        }


        /// <summary>
        /// True only for a face set with exactly one loop that is outer and shares an edge with an
        /// inner loop of another face set. IsOuterLoop always marks a lone loop as outer, so in
        /// practice the test is one loop plus one such shared edge; sets with two or more loops
        /// always return false.
        /// </summary>
        private bool IsFaceCandidateForTranfer(FaceSet faceset)
        {
            if (faceset.Loops.Count == 1)
            {
                var loop = faceset.Loops[0];
                if (loop.isOuterLoop)
                {
                    for (var loopIdx = 0; loopIdx < loop.vertList.Count; loopIdx++)
                    {
                        var vert1 = loop.vertList[loopIdx];
                        var vert2 = loopIdx == (loop.vertList.Count - 1) ? loop.vertList[0] : loop.vertList[loopIdx + 1];
                        var edge = GetEdge(vert1, vert2);
                        foreach (var edgeLoop in edge.PlanarLoops)
                        {
                            // The loop's own registration on the edge is skipped, and another
                            // outer loop on the same edge does not qualify.
                            if (edgeLoop != loop && !edgeLoop.isOuterLoop)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Both timing hooks have empty bodies, so every InitTimer and TimerPrint call in this
        /// class does nothing.
        /// </summary>
        public static void InitTimer()
        {
        }
        public static void TimerPrint(string text)
        {
        }




        /// <param name="minSizeLimit">ExclusiveMinimum</param>
        /// <param name="maxSizeLimit">ExclusiveMaximum</param>
        public int RemoveHoles(double minSizeLimit, double maxSizeLimit)
        {

            // Selects features whose LoopSize lies strictly between the limits and whose inner
            // loops are all convex, caps their unshared loops, removes their strips and returns
            // the estimate from AnalyzePolygonSavings. Example: limits 1 and 10 accept a size of 5
            // but reject exactly 1 or 10.
            TimerPrint("Start RemoveHoles");
            int savings = 0;
            // Declared outside the try and read after it, so savings are still counted for loops
            // capped before any exception.
            var allLoopsToCap = new List<VertLoop>();
            try
            {
                // In Silent logging mode (LoggingLevel.None), maxSizeLimit values within 0.1 of these two constants
                // are diagnostic switches. They paint loops or regions instead of removing holes,
                // and return 0.
                if (LoggingDocument.Instance.LoggingLevel == Logging.LoggingLevel.None)
                {
                    // Paints each loop of every face set that has more than one loop as a thin
                    // offset ribbon and removes nothing.
                    if (maxSizeLimit >= 12344.9 && maxSizeLimit < 12345.1)
                    {
                        foreach (var faceset in AllPlanarFacesets)
                        {
                            foreach (var loop in faceset.Loops)
                            {
                                if (faceset.Loops.Count > 1)
                                {
                                    PaintLoop(loop);
                                }
                            }
                        }
                        return savings;
                    }
                    else if (maxSizeLimit >= 54320.9 && maxSizeLimit < 54321.1)
                    {

                        // Faces are cleared first, so after this branch the mesh consists of one
                        // colored face per region, reusing the existing strips.
                        mesh.ClearFaces();
                        foreach (var region in AllMeshRegions)
                        {
                            PaintRegion(region);
                        }
                        return savings;
                    }

                }

                // First pass: counts how many qualifying features list each bounding loop; a loop
                // listed by two qualifying features ends with a count of 2.
                var cappedLoopCount = new Dictionary<VertLoop, int>();
                foreach (var feature in AllFeatures)
                {
                    if (feature.LoopSize <= minSizeLimit)
                        continue;
                    if (feature.LoopSize >= maxSizeLimit)
                        continue;



                    // The second pass repeats these three filters; they must stay identical, or
                    // the count lookup there can meet a loop that was never counted and throw.
                    if (!feature.AreInnerLoopsAllConvex())
                        continue;
                    foreach (var loop in feature.BoundingLoops) //add each loop to the list
                    {
                        if (cappedLoopCount.ContainsKey(loop)) //if it already exists:
                        {
                            ++cappedLoopCount[loop];
                        }
                        else //if it's new:
                        {
                            cappedLoopCount.Add(loop, 1);
                        }
                    }


                }
                TimerPrint("    Done cappedLoop count  ");


                // Second pass: caps only loops counted once, since a loop counted twice borders
                // strips removed on both sides, then queues the feature's strips for removal.
                var allStripsToRemove = new List<TriStrip>();
                foreach (var feature in AllFeatures)
                {
                    if (feature.LoopSize <= minSizeLimit)
                        continue;
                    if (feature.LoopSize >= maxSizeLimit)
                        continue;



                    if (!feature.AreInnerLoopsAllConvex())
                        continue;
                    var badLoops = new List<VertLoop>();
                    foreach (var loop in feature.BoundingLoops) //add each loop to the list
                    {

                        var loopCount = cappedLoopCount[loop];
                        if (loopCount != 1)
                        {
                            continue;
                        }
                        badLoops.Add(loop);
                    }

                    // Caps are added before any strip is removed; FindOwnerFace locates the face
                    // through the loop's own strip, so that strip must still be in a face here.
                    CapInnerLoops(badLoops);


                    // Sheet-hole features carry an empty strip list, so for them only the caps
                    // change the mesh.
                    allStripsToRemove.AddRange(feature.RemovableStrips);

                    allLoopsToCap.AddRange(badLoops);
                }



                TimerPrint("    Done allLoopsToCap");

                // All strips are removed in one call after every feature is processed, so each
                // CapInnerLoops call sees the faces before any removal.
                mesh.RemoveStrips(allStripsToRemove);
                TimerPrint("    Done mesh.RemoveStrips");
            }
            catch (Exception ex)
            {
                // Any exception ends the work early; if it happens before RemoveStrips, no queued
                // strip is removed.
                Console.WriteLine(ex.ToString());
            }

            savings = AnalyzePolygonSavings(allLoopsToCap);

            TimerPrint("End RemoveHoles");
            return savings;
        }

        /// <summary>
        /// Groups the capped loops by owning face set, ignoring repeats, and adds a sum per face
        /// set. Since lastRowSum equals choppingRowSum plus sumOfRowSums, each face set adds twice
        /// the vertex count of its capped loops. Example: loops of 20, 8 and 6 vertices with the 8
        /// and 6 capped give 34 - 20 + 14 = 28.
        /// </summary>
        private int AnalyzePolygonSavings(IEnumerable<VertLoop> loopsToCap)
        {
            int savings = 0;
            // These dictionaries act as sets; only their keys are checked.
            var hashedFacesets = new Dictionary<FaceSet, bool>();
            var hashedLoops = new Dictionary<VertLoop, bool>();
            foreach (var loop in loopsToCap)
            {
                var ownerFaceset = GetOwnerFaceSet(loop);
                if (!hashedFacesets.ContainsKey(ownerFaceset))
                {
                    hashedFacesets.Add(ownerFaceset, true);
                }
                if (!hashedLoops.ContainsKey(loop))
                {
                    hashedLoops.Add(loop, true);
                }
            }
            foreach (var faceset in hashedFacesets.Keys)
            {
                var lastRowSum = 0;
                var choppingRowSum = 0;
                var sumOfRowSums = 0;

                foreach (var loop in faceset.Loops)
                {
                    lastRowSum += loop.vertList.Count;
                    if (hashedLoops.ContainsKey(loop))
                    {
                        choppingRowSum += loop.vertList.Count;
                    }
                    else
                    {
                        sumOfRowSums += loop.vertList.Count;
                    }
                }

                savings += (lastRowSum - sumOfRowSums + choppingRowSum);
            }
            return savings;
        }


        /// <summary>
        /// Linear search returning the first face set that lists the loop, or null when none does.
        /// </summary>
        private FaceSet GetOwnerFaceSet(VertLoop targetLoop)
        {
            foreach (var faceset in AllPlanarFacesets)
            {
                if (faceset.Loops.Any(loop => loop == targetLoop))
                {
                    return faceset;
                }
            }

            return null;
        }


        /// <summary>
        /// Collapses each inner loop to a point: a new position is added at the loop's bounding-box
        /// center, and every loop vertex is repointed to it and to the first loop vertex's normal;
        /// outer loops are left alone. Strips keep their vertex indices, so any triangle with two
        /// loop vertices gets zero area rather than being removed.
        /// </summary>
        public void PullLoopsTight(IEnumerable<VertLoop> boungingLoops)
        {
            foreach (var loop in boungingLoops)
            {
                if (loop.isOuterLoop) continue;


                var loopCenter = GetLoopBbox(loop).Center();
                var loopCenterPrime = new Coords3f((float)loopCenter.X, (float)loopCenter.Y, (float)loopCenter.Z);
                // The new position is appended to PositionList, so its index is the list's count
                // before the Add.
                int newPositionID = mesh.PositionList.Count;
                mesh.PositionList.Add(loopCenterPrime);
                // A matching entry is appended to both vertex maps so they keep the same length;
                // the strips are not given this new vertex here.
                mesh.Vertex2PositionMap.Add(newPositionID);   //a vertex is a vert number...
                int newNormalID = mesh.Vertex2NormalMap[loop.vertList[0]]; // [0]: only need one
                mesh.Vertex2NormalMap.Add(newNormalID);


                foreach (var vert in loop.vertList)
                {
                    mesh.Vertex2PositionMap[vert] = newPositionID;
                    mesh.Vertex2NormalMap[vert] = newNormalID;
                }
            }

        }


        /// <summary>
        /// Closes each loop with a fan of one-triangle strips around a new center vertex, added to
        /// the face that owns the loop's strip. Example: a loop of 6 vertices gains one position,
        /// one vertex and 6 strips (v0,c,v1) through (v5,c,v0). Unlike PullLoopsTight, outer loops
        /// are not skipped.
        /// </summary>
        public void CapInnerLoops(IEnumerable<VertLoop> boungingLoops)
        {
            foreach (var loop in boungingLoops)
            {
                var face = FindOwnerFace(loop.strip);
                var loopCenter = GetLoopBbox(loop).Center();
                var loopCenterPrime = new Coords3f((float)loopCenter.X, (float)loopCenter.Y, (float)loopCenter.Z);
                int newPositionID = mesh.PositionList.Count;
                mesh.PositionList.Add(loopCenterPrime);
                // The vertex index comes from Vertex2PositionMap's count, not PositionList's,
                // because the two counts differ whenever vertices share a position.
                var newVertID = mesh.Vertex2PositionMap.Count;
                mesh.Vertex2PositionMap.Add(newPositionID);   //a vertex is a vert number...

                // The center reuses the first loop vertex's normal index.
                int newNormalID = mesh.Vertex2NormalMap[loop.vertList[0]]; // [0]: only need one
                mesh.Vertex2NormalMap.Add(newNormalID);




                for (var vert = 0; vert < loop.vertList.Count; vert++)
                {

                    var strip = new TriStrip();
                    var loopVert1 = loop.vertList[vert];
                    // The last loop vertex pairs with the first so the fan closes.
                    var loopVert2 = vert == (loop.vertList.Count - 1) ? loop.vertList[0] : loop.vertList[vert + 1];

                    strip.vertexList.Add(loopVert1);
                    strip.vertexList.Add(newVertID);
                    strip.vertexList.Add(loopVert2);

                    face.StripData.Add(strip);
                }


            }


        }

        /// <summary>
        /// Linear scan of every face and its strips; returns the first face holding the strip, or
        /// null.
        /// </summary>
        private TriStripFace FindOwnerFace(TriStrip triStrip)
        {
            foreach (var face in mesh.TriStripFaceList)
            {
                if (face.StripData.Any(strip => triStrip == strip)) //// if the strip is part of this face
                {
                    return face;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one node per region, listing each region it shares a loop with on which this
        /// region lies Outside; the break links a neighbor at most once. Every ordered pair is
        /// compared, so cost grows with the square of the region count times the loop counts.
        /// </summary>
        private static List<GraphNode> GraphMeshRegions(IEnumerable<MeshRegion> allMeshRegions)
        {
            var graph = new List<GraphNode>();
            foreach (var meshRegion in allMeshRegions)
            {
                var node = new GraphNode(meshRegion);
                foreach (var otherRegion in allMeshRegions)
                {
                    if (node.region == otherRegion)
                    {
                        continue;
                    }

                    foreach (var borderLoop in GetBorders(node.region, otherRegion))
                    {
                        if (borderLoop.side == EInnerLoopSide.Outside)
                        {
                            node.outerRegions.Add(otherRegion);
                            break;
                        }
                    }
                }

                graph.Add(node);
            }

            return graph;
        }

        /// <summary>
        /// Returns this region's sided view of each loop the two regions share; the side comes from
        /// the first region only.
        /// </summary>
        private static IEnumerable<SidedLoop> GetBorders(MeshRegion region, MeshRegion otherRegion)
        {
            var sidedLoops = new List<SidedLoop>();
            foreach (var sidedLoop in region.Loops)
            {
                foreach (var otherLoop in otherRegion.Loops)
                {
                    if (sidedLoop == otherLoop)
                    {
                        sidedLoops.Add(region.GetSidedLoop(sidedLoop));
                    }
                }
            }

            return sidedLoops;
        }

        /// <summary>
        /// Each inner loop with no convex or concave edge (Knife) becomes a SheetHole feature with
        /// an empty strip list, so removing it only caps the opening; its size is the loop's
        /// bounding-box size.
        /// </summary>
        private void ClassifyPlanarFeature(FaceSet planarFaceset)
        {
            foreach (var loop in planarFaceset.Loops)
            {
                if (!loop.isOuterLoop && loop.edgeConvexity == EConvexity.Knife)
                {
                    var loops = new List<VertLoop> { loop };
                    var feature = new Feature(new List<TriStrip>(), loops, FeatureType.SheetHole, GetMaxLoopSize(loops));
                    AllFeatures.Add(feature);
                }
            }
        }



        /// <summary>
        /// Only a region whose loops are all convex inner loops becomes a hole. With two or more
        /// loops it is a ThruHole if, when it has open edges, its strips project inside the largest
        /// loop's box, or else if it is sealed and stays on one side of that loop's plane. With one
        /// loop it is a BlindHole if sealed and one-sided. Regions with no loops, or with any outer
        /// or non-convex loop, add nothing.
        /// </summary>
        private void ClassifySolidFeature(MeshRegion meshRegion, IEnumerable<GraphNode> graph)
        {
            var stripData = meshRegion.Strips;
            var vertLoops = meshRegion.Loops;

            if (vertLoops.Count >= 2 && AreLoopsAllConvexInner(vertLoops))
            {
                bool sealed_Hole = IsSealedHole(meshRegion, graph);
                var largestInnerLoop = GetLargestInnerLoop(vertLoops);

                if (meshRegion.HasKnifeEdges)
                {
                    // Regions with open edges skip the sealed test, and the side test inside this
                    // check uses the finer sizeTol instead of 0.001.
                    if (!ProjectedStripsAreContainedByLoop(stripData, largestInnerLoop))
                    {
                        return;
                    }
                }
                else
                {
                    if (!sealed_Hole)
                    {
                        return;
                    }

                    if (!StripsAreAllOnOneSideOfLoop(stripData, largestInnerLoop))
                    {
                        return;
                    }
                }

                var thruHole = new Feature(stripData, vertLoops, FeatureType.ThruHole, GetMaxLoopSize(vertLoops));
                AllFeatures.Add(thruHole);
            }
            else if (vertLoops.Count == 1 && AreLoopsAllConvexInner(vertLoops))
            {
                bool sealed_Hole = IsSealedHole(meshRegion, graph);
                if (!sealed_Hole)
                {
                    return;
                }

                var largestInnerLoop = vertLoops[0];
                if (StripsAreAllOnOneSideOfLoop(stripData, largestInnerLoop))
                {
                    var thruHole = new Feature(stripData, vertLoops, FeatureType.BlindHole, GetMaxLoopSize(vertLoops));
                    AllFeatures.Add(thruHole);
                }
            }
        }






        /// <summary>
        /// A region is sealed when it has at least one outer region, directly or transitively, and
        /// following outer links never leads back to itself. Example: if A lists B and B lists C,
        /// A's set is {B, C} and A is sealed; if C also listed A, the set would contain A and the
        /// result is false.
        /// </summary>
        private static bool IsSealedHole(MeshRegion meshRegion, IEnumerable<GraphNode> graph)
        {
            var allOuterRegions = new List<MeshRegion>();
            var node = GetNode(meshRegion, graph);
            GetAllOuterRegions(node.outerRegions, graph, ref allOuterRegions);
            if (allOuterRegions.Count == 0)
                return false;

            if (allOuterRegions.Contains(meshRegion))
                return false;
            return true;
        }

        /// <summary>
        /// Depth-first walk that appends each region on first visit and then recurses into its
        /// links; the visited check on the shared list stops cycles. Recursion depth grows with the
        /// longest chain of links.
        /// </summary>
        private static void GetAllOuterRegions(IEnumerable<MeshRegion> regions, IEnumerable<GraphNode> graph, ref List<MeshRegion> allOuterRegions)
        {
            foreach (var region in regions)
            {
                if (!allOuterRegions.Contains(region))
                {
                    allOuterRegions.Add(region);
                    var node = GetNode(region, graph);
                    GetAllOuterRegions(node.outerRegions, graph, ref allOuterRegions);
                }
            }
        }

        /// <summary>
        /// Returns null for a region not in the graph; GraphMeshRegions builds a node for every
        /// region in the list it is given.
        /// </summary>
        private static GraphNode GetNode(MeshRegion meshRegion, IEnumerable<GraphNode> graph)
        {
            return graph.FirstOrDefault(graphNode => graphNode.region == meshRegion);
        }


        /// <summary>
        /// An empty list returns true; callers check the loop count separately.
        /// </summary>
        private static bool AreLoopsAllConvexInner(IEnumerable<VertLoop> loops)
        {
            foreach (var vertLoop in loops)
            {
                if (vertLoop.isOuterLoop)
                {
                    return false;
                }

                if (vertLoop.edgeConvexity != EConvexity.Convex)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Picks the inner loop with the largest bounding-box Size; ties keep the earlier loop, and
        /// null is returned when no loop is inner.
        /// </summary>
        private VertLoop GetLargestInnerLoop(IEnumerable<VertLoop> loops)
        {
            var runningLargest = -1.0;
            VertLoop largestLoop = null;
            foreach (var vertLoop in loops)
            {
                if (vertLoop.isOuterLoop)
                {
                    continue;
                }

                var bbox = GetLoopBbox(vertLoop);
                if (bbox.Size() <= runningLargest)
                {
                    continue;
                }

                largestLoop = vertLoop;
                runningLargest = bbox.Size();
            }

            return largestLoop;
        }


        /// <summary>
        /// Derives a repeatable color from the region id. Example: id 10 gives red (10 % 3) / 4 =
        /// 0.25, green 0/5 = 0 and blue 3/7 ≈ 0.43; red never exceeds 0.5.
        /// </summary>
        private void PaintRegion(MeshRegion region)
        {
            var red = (float)((region.id % 3) / 4.0);
            var gre = (float)((region.id % 5) / 5.0);
            var blu = (float)((region.id % 7) / 7.0);
            var color = new Color4f(red, gre, blu);
            PaintStrips(region.Strips, color);
        }


        /// <summary>
        /// Wraps the given strips in a new colored face with a fresh id and puts it first in the
        /// face list; the same strip objects stay in any face that already holds them.
        /// </summary>
        private void PaintStrips(IEnumerable<TriStrip> superStrip, Color4f color)
        {
            var face = new TriStripFace();
            face.FacePid = IdGenerator.NewId();
            face.HasColorAttribute = true;
            face.Color = color;
            foreach (var strip in superStrip)
            {
                face.StripData.Add(strip);
            }

            mesh.InsertFaceAtBeginning(face);
        }


        /// <summary>
        /// Replaces all faces with one face per region. It does nothing when there are fewer
        /// regions than faces, so the face count never drops. The color settings of the first old
        /// face are copied to every new face, and inserting at the front leaves the faces in
        /// reverse region order.
        /// </summary>
        public void DivideMeshIntoFacesByRegion()
        {
            if (AllMeshRegions.Count < mesh.FaceCount)
                return;

            var hasColorAttribute = false;
            Color4f color = null;
            if (mesh.FaceCount > 0)
            {
                // Read before ClearFaces, which removes face 0.
                hasColorAttribute = mesh.GetFace(0).HasColorAttribute;
                color = mesh.GetFace(0).Color;
            }
            mesh.ClearFaces();
            foreach (var region in AllMeshRegions)
            {
                var face = new TriStripFace();
                face.FacePid = IdGenerator.NewId();
                face.HasColorAttribute = hasColorAttribute;
                face.Color = color;

                foreach (var strip in region.Strips)
                {
                    face.StripData.Add(strip);
                }

                mesh.InsertFaceAtBeginning(face);
            }
        }

        /// <summary>
        /// Draws a loop as a colored ribbon lifted slightly off the surface: green for outer loops,
        /// blue for inner, with the red channel encoding convexity (0.2 knife, 0 concave, 0.6
        /// convex, 0 otherwise).
        /// </summary>
        private void PaintLoop(VertLoop loop)
        {
            Color4f color;
            if (loop.isOuterLoop)
            {
                color = Color4f.Green;
            }
            else
            {
                color = Color4f.Blue;
            }

            double red = 0.0;
            if (loop.edgeConvexity == EConvexity.Knife)
            {
                red = 0.2;
            }
            else if (loop.edgeConvexity == EConvexity.Concave)
            {
                red = 0.0;
            }
            else if (loop.edgeConvexity == EConvexity.Convex)
            {
                red = 0.6;
            }
            color = new Color4f(red, color.G, color.B);
            var loopSize = GetLoopSize(loop);
            // The offset grows with the red value and for small loops. Example: a convex loop of
            // size 0.1 gives 0.0005 * (0.6 + 0.5 + 0.1) = 0.0006.
            float shiftDistance = 0.0005f * (float)(red + 0.5 + (0.01 / loopSize));
            var face = new TriStripFace();
            face.FacePid = IdGenerator.NewId();
            face.HasColorAttribute = true;
            face.Color = color;
            // The strip alternates each loop vertex with its new shifted copy, then ends by
            // repeating the first loop vertex.
            var strip = new TriStrip();
            foreach (var vert in loop.vertList)
            {
                var pos = mesh.PositionList[mesh.Vertex2PositionMap[vert]];
                var normal = mesh.NormalList[mesh.Vertex2NormalMap[vert]];
                var shiftedPos = Vector3f.Plus(pos, Vector3f.Scale(normal, shiftDistance));

                int newPositionID = mesh.PositionList.Count;
                mesh.PositionList.Add(shiftedPos);
                var newVertID = mesh.Vertex2PositionMap.Count;
                mesh.Vertex2PositionMap.Add(newPositionID);   //a vertex is a vert number...
                // The shifted copy keeps the original vertex's normal index.
                int newNormalID = mesh.Vertex2NormalMap[vert];
                mesh.Vertex2NormalMap.Add(newNormalID);

                strip.vertexList.Add(vert);
                strip.vertexList.Add(newVertID);
            }
            strip.vertexList.Add(loop.vertList[0]);
            face.StripData.Add(strip);
            // Appended at the end of the face list, unlike region faces, which go first.
            mesh.AddFace(face);
        }



        /// <summary>
        /// Tests whether every strip vertex lies on one side of the plane through the loop's first
        /// vertex with the loop's computed normal. Vertices whose projection step is under 0.001
        /// count as on the plane and are ignored; the first clearly off-plane vertex fixes the
        /// side, and any later vertex on the other side returns false. A region lying entirely in
        /// the plane returns true.
        /// </summary>
        private bool StripsAreAllOnOneSideOfLoop(IEnumerable<TriStrip> superStrip, VertLoop vertLoop)
        {
            Coords3f loopPt1 = mesh.PositionList[mesh.Vertex2PositionMap[vertLoop.vertList[0]]];
            var lastDot = 0.0f;
            var loopNormal = GetLoopNormal(vertLoop);

            var bbox = new BBox();

            foreach (var strip in superStrip)
                foreach (var vert in strip.vertexList)
                {
                    Coords3f pt = mesh.PositionList[mesh.Vertex2PositionMap[vert]];
                    var runningDot = ProjectPointOntoPlane(pt, loopPt1, loopNormal, out var projectedPt);
                    if (Math.Abs(runningDot) > 0.001)
                    {
                        if (Math.Abs(lastDot) < 0.001)
                        {
                            // Once set, lastDot has a magnitude above 0.001, so this branch is not
                            // taken again.
                            lastDot = runningDot;
                        }
                        else if (lastDot * runningDot < 0)
                        {
                            return false;
                        }
                    }

                    bbox.Add(new Vector3d(projectedPt.x, projectedPt.y, projectedPt.z));
                }

            return true;
        }



        /// <summary>
        /// The same one-sided test with the finer sizeTol, plus a footprint test: the strip
        /// vertices, projected onto the loop plane, must fit inside the loop's bounding box widened
        /// by sizeTol.
        /// </summary>
        private bool ProjectedStripsAreContainedByLoop(IEnumerable<TriStrip> superStrip, VertLoop vertLoop)
        {
            var loopBbox = GetLoopBbox(vertLoop);
            Coords3f loopPt1 = mesh.PositionList[mesh.Vertex2PositionMap[vertLoop.vertList[0]]];
            var lastDot = 0.0f;
            var loopNormal = GetLoopNormal(vertLoop);

            var bbox = new BBox();
            foreach (var strip in superStrip)
                foreach (var vert in strip.vertexList)
                {
                    Coords3f pt = mesh.PositionList[mesh.Vertex2PositionMap[vert]];
                    var runningDot = ProjectPointOntoPlane(pt, loopPt1, loopNormal, out var projectedPt);
                    if (Math.Abs(runningDot) > sizeTol)
                    {
                        if (Math.Abs(lastDot) < sizeTol)
                        {
                            lastDot = runningDot;
                        }
                        else if (lastDot * runningDot < 0)
                        {
                            return false;
                        }
                    }
                    bbox.Add(new Vector3d(projectedPt.x, projectedPt.y, projectedPt.z));
                }

            return loopBbox.Encloses(bbox, sizeTol);
        }




        /// <summary>
        /// Sums the cross products of consecutive vertex offsets from the loop's box center and
        /// normalizes the sum, so the direction follows the loop's winding. Example: a square
        /// walked counterclockwise in the XY plane, seen from +Z, gives (0,0,1). Dividing by the
        /// vertex count changes only the length.
        /// </summary>
        private Coords3f GetLoopNormal(VertLoop loop)
        {
            var assignedNormal = mesh.NormalList[mesh.Vertex2NormalMap[loop.vertList[0]]];

            var center = GetLoopBbox(loop).Center();
            var loopCenter = new Coords3f((float)center.X, (float)center.Y, (float)center.Z);
            var sumNormalCross = new Coords3f();

            for (int vertIndex = 0; vertIndex < loop.vertList.Count; vertIndex++)
            {
                int vert1 = loop.vertList[vertIndex];
                int vert2 = ((vertIndex == loop.vertList.Count - 1) ? loop.vertList[0] : loop.vertList[(vertIndex + 1)]);
                Coords3f p1 = mesh.PositionList[mesh.Vertex2PositionMap[vert1]];
                Coords3f p2 = mesh.PositionList[mesh.Vertex2PositionMap[vert2]];

                var a = Vector3f.Minus(p1, loopCenter);
                var b = Vector3f.Minus(p2, loopCenter);

                var cross = Vector3f.Cross(a, b);
                sumNormalCross = Vector3f.Plus(sumNormalCross, cross);
            }

            sumNormalCross = Vector3f.Scale(sumNormalCross, 1.0f / loop.vertList.Count);
            Vector3f.Normalize(assignedNormal);
            return Vector3f.Normalize(sumNormalCross);
        }




        /// <summary>
        /// Moves pt along the normal onto the plane and returns the step as a multiple of the
        /// normal, whose sign tells the side. Example: normal (0,0,1), plane through the origin and
        /// pt (1,2,3) give -3 and (1,2,0). With a unit normal the result is minus the signed
        /// distance.
        /// </summary>
        private static float ProjectPointOntoPlane(Coords3f pt, Coords3f planePt, Coords3f planeNorm, out Coords3f projPt)
        {
            var bMinus = Vector3f.Minus(pt, planePt);
            var bc = -Vector3f.Dot(planeNorm, bMinus);
            var planeNormSq = Vector3f.Dot(planeNorm, planeNorm);
            var scale = bc / planeNormSq;
            projPt = Vector3f.Plus(pt, Vector3f.Scale(planeNorm, scale));
            return scale;
        }



        /// <summary>
        /// Returns the largest bounding-box size among the loops, or -1 when there are none.
        /// </summary>
        private float GetMaxLoopSize(IEnumerable<VertLoop> loops)
        {
            float maxSize = -1.0f;
            foreach (var loop in loops)
            {
                var size = GetLoopSize(loop);
                if (maxSize < size)
                {
                    maxSize = size;
                }
            }

            return maxSize;
        }


        /// <summary>
        /// Flood-fills from a seed strip across shared edges and stops at edges that carry a convex
        /// inner planar loop, recording those loops as the region's borders. Neighbors are claimed
        /// by setting their entry to -1 in the caller's map, so no strip joins two regions. An edge
        /// with only one triangle side marks the region as having knife edges.
        /// </summary>
        private MeshRegion GrowStripToInnerHoleLoops(TriStrip strip, IDictionary<TriStrip, int> unclassifiedStrips)
        {


            var meshRegion = new MeshRegion();
            var superStrip = new Dictionary<TriStrip, int>();
            superStrip.Add(strip, 0);
            var boundary = GetBoundaryVertPairs(strip);
            // The OrderedDictionary acts as a FIFO queue with a membership test, so a boundary
            // pair is not queued twice while it is still pending.
            var unclassifedVertPairs = new System.Collections.Specialized.OrderedDictionary(boundary.Count);

            foreach (var vertPair in boundary)
            {

                unclassifedVertPairs.Add(vertPair, vertPair);
            }
            while (unclassifedVertPairs.Count != 0)
            {
                var vertPair = (VertPair)unclassifedVertPairs[0];
                unclassifedVertPairs.RemoveAt(0);
                var edge = GetEdge(vertPair);
                if (EdgeHasConvexInnerLoops(edge))
                {
                    foreach (var loop in edge.PlanarLoops)
                    {
                        if (!meshRegion.Loops.Contains(loop))
                        {
                            // These tests compare mesh vertex indices, not positions: a side is 0
                            // when this strip's own vertex index appears in the loop. The region
                            // is Inside the loop when vert1 is on it or when vert2's 0 or 1, cast
                            // to EInnerLoopSide, gives Inside; otherwise it is Outside.
                            var edgeSide1 = (loop.vertList.Contains(vertPair.vert1) ? 0 : 1);
                            var edgeSide2 = (loop.vertList.Contains(vertPair.vert2) ? 0 : 1);
                            var loopSide = (EInnerLoopSide)edgeSide2;
                            EInnerLoopSide regionSide = EInnerLoopSide.Outside;
                            if (edgeSide1 == 0 || loopSide == EInnerLoopSide.Inside)
                            {
                                regionSide = EInnerLoopSide.Inside;
                            }

                            meshRegion.AddSidedLoop(new SidedLoop(loop, regionSide));
                        }
                    }
                }
                else if (edge.VertPairs.Count >= 2)
                {
                    foreach (var neighborPair in edge.VertPairs)
                    {
                        var neighborStrip = neighborPair.strip;
                        if (!superStrip.ContainsKey(neighborStrip) && unclassifiedStrips.ContainsKey(neighborStrip)
                            && unclassifiedStrips[neighborStrip] != -1)
                        {
                            unclassifiedStrips[neighborStrip] = -1;
                            superStrip.Add(neighborStrip, superStrip.Count);
                            var newBoundary = GetBoundaryVertPairs(neighborStrip);
                            foreach (var boundaryPair in newBoundary)
                            {
                                if (!unclassifedVertPairs.Contains(boundaryPair))
                                {
                                    unclassifedVertPairs.Add(boundaryPair, boundaryPair);
                                }
                            }
                        }
                    }
                }
                else if (edge.VertPairs.Count == 1)
                {
                    meshRegion.HasKnifeEdges = true;
                }
            }

            // Strips are handed to the region in the order they were claimed, seed first.
            IOrderedEnumerable<TriStrip> newtStrips = superStrip.Keys.OrderBy(k => superStrip[k]);
            meshRegion.AddStrips(newtStrips);

            return meshRegion;
        }




        /// <summary>
        /// True when any loop registered on the edge is inner and convex; such edges bound regions.
        /// </summary>
        private static bool EdgeHasConvexInnerLoops(Edge edge)
        {
            if (edge.PlanarLoops.Count == 0)
            {
                return false;
            }

            foreach (var loop in edge.PlanarLoops)
            {
                if (!loop.isOuterLoop && loop.edgeConvexity == EConvexity.Convex)
                {
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Count of welded edges; triangle sides at the same positions share one edge.
        /// </summary>
        public int NumberOfEdges => allEdges.Count;

        /// <summary>
        /// A new list on each call, so changing the list does not change the map.
        /// </summary>
        public List<Edge> Edges => new List<Edge>(allEdges.Values);

        public int NumberOfVertices => allVertices.Count;

        public List<Vertex> Vertices => new List<Vertex>(allVertices.Values);

        /// <summary>
        /// Finds the welded vertex for a mesh vertex index by probing its position hash; the
        /// dictionary indexer throws for a position first added after analysis, such as a cap
        /// center.
        /// </summary>
        public Vertex GetVertex(int vert)
        {
            var posn = mesh.PositionList[mesh.Vertex2PositionMap[vert]];
            var vertHash = GetNonCollidingVertexHash(allVertices, posn);
            return allVertices[vertHash];
        }




        /// <summary>
        /// Registers every strip and adds the three directed sides of each triangle. Odd triangles
        /// of a strip are read in reverse so that all triangles share one winding. Example: strip
        /// [a,b,c,d] yields triangles (a,b,c) and (d,c,b).
        /// </summary>
        private void BuildAllEdgesAndVertices()
        {

            foreach (var face in mesh.TriStripFaceList)
            {
                foreach (var strip in face.StripData)
                {
                    allStrips.Add(strip, allStrips.Count);
                    for (int vIndex = 0; vIndex < strip.vertexList.Count - 2; vIndex++)
                    {
                        var orderedVertList = new List<int>(3);
                        for (int orderIterator = 0; orderIterator < 3; orderIterator++)
                        {
                            int shiftIndex = ((vIndex % 2 == 0) ? orderIterator : (2 - orderIterator));
                            int vert = strip.vertexList[vIndex + shiftIndex];
                            orderedVertList.Add(vert);
                        }
                        AddEdge(orderedVertList[0], orderedVertList[1], strip);
                        AddEdge(orderedVertList[1], orderedVertList[2], strip);
                        AddEdge(orderedVertList[2], orderedVertList[0], strip);
                    }

                }
            }
        }


        /// <summary>
        /// Seeds a face set from each unclaimed planar strip and grows it over coplanar neighbors.
        /// A result is kept only when its boundary has more than 3 pairs, so a lone triangle is
        /// dropped. Seeds, grown strips and non-planar strips are all marked -1 even when nothing
        /// is kept, so no strip seeds twice.
        /// </summary>
        private void FindPlanarFacesSets()
        {
            var orderLookup = new Dictionary<TriStrip, int>();
            foreach (var pair in allStrips)
            {
                orderLookup.Add(pair.Key, orderLookup.Count);
            }

            var unclassifiedStrips = allStrips.Keys.OrderBy(k => allStrips[k]);

            foreach (var strip in unclassifiedStrips)
            {
                if (orderLookup[strip] != -1) // not used or already identified as used.
                {
                    orderLookup[strip] = -1;
                    if (IsPlanar(strip))
                    {
                        GrowPlanarStrip(strip, orderLookup, out var superStrip, out var newBoundary);
                        if (newBoundary.Count > 3)
                        {
                            AllPlanarFacesets.Add(new FaceSet(superStrip, newBoundary));
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Returns the outer sides of a strip as directed pairs, skipping the diagonals shared by
        /// consecutive triangles. Example: strip [a,b,c,d] gives a→b and c→a from the first
        /// triangle and, with the odd triangle reversed, d→c and b→d from the last, forming the
        /// ring a→b→d→c.
        /// </summary>
        public List<VertPair> GetBoundaryVertPairs(TriStrip triStrip)
        {
            var boundingEdges = new Dictionary<Edge, VertPair>();
            var vertPairs = new List<VertPair>();

            for (var vertexIndex = 0; vertexIndex < triStrip.vertexList.Count - 2; vertexIndex++)
            {
                var reverse = vertexIndex % 2 == 1;
                var orderedVertList = new int[3];
                for (int i = 0; i < 3; i++)
                {
                    orderedVertList[i] = triStrip.vertexList[vertexIndex + i];
                }

                if (vertexIndex == 0)
                {
                    AddVertPairIfNew(vertPairs, boundingEdges, orderedVertList[0], orderedVertList[1], reverse,
                        triStrip);
                }
                if (vertexIndex == triStrip.vertexList.Count - 3)
                {
                    AddVertPairIfNew(vertPairs, boundingEdges, orderedVertList[1], orderedVertList[2], reverse,
                        triStrip);
                }

                AddVertPairIfNew(vertPairs, boundingEdges, orderedVertList[2], orderedVertList[0], reverse, triStrip);
            }

            return vertPairs;
        }

        /// <summary>
        /// Sides whose two ends weld to one vertex are dropped. The first side on an edge is kept,
        /// and a second side on the same edge removes it, since that edge is interior. The edge
        /// stays in the map, so a third occurrence only tries the removal again.
        /// </summary>
        private void AddVertPairIfNew(ICollection<VertPair> vertPairs, IDictionary<Edge, VertPair> boundingEdges, int v1, int v2, bool reverse, TriStrip triStrip)
        {
            if (GetVertex(v1).id == GetVertex(v2).id) // geometric collapsed triangles
            {
                return;
            }

            VertPair vertPair;
            if (!reverse)
            {
                vertPair = new VertPair(v1, v2, triStrip);
            }
            else
            {
                vertPair = new VertPair(v2, v1, triStrip);
            }

            var edge = GetEdge(vertPair);
            if (boundingEdges.ContainsKey(edge))
            {
                vertPairs.Remove(boundingEdges[edge]);
            }
            else
            {
                vertPairs.Add(vertPair);
                boundingEdges.Add(edge, vertPair);
            }
        }

        /// <summary>
        /// Chains the face set's boundary pairs into closed loops, using the first unused pair as
        /// each seed. Pairs consumed by a seed whose loop never closes are lost. Each closed loop
        /// is registered on the edges it uses, and then all loops are classified.
        /// </summary>
        public void FindLoops(FaceSet faceset)
        {
            var unclassifiedVertPairs = new List<VertPair>();
            unclassifiedVertPairs.AddRange(faceset.Boundary);

            while (unclassifiedVertPairs.Count != 0)
            {
                var vertPair = unclassifiedVertPairs[0];
                unclassifiedVertPairs.RemoveAt(0);

                var loop = new VertLoop(vertPair.strip);

                loop.vertList.Add(vertPair.vert1);
                loop.vertList.Add(vertPair.vert2);

                if (GrowLoop(loop, unclassifiedVertPairs))
                {
                    // Registration lets other steps reach the loop from any of its edges; a loop
                    // is registered on an edge only once.
                    faceset.Loops.Add(loop);

                    for (var loopIndex = 0; loopIndex < loop.vertList.Count; loopIndex++)
                    {
                        var vert1 = loop.vertList[loopIndex];
                        var vert2 = loopIndex == (loop.vertList.Count - 1) ? loop.vertList[0] : loop.vertList[loopIndex + 1];
                        var edge = GetEdge(vert1, vert2);
                        if (!edge.PlanarLoops.Contains(loop))
                        {
                            edge.PlanarLoops.Add(loop);
                        }
                    }
                }
            }

            ClassifyLoops(faceset);
        }

        /// <summary>
        /// Runs after every loop of the set is collected, because outer status compares each loop
        /// with every other loop of the set.
        /// </summary>
        private void ClassifyLoops(FaceSet faceset)
        {
            foreach (var loop in faceset.Loops)
            {
                loop.isOuterLoop = IsOuterLoop(loop, faceset);
                loop.edgeConvexity = GetLoopEdgeConvexity(loop);
                loop.shapeConvexity = GetLoopShapeConvexity(loop);
            }
        }

        /// <summary>
        /// Takes the cross product of each consecutive pair of offsets from the box center; the
        /// first is the reference, and any later one pointing against it makes the loop Concave.
        /// Because turning is measured about the center, a non-convex loop whose edges all turn the
        /// same way around the center still returns Convex.
        /// </summary>
        private EConvexity GetLoopShapeConvexity(VertLoop loop)
        {
            var loopCenter = GetLoopBbox(loop).Center();
            var loopCenterPrime = new Coords3f((float)loopCenter.X, (float)loopCenter.Y, (float)loopCenter.Z);

            var dotPositive = false;
            var crossVector = new Coords3f();

            for (int vertIndex = 0; vertIndex < loop.vertList.Count; vertIndex++)
            {
                int vert1 = loop.vertList[vertIndex];
                int vert2 = ((vertIndex == loop.vertList.Count - 1) ? loop.vertList[0] : loop.vertList[(vertIndex + 1)]);
                Coords3f p1 = mesh.PositionList[mesh.Vertex2PositionMap[vert1]];
                Coords3f p2 = mesh.PositionList[mesh.Vertex2PositionMap[vert2]];

                var a = Vector3f.Minus(p1, loopCenterPrime);
                var b = Vector3f.Minus(p2, loopCenterPrime);

                var cross = Vector3f.Cross(a, b);
                if (dotPositive)
                {
                    var dot = Vector3f.Dot(cross, crossVector);
                    if (dot < 0)
                    {
                        return EConvexity.Concave;
                    }

                    continue;
                }

                crossVector = cross;
                dotPositive = true;
            }

            return EConvexity.Convex;
        }

        /// <summary>
        /// Classifies the edge between v1 and v2 from this triangle's side. Without this directed
        /// pair the result is Unknown, and without a partner side on another triangle it is Knife.
        /// Otherwise the partner normal is tested against the in-surface vector normal × edge
        /// direction: a negative dot is Convex, zero or positive is Concave.
        /// </summary>
        private EConvexity GetEdgeConvexity(int v1, int v2)
        {
            var edge = GetEdge(v1, v2);
            var thisPair = edge.GetPair(v1, v2);
            if (thisPair == null)
            {
                return EConvexity.Unknown;
            }

            var partnerPair = edge.GetPartner(thisPair);
            if (partnerPair == null)
            {
                return EConvexity.Knife;
            }

            var thisNormal = mesh.NormalList[mesh.Vertex2NormalMap[v1]];

            var edgeDir = GetEdgeDirection(v1, v2);
            var thisPlaneNormal = Vector3f.Cross(thisNormal, edgeDir);
            var partnerNormal = mesh.NormalList[mesh.Vertex2NormalMap[partnerPair.vert1]];

            // When the two vertex normals are nearly parallel, the sign test below is made against
            // the average normal of the partner's whole triangle instead.
            if (Vector3f.Dot(thisNormal, partnerNormal) > angleTol)
            {
                partnerNormal = GetExpensivePartnerNormal(partnerPair);
            }

            if (Vector3f.Dot(thisPlaneNormal, partnerNormal) < 0)
            {
                return EConvexity.Convex;
            }

            return EConvexity.Concave;
        }

        /// <summary>
        /// The average of the three vertex normals is not normalized, so its length falls below 1
        /// when they differ, which lowers the dot products taken against it.
        /// </summary>
        private Coords3f GetExpensivePartnerNormal(VertPair partnerPair)
        {
            var n1 = mesh.NormalList[mesh.Vertex2NormalMap[partnerPair.vert1]];
            var n2 = mesh.NormalList[mesh.Vertex2NormalMap[partnerPair.vert2]];

            var vertThird = GetThirdVert(partnerPair);

            var n3 = mesh.NormalList[mesh.Vertex2NormalMap[vertThird]];
            return new Coords3f((n1.x + n2.x + n3.x) / 3f, (n1.y + n2.y + n3.y) / 3f, (n1.z + n2.z + n3.z) / 3f);
        }

        /// <summary>
        /// Walks the strip's triangles with the same odd-triangle reversal as
        /// BuildAllEdgesAndVertices and finds one holding the directed pair in any rotation.
        /// Matching is by mesh vertex index and direction; if no triangle matches, it throws.
        /// </summary>
        private static int GetThirdVert(VertPair partnerPair)
        {
            for (var vertexIndex = 0; vertexIndex < partnerPair.strip.vertexList.Count - 2; vertexIndex++)
            {
                var triangle = new List<int>(3);
                for (int i = 0; i < 3; i++)
                {
                    var shift = vertexIndex % 2 == 0 ? i : 2 - i;
                    var vert = partnerPair.strip.vertexList[vertexIndex + shift];
                    triangle.Add(vert);
                }

                if (triangle[0] == partnerPair.vert1 && triangle[1] == partnerPair.vert2)
                {
                    return triangle[2];
                }
                if (triangle[1] == partnerPair.vert1 && triangle[2] == partnerPair.vert2)
                {
                    return triangle[0];
                }
                if (triangle[2] == partnerPair.vert1 && triangle[0] == partnerPair.vert2)
                {
                    return triangle[1];
                }
            }

            throw new Exception("Can't find the third vert");
        }

        /// <summary>
        /// Majority vote over the loop's closed ring of edges; ties go to Concave, and Knife or
        /// Unknown edges do not vote. Example: 5 convex, 3 concave and 2 knife give Convex; a loop
        /// with only knife or unknown edges gives Knife.
        /// </summary>
        private EConvexity GetLoopEdgeConvexity(VertLoop loop)
        {
            var convexCount = 0;
            var concaveCount = 0;
            var knifeCount = 0;
            for (var loopIndex = 0; loopIndex < loop.vertList.Count; loopIndex++)
            {
                var vert1 = loop.vertList[loopIndex];
                var vert2 = loopIndex == (loop.vertList.Count - 1) ? loop.vertList[0] : loop.vertList[loopIndex + 1];
                var convexity = GetEdgeConvexity(vert1, vert2);
                switch (convexity)
                {
                    case EConvexity.Concave:
                        ++concaveCount;
                        break;
                    case EConvexity.Convex:
                        ++convexCount;
                        break;
                    case EConvexity.Knife:
                        ++knifeCount;
                        break;
                }
            }

            if (convexCount + concaveCount > 0)
            {
                return (concaveCount >= convexCount ? EConvexity.Concave : EConvexity.Convex);
            }

            return EConvexity.Knife;
        }



        /// <summary>
        /// A loop is outer when it is outside every other loop in the set; a lone loop always is.
        /// </summary>
        private bool IsOuterLoop(VertLoop targetLoop, FaceSet faceset)
        {
            if (faceset.Loops.Count == 1)
            {
                return true;
            }

            foreach (var loop in faceset.Loops)
            {
                if (loop == targetLoop)
                {
                    continue;
                }

                if (!IsLoopOutsideOtherLoop(targetLoop, loop))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides by bounding boxes with a 0.000001 margin: enclosing the other wins, being
        /// enclosed loses, and otherwise the larger diagonal wins. Boxes that enclose each other,
        /// such as identical ones, count as outside both ways.
        /// </summary>
        private bool IsLoopOutsideOtherLoop(VertLoop targetLoop, VertLoop otherLoop)
        {
            var targetBBox = GetLoopBbox(targetLoop);
            var otherBBox = GetLoopBbox(otherLoop);
            if (targetBBox.Encloses(otherBBox, 0.000001))
            {
                return true;
            }

            if (otherBBox.Encloses(targetBBox, 0.000001))
            {
                return false;
            }

            return targetBBox.DiagonalSize > otherBBox.DiagonalSize;
        }

        /// <summary>
        /// The same bounding-box Size measure is used for feature LoopSize and the RemoveHoles
        /// limits.
        /// </summary>
        private float GetLoopSize(VertLoop loop)
        {
            var bbox = GetLoopBbox(loop);
            return (float)bbox.Size();
        }

        public BBox GetLoopBbox(VertLoop loop)
        {
            var bbox = new BBox();
            foreach (var vert in loop.vertList)
            {
                var pos = mesh.PositionList[mesh.Vertex2PositionMap[vert]];
                bbox.Add(new Vector3d(pos.x, pos.y, pos.z));
            }

            return bbox;
        }

        /// <summary>
        /// Extends the loop by finding a remaining pair whose start coincides with the loop's last
        /// vertex and whose end is joined to it by an edge. It stops when nothing extends or the
        /// loop closes: at least 3 entries, last coincides with first, and an edge joins the first
        /// and second-to-last. Example: seed a→b, then b→c and c→a' give [a,b,c,a'], which closes
        /// and is trimmed to [a,b,c].
        /// </summary>
        private bool GrowLoop(VertLoop vertLoop, ICollection<VertPair> unclassifiedVertPairs)
        {
            bool finishedGrowing = false;
            bool isCapped = false;
            while (!finishedGrowing && !isCapped)
            {
                // The scan runs over a copy because a match is removed from the original list;
                // after each match the scan restarts from the front with the new last vertex.
                var clonedUCVPs = new List<VertPair>();
                clonedUCVPs.AddRange(unclassifiedVertPairs);

                finishedGrowing = true;
                foreach (var unclassifiedVertPair in clonedUCVPs)
                {
                    var lastVertID = vertLoop.vertList[vertLoop.vertList.Count - 1];

                    if (IsCoincidentVert(mesh, unclassifiedVertPair.vert1, lastVertID) &&
                        GetEdge(lastVertID, unclassifiedVertPair.vert2) != null)
                    {
                        unclassifiedVertPairs.Remove(unclassifiedVertPair);
                        vertLoop.vertList.Add(unclassifiedVertPair.vert2);
                        finishedGrowing = false;
                        break;
                    }
                }

                var loopSize = vertLoop.vertList.Count;
                isCapped = (loopSize >= 3 &&
                            IsCoincidentVert(mesh, vertLoop.vertList[0], vertLoop.vertList[(loopSize - 1)])
                            && GetEdge(vertLoop.vertList[0], vertLoop.vertList[(loopSize - 2)]) != null);
            }

            if (isCapped)
            {
                // The closing entry repeats the first position, so it is dropped.
                vertLoop.vertList.RemoveAt(vertLoop.vertList.Count - 1);
            }

            // False means the pairs ran out before the loop closed; the pairs used are already
            // gone from the caller's list.
            return isCapped;
        }


        /// <summary>
        /// Vertices sharing a position index are coincident outright; otherwise only positions with
        /// equal hashes go on to the sizeTol comparison.
        /// </summary>
        private bool IsCoincidentVert(PartMesh mesh, int v1, int v2)
        {

            if (mesh.Vertex2PositionMap[v1] == mesh.Vertex2PositionMap[v2])
            {
                return true;
            }

            if (GetHash(v1) != GetHash(v2))
            {
                return false;
            }

            var p1 = mesh.PositionList[mesh.Vertex2PositionMap[v1]];
            var p2 = mesh.PositionList[mesh.Vertex2PositionMap[v2]];
            return Vector3f.SameCoords(p1, p2, sizeTol);
        }

        /// <summary>
        /// Unit vector along the welded edge, pointing away from the welded vertex that holds v1.
        /// </summary>
        private Coords3f GetEdgeDirection(int v1, int v2)
        {
            Coords3f edgeVector;
            var edge = GetEdge(v1, v2);

            if (edge.Vertex1.CoincidentMeshVerts.Contains(v1))
            {
                edgeVector = Vector3f.Minus(edge.Vertex2.Position, edge.Vertex1.Position);
            }
            else
            {
                edgeVector = Vector3f.Minus(edge.Vertex1.Position, edge.Vertex2.Position);
            }

            return Vector3f.Normalize(edgeVector);
        }


        /// <summary>
        /// Breadth-first growth over shared edges that adds each unclaimed neighbor passing
        /// AreStripsCoplanar. The running boundary is an edge-keyed map in which a shared edge
        /// cancels, so the output is the outline of the whole set. A new neighbor's pairs are all
        /// queued, whether or not they stay on the outline.
        /// </summary>
        private void GrowPlanarStrip(TriStrip planarStrip, IDictionary<TriStrip, int> unclassifiedStrips, out List<TriStrip> superStrip, out List<VertPair> boundary)
        {
            superStrip = new List<TriStrip> { planarStrip };

            var superStripTrack = new HashSet<TriStrip.UnsafeTriStrip> { new TriStrip.UnsafeTriStrip(planarStrip) };
            var unclassifediVertPairs = GetBoundaryVertPairs(planarStrip);
            var edgeVertPairs = GetHashedPairs(unclassifediVertPairs);
            var unclassifedVertPairs = new List<VertPair>();
            unclassifedVertPairs.AddRange(unclassifediVertPairs);

            while (unclassifedVertPairs.Count != 0)
            {
                var vertPair = unclassifedVertPairs[0];
                unclassifedVertPairs.RemoveAt(0);
                var edge = GetEdge(vertPair);
                if (edge.VertPairs.Count > 1) // has neighboring strips
                {
                    foreach (var neighborPair in edge.VertPairs)
                    {
                        var neighborStrip = neighborPair.strip;
                        if (!superStripTrack.Contains(new TriStrip.UnsafeTriStrip(neighborStrip)) && unclassifiedStrips.ContainsKey(neighborStrip)
                            && unclassifiedStrips[neighborStrip] != -1 && AreStripsCoplanar(vertPair, neighborStrip, neighborPair))
                        {
                            unclassifiedStrips[neighborStrip] = -1;
                            superStrip.Add(neighborStrip);
                            superStripTrack.Add(new TriStrip.UnsafeTriStrip(neighborStrip));
                            var newBoundary = GetBoundaryVertPairs(neighborStrip);
                            UniteBoundaries(ref edgeVertPairs, newBoundary);
                            unclassifedVertPairs.AddRange(newBoundary);
                        }
                    }
                }
            }
            boundary = new List<VertPair>();
            foreach (var pair in edgeVertPairs.Values)
            {
                boundary.Add(pair);
            }
        }

        /// <summary>
        /// Symmetric difference by edge: a pair whose edge is already present removes it, and a new
        /// edge is added. Example: a quad outline of 4 edges joined with a neighbor quad sharing
        /// one edge leaves 4 + 4 - 2 = 6 edges.
        /// </summary>
        private void UniteBoundaries(ref Dictionary<Edge, VertPair> b1EdgePairs, IEnumerable<VertPair> b2)
        {
            foreach (var vertPair in b2)
            {
                var edge = GetEdge(vertPair.vert1, vertPair.vert2);
                if (!b1EdgePairs.ContainsKey(edge))
                {
                    b1EdgePairs.Add(edge, vertPair);
                }
                else
                {
                    b1EdgePairs.Remove(edge);
                }
            }
        }

        /// <summary>
        /// Keeps the first pair seen for each edge.
        /// </summary>
        private Dictionary<Edge, VertPair> GetHashedPairs(IEnumerable<VertPair> boundary)
        {
            var dictionary = new Dictionary<Edge, VertPair>();
            foreach (var vertPair in boundary)
            {
                var edge = GetEdge(vertPair.vert1, vertPair.vert2);
                if (!dictionary.ContainsKey(edge))
                {
                    dictionary.Add(edge, vertPair);
                }
            }

            return dictionary;
        }


        /// <summary>
        /// The neighbor must be planar by itself, its vertex normal at the shared side must be
        /// within tolerance of this strip's, and so must the averaged normal of its triangle on
        /// that side. A dot product exactly equal to angleTol passes.
        /// </summary>
        private bool AreStripsCoplanar(VertPair planarPair, TriStrip neighborStrip, VertPair neighborPair)
        {
            if (!IsPlanar(neighborStrip))
            {
                return false;
            }

            var n1 = mesh.NormalList[mesh.Vertex2NormalMap[planarPair.vert1]];
            var n2 = mesh.NormalList[mesh.Vertex2NormalMap[neighborPair.vert1]];
            if (Vector3f.Dot(n1, n2) < angleTol)
            {
                return false;
            }

            var n3 = GetExpensivePartnerNormal(neighborPair);
            if (Vector3f.Dot(n1, n3) < angleTol)
            {
                return false;
            }

            return true;
        }

        private Edge GetEdge(VertPair pair)
        {
            return GetEdge(pair.vert1, pair.vert2);
        }

        /// <summary>
        /// A single triangle compares the normals of vertices 0-1 and 1-2. Longer strips compare
        /// each vertex with the one three places on; for example, 6 vertices give pairs 0-3, 1-4
        /// and 2-5. A dot product exactly at angleTol fails, and a strip of fewer than 3 vertices
        /// compares nothing and returns true.
        /// </summary>
        private bool IsPlanar(TriStrip strip)
        {
            if (strip.vertexList.Count == 3) //special case for 1 tri
            {
                for (int vertexIndex = 0; vertexIndex < strip.vertexList.Count - 1; vertexIndex++)
                {
                    var v1 = strip.vertexList[vertexIndex];
                    var v2 = strip.vertexList[vertexIndex + 1];
                    var normal1 = mesh.NormalList[mesh.Vertex2NormalMap[v1]];
                    var normal2 = mesh.NormalList[mesh.Vertex2NormalMap[v2]];
                    if (!(Vector3f.Dot(normal1, normal2) > angleTol))
                    {
                        return false;
                    }
                }

                return true;
            }

            {
                for (int vertexIndex = 0; vertexIndex < strip.vertexList.Count - 3; vertexIndex++)
                {
                    var v1 = strip.vertexList[vertexIndex];
                    var v2 = strip.vertexList[vertexIndex + 3];
                    var normal1 = mesh.NormalList[mesh.Vertex2NormalMap[v1]];
                    var normal2 = mesh.NormalList[mesh.Vertex2NormalMap[v2]];
                    if (!(Vector3f.Dot(normal1, normal2) > angleTol))
                    {
                        return false;
                    }
                }

                return true;
            }
        }


        /// <summary>
        /// Welds both ends, finds or creates the edge under its probed hash, records this directed
        /// side with its strip, and links the edge to both vertices once.
        /// </summary>
        private void AddEdge(int v1, int v2, TriStrip strip)
        {
            Vertex vertex1 = FindOrMakeVertex(v1);
            Vertex vertex2 = FindOrMakeVertex(v2);

            var edgeHash = GetNonCollidingEdgeHash(allEdges, vertex1, vertex2);
            Edge edge;
            if (allEdges.ContainsKey(edgeHash))
            {
                edge = allEdges[edgeHash];
            }
            else
            {
                edge = new Edge(vertex1, vertex2);
                allEdges.Add(edgeHash, edge);
            }

            edge.AddPair(v1, v2, strip);
            if (!vertex1.Edges.Contains(edge))
                vertex1.Edges.Add(edge);
            if (!vertex2.Edges.Contains(edge))
                vertex2.Edges.Add(edge);
        }

        /// <summary>
        /// Searches the edges linked to the welded end vertices for one whose coincident
        /// mesh-vertex lists hold v1 and v2 in either order. Only indices seen by
        /// BuildAllEdgesAndVertices are in those lists, so any other index gives null, or throws in
        /// GetVertex if its position is new.
        /// </summary>
        public Edge GetEdge(int v1, int v2)
        {
            Vertex vertex1 = GetVertex(v1);
            Vertex vertex2 = GetVertex(v2);
            foreach (var edge in vertex1.Edges)
            {
                if (EdgeIsConistentWithVerts(edge, v1, v2))
                {
                    return edge;
                }
            }

            foreach (var edge in vertex2.Edges)
            {
                if (EdgeIsConistentWithVerts(edge, v1, v2))
                {
                    return edge;
                }
            }
            return null;
        }

        /// <summary>
        /// Membership is by mesh vertex index, not position.
        /// </summary>
        private static bool EdgeIsConistentWithVerts(Edge edge, int v1, int v2)
        {
            if ((edge.Vertex1.CoincidentMeshVerts.Contains(v1) && edge.Vertex2.CoincidentMeshVerts.Contains(v2))
                || ((edge.Vertex1.CoincidentMeshVerts.Contains(v2) && edge.Vertex2.CoincidentMeshVerts.Contains(v1))))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Linear probing: starting at the sum of the end hashes, returns the first slot holding an
        /// edge with the same two vertex ids in either order, or the first empty slot for a new
        /// edge. The uint increment wraps in the default unchecked context.
        /// </summary>
        private static uint GetNonCollidingEdgeHash(IDictionary<uint, Edge> allEdges, Vertex vertex1, Vertex vertex2)
        {
            var hash = GetEdgeHash(vertex1.Position, vertex2.Position);
            if (allEdges.ContainsKey(hash))
            {
                var otherEdge = allEdges[hash];
                if (EdgeIsConistentWithVertices(otherEdge, vertex1, vertex2))
                {
                    return hash;
                }
                while (true)
                {
                    hash++;
                    if (allEdges.ContainsKey(hash))
                    {
                        otherEdge = allEdges[hash];
                    }
                    else
                    {
                        return hash;
                    }

                    if (EdgeIsConistentWithVertices(otherEdge, vertex1, vertex2))
                    {
                        break;
                    }
                }
            }

            return hash;
        }

        /// <summary>
        /// The same probing, matched by exact float equality of the coordinates, so positions that
        /// differ in any bit get separate vertices.
        /// </summary>
        private static uint GetNonCollidingVertexHash(IDictionary<uint, Vertex> allVertices, Coords3f posn)
        {
            var hash = GetHash(posn);
            if (allVertices.ContainsKey(hash))
            {
                var otherVertex = allVertices[hash];
                if (posn.x == otherVertex.Position.x && posn.y == otherVertex.Position.y &&
                    posn.z == otherVertex.Position.z)
                {
                    return hash;
                }
                while (true)
                {
                    hash++;
                    if (allVertices.ContainsKey(hash))
                    {
                        otherVertex = allVertices[hash];
                    }
                    else
                    {
                        return hash;
                    }

                    if (posn.x == otherVertex.Position.x && posn.y == otherVertex.Position.y &&
                        posn.z == otherVertex.Position.z)
                    {
                        break;
                    }
                }
            }

            return hash;
        }

        /// <summary>
        /// Vertex ids are compared in either order.
        /// </summary>
        private static bool EdgeIsConistentWithVertices(Edge edge, Vertex vertex1, Vertex vertex2)
        {
            if ((edge.Vertex1.id == vertex1.id && edge.Vertex2.id == vertex2.id)
                || (edge.Vertex1.id == vertex2.id && edge.Vertex2.id == vertex1.id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the welded vertex for the index's exact position, creating it the first time,
        /// and records the index once in CoincidentMeshVerts.
        /// </summary>
        private Vertex FindOrMakeVertex(int v1)
        {
            var posn = mesh.PositionList[mesh.Vertex2PositionMap[v1]];

            var vertHash = GetNonCollidingVertexHash(allVertices, posn);
            Vertex vertex;
            if (allVertices.ContainsKey(vertHash))
            {
                vertex = allVertices[vertHash];
            }
            else
            {
                vertex = new Vertex(posn);
                allVertices.Add(vertHash, vertex);
            }

            if (!vertex.CoincidentMeshVerts.Contains(v1))
            {
                vertex.CoincidentMeshVerts.Add(v1);
            }

            return vertex;
        }

        /// <summary>
        /// Weighted sum of absolute coordinates, truncated to uint. Mirrored points such as (1,0,0)
        /// and (-1,0,0) hash alike, and the probing separates them. Example: (0.001,0,0) gives
        /// about 179425.
        /// </summary>
        private static uint GetHash(Coords3f p1)
        {
            return (uint)(Math.Abs(p1.x) * 179425025.0f + Math.Abs(p1.y) * 373587680.0f + Math.Abs(p1.z) * 776531414.0f);
        }

        private uint GetHash(int vert)
        {
            var posn = mesh.PositionList[mesh.Vertex2PositionMap[vert]];
            return GetHash(posn);
        }

        /// <summary>
        /// Addition is order independent, so both directions of an edge start probing at the same
        /// slot.
        /// </summary>
        private static uint GetEdgeHash(Coords3f p1, Coords3f p2)
        {
            return GetHash(p1) + GetHash(p2);
        }
    }
}
