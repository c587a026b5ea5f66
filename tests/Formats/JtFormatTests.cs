/*
 * Tests the JT format in both directions. Bracket builds an in-memory assembly with meshes,
 * attributes, a GDT annotation and a named view. Write exports it in-process and Read imports a
 * file, and the tests compare what comes back under different import and export options. Other
 * tests feed a hand-written JT text file with b-reps, parse recipe options into import options,
 * and send work through the separate translator process, where licence checks or a broken
 * translator stop it. The last test checks how JtViewUtil turns an annotation to face a view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;

namespace Selmevex.Tests.Formats
{
    public class JtFormatTests
    {
        /// <summary>
        /// Format id that the recipe actions below use to select the JT format.
        /// </summary>
        private const string JtId = "BF61691D-A521-45bb-AB7D-006140EA7CCC (JtFileFormat)";

        /// <summary>
        /// Reads an attribute stored under the imported-attribute id built from the plain name.
        /// </summary>
        private static object Imported(ICadEntity entity, string name) => entity.GetImportedAttributeValue(DynamicAttributeId.CreateImportedId(name));

        /// <summary>
        /// An assembly of a plate (two faces, four triangles, a flatness annotation on its first
        /// face) and a pin (two triangles) 0.1 m along X, with attributes, and a view of the
        /// assembly that shows the pin and the annotation, clips, and places the pin 0.05 m up.
        /// </summary>
        private static CadDocument Bracket()
        {
            var document = new CadDocument();
            ICadProduct product = document.GetProduct();
            ICadAssembly root = product.CreateRootAssembly();
            root.Name = root.PublishedName = "Bracket assembly";
            ICadPart plate = Part(product, "Plate", 0.2);
            // A second quad, 0.2 by 0.1 and lifted to z = 0.01, gives the plate two faces and four
            // triangles in all.
            var second = new PartMesh(new[] { new Vector3d(0, 0, 0.01), new Vector3d(0.2, 0, 0.01), new Vector3d(0.2, 0.1, 0.01), new Vector3d(0, 0.1, 0.01) });
            plate.GetMesh().Append(second);
            // Face ids 7 and 8 are set by hand so that the annotation below can point at face 7.
            plate.GetMesh().TriStripFaceList[0].FacePid = 7;
            plate.GetMesh().TriStripFaceList[1].FacePid = 8;
            plate.AddImportedAttributeValue("Material", "Steel");
            ICadPart pin = Part(product, "Pin", 0.01);
            pin.AddImportedAttributeValue("Mass", 0.25);
            Place(product, root, plate, "Plate:1", new Matrix4x4());
            var pinPlace = new Matrix4x4();
            pinPlace.SetTranslate(new Vector3d(0.1, 0, 0));
            // The Position attribute goes on the pin's instance, not on the part, so the read-back
            // test checks it on the instance.
            Place(product, root, pin, "Pin:1", pinPlace).AddImportedAttributeValue("Position", 2);

            ICadGdtAnnotation flatness = plate.CreateCadGdtAnnotation("g1", GdtType.FeatureControlFrame);
            flatness.Name = "Flatness";
            flatness.AddGdtAssociation(new CoreEntityId(EntityType.Face, 7, plate.Id, null));
            var lines = flatness.VisualRepresentation;
            lines.AddVertexIndexList(lines.NewOrReusePrimitiveGroup(PrimitiveType.LineStrip, Color4f.Black), new[] { lines.AddVertex(0f, 0f, 0.02f), lines.AddVertex(0.05f, 0f, 0.02f) }.ToList());
            plate.AddGdt(flatness);
            // The occurrence tree is rebuilt after all instances and the annotation are in place,
            // and before the view setup below looks up occurrences.
            product.RebuildOccurrenceTree();

            INamedView front = product.CreateNamedView("Front", RenderMode.Solid, 0, root);
            root.AddView(front);
            front.Projection = EViewProjectionMode.Parallel;
            front.Position = new Vector3d(0, 0, 2);
            // Clips along +Z at z = 0.005, which lies between the plate's faces at z = 0 and z =
            // 0.01.
            front.AddClippingPlane(new Plane3d(new Vector3d(0, 0, 0.005), new Vector3d(0, 0, 1)));
            // Single() holds because the pin is placed once; its breadcrumb path names it in the
            // view's fingerprints.
            var pinOccurrence = product.Occurrences.Single(occurrence => occurrence.DagComponent == pin);
            front.AddEntityToShow(new TemporaryOccurrencesFingerprint(pinOccurrence.BreadCrumbPath));
            front.AddEntityToShow(product.AllOccurrencesExceptRoot.OfType<ICadGdtOccurrence>().Single().Fingerprint);
            var raised = new Matrix4x4();
            raised.SetTranslate(new Vector3d(0, 0.05, 0));
            // Moves the pin 0.05 m along Y in this view only; the instance transform keeps its 0.1
            // m along X.
            front.AddPlacement(new TemporaryOccurrencesFingerprint(pinOccurrence.BreadCrumbPath), new PlacementInfo { Placement = raised });
            return document;
        }

        /// <summary>
        /// Makes a part whose mesh is one square of side size at z = 0; its four vertices give two
        /// triangles, which is the pin's polygon count on read-back.
        /// </summary>
        private static ICadPart Part(ICadProduct product, string name, double size)
        {
            ICadPart part = product.CreateCadPart();
            part.Name = part.PublishedName = name;
            var mesh = new PartMesh(new[] { new Vector3d(0, 0, 0), new Vector3d(size, 0, 0), new Vector3d(size, size, 0), new Vector3d(0, size, 0) });
            part.SetMesh("", mesh, new MeshControls(), 0, true, 0);
            return part;
        }

        private static ICadInstance Place(ICadProduct product, ICadAssembly assembly, ICadPart part, string name, Matrix4x4 transform)
        {
            ICadInstance instance = product.CreateCadInstance();
            instance.Name = instance.PublishedName = name;
            instance.ReferencedEntity = part;
            instance.SetTransform(transform);
            assembly.AddInstance(instance);
            return instance;
        }

        /// <summary>
        /// Writes a fresh Bracket to bracket.jt in the folder, with default export options when
        /// none are given. A failed write stops the test and shows its error message.
        /// </summary>
        private static string Write(TestFolder folder, JtExportOptions options = null)
        {
            string file = folder.File("bracket.jt");
            var document = Bracket();
            IOutputArgs written = new JtFileFormat().WriteDocumentSameProcess(file, document, document, options ?? new JtExportOptions(), new ProgressTracker());
            Assert.True(written.Success, written.ErrorMessage);
            return file;
        }

        /// <summary>
        /// Imports under action id 501, which is also the id of the import report read in the
        /// per-part test.
        /// </summary>
        private static CadDocument Read(string file, JtImportOptions options)
        {
            var document = new CadDocument();
            IOutputArgs read = new JtFileFormat().ReadDocumentSameProcess(file, options, document, 501);
            Assert.True(read.Success, read.ErrorMessage);
            return document;
        }

        private static JtImportOptions AllOf() => new JtImportOptions { ImportPmiScope = EScope.All, ImportAttributesScope = EScope.All };

        [Fact]
        public void ARecipesJtImportAndExportStopAtTheirLicenceChecks()
        {
            using (var folder = new TestFolder())
            {
                // Both actions point into the test folder, and in.jt is never created, because the
                // licence checks refuse before any file is read.
                string cax = folder.Write("r.cax",
$@"<CaxFileFormat version=""4.0"">
  <Command name=""ImportCmd"">
    <Action actionId=""501"" executeMode=""ApplyAction"" formatId=""{JtId}"" filename=""{folder.File("in.jt")}"" />
  </Command>
  <Command name=""ExportCmd"">
    <Action actionId=""502"" executeMode=""ApplyAction"" formatId=""{JtId}"" filename=""{folder.File("out.jt")}"" />
  </Command>
</CaxFileFormat>");
                var recipe = (CadScriptDocument)CadScriptDocument.OpenRecipeFile(cax, false, out _, new ProgressTracker());

                IScriptOutputArgs result = recipe.ExecuteScript(new ProgressTracker(), recipe);

                Assert.False(result.Success);
                // ToDictionary needs each argument id to appear once; each of the two actions
                // should report exactly one problem.
                var problems = result.Errors.SelectMany(e => e.ProblemArguments).ToDictionary(p => p.ArgumentId, p => p.ErrorMessage);
                Assert.Equal("The NX translation package is required to use this format. Please contact Selmevex sales to license this component.", problems[501]);
                Assert.Equal("Required license to write JT files could not be obtained.", problems[502]);
                Assert.False(File.Exists(folder.File("out.jt")));
            }
        }

        [Fact]
        public void ADocumentWrittenToJtReadsBackWithItsTreeAttributesMeshesAndPmi()
        {
            using (var folder = new TestFolder())
            {
                ICadProduct product = Read(Write(folder), AllOf()).GetProduct();

                ICadAssembly root = product.RootAssembly;
                Assert.Equal("Bracket assembly", root.Name);
                var instances = root.Instances.ToList();
                Assert.Equal(new[] { "Plate:1", "Pin:1" }, instances.Select(instance => instance.Name));
                ICadPart plate = instances[0].ReferencedPart, pin = instances[1].ReferencedPart;
                Assert.Equal(new[] { "Plate", "Pin" }, new[] { plate.Name, pin.Name });
                Assert.Equal(new Vector3d(0.1, 0, 0), instances[1].Transform.GetTranslate());
                Assert.Equal(new[] { 4, 2 }, new[] { plate.GetMesh().GetNumberOfPolygons(), pin.GetMesh().GetNumberOfPolygons() });
                Assert.Equal(0.2, plate.BBox.Max.X, 6);
                // Comparing as objects also checks the types: the mass reads back as a double and
                // the position as an int. The reader adds OriginalUnits to the pin.
                Assert.Equal(new object[] { "Steel", 0.25, 2, "METERS" }, new[] { Imported(plate, "Material"), Imported(pin, "Mass"), Imported(instances[1], "Position"), Imported(pin, "OriginalUnits") });

                // The annotation keeps its association, now with the face's id in the file.
                ICadGdtAnnotation flatness = plate.GdtAnnotations.Single();
                Assert.Equal(new object[] { "Flatness", GdtType.FeatureControlFrame, 2 }, new object[] { flatness.Name, flatness.GdtType, flatness.VisualRepresentation.VertexCount });
                CoreEntityId face = flatness.GdtAssociations.Single();
                // The association now points at face 1 of the plate, not the 7 that Bracket set.
                Assert.Equal(new[] { (int)EntityType.Face, 1, plate.Id }, new[] { (int)face.EntityType, face.EntityId, face.ParentId });
                Assert.Contains(plate.GetMesh().TriStripFaceList, meshFace => meshFace.FacePid == 1);

                INamedView front = root.Views.Single();
                Assert.Equal("Front", front.Name);
                // Bracket never marks a view as default, yet the only view reads back as the
                // default.
                Assert.True(front.IsDefault);
                Assert.Equal(EViewProjectionMode.Parallel, front.Projection);
                Assert.Equal(new Vector3d(0, 0, 2), front.Position);
                Assert.Equal(new Vector3d(0, 0, 0.005), front.ClippingPlanes.Single().PointOnPlane);
                var shown = front.EntitiesToShow.ToList();
                // The pin fingerprint's path runs root, pin instance, pin, using ids from the
                // document that was read.
                Assert.Equal(new[] { root.Id, instances[1].Id, pin.Id }, shown.OfType<TemporaryOccurrencesFingerprint>().Single().BreadCrumbPath.Path);
                var shownGdt = shown.OfType<TemporaryGdtFingerprint>().Single();
                // The GDT fingerprint names the annotation by its SourceCadId and the plate
                // occurrence by its path.
                Assert.Equal(flatness.SourceCadId, shownGdt.GdtId);
                Assert.Equal(new[] { root.Id, instances[0].Id, plate.Id }, shownGdt.OccurrencePath.Path);
                var placement = front.Placement.Single();
                Assert.Equal(new[] { root.Id, instances[1].Id, pin.Id }, ((TemporaryOccurrencesFingerprint)placement.Key).BreadCrumbPath.Path);
                Assert.Equal(new Vector3d(0, 0.05, 0), placement.Value.Placement.GetTranslate());
            }
        }

        [Fact]
        public void TopLevelPmiAndNoAttributesLeaveThePartsAnnotationsAndAllAttributesOut()
        {
            using (var folder = new TestFolder())
            {
                var options = new JtImportOptions { ImportPmiScope = EScope.TopLevel, ImportAttributesScope = EScope.None };
                ICadProduct product = Read(Write(folder), options).GetProduct();

                // The flatness annotation is on the plate part, so the top-level PMI scope drops
                // it, along with its fingerprint in the view; the pin's occurrence fingerprint
                // stays.
                Assert.Empty(product.GdtAnnotations);
                Assert.Single(product.RootAssembly.Views.Single().EntitiesToShow.OfType<TemporaryOccurrencesFingerprint>());
                Assert.Empty(product.RootAssembly.Views.Single().EntitiesToShow.OfType<TemporaryGdtFingerprint>());
                // With attributes set to None, no component or instance carries any imported
                // attribute, not even OriginalUnits.
                Assert.All(product.Components.Cast<ICadEntity>().Concat(product.Instances), entity => Assert.Equal(0, entity.ImportedAttributeCount));
            }
        }

        [Fact]
        public void PartsWrittenToFilesOfTheirOwnLoadThroughTheEbomOnly()
        {
            using (var folder = new TestFolder())
            {
                string file = Write(folder, new JtExportOptions { ExportType = EJtExportType.PerPartHierarchy });
                // Three files: the one named bracket.jt plus one for each of the two parts.
                Assert.Equal(3, Directory.GetFiles(folder.Path, "*.jt").Length);
                // The top file holds no vertex lines, so the meshes read below can only come from
                // the part files.
                Assert.DoesNotContain("\nvertex\t", File.ReadAllText(file));

                ICadProduct product = Read(file, AllOf()).GetProduct();
                Assert.Equal(new[] { 4, 2 }, product.RootAssembly.Instances.Select(instance => instance.ReferencedPart.GetMesh().GetNumberOfPolygons()));

                var withoutEbom = AllOf();
                withoutEbom.LoadUsingEbom = false;
                CadDocument document = Read(file, withoutEbom);
                // Without the EBOM the part files are not followed, so every part is left with no
                // mesh, and the report for action 501 logs why.
                Assert.All(document.GetProduct().Parts, part => Assert.Null(part.GetMesh()));
                Assert.Contains("Part 'Plate': The part has no shape.", document.GetOrCreateImportExportReport(501).Log);
            }
        }

        [Fact]
        public void APartsBrepLoadsThroughTheKernelAndOneItCannotReadFallsBackToTheMesh()
        {
            // In millimetres: a block with a b-rep in the kernel stand-in's form, 100 mm along X,
            // and a shim whose b-rep the kernel can't read, with a one-triangle mesh.
            string Brep(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            // Text lines with tab-separated fields; the Block's transform ends in a translation of
            // 100 mm along X.
            string jt = string.Join("\n",
                "STAND-IN JT 1",
                "assembly\t1\t-\tMILLIMETERS", "name\tFixture",
                "part\t2\t1\tMILLIMETERS", "name\tBlock", "transform\t1,0,0,0,0,1,0,0,0,0,1,0,100,0,0,1",
                "brep\t" + Brep("part 1\nbox 1 0,0,0 0.01,0.02,0.03\n"),
                "part\t3\t1\tMILLIMETERS", "name\tShim", "brep\t" + Brep("not a part"),
                "vertex\t0,0,0\t0,0,1", "vertex\t10,0,0\t0,0,1", "vertex\t0,20,0\t0,0,1", "face\t5", "triangle\t0\t1\t2");
            using (var folder = new TestFolder())
            {
                string file = folder.Write("fixture.jt", jt);

                ICadProduct product = Read(file, AllOf()).GetProduct();
                var instances = product.RootAssembly.Instances.ToList();
                Assert.Equal(new[] { "Block", "Shim" }, instances.Select(instance => instance.Name));
                // 100 mm becomes 0.1 m.
                Assert.Equal(new Vector3d(0.1, 0, 0), instances[0].Transform.GetTranslate());
                // The Block's mesh has 12 triangles, built from its b-rep; the Shim's unreadable
                // b-rep leaves its single triangle from the file.
                Assert.Equal(new[] { 12, 1 }, instances.Select(instance => instance.ReferencedPart.GetMesh().GetNumberOfPolygons()));
                // The Shim's vertices at 10 and 20 mm give a box that reaches (0.01, 0.02, 0) m.
                Assert.Equal(new Vector3d(0.01, 0.02, 0), instances[1].ReferencedPart.BBox.Max);
                Assert.Equal("MILLIMETERS", Imported(instances[0].ReferencedPart, "OriginalUnits"));

                var meshOnly = AllOf();
                meshOnly.LoadGeometryType = ELoadGeometryType.MeshOnly;
                CadDocument document = Read(file, meshOnly);
                // With MeshOnly the b-rep is skipped, and the Block has no vertex lines, so it
                // ends up with no mesh.
                Assert.Null(document.GetProduct().PartByName("Block").GetMesh());
                Assert.Equal(1, document.GetProduct().PartByName("Shim").GetMesh().GetNumberOfPolygons());
            }
        }

        [Fact]
        public void ARecipesOptionsReachTheImportOptionsAndABadOneFails()
        {
            using (var folder = new TestFolder())
            {
                // Only the options are parsed here, so in.jt need not exist.
                string cax = folder.Write("r.cax",
$@"<CaxFileFormat version=""4.0"">
  <Command name=""ImportCmd"">
    <Action actionId=""501"" executeMode=""ApplyAction"" formatId=""{JtId}"" filename=""in.jt"">
      <Option key=""Selmevex.Core.CadAdapter.Import.PmiScope"" type=""System.String"" value=""All"" />
      <Option key=""Selmevex.Core.CadAdapter.Import.ChordHeight"" type=""System.Single"" value=""0.05"" />
      <Option key=""Selmevex.Core.CadAdapter.Import.Jt.LoadGeometryType"" type=""System.String"" value=""MeshOnly"" />
    </Action>
  </Command>
</CaxFileFormat>");
                var recipe = (CadScriptDocument)CadScriptDocument.OpenRecipeFile(cax, false, out _, new ProgressTracker());
                var args = (IImportExportCmdArgs)recipe.GetCommandArgByActionId(501);
                var format = new JtFileFormat();

                Assert.True(format.SetNamedOptions(args.GetOptionsListDictionary()).Success);
                JtImportOptions options = format.GetJtImportOptions();
                Assert.Equal(EScope.All, options.ImportPmiScope);
                // The chord height of 0.05 is kept unchanged as millimetres.
                Assert.Equal(0.05, options.MeshChordHeightInMm, 6);
                Assert.Equal(ELoadGeometryType.MeshOnly, options.LoadGeometryType);

                var bad = new System.Collections.Specialized.ListDictionary { { "Selmevex.Core.CadAdapter.Import.AttributesScope", "Everything" } };
                IOutputArgs result = format.SetNamedOptions(bad);
                Assert.False(result.Success);
                // Everything is no valid scope value, so the call fails and the message starts
                // with the option's key.
                Assert.StartsWith("Selmevex.Core.CadAdapter.Import.AttributesScope has bad setting", result.ErrorMessage);
            }
        }

        [Fact]
        public void TheTranslatorProcessRefusesAtTheFormatsLicenceChecks()
        {
            using (var folder = new TestFolder())
            {
                string file = Write(folder);
                string written = folder.File("process.jt");
                // The export runs in a separate translator process, refuses at the write licence,
                // and leaves no file behind.
                IOutputArgs export = new RemoteTranslationProcessService(null, new JtExportOptions()).StartNewProcessForExport(written, EInteropFormats.EJt, Bracket(), new ProgressTracker());
                Assert.False(export.Success);
                Assert.Equal("Required license to write JT files could not be obtained.", export.ErrorMessage);
                Assert.False(File.Exists(written));

                var document = new CadDocument();
                var reader = new RemoteTranslationProcessService(new Dictionary<EInteropFormats, ImportOptions> { { EInteropFormats.EJt, AllOf() } }, null);
                IOutputArgs import = reader.StartNewProcessForImport(file, EInteropFormats.EJt, document, 501);
                Assert.False(import.Success);
                Assert.Equal("The NX translation package is required to use this format. Please contact Selmevex sales to license this component.", import.ErrorMessage);
                // The failed import leaves the document empty, with no root assembly.
                Assert.Null(document.GetProduct().RootAssembly);
            }
        }

        [Theory]
        [InlineData("not a program")]
        [InlineData("a program that ends at once")]
        public void ATranslatorThatCannotStartGivesAFailedResultWithAMessage(string translator)
        {
            using (var folder = new TestFolder())
            {
                string program = folder.File("CoreTranslator.exe");
                // One case puts plain text where the translator program is expected; the other
                // puts a real program there that cannot start properly.
                if (translator == "not a program")
                    File.WriteAllText(program, translator);
                else // alone in the folder, a program that can't find its libraries
                    File.Copy(typeof(JtFormatTests).Assembly.Location.Replace("Selmevex.Tests.dll", "UpdateRecipe.exe"), program);
                // Makes the folder the root path, so the translator program placed in it is the
                // one the export finds.
                CoreFileUtility.SetRootPath(folder.Path);
                try
                {
                    var document = Bracket();
                    IOutputArgs result = new RemoteTranslationProcessService(null, new JtExportOptions()).StartNewProcessForExport(folder.File("out.jt"), EInteropFormats.EJt, document, new ProgressTracker());

                    Assert.False(result.Success);
                    Assert.StartsWith("The translator process", result.ErrorMessage);
                    Assert.False(File.Exists(folder.File("out.jt")));
                }
                finally
                {
                    // Reset in finally so that later tests do not keep this folder as root, even
                    // when an assert above fails.
                    CoreFileUtility.SetRootPath(null);
                }
            }
        }

        /// <summary>
        /// A minimal IGdtOrientation to set on the note; DeepCopy copies both vectors.
        /// </summary>
        private class Orientation : IGdtOrientation
        {
            public Vector3d PlaneNormal { get; set; }
            public Vector3d PlaneUpDirection { get; set; }
            public IGdtOrientation DeepCopy() => new Orientation { PlaneNormal = PlaneNormal, PlaneUpDirection = PlaneUpDirection };
        }

        [Theory]
        [InlineData(-1, 0, 0)]
        [InlineData(0, 0, 1)]
        public void AnAnnotationTurnsToFaceTheViewWithItsUpDirection(double x, double y, double z)
        {
            // A note in the XY plane (facing +Z, up +Y): a line along +X from its centre. The view
            // looks along the given direction with +Z, or +Y when looking along Z, as its up.
            var document = new CadDocument();
            ICadPart part = document.GetProduct().CreateCadPart();
            ICadGdtAnnotation note = part.CreateCadGdtAnnotation("n1", GdtType.Note);
            note.Orientation = new Orientation { PlaneNormal = new Vector3d(0, 0, 1), PlaneUpDirection = new Vector3d(0, 1, 0) };
            var lines = note.VisualRepresentation;
            lines.AddVertexIndexList(lines.NewOrReusePrimitiveGroup(PrimitiveType.LineStrip, Color4f.Black), new[] { lines.AddVertex(-1f, 0f, 0f), lines.AddVertex(1f, 0f, 0f) }.ToList());
            INamedView view = document.GetProduct().CreateNamedView("Side", RenderMode.Solid, 0, part);
            view.ViewDirection = new Vector3d(x, y, z);
            // Looking along -X the up is +Z; looking along +Z the up is +Y.
            view.UpVector = z == 0 ? new Vector3d(0, 0, 1) : new Vector3d(0, 1, 0);

            JtViewUtil.OrientGdtForView(note, view);

            Vector3d normal = note.Orientation.PlaneNormal, up = note.Orientation.PlaneUpDirection;
            // The note's normal points back at the viewer, the reverse of the view direction:
            // (-1,0,0) gives (1,0,0). Rounding to 6 places absorbs floating-point error.
            Assert.Equal(new[] { -x, -y, -z }, new[] { normal.X, normal.Y, normal.Z }.Select(value => Math.Round(value, 6)));
            Assert.Equal(new[] { view.UpVector.X, view.UpVector.Y, view.UpVector.Z }, new[] { up.X, up.Y, up.Z }.Select(value => Math.Round(value, 6)));
            // The line runs along the view's right (up x normal) from the same centre.
            Vector3d right = up.Cross(normal);
            // With up (0,0,1) and normal (1,0,0), right is (0,1,0), so the end at (1,0,0) moves to
            // (0,1,0). With up (0,1,0) and normal (0,0,-1), right is (-1,0,0). The float vertex is
            // rounded to 5 places.
            var end = lines.GetVertex(1).ToCoords3f();
            Assert.Equal(new[] { right.X, right.Y, right.Z }.Select(value => Math.Round(value, 5)), new double[] { end.x, end.y, end.z }.Select(value => Math.Round(value, 5)));
        }
    }
}
