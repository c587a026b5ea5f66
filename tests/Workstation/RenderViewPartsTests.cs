using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// The 3D view (RenderView) does not load under Mono, which has no WPF; these test what it
    /// hands its picks and camera to.
    /// </summary>
    public class RenderViewPartsTests
    {
        [Fact]
        public void AFaceIsSelectedByItsPartOccurrenceAndPidAndAPickedGdtByItsOwner()
        {
            var document = new CadDocument();
            ICadPart part = document.GetProduct().CreateCadPart();

            ISelectedItem face = new SelectedFaceItem(12, new CadDocVizFace(part, 7, null, false, null));
            ISelectedItem gdt = new SelectedChildOccurrenceItem(EntityType.GdtOccurrence, 12, 40);

            Assert.True(face.HasFaceInfo);
            Assert.Equal(new[] { part.Id, 12, 7 }, new[] { face.EntityId, face.ParentOccurrenceId, face.Pid });
            Assert.Equal(EntityType.Face, face.TypeOfEntity);
            Assert.False(gdt.HasFaceInfo);
            Assert.Equal(new[] { 40, 12 }, new[] { gdt.EntityId, gdt.ParentOccurrenceId });
            Assert.False(new SelectedItem(EntityType.PartOccurrence, 12).HasFaceInfo);
        }

        [Fact]
        public void EachCameraReadGetsSettingsOfItsOwnSoAMovedCameraIsSeenAsChanged()
        {
            var factory = new CameraSettingsFactory();
            ICameraSettings shown = factory.CreateCameraSettings();
            ICameraSettings wanted = factory.CreateCameraSettings();

            Assert.True(shown.EqualsExact(wanted));
            wanted.Position = new Vector3d(0, 0, 10);

            Assert.False(shown.EqualsExact(wanted));
        }
    }
}
