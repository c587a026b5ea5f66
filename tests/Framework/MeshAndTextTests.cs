/*
 * Builds a unit cube from six quads that share no vertices, welds coincident corners, and derives
 * one edge per pair of adjacent faces through PartMesh.Triangulation. A text test sums the area of
 * the triangles TextGenerator produces to check that letter holes stay open.
 */
using System.Linq;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Primitives.TextGeneration;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;

namespace Selmevex.Tests.Framework
{
    public class MeshAndTextTests
    {
        /// <summary>
        /// Each face is its own PartMesh, so every corner is stored once per face that touches it:
        /// 6 × 4 = 24 positions.
        /// </summary>
        private static PartMesh CubeOfSixSeparateQuads()
        {
            var p = new[]
            {
                new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(1, 1, 0), new Vector3d(0, 1, 0),
                new Vector3d(0, 0, 1), new Vector3d(1, 0, 1), new Vector3d(1, 1, 1), new Vector3d(0, 1, 1),
            };
            int[][] faces = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 2, 3, 7, 6 }, new[] { 1, 2, 6, 5 }, new[] { 0, 4, 7, 3 } };
            var cube = new PartMesh();
            foreach (int[] face in faces)
                cube.Append(new PartMesh(face.Select(i => p[i]).ToArray()));
            return cube;
        }

        [Fact]
        public void WeldingJoinsTheCornersTheQuadsOfACubeShare()
        {
            PartMesh cube = CubeOfSixSeparateQuads();

            // With tolerance 1e-6, the three copies of each corner merge, leaving 24 / 3 = 8
            // positions, while the area stays at six unit squares.
            PartMesh welded = cube.WeldVertices(1e-6);

            Assert.Equal(24, cube.PositionList.Count);
            Assert.Equal(8, welded.PositionList.Count);
            Assert.Equal(6.0, welded.GetSurfaceArea(), 6);
        }

        [Fact]
        public void EachEdgeBetweenTheFacesOfACubeGetsItsOwnId()
        {
            PartMesh cube = CubeOfSixSeparateQuads().WeldVertices(1e-6);
            // Faces are numbered from 1 before triangulating, so each face carries its own id when
            // edges are built.
            int facePid = 1;
            foreach (TriStripFace face in cube.TriStripFaceList)
                face.FacePid = facePid++;

            var triangulation = new PartMesh.Triangulation(cube);
            triangulation.GenerateTriangulation(cube.TriStripFaceList);
            // Edge curves are built from the triangulation made just before, and the result lands
            // in cube.EdgeList, where a cube should have 12 edges with 12 distinct ids.
            triangulation.GenerateFaceEdgeCurves();

            Assert.Equal(12, cube.EdgeList.Count);
            Assert.Equal(12, cube.EdgeList.Select(edge => edge.EdgePid).Distinct().Count());
        }

        /// <summary>
        /// Sums only Triangles groups, reading each index list in consecutive triples; the i + 2
        /// &lt; Count test drops one or two leftover indices. Each triangle adds half the length of
        /// the cross product of two sides, e.g. (0,0,0), (1,0,0), (0,1,0) gives |(0,0,1)| / 2 =
        /// 0.5.
        /// </summary>
        private static double TriangleArea(Primitives primitives)
        {
            double area = 0;
            foreach (PrimitiveGroup group in primitives.PrimitiveGroups.Where(g => g.GroupPrimitiveType == PrimitiveType.Triangles))
            {
                foreach (var indices in group.VertexIndexData)
                {
                    for (int i = 0; i + 2 < indices.Count; i += 3)
                    {
                        Vector3d a = primitives.GetVertex(indices[i]).ToPoint3d();
                        Vector3d b = primitives.GetVertex(indices[i + 1]).ToPoint3d();
                        Vector3d c = primitives.GetVertex(indices[i + 2]).ToPoint3d();
                        area += b.Subtract(a).Cross(c.Subtract(a)).Length() / 2;
                    }
                }
            }

            return area;
        }

        [Fact]
        public void BuildTextFillsTheLettersAndLeavesTheirHolesOpen()
        {
            Primitives filled = TextGenerator.BuildText("AB8", "DejaVu Sans", new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), 1.0);

            // The outlines of "AB8" enclose about 0.91 at this height, their five holes about 0.31.
            Assert.InRange(TriangleArea(filled), 0.55, 0.65);
        }
    }
}
