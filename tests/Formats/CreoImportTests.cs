/*
 * Checks the Creo import in two ways. A full recipe run must stop at the licence check. Reads that
 * invoke the format's private ReadCreoFile directly, with the fields OnReadDocument would set
 * already filled in, must build the product either from the translator's output or from XML
 * already present in a reused temporary folder. Each test writes its inputs into its own
 * TestFolder, and one test swaps in an executable that ends with the no-licence status to check
 * the resulting message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility;
using Xunit;

namespace Selmevex.Tests.Formats
{
    public class CreoImportTests
    {
        // A stand-in assembly (the translator stand-in's model form, in millimetres): a plate and
        // a pin placed twice, the second time turned a quarter about Z.
        private static string WriteAssembly(TestFolder folder)
        {
            // The plate's box reaches 100 in x and carries a grey colour line; the pin's box is 4
            // by 4 wide and 20 high.
            folder.Write("plate.prt", "#UGC:2 PART 1\nbox 0 0 0 100 50 5\ncolor 0.5 0.5 0.5\n");
            folder.Write("pin.prt", "#UGC:2 PART 1\nbox -2 -2 0 2 2 20\n");
            // The assembly lists three components with positions, the last with a 90 degree turn.
            // The returned path is what the tests hand to the import.
            return folder.Write("bracket.asm", "#UGC:2 ASSEMBLY 1\ncomponent plate.prt 0 0 0\ncomponent pin.prt 10 10 5\ncomponent pin.prt 90 10 5 90\n");
        }

        // What the translator writes for a model washer.prt: one part of one triangle.
        private const string WasherXml =
@"<PMI>
  <Component ownerName=""WASHER"" type=""PART"" id=""1"" ownerType=""PART"" ownerId=""1"">
    <SimpReps><SimpRep name=""WASHER""><PartMesh>
      <SurfaceMesh surfaceId=""1"" tri0=""0 2 1""><Points v0=""0 0 0"" v1=""0.01 0 0"" v2=""0 0.01 0"" /><Normals v0=""0 0 1"" v1=""0 0 1"" v2=""0 0 1"" /></SurfaceMesh>
    </PartMesh></SimpRep></SimpReps>
  </Component>
  <Product><ProductComponent ownerName=""WASHER"" type=""PART"" id=""1"" ownerId=""1"" matrix=""I"" isPlaced=""true"" /></Product>
</PMI>";

        /// <summary>
        /// OnReadDocument starts with the licence check, which the licence stand-in refuses; below
        /// it the format reads with ReadCreoFile, given what OnReadDocument sets first.
        /// </summary>
        private static IOutputArgs ReadBehindTheLicenceCheck(ProEngineerAdvancedFileFormat format, string file, ICadDocument document)
        {
            // Fills the private fields as OnReadDocument would: the preferences taken from the
            // public ImportPreferences, action id 501, and the document to read into.
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            Type type = typeof(ProEngineerAdvancedFileFormat);
            type.GetField("importPreferences", flags).SetValue(format, format.ImportPreferences);
            type.GetField("importActionId", flags).SetValue(format, 501);
            type.GetField("cadDocument", flags).SetValue(format, document);
            // The arguments are a progress tracker, the file, an output args already marked
            // successful, and false. Invoke wraps anything ReadCreoFile throws in a
            // TargetInvocationException.
            return (IOutputArgs)type.GetMethod("ReadCreoFile", flags).Invoke(format, new object[] { new ProgressTracker(), file, new CoreOutputArgs { Success = true }, false });
        }

        /// <summary>
        /// With SELMEVEX_CREO_REUSE_TEMP_DIR set to the folder, the format reads the translator's
        /// files there (washer.xml) instead of starting the translator.
        /// </summary>
        private static IOutputArgs ReadWasherFromTheReusedTempFolder(TestFolder folder, ICadDocument document)
        {
            // The variable is process-wide, so the finally block clears it even when the read
            // throws, keeping it from reaching other tests.
            Environment.SetEnvironmentVariable("SELMEVEX_CREO_REUSE_TEMP_DIR", folder.Path);
            try
            {
                // Only the path of washer.prt is passed. The test never writes that file, yet
                // expects the read to succeed from washer.xml.
                return ReadBehindTheLicenceCheck(new ProEngineerAdvancedFileFormat(), folder.File("washer.prt"), document);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SELMEVEX_CREO_REUSE_TEMP_DIR", null);
            }
        }

        [Fact]
        public void ARecipeImportingACreoAssemblyStopsAtTheCreoLicenceCheck()
        {
            using (var folder = new TestFolder())
            {
                IScriptOutputArgs result = Recipes.SampleRecipes.RunImport(folder, "0BB9F913-FB75-4f35-9C8E-E67D4C54115F (ProEngineerAdvancedFileFormat)", WriteAssembly(folder));

                Assert.False(result.Success);
                // Single requires exactly one problem across all errors, tied to import action
                // 501.
                var problem = result.Errors.SelectMany(e => e.ProblemArguments).Single();
                Assert.Equal(501, problem.ArgumentId);
                Assert.Equal("Required license to read Creo Parametric Advanced MBD files could not be obtained", problem.ErrorMessage);
            }
        }

        [Fact]
        public void AnAssemblyOfTwoPartsIsReadThroughTheTranslator()
        {
            using (var folder = new TestFolder())
            {
                var document = new CadDocument();
                IOutputArgs result = ReadBehindTheLicenceCheck(new ProEngineerAdvancedFileFormat(), WriteAssembly(folder), document);

                Assert.True(result.Success, result.ErrorMessage);
                ICadProduct product = document.GetProduct();
                // Names are compared in sorted order, so the order in which the read creates the
                // parts does not matter.
                Assert.Equal(new[] { "PIN", "PLATE" }, product.Parts.Select(p => p.PublishedName).OrderBy(n => n));
                ICadAssembly bracket = product.Assemblies.Single(a => a.PublishedName == "BRACKET");
                Assert.Equal(3, bracket.InstanceCount);
                ICadPart pin = product.Parts.Single(p => p.PublishedName == "PIN");
                // Both pin instances reference the one PIN part rather than copies of it.
                Assert.Equal(2, bracket.Instances.Count(i => i.ReferencedEntity == pin));
                // The second pin sits at x 90 in the file and must read as 0.09 to nine places, so
                // lengths arrive scaled by a thousandth. Max picks it over the first pin at 0.01.
                Assert.Equal(0.09, bracket.Instances.Where(i => i.ReferencedEntity == pin).Max(i => i.Transform.GetTranslate().X), 9);
                ICadPart plate = product.Parts.Single(p => p.PublishedName == "PLATE");
                // A box has six faces of two triangles each, hence 12 polygons.
                Assert.Equal(12, plate.GetMesh().GetNumberOfPolygons());
                Assert.Equal(0.5f, plate.DefaultColor.R);
                // The plate box reaches 100 in x, read as 0.1 to six places.
                Assert.Equal(0.1, plate.GetMesh().GetBBox().Max.X, 6);
            }
        }

        [Fact]
        public void WithAReusedTempFolderTheTranslatorsFilesThereAreRead()
        {
            using (var folder = new TestFolder())
            {
                folder.Write("washer.xml", WasherXml);
                var document = new CadDocument();
                IOutputArgs result = ReadWasherFromTheReusedTempFolder(folder, document);

                Assert.True(result.Success, result.ErrorMessage);
                ICadPart washer = document.GetProduct().Parts.Single();
                Assert.Equal("WASHER", washer.PublishedName);
                Assert.Equal(1, washer.GetMesh().GetNumberOfPolygons());
                // The root assembly's single instance must reference that same part.
                Assert.Equal(washer, document.GetProduct().RootAssembly.Instances.Single().ReferencedEntity);
            }
        }

        [Fact]
        public void AProductComponentWithoutADefinitionIsSkipped()
        {
            using (var folder = new TestFolder())
            {
                // Adds a placed component for SPACER, which has no Component definition in the
                // file.
                folder.Write("washer.xml", WasherXml.Replace("</Product>",
                    @"<ProductComponent ownerName=""SPACER"" type=""PART"" id=""2"" ownerId=""2"" matrix=""I"" isPlaced=""true"" /></Product>"));
                var document = new CadDocument();
                IOutputArgs result = ReadWasherFromTheReusedTempFolder(folder, document);

                Assert.True(result.Success, result.ErrorMessage);
                // The read still succeeds, and the undefined SPACER adds neither a part nor an
                // instance, leaving only the washer.
                Assert.Equal(document.GetProduct().Parts.Single(), document.GetProduct().RootAssembly.Instances.Single().ReferencedEntity);
            }
        }

        [Fact]
        public void ATranslatorThatGetsNoCreoLicenceEndsTheReadWithTheLicenceMessage()
        {
            using (var folder = new TestFolder())
            {
                // A translator that exits with PRO_TK_APP_NO_LICENSE (-92, 164 as a Unix exit status).
                string translator = folder.Write("CoreProToolkit11Translator.exe", "#!/bin/sh\nexit 164\n");
                // The script has to be executable to be started; WaitForExit makes sure chmod has
                // finished first.
                Process.Start("chmod", "+x \"" + translator + "\"").WaitForExit();
                var format = new ProEngineerAdvancedFileFormat();
                // Points the format's private ToolkitExeLocation at the folder, so the read starts
                // the script written above.
                typeof(ProEngineerAdvancedFileFormat).GetField("ToolkitExeLocation", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(format, folder.Path);

                IOutputArgs result = ReadBehindTheLicenceCheck(format, WriteAssembly(folder), new CadDocument());

                Assert.False(result.Success);
                Assert.Equal("Creo Parametric Toolkit application could not obtain Creo Parametric license.", result.ErrorMessage);
            }
        }
    }
}
