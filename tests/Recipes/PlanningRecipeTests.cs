/*
 * Builds a document with one Housing part whose feature control frame is its only GD&T node. On a
 * recipe it records a Material query carrying a characteristic-generation action, a parent and a
 * child inspection characteristic, a user-defined process plan with one step and its scene, and a
 * two-frame animation sequence. It then saves the recipe to plans.cax and opens it again. The copy
 * is attached to the same document and its process and inspection planning are run. The assertions
 * then compare the product's plans and the copy's own query, table and animations with what was
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;

namespace Selmevex.Tests.Recipes
{
    /// <summary>
    /// A recipe with a query that generates inspection characteristics, an inspection plan, a
    /// process plan and an animation sequence, written to a .cax file and read back, over a
    /// document with a housing part that has a feature control frame.
    /// </summary>
    public class PlanningRecipeTests
    {
        [Fact]
        public void QueriesPlansAndAnimationsWrittenAndReadBackGiveTheDocumentTheSamePlans()
        {
            // The root assembly has to exist before the instance is added to it, and the
            // occurrence tree is rebuilt only after that. Only then can the single part occurrence
            // and its single GD&T node be picked with Single().
            var document = new CadDocument();
            ICadProduct product = document.GetProduct();
            product.CreateRootAssembly();
            ICadPart part = product.CreateCadPart();
            part.Name = "Housing";
            var gdt = part.CreateCadGdtAnnotation("fcf", GdtType.FeatureControlFrame);
            gdt.Name = "Position";
            part.AddGdt(gdt);
            ICadInstance instance = product.CreateCadInstance();
            instance.ReferencedEntity = part;
            instance.Name = "Housing";
            product.RootAssembly.AddInstance(instance);
            product.RebuildOccurrenceTree();
            var housing = product.Occurrences.OfType<ICadPartOccurrence>().Single();
            var position = housing.GdtNodes.Single();
            // Translation of (0, 0, 5); the read-back scene placement and animation frame
            // placement are each expected to report Z = 5.
            var moved = new Matrix4x4();
            moved.SetTranslate(new Vector3d(0, 0, 5));
            // Position (1, 2, 3): every later camera check reads back Z = 3.
            var camera = new CameraSettings { Position = new Vector3d(1, 2, 3) };

            var recipe = new CadScriptDocument { CadDocument = document };
            var expression = new QueryExpression();
            expression.AddGroup();
            // Matches component-type objects whose Material attribute equals Steel; the read-back
            // query must compare equal to this same expression.
            expression.AddToken(new QueryToken { ObjectTypeId = StandardDynamicObjectTypes.ComponentType.Id, Lbaid = new LateBindingAttributeId(AttributeDataConnectorId.InvalidId, "Material"), Operator = QueryOperator.Equals, SearchText = "Steel" });
            var query = new QueryCmdArgs(CadCommandNames.QueryCmd) { Name = "Steel", Query = expression, LogNumberOfResults = true };
            recipe.AddCommandArg(query);
            // Attaches the characteristic-generation settings as an action of the query; the copy
            // returns them through GetActions with ECadCommandType.QueryRecipe.
            recipe.ApplyOrUpdateActionsOnQuery(query, product, new ProgressTracker(),
                new GenerateInspectionCharacteristicCmdArgs(CadCommandNames.GenerateInspectionCharacteristicCmd) { InspectionClass = "Critical", SplitIntoChildCharacteristics = true, IsRequirementTextEnabled = true, RequirementText = "{{{ Zone }}}" });
            // Of these details, the unit "mm", the key-characteristic flag and the note "note" are
            // the ones checked on the read-back child.
            var details = new InspectionPlanningDetails("Position", "Major", "1", "1.1", "0.9", "0.1", "0.1", "mm", true, "note", "text");
            var plan = recipe.GetInspectionPlanningCmdArgs(true);
            // Guid.Empty makes this a top-level characteristic, and the Guid it returns parents
            // the next one. Fragment index -1 here and 1 below are expected back in this order,
            // numbered "1" and "1.1".
            Guid parent = plan.AddInspectionCharacteristic(Guid.Empty, new[] { new InspectionPlanningRecordAssociation(position.Fingerprint, -1) }, details, camera);
            plan.AddInspectionCharacteristic(parent, new[] { new InspectionPlanningRecordAssociation(position.Fingerprint, 1) }, details, camera);
            // Selects the user-defined table, so the row added next defines the Assemble step that
            // the assignment, the scene and the animation binding all refer to.
            recipe.SetProcessPlanTableId(ProcessPlanningInfo.UserDefinedProcessPlanId, false);
            recipe.ProcessPlanningUserDefinedTable.Rows.Add("Assemble", "1", "Put it together");
            recipe.AssignToProcessStep("Assemble", housing, true);
            // Scene for the step: the camera, the GD&T node as the visible child, and housing
            // moved by Z 5 and coloured with green 0.5. Each of these is checked after the read
            // back.
            recipe.ChangeProcessStepSceneInfo("Assemble", new ProcessStepEvaluatedAdditionalSceneInfo(camera, new ICadChildOccurrence[] { position },
                new[] { new KeyValuePair<ICadComponentOccurrence, PlacementInfo>(housing, new PlacementInfo(moved, new Matrix4x4(), new Matrix4x4(), new Matrix4x4())) },
                new[] { new KeyValuePair<ICadPartOccurrence, Color4f>(housing, new Color4f(1f, 0.5f, 0f, 1f)) }));
            var view = new NamedView("Frame 1", RenderMode.Shaded, 0, document, null);
            view.AddEntityToShow(housing.Fingerprint);
            // The first and third matrices both carry the Z 5 translation; the read-back
            // AnimationPlacement is expected at Z 5.
            view.AddPlacement(housing.Fingerprint, new PlacementInfo(moved, new Matrix4x4(), new Matrix4x4(moved), new Matrix4x4()));
            view.CopySettingsFrom(camera);
            var sequenceId = AnimationSequenceId.NewId();
            // The null second frame is kept through the round trip: the read-back sequence must
            // still count 2 frames with a null second one. The KeyCellBinding ties the sequence to
            // the Assemble row.
            recipe.AddAnimationSequence(new AnimationSequence(sequenceId, "Assembly", new ObservableCollection<IAnimationFrame> { new AnimationFrame(view) { Time = 2.5, UseThisCamera = true }, null },
                new KeyCellBinding("Step", "Assemble")), product);

            using (var folder = new TestFolder())
            {
                Assert.True(recipe.SaveRecipeFile(folder.File("plans.cax"), new ProgressTracker()));
                // An empty error string is the success signal checked next.
                var copy = (CadScriptDocument)CadScriptDocument.OpenRecipeFile(folder.File("plans.cax"), false, out string error, new ProgressTracker());
                Assert.Equal("", error);
                // Attaching the original document lets the read-back plans resolve to the same
                // occurrence objects, which the Assert.Same checks rely on.
                copy.CadDocument = document;
                // The assertions below read the product's ProcessPlanning and InspectionPlanning
                // after these two calls on the copy.
                copy.ExecuteProcessPlanningCommand();
                copy.ForceInspectionPlanningRefresh();

                var readQuery = copy.Queries.Single();
                var generation = (IGenerateInspectionCharacteristicCmdArgs)readQuery.GetActions(ECadCommandType.QueryRecipe).Single();
                Assert.Equal(("Steel", true, expression), (readQuery.Name, readQuery.LogNumberOfResults, readQuery.Query));
                Assert.Equal(("Critical", true, true, "{{{ Zone }}}"), (generation.InspectionClass, generation.SplitIntoChildCharacteristics, generation.IsRequirementTextEnabled, generation.RequirementText));

                var characteristics = product.InspectionPlanning.InspectionPlan.ToArray();
                Assert.True(copy.GetInspectionPlanningCmdArgs(false).IsAutomation);
                // Expected order and numbering: parent "1" with fragment -1, then child "1.1" with
                // fragment 1. Both must link to the one GD&T node.
                Assert.Equal(new[] { ("1", -1), ("1.1", 1) }, characteristics.Select(c => (c.Number, c.DetailedAssociations.Single().EntityFragmentIndex)));
                Assert.All(characteristics, c => Assert.Same(position, c.Associations.Single()));
                Assert.Equal(("mm", true, "note"), (characteristics[1].Details.UnitDescription, characteristics[1].Details.IsKeyCharacteristic, characteristics[1].Details.SpecialNote));
                Assert.Equal(3, characteristics[1].CameraSettings.Position.Z);

                var processPlan = product.ProcessPlanning;
                var scene = processPlan.GetAdditionalSceneInfo("Assemble");
                Assert.Equal(ProcessPlanningInfo.UserDefinedProcessPlanId, processPlan.ProcessPlanAttributeId);
                Assert.Equal(new object[] { "Assemble", "1", "Put it together" }, copy.ProcessPlanningUserDefinedTable.Rows[0].ItemArray);
                Assert.Equal(new[] { Tuple.Create((ICadComponentOccurrence)housing, true) }, processPlan.GetStepAssignments("Assemble"));
                // One tuple holding camera Z 3, the visible child, the placement key, placement Z
                // 5 and colour G 0.5, all from the recorded scene.
                Assert.Equal((3d, position, housing, 5d, 0.5f), (scene.CameraSettings.Position.Z, scene.VisibleChildOccurrences.Single(), scene.PlacementInfo.Single().Key,
                    scene.PlacementInfo.Single().Value.Placement.GetTranslate().Z, scene.ColorInfo.Single().Value.G));

                var sequence = copy.Animations.Single();
                var frame = sequence.Frames[0];
                // The count of 2 includes the null frame.
                Assert.Equal((sequenceId, "Assembly", new KeyCellBinding("Step", "Assemble"), 2), (sequence.Id, sequence.Name, sequence.WorkInstructionBinding, sequence.Frames.Count));
                Assert.Null(sequence.Frames[1]);
                Assert.Equal(("Frame 1", 2.5, true, 3d), (frame.ContainedViewName, frame.Time, frame.UseThisCamera, frame.ContainedView.Position.Z));
                Assert.Equal(new[] { housing.Fingerprint }, frame.ContainedView.EntitiesToShow);
                Assert.Equal(5, frame.ContainedView.GetPlacement(housing.Fingerprint).AnimationPlacement.GetTranslate().Z);
            }
        }
    }
}
