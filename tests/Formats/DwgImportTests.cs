/*
 * Checks how DWG drawings become CAD products. A recipe run goes through the format's licence
 * check and stops there, while direct calls to ReadDwgDocument with action id 501 import the
 * drawing. In a direct import, each layer becomes a part with one instance, faces become meshes in
 * metres, block references pass their layer on to layer-0 content, and refused entities or
 * unreadable files show up in the result's message. Every drawing is written as text into a
 * TestFolder before it is read, and ImportDrawing wraps the direct read for tests that only need
 * the resulting product.
 */
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Xunit;

namespace Selmevex.Tests.Formats
{
    public class DwgImportTests
    {
        // In millimetres: a wall face on layer Walls, and a block whose layer-0 face takes the
        // layer of its reference on Glass, placed at x = 500 and turned a quarter about Z.
        private const string Drawing =
@"STAND-IN DRAWING 1
units Millimeters
layer Walls 255 0 0
layer Glass 0 0 255
block Pane
3dface 0 0 0 0 100 0 0 100 0 100 0 0 100
endblock
3dface Walls 0 0 0 1000 0 0 1000 0 2000 0 0 2000
insert Glass Pane 500 0 0 90
";

        [Fact]
        public void ARecipeImportingADrawingStopsAtTheDwgLicenceCheck()
        {
            using (var folder = new TestFolder())
            {
                string drawing = folder.Write("house.dwg", Drawing);
                // The recipe is expected to fail at the licence check, before any geometry is
                // read.
                IScriptOutputArgs result = Recipes.SampleRecipes.RunImport(folder, "C358132A-2749-4085-A0BA-48E8A7FE4189 (DwgFileFormat)", drawing);

                Assert.False(result.Success);
                // Single requires exactly one problem argument across all errors, so a licence
                // failure reported twice, or not at all, fails here as well.
                var problem = result.Errors.SelectMany(e => e.ProblemArguments).Single();
                Assert.Equal(501, problem.ArgumentId);
                Assert.Equal("Required license to read DWG files could not be obtained.", problem.ErrorMessage);
            }
        }

        [Fact]
        public void TheLayersOfADrawingBecomePartsWithInstancesAndMeshesInMetres()
        {
            using (var folder = new TestFolder())
            {
                // Behind the format's licence check.
                var document = new CadDocument();
                // The last argument is the action id, and every instance the read creates carries
                // it, as checked below.
                IOutputArgs result = new DwgFileFormat().ReadDwgDocument(folder.Write("house.dwg", Drawing), document, 501);

                Assert.True(result.Success, result.ErrorMessage);
                // On success the message holds the import count rather than an error text.
                Assert.Equal("3 items were imported.", result.ErrorMessage);
                ICadProduct product = document.GetProduct();
                // Parts follow layers: the block's layer-0 face takes Glass from its reference, so
                // no part is named 0 or Pane.
                Assert.Equal(new[] { "Glass", "Walls" }, product.Parts.Select(p => p.Name).OrderBy(n => n));
                Assert.Equal(new[] { "Glass", "Walls" }, product.RootAssembly.Instances.Select(i => i.Name).OrderBy(n => n));
                Assert.All(product.RootAssembly.Instances, i => Assert.Equal(501, i.ActionId));

                ICadPart walls = product.Parts.Single(p => p.Name == "Walls");
                // Layer colours given as 0..255 come back as 0..1 floats, so Walls' 255 0 0 gives
                // R = 1.
                Assert.Equal(1f, walls.DefaultColor.R);
                // The single four-cornered face counts as two polygons.
                Assert.Equal(2, walls.GetMesh().GetNumberOfPolygons());
                // The face's corners run to x = 1000 and z = 2000 mm, which are 1.0 and 2.0 m.
                Assert.Equal(1.0, walls.BBox.Max.X, 6);
                Assert.Equal(2.0, walls.BBox.Max.Z, 6);

                ICadPart glass = product.Parts.Single(p => p.Name == "Glass");
                Assert.Equal(1f, glass.DefaultColor.B);
                // Worked: the pane face spans x 0..100 and z 0..100 mm at y 0. The quarter turn
                // about Z moves its x extent onto y, and the insert adds 500 to x, giving x 500, y
                // 0..100, z 0..100 mm, that is 0.5, 0..0.1, 0..0.1 m.
                Assert.Equal(new[] { 0.5, 0.0, 0.0 }, new[] { glass.BBox.Min.X, glass.BBox.Min.Y, glass.BBox.Min.Z }.Select(v => System.Math.Round(v, 6)));
                Assert.Equal(new[] { 0.5, 0.1, 0.1 }, new[] { glass.BBox.Max.X, glass.BBox.Max.Y, glass.BBox.Max.Z }.Select(v => System.Math.Round(v, 6)));
            }
        }

        /// <summary>Reads the drawing behind the format's licence check and expects it to succeed.</summary>
        private static ICadProduct ImportDrawing(string drawing)
        {
            // The product is taken from the document the read has already filled, so disposing the
            // folder and its file afterwards does not affect it.
            using (var folder = new TestFolder())
            {
                var document = new CadDocument();
                IOutputArgs result = new DwgFileFormat().ReadDwgDocument(folder.Write("drawing.dwg", drawing), document, 501);
                Assert.True(result.Success, result.ErrorMessage);
                return document.GetProduct();
            }
        }

        [Fact]
        public void AFaceAfterANestedReferenceKeepsTheOuterReferencesLayerAndUnitsAndEachPlacementIsInItsParentsUnits()
        {
            // A window block in millimetres holds a pane block drawn in metres, placed 200 mm along
            // on layer Frame and at its origin on layer 0, and then a layer-0 face of its own.
            ICadProduct product = ImportDrawing(
@"STAND-IN DRAWING 1
units Millimeters
layer Glass 0 0 255
layer Frame 0 255 0
block Pane
units Meters
3dface 0 0 0 0 0 0.1 0 0 0.1 0.1 0 0 0.1
endblock
block Window
insert Frame Pane 200 0 0 0
insert 0 Pane 0 0 0 0
3dface 0 0 0 0 0 100 0 0 100 100 0 0 100
endblock
insert Glass Window 500 0 0 0
");

            // Worked: the pane's face is 0.1 m in y and z at its own origin. The Frame reference
            // puts it 200 mm along inside Window, and Window sits at 500 mm, so Frame ends at x
            // 0.7 m. The 200 is read in Window's millimetres, not in Pane's metres.
            Assert.Equal(new[] { "Frame", "Glass" }, product.Parts.Select(p => p.Name).OrderBy(n => n));
            ICadPart pane = product.Parts.Single(p => p.Name == "Frame");
            Assert.Equal(new[] { 0.7, 0.1, 0.1 }, new[] { pane.BBox.Max.X, pane.BBox.Max.Y, pane.BBox.Max.Z }.Select(v => System.Math.Round(v, 6)));
            // The layer-0 pane and Window's own 100 mm face, which comes after the nested
            // reference, both land on Glass. That face reads as 0.1 m, so it still uses Window's
            // millimetres rather than Pane's metres.
            ICadPart window = product.Parts.Single(p => p.Name == "Glass");
            Assert.Equal(1f, window.DefaultColor.B);
            Assert.Equal(new[] { 0.5, 0.1, 0.1 }, new[] { window.BBox.Max.X, window.BBox.Max.Y, window.BBox.Max.Z }.Select(v => System.Math.Round(v, 6)));
        }

        [Fact]
        public void AThickenedCircleKeepsAColourOfItsOwn()
        {
            // The circle carries its own colour, red, which must win over the blue of its layer
            // Pipes.
            ICadProduct product = ImportDrawing("STAND-IN DRAWING 1\nlayer Pipes 0 0 255\ncircle Pipes 0 0 0 10 100 color 255 0 0\n");

            TriStripFace pipe = product.Parts.Single().GetMesh().TriStripFaceList.Single();
            Assert.Equal(new[] { 1f, 0f, 0f }, new[] { pipe.Color.R, pipe.Color.G, pipe.Color.B });
        }

        [Fact]
        public void SolidsAreRefusedWhileTheRestIsImportedAndADrawingOfNothingElseFails()
        {
            using (var folder = new TestFolder())
            {
                // The mixed file has one solid, which is refused, and one face, which is imported.
                IOutputArgs mixed = new DwgFileFormat().ReadDwgDocument(folder.Write("mixed.dwg",
                    "STAND-IN DRAWING 1\nsolid3d Walls\n3dface Walls 0 0 0 1 0 0 1 1 0\n"), new CadDocument(), 501);
                IOutputArgs solidsOnly = new DwgFileFormat().ReadDwgDocument(folder.Write("solids.dwg",
                    "STAND-IN DRAWING 1\nsolid3d Walls\nregion Walls\n"), new CadDocument(), 501);

                Assert.True(mixed.Success);
                // The refusal line and the import count are joined by a newline, and refusing the
                // solid does not make the import fail.
                Assert.Equal("ACW|ACS currently does not handle BRep-solids\n1 items were imported.", mixed.ErrorMessage);
                // With every item refused the result fails, and the count covers both the solid
                // and the region.
                Assert.False(solidsOnly.Success);
                Assert.EndsWith("All 2 items in this file failed to import.", solidsOnly.ErrorMessage);
            }
        }

        [Fact]
        public void AFileTheDrawingLibraryCannotReadFailsWithItsMessage()
        {
            using (var folder = new TestFolder())
            {
                // This content does not start with the text drawing header, so the drawing library
                // refuses it, and its own message ends up after the format's prefix.
                IOutputArgs result = new DwgFileFormat().ReadDwgDocument(folder.Write("real.dwg", "AC1032 binary drawing"), new CadDocument(), 501);

                Assert.False(result.Success);
                Assert.StartsWith("Error importing from DWG:", result.ErrorMessage);
                Assert.Contains("reads no DWG files", result.ErrorMessage);
            }
        }
    }
}
