/*
 * Checks the kernel-based import path and two FormatHelpers parsers. Import writes a part file
 * into a TestFolder, reads it through PsImport into a new CadDocument with the given
 * ImportOptions, and asserts success before returning the document. The tests then check the
 * product tree and meshes, how wire parts are placed as supplemental geometry, and whether a
 * part's saved b-rep can be meshed again after the kernel singleton is shut down and started anew.
 * They end with persistent ids and Creo file versions.
 */
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;
using Toolkits = Selmevex.Core.Component.Cad.Implementation.Toolkits;

namespace Selmevex.Tests.Formats
{
    public class FormatUtilityTests
    {
        // A plate and a post standing on it, in the kernel stand-in's part file form.
        private const string Bracket = @"assembly 1
name Bracket
part 2
name Plate
box 100 0,0,0 100,50,5
color 0.8 0.1 0.1
part 3
name Post
box 200 0,0,0 10,10,40
instance 4 1 2 I
name Plate:1
instance 5 1 3 1,0,0,0,0,1,0,0,0,0,1,0,45,20,5,1
name Post:1
";

        private static ICadDocument Import(string fileContent, ImportOptions options)
        {
            var document = new CadDocument();
            using (var folder = new TestFolder())
            {
                // The kernel comes from the shared singleton, so every import in this class uses
                // the same kernel while it runs.
                var result = new PsImport(document, Toolkits.Kernel.GetSingletonCadKernelCreateIfNeeded())
                    .ImportInteropFile(folder.Write("bracket.x_t", fileContent), EInteropFormats.EParasolid, options);
                Assert.True(result.Success, result.ErrorMessage);
            }

            return document;
        }

        [Fact]
        public void AKernelFileImportsAsTheProductTreeWithMeshedParts()
        {
            var root = Import(Bracket, new ImportOptions()).GetProduct().RootAssembly;

            var instances = root.Instances.ToList();
            Assert.Equal(new[] { "Plate:1", "Post:1" }, instances.Select(instance => instance.Name));
            Assert.Equal(new[] { "Plate", "Post" }, instances.Select(instance => instance.ReferencedPart.Name));
            // The Post:1 line's sixteen numbers form a matrix whose thirteenth to fifteenth
            // values, 45,20,5, come back as the translation.
            Assert.Equal(new Vector3d(45, 20, 5), instances[1].Transform.GetTranslate());

            ICadPart plate = instances[0].ReferencedPart;
            PartMesh mesh = plate.GetMesh();
            // The box declared with id 100 yields six faces whose ids run on from it, 100 to 105.
            Assert.Equal(new[] { 100, 101, 102, 103, 104, 105 }, mesh.TriStripFaceList.Select(face => face.FacePid));
            // Worked: six rectangular faces at two triangles each give 12 polygons.
            Assert.Equal(12, mesh.GetNumberOfPolygons());
            Assert.All(mesh.TriStripFaceList, face => Assert.Equal(0.8f, face.Color.R));
            // Worked: 2 × (5000 + 500 + 250) = 11500, the surface area of the 100 × 50 × 5 plate.
            Assert.Equal(2 * (100 * 50 + 100 * 5 + 50 * 5), mesh.GetSurfaceArea(), 3);
            Assert.Equal(new Vector3d(100, 50, 5), plate.BBox.Max);
        }

        [Fact]
        public void AWirePartInTheTopAssemblyBecomesItsSupplementalGeometry()
        {
            // With TopLevel scope, wire parts instanced in the top assembly go to
            // SupplementalGeometry instead of Instances.
            var options = new ImportOptions { ImportSupplementalGeometryScope = EScope.TopLevel };
            var root = Import(Bracket + "part 6\nname Axis\nedge 300 0,0,0 0,0,50\ninstance 7 1 6 1,0,0,0,0,1,0,0,0,0,1,0,0,0,5,1\n" +
                "instance 8 1 6 1,0,0,0,0,1,0,0,0,0,1,0,0,0,10,1\n", options).GetProduct().RootAssembly;

            Assert.Equal(new[] { "Plate:1", "Post:1" }, root.Instances.Select(instance => instance.Name));
            Assert.Equal(new[] { "Axis", "Axis" }, root.SupplementalGeometry.Select(geometry => geometry.Name));
            // Each instance places the shared wire once: the second is lifted by its own 10 only.
            Assert.Equal(new[] { 10.0, 60.0 }, root.SupplementalGeometry.Last().VisualRepresentation.Vertices.Select(vertex => vertex.ToPoint3d().Z));
        }

        [Fact]
        public void APartsSavedBrepIsMeshedAgainByTheRestartedKernel()
        {
            // As the NX format does: the CAD part keeps the b-rep of a kernel part, the kernel is
            // shut down after use, and the next user gets it started again.
            var kernel = Toolkits.Kernel.GetSingletonCadKernelCreateIfNeeded();
            ICadPart part = new CadDocument().GetProduct().CreateCadPart();
            IKernelAssembly root;
            using (var folder = new TestFolder())
                kernel.LoadFile(folder.Write("bracket.x_t", Bracket), EInteropFormats.EParasolid, new ImportOptions(), out root);
            // Index 1 of the part ids is Post, the second part in the file.
            var post = kernel.GetFactory().CreateKernelPart(kernel, new KernelId((int)root.GetAllPartIds()[1]));
            // The b-rep is copied into the CAD part before shutdown, since the test later meshes
            // it from the part alone.
            PsUtility.TransferPartGeometry(post, part, new ImportOptions(), true, false);
            kernel.KernelShutdown(true);

            // The singleton was stopped, so this call has to hand back a running kernel.
            var restarted = Toolkits.Kernel.GetSingletonCadKernelCreateIfNeeded();
            var mesh = new PartMesh();
            Assert.False(restarted.IsKernelStopped());
            Assert.True(part.NewSourceBrep(restarted).Tessellate(new MeshControls(), ref mesh, out _, out _).Success);
            Assert.Equal(6, part.GetBrep().FaceCount);
            // Worked: the 10 × 10 × 40 post has two 10 × 10 ends and four 10 × 40 sides, giving 2
            // × (100 + 800) = 1800.
            Assert.Equal(2 * (10 * 10 + 2 * 10 * 40), mesh.GetSurfaceArea(), 3);
        }

        [Fact]
        public void PersistentIdsAndCreoVersionsAreRead()
        {
            // A comma-separated persistent id yields its third field, 45, while a single number
            // comes back as it is.
            Assert.Equal(45, FormatHelpers.GetCadIdFromPersistentId("12,304,45,0"));
            Assert.Equal(379, FormatHelpers.GetCadIdFromPersistentId("379"));
            using (var folder = new TestFolder())
            {
                string[] extensions = { ".prt*", ".asm*" };
                folder.Write("bracket.prt.2", "");
                folder.Write("bracket.prt.10", "");
                folder.Write("bracket.prt.10.bak", "");
                // Version suffixes compare as numbers, so .10 beats .2 even though "10" sorts
                // before "2" as text, and the .bak copy is not chosen.
                Assert.Equal(folder.File("bracket.prt.10"), FormatHelpers.GetLatestProEVersion(folder.File("bracket.prt.2"), extensions));
                // With no numbered file beside it, the given path is returned unchanged, even
                // though post.prt is not on disk.
                Assert.Equal(folder.File("post.prt"), FormatHelpers.GetLatestProEVersion(folder.File("post.prt"), extensions));
            }
        }
    }
}
