/*
 * Exercises the NX Advanced import in four ways: as a recipe that the licence check refuses, as a
 * direct translation of an NX model into a JT file that is then read as a product tree, as a
 * translator failure reported through the format's message, and as the rewriting of the JT
 * settings file from the import options. A fifth test adds section caps to a clipped view. The
 * public read stops at the licence, so the middle tests reach the format's private steps by
 * reflection through Behind, which first installs the logger those steps use. Each test writes its
 * files into its own TestFolder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;
using Toolkits = Selmevex.Core.Component.Cad.Implementation.Toolkits;

namespace Selmevex.Tests.Formats
{
    public class NXFormatTests
    {
        [Fact]
        public void ARecipeImportingAnNXPartStopsAtTheNXLicenceCheck()
        {
            using (var folder = new TestFolder())
            {
                // The importer is named by its id. The part content is not a model, which does not
                // matter because the expected error is the licence one.
                IScriptOutputArgs result = Recipes.SampleRecipes.RunImport(folder, "971DD00D-75DE-460b-B746-2DA91474655C (NXAdvancedFileFormat)", folder.Write("housing.prt", "NX part"));

                Assert.False(result.Success);
                // Single requires exactly one problem argument across all errors; it carries the
                // id of the failing action, 501.
                var problem = result.Errors.SelectMany(e => e.ProblemArguments).Single();
                Assert.Equal(501, problem.ArgumentId);
                Assert.Equal("Required license to read NX Advanced MBD files could not be obtained", problem.ErrorMessage);
            }
        }

        // A stand-in NX model (the translator stand-in's form, in millimetres): a plate and a pin
        // placed twice, on the layers of the category SOLIDS, and a sketch on another layer.
        private const string Bracket = "STAND-IN NX PART 1\npart 1 PLATE\nbox 0,0,0 100,50,5\nattribute Material Steel\n" +
            "part 2 PIN\nbox -2,-2,0 2,2,20\nlayer 5\npart 3 SKETCH\nbox 0,0,0 1,1,1\nlayer 200\ncategory SOLIDS 1,5\n" +
            "component 101 1 0,0,0\ncomponent 102 2 10,10,5\nattribute Finish Galvanized\ncomponent 103 2 90,10,5\ncomponent 104 3 0,0,0\n";

        /// <summary>
        /// Below OnReadDocument's licence check: the logger it starts, then the format's own method.
        /// </summary>
        private static object Behind(NXAdvancedFormat format, string method, params object[] args)
        {
            // Every call starts a new logger and stores it in the private field before the target
            // runs, because the target logs through that field.
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            object logger = typeof(NXAdvancedFormat).GetMethod("StartLogger", flags).Invoke(format, new object[] { "", new ImportExportReport() });
            typeof(NXAdvancedFormat).GetField("logger", flags).SetValue(format, logger);
            // As with any MethodInfo.Invoke, an exception thrown by the target comes back wrapped
            // in a TargetInvocationException.
            return typeof(NXAdvancedFormat).GetMethod(method, flags).Invoke(format, args);
        }

        [Fact]
        public void AnNXModelIsTranslatedByTheTranslatorAndItsJtReadsAsTheProductTree()
        {
            using (var folder = new TestFolder())
            {
                var format = new NXAdvancedFormat();
                // SOLIDS covers layers 1 and 5 in Bracket, so PLATE and PIN are kept and SKETCH on
                // layer 200 is not. Scope All carries the Material and Finish attributes through.
                var options = new NXAdvancedImportOptions { LayerCategoryFilter = "SOLIDS", AttributeImportScope = EScope.All };
                format.SetNXAdvancedImportOptions(ref options);
                // The translator's temporary files are directed into the test folder.
                typeof(NXAdvancedFormat).GetField("tempProcessFolderPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(format, folder.Path);
                string jtFolder = folder.File("out");
                Directory.CreateDirectory(jtFolder);
                IOutputArgs result;
                try
                {
                    // The arguments are the part file, the JT output folder and the JT path.
                    // Clean-up sits in finally so it also runs when translation throws.
                    result = (IOutputArgs)Behind(format, "TranslateNXFile", folder.Write("bracket.prt", Bracket), jtFolder, Path.Combine(jtFolder, "bracket.jt"));
                }
                finally
                {
                    Behind(format, "CleanUpTranslationService");
                }

                Assert.True(result.Success, result.ErrorMessage);
                Assert.Equal("NX 2212", format.NXVersion);
                // The translation leaves its tessUG.config next to the JT. checkLayers is on here,
                // where a layer category filter was set.
                string[] settings = File.ReadAllLines(Path.Combine(jtFolder, "tessUG.config"));
                Assert.Contains("checkLayers = true", settings);
                Assert.Contains("JtFileFormat = \"11\"", settings);

                var jt = new JtFileFormat();
                JtImportOptions jtOptions = jt.GetJtImportOptions();
                jtOptions.ClientFormatType = EClientFormatType.NXAdvancedFormat;
                jtOptions.ImportAttributesScope = EScope.All;
                var document = new CadDocument();
                // The JT is read as the NX Advanced format's output, under action id 501, into a
                // fresh document.
                Assert.True(jt.ReadDocumentSameProcess(Path.Combine(jtFolder, "bracket.jt"), jtOptions, document, 501).Success);
                ICadProduct product = document.GetProduct();
                ICadAssembly bracket = product.RootAssembly.Instances.Single().ReferencedAssembly;
                Assert.Equal("bracket", bracket.Name);
                // Each part is listed once although PIN is placed twice, and SKETCH is absent
                // because the layer filter dropped it.
                Assert.Equal(new[] { "PIN", "PLATE" }, product.Parts.Select(part => part.Name).OrderBy(name => name));
                // A box has 6 faces of 2 triangles each, so the PIN mesh holds 6 × 2 = 12
                // polygons.
                Assert.Equal(12, product.PartByName("PIN").GetMesh().GetNumberOfPolygons());
                Assert.Equal("Steel", product.PartByName("PLATE").GetImportedAttributeValue(DynamicAttributeId.CreateImportedId("Material")));
                var cadId = new DynamicAttributeId(DynamicAttributeId.ImportedAttributeIdBase, "CADID", true);
                // The CADIDs are the component numbers in Bracket, held as uint values. Component
                // 104, which references SKETCH, is not among them.
                Assert.Equal(new object[] { 101u, 102u, 103u }, bracket.Instances.Select(instance => instance.GetImportedAttributeValue(cadId)));
                // Component 103 sits at 90,10,5 in millimetres. Divided by 1000, that is 0.09,
                // 0.01, 0.005 in metres.
                Assert.Equal(new Vector3d(0.09, 0.01, 0.005), bracket.Instances.Last().Transform.GetTranslate());

                // The format binds the attributes the translator sent to the instances by their CADIDs.
                Behind(format, "PopulateCadIdToInstanceMap", document, cadId, new DynamicAttributeId(DynamicAttributeId.ImportedAttributeIdBase, "ANARKID", true), -1);
                Behind(format, "BindNxComponentAttributeData", document, -1, 501);
                // Instance index 1 is component 102, the one Bracket gives Finish Galvanized.
                Assert.Equal("Galvanized", bracket.Instances.ElementAt(1).GetImportedAttributeValue(DynamicAttributeId.CreateImportedId("Finish")));
            }
        }

        [Fact]
        public void ATranslatorThatWritesNoJtFileEndsTheReadWithTheFormatsMessage()
        {
            using (var folder = new TestFolder())
            {
                // The variable points the translator's temporary files at the test folder. It is
                // reset to null in finally so later tests do not inherit it.
                Environment.SetEnvironmentVariable("UGII_TMP_DIR", folder.Path);
                IOutputArgs result;
                try
                {
                    var format = new NXAdvancedFormat();
                    // The arguments are the part file, a new document, action id 501, the format's
                    // own import preferences and a progress tracker.
                    object[] args = { folder.Write("housing.prt", "NX part"), new CadDocument(), 501, format.ImportPreferences, new ProgressTracker() };
                    result = (IOutputArgs)Behind(format, "ReadNXDocument", args);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("UGII_TMP_DIR", null);
                }

                Assert.False(result.Success);
                // The message is the format's own sentence, a blank line, then the translator's
                // reason, which names the file and the first line it requires.
                Assert.Equal("An error occurred when importing the NX file.\n\n" + folder.File("housing.prt") + " is not an NX part of the stand-in: it must start with 'STAND-IN NX PART 1'.", result.ErrorMessage);
            }
        }

        [Fact]
        public void TheJtSettingsTemplateIsRewrittenFromTheImportOptions()
        {
            using (var folder = new TestFolder())
            {
                var format = new NXAdvancedFormat();
                var options = new NXAdvancedImportOptions
                {
                    PmiImportScope = EScope.None,
                    SupplementalGeometryImportScope = EScope.TopLevel,
                    MergeBodies = true,
                    LayerCategoryFilter = "BODIES",
                };
                format.SetNXAdvancedImportOptions(ref options);

                // Enumerable.Range(2, 255) yields the 255 layers 2 through 256, leaving layer 1
                // out of the list.
                format.UpdateJtConfigFile(folder.Path, 2212, Enumerable.Range(2, 255));

                // Assert.Contains on the line array needs a whole line to match exactly, so tabs
                // and the double space in getArrangement count.
                string[] lines = File.ReadAllLines(folder.File("tessUG.config"));
                Assert.Contains("activateNotePMI = false", lines);
                Assert.Contains("activateSupplementalGeomPMI = false", lines);
                Assert.Contains("mergeSolids = true", lines);
                Assert.Contains("JtFileFormat = \"11\"", lines);
                Assert.Contains("\tlayerOFF = \"1\"", lines);
                Assert.Contains("getArrangement =  true", lines);
                Assert.DoesNotContain(lines, line => line.Contains("processThreads"));
            }
        }

        [Fact]
        public void AHeavyWeightCapClosesTheCutOfAPartInTheView()
        {
            var document = new CadDocument();
            using (var folder = new TestFolder())
            {
                // A 10 x 10 x 40 post standing at (45, 20, 5), in the kernel stand-in's part file form.
                string post = folder.Write("post.x_t", "assembly 1\npart 2\nbox 200 0,0,0 10,10,40\ninstance 3 1 2 1,0,0,0,0,1,0,0,0,0,1,0,45,20,5,1\n");
                // The instance's 16 numbers are an identity rotation with the translation 45,20,5
                // in the last row, so the post spans x 45–55, y 20–30 and z 5–45.
                Assert.True(new PsImport(document, Toolkits.Kernel.GetSingletonCadKernelCreateIfNeeded()).ImportInteropFile(post, EInteropFormats.EParasolid, new ImportOptions()).Success);
            }
            ICadProduct product = document.GetProduct();
            // The occurrence tree is rebuilt before the view is made; the cap is later matched
            // against the one part occurrence it yields.
            product.RebuildOccurrenceTree();
            INamedView section = product.CreateNamedView("Section", RenderMode.Solid, 0, product.RootAssembly);
            product.RootAssembly.AddView(section);
            // The plane z = 25 with normal +Z cuts the post halfway up its 40 height.
            section.AddClippingPlane(new Plane3d(new Vector3d(0, 0, 25), new Vector3d(0, 0, 1)));

            new CapTool(false, false).AddHeavyWeightViewCaps(document, Color.Red, false, true, new ProgressTracker());

            ICadSupplementalGeometry cap = section.SectionCapGeometry.Single();
            Assert.Contains(cap, product.RootAssembly.SupplementalGeometry);
            Assert.True(cap.IsGeneratedCap);
            Assert.Equal(product.Occurrences.OfType<ICadPartOccurrence>().Single().Id, cap.SectionCapPartOccurrenceId);
            // The index data of the one primitive group is read as consecutive triples, one
            // triangle each.
            var corners = cap.VisualRepresentation.PrimitiveGroups.Single().VertexIndexData.Single().Select(i => cap.VisualRepresentation.GetVertex(i).ToPoint3d()).ToList();
            double area = 0;
            for (int i = 0; i < corners.Count; i += 3)
            {
                var normal = corners[i + 1].Subtract(corners[i]).Cross(corners[i + 2].Subtract(corners[i]));
                // A negative Z in the cross product means each triangle winds so that it faces
                // along −Z.
                Assert.True(normal.Z < 0);
                // Half the cross product's length is the triangle's area. The triangles together
                // must cover the 10 × 10 cut, 100, to 3 decimal places.
                area += normal.Length() / 2;
            }
            Assert.Equal(100, area, 3);
            Assert.All(corners, c => Assert.True(c.X >= 45 && c.X <= 55 && c.Y >= 20 && c.Y <= 30 && c.Z == 25));
        }
    }
}
