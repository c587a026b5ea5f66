/*
 * Checks the product-structure tree provider and the render controller's playing of animations
 * over a product of a bracket and a bolt, built anew for each test. The tree test feeds the
 * provider a delete update and then a visibility change made while updates are paused, counting
 * calls to its update callback. The render test builds a named view and a frame by hand and plays
 * the frame on a renderer that records the camera, the shown ids and the placements.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Workstation.Controllers;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// The product-structure tree's objects and the 3D view's playing of animations, over a
    /// document of a bracket and a bolt.
    /// </summary>
    public class TreeAndRenderTests
    {
        private readonly CadDocument document = new CadDocument();
        private readonly ICadProduct product;

        public TreeAndRenderTests()
        {
            product = TestProducts.WithParts(document, "Bracket", "Bolt");
        }

        /// <summary>
        /// Finds the occurrence, not deleted, whose component has the given name; Single throws if
        /// there is none or more than one.
        /// </summary>
        private ICadComponentOccurrence Occurrence(string name) => product.OccurrencesNotDeleted.Single(o => o.DagComponent.Name == name);

        [Fact]
        public void TheTreeTakesWhatThe3DViewHidesAnAssemblyIsPartlyShownAndHeldUpdatesComeAtTheEnd()
        {
            // The document is set on the factory's shared instance before the provider is built.
            CoreToolkitFactory.Instance.SetCadDocument(document);
            int updates = 0;
            // The callback only counts how often the provider reports an update.
            var provider = new TreeObjectProvider(new StandInTreeControl(), new BasicSelection(), new StandInTreeControl(), () => updates++);
            // A Delete action on the Bolt's component makes one update and puts a sticker on the
            // Bolt's tree object.
            provider.Update(new List<KeyValuePair<ICadEntity, ECadCommandType>> { new KeyValuePair<ICadEntity, ECadCommandType>(Occurrence("Bolt").DagComponent, ECadCommandType.Delete) });
            Assert.Equal(1, updates);
            Assert.True(((TreeObject)provider.GetTreeObject(Occurrence("Bolt").Id)).HasSticker);

            // While updates are paused, the visibility change does not call back;
            // ResumeTreeUpdates delivers the held update and takes the count from 1 to 2.
            provider.PauseTreeUpdates();
            provider.UpdateVisibility(new Dictionary<int, EHideFlag> { { Occurrence("Bolt").Id, EHideFlag.Hidden } });
            Assert.Equal(1, updates);
            provider.ResumeTreeUpdates();

            Assert.Equal(2, updates);
            // With Bolt hidden and Bracket shown, the root reads Partial and only Bracket is left
            // among the visible ids.
            Assert.Equal(EHideFlag.Partial, provider.GetTreeObject(product.RootOccurrence.Id).Visibility);
            Assert.Equal(new[] { Occurrence("Bracket").Id }, provider.GetVisibleOrPartiallyVisiblePartOccurrenceIdsOrGdtOccurrenceIdsOrSupplementalGeometryOccurrenceIds());
        }

        [Fact]
        public void APlayedFrameShowsItsSceneAtOnceAndMovesItsOccurrencesOverItsTime()
        {
            var renderer = new StandInRenderer();
            var controller = new RenderController(renderer, new StandInAppController(new CadScriptDocument { CadDocument = document }));
            var moved = new Matrix4x4();
            // The placement moves 10 along Z, and the view's camera sits at Y = -5.
            moved.SetTranslate(new Vector3d(0, 0, 10));
            var view = new NamedView("Lift", RenderMode.Solid, 0, document, null) { Position = new Vector3d(0, -5, 0) };
            view.AddEntityToShow(Occurrence("Bolt").Fingerprint);
            view.AddPlacement(Occurrence("Bolt").Fingerprint, new PlacementInfo(moved, new Matrix4x4(), new Matrix4x4(), new Matrix4x4()));
            // The frame's Time is 2.
            var frame = new EvaluatedAnimationFrame(new AnimationFrame(view) { Time = 2 }, view, new EvaluatedNamedView(view, document, null), product, null);

            controller.StartAnimation(null);
            // Updating at 0.5 is expected to give Z = 2.5, which is 0.5 / 2 × 10, while camera and
            // shown ids are applied in full at once.
            controller.UpdateAnimation(frame, 0.5, null, true);

            Assert.True(renderer.ChangingView);
            Assert.Equal(-5, renderer.CameraSettings.Position.Y);
            Assert.Equal(new[] { Occurrence("Bolt").Id }, renderer.Shown);
            Assert.Equal(2.5, renderer.Placements[Occurrence("Bolt").Id].GetTranslate().Z, 6);
            // Stopping clears ChangingView on the renderer.
            controller.StopAnimation(true);
            Assert.False(renderer.ChangingView);
        }
    }
}
