/*
 * Exercises the SDK API over small documents built by DocumentWithParts: a root assembly with a
 * Steel Bolt and a Brass Nut. One test runs a .cax recipe whose single action starts a plug-in by
 * id, then reads its results back through a new SdkApi. Other tests set attributes through two
 * SdkApi objects and remove one caller's, convert part occurrence handles to component and
 * instance handles, search by location among given handles, and run a plug-in action whose id is
 * not loaded. Entity handles are always made from an entity's Id and TypeOfEntity.
 */
using System;
using System.IO;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.CoreSdkApi;
using Selmevex.CoreSdkApi.Entities;
using Selmevex.CoreSdkApi.Query;
using Xunit;

namespace Selmevex.Tests.Sdk
{
    public class SdkTests
    {
        /// <summary>
        /// The plug-in named by the recipe action. Its expected effects are a Steel Parts workspace
        /// count of 1, Finish Galvanized on the steel part only, and a Steel parts marker
        /// annotation carrying the action's id 601.
        /// </summary>
        private const string ExamplePlugInId = "6f1c9a52-3d0b-4c61-9a8e-5f2b7c4d1e90";

        /// <summary>A root assembly holding one instance of each part, with its Material.</summary>
        private static CadDocument DocumentWithParts(out ICadPart steel, out ICadPart brass)
        {
            var document = new CadDocument();
            ICadProduct product = document.GetProduct();
            product.CreateRootAssembly();
            steel = AddPart(product, "Bolt", "Steel");
            brass = AddPart(product, "Nut", "Brass");
            // Rebuilt once both instances are in, so occurrences exist for the handle and location
            // tests.
            product.RebuildOccurrenceTree();
            return document;
        }

        private static ICadPart AddPart(ICadProduct product, string name, string material)
        {
            ICadPart part = product.CreateCadPart();
            part.Name = name;
            // Material is the imported attribute the removal test expects to survive, read back as
            // Steel on the Bolt.
            part.AddImportedAttributeValue("Material", material, 1);
            part.FinishAttributeImport(1, new string[0]);
            ICadInstance instance = product.CreateCadInstance();
            instance.ReferencedEntity = part;
            product.RootAssembly.AddInstance(instance);
            return part;
        }

        [Fact]
        public void APlugInActionOfARecipeRunsTheExamplePlugInOnTheRecipesDocument()
        {
            using (var folder = new TestFolder())
            {
                string cax = folder.Write("plugin.cax",
$@"<CaxFileFormat version=""4.0"">
  <Command name=""ExecutePlugInsCmd"">
    <Action actionId=""601"" plugInId=""{ExamplePlugInId}"" plugInDisplayName=""Mark steel parts"" />
  </Command>
</CaxFileFormat>");
                var recipe = (CadScriptDocument)CadScriptDocument.OpenRecipeFile(cax, false, out string error, new ProgressTracker());
                // The document is attached after opening, so the plug-in runs on these two parts.
                recipe.CadDocument = DocumentWithParts(out ICadPart steel, out ICadPart brass);

                IScriptOutputArgs result = recipe.ExecuteScript(new ProgressTracker(), recipe);

                Assert.True(result.Success, result.ErrorMessage);
                // A separate SdkApi reads what the plug-in stored: one steel part counted, Finish
                // set on the Bolt and null on the Nut, and a marker annotation on the root
                // assembly tagged with action 601.
                var api = new SdkApi(recipe.CadDocument, recipe, 999);
                Assert.Equal(1, api.GetWorkspaceAttribute("Steel Parts"));
                Assert.Equal("Galvanized", api.GetEntityAttribute(SdkEntityHandle.CreateEntityHandle(steel.Id, steel.TypeOfEntity), "Finish"));
                Assert.Null(api.GetEntityAttribute(SdkEntityHandle.CreateEntityHandle(brass.Id, brass.TypeOfEntity), "Finish"));
                Assert.Contains(recipe.CadDocument.GetProduct().RootAssembly.GdtAnnotations, g => g.Name == "Steel parts marker" && g.ActionId == 601);
            }
        }

        [Fact]
        public void RemoveMyAttributesRemovesOnlyThePlugInsOwn()
        {
            CadDocument document = DocumentWithParts(out ICadPart steel, out _);
            var recipe = new CadScriptDocument { CadDocument = document };
            // The two callers differ only in the number passed last. Attributes set through 700
            // are removed by its RemoveMyAttributes, while 701's workspace attribute and the
            // imported Material stay.
            var mine = new SdkApi(document, recipe, 700);
            var others = new SdkApi(document, recipe, 701);
            var steelHandle = SdkEntityHandle.CreateEntityHandle(steel.Id, steel.TypeOfEntity);
            mine.SetWorkspaceAttribute("Checked By", "plug-in 700");
            mine.SetEntityAttribute(steelHandle, "Coating", "Zinc");
            others.SetWorkspaceAttribute("Reviewed By", "plug-in 701");

            mine.RemoveMyAttributes();

            // Throws<Exception> demands exactly Exception for the removed workspace attribute;
            // ThrowsAny also accepts derived types for the removed entity attribute.
            Assert.Throws<Exception>(() => others.GetWorkspaceAttribute("Checked By"));
            Assert.ThrowsAny<Exception>(() => others.GetEntityAttribute(steelHandle, "Coating"));
            Assert.Equal("plug-in 701", others.GetWorkspaceAttribute("Reviewed By"));
            Assert.Equal("Steel", others.GetEntityAttribute(steelHandle, "Material"));
        }

        [Fact]
        public void OccurrenceHandlesAreConvertedToTheirComponentsAndInstances()
        {
            CadDocument document = DocumentWithParts(out ICadPart steel, out ICadPart brass);
            var api = new SdkApi(document, new CadScriptDocument { CadDocument = document }, 700);
            ISdkEntityHandle[] occurrences = document.GetProduct().AllEntities.OfType<ICadPartOccurrence>()
                .Select(o => (ISdkEntityHandle)SdkEntityHandle.CreateEntityHandle(o.Id, o.TypeOfEntity)).ToArray();

            // Both part occurrences are converted twice. The ids are compared sorted because the
            // result order is not asserted.
            ISdkEntityHandle[] components = api.ConvertEntityHandles(occurrences, SdkEntityType.Component);
            ISdkEntityHandle[] instances = api.ConvertEntityHandles(occurrences, SdkEntityType.ComponentInstance);

            Assert.Equal(new[] { steel.Id, brass.Id }.OrderBy(i => i), components.Select(h => (int)h.PrimaryId).OrderBy(i => i));
            Assert.Equal(document.GetProduct().Instances.Select(i => i.Id).OrderBy(i => i), instances.Select(h => (int)h.PrimaryId).OrderBy(i => i));
        }

        [Fact]
        public void FindObjectsByLocationPicksOnlyAmongTheGivenEntities()
        {
            CadDocument document = DocumentWithParts(out ICadPart steel, out ICadPart brass);
            // Steel spans x 0..1 and brass x 5..6. From (1.5, 0.5, 0.5), steel is 0.5 away and
            // brass is 5 - 1.5 = 3.5 away, since y and z lie inside both boxes.
            steel.BBox = new BBox(new Vector3d(0, 0, 0), new Vector3d(1, 1, 1));
            brass.BBox = new BBox(new Vector3d(5, 0, 0), new Vector3d(6, 1, 1));
            var api = new SdkApi(document, new CadScriptDocument { CadDocument = document }, 700);
            var nearSteel = new Selmevex.CoreSdkApi.Math.SdkVertex3D(1.5, 0.5, 0.5);

            // Only the brass handle is given, so the nearer steel part must not appear even though
            // it lies within radius 10.
            var found = api.FindObjectsByLocation(new ISdkEntityHandle[] { SdkEntityHandle.CreateEntityHandle(brass.Id, brass.TypeOfEntity) }, nearSteel, 10f);

            Assert.Equal(new[] { brass.Id }, found.Keys.Select(h => (int)h.PrimaryId));
            // The distance 3.5 is compared to 3 decimal places.
            Assert.Equal(3.5f, found.Values.Single(), 3);
        }

        [Fact]
        public void APlugInActionWhosePlugInIsNotLoadedStopsTheRun()
        {
            var recipe = new CadScriptDocument { CadDocument = new CadDocument() };
            var args = (IExecutePlugInCmdArgs)recipe.NewCommand(Selmevex.Core.Framework.Utility.ECadCommandType.ExecutePlugIns).CreateCommandArgs();
            // A fresh Guid matches no loaded plug-in, so the run must fail with a message naming
            // the display name in parentheses.
            args.PlugInId = Guid.NewGuid();
            args.PlugInDisplayName = "Missing";
            recipe.AddCommandArg(args);

            IScriptOutputArgs result = recipe.ExecuteScript(new ProgressTracker(), recipe);

            Assert.False(result.Success);
            Assert.Contains("(Missing) was not loaded!", result.ErrorMessage);
        }
    }
}
