using System;
using System.IO;
using Selmevex.Core.Solidworks.Addin;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Xunit;

namespace Selmevex.Tests.AddIn
{
    public class AddInTests
    {
        [Fact]
        public void ConnectIsRefusedWithoutTheLicenceAndSaysSo()
        {
            // Console output is captured so the refusal message can be compared exactly. The
            // finally block puts the old writer back even when the assertion fails, so later tests
            // do not write into this StringWriter.
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.False(new QuasaRix().ConnectToSW(null, 1));
            }
            finally
            {
                Console.SetOut(console);
            }
            // Exactly one line is expected: the message followed by a single newline.
            Assert.Equal("Core SolidWorks Add-in license could not be obtained." + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void AnAssemblyIsFollowedUntilItClosesAndItsResolvedComponentsOnce()
        {
            var addin = new QuasaRix();
            var assembly = new AssemblyDocument();
            var part = new PartDocument();
            addin.AttachModelDocEventHandler(assembly);

            // A second notice for the same part must not attach a second handler (that would throw).
            assembly.RaiseComponentStateChange(new Component2("Bolt-1", part), swComponentSuppressionState_e.swComponentResolved, swComponentSuppressionState_e.swComponentFullyResolved);
            // A change from FullyResolved to Resolved also names the already followed part. The
            // part must stay followed after it.
            assembly.RaiseComponentStateChange(new Component2("Bolt-2", part), swComponentSuppressionState_e.swComponentFullyResolved, swComponentSuppressionState_e.swComponentResolved);
            // Nut-1 is not loaded, so GetModelDoc returns null. HasOpenDoc(null) being false shows
            // nothing was recorded for it.
            assembly.RaiseComponentStateChange(new Component2("Nut-1", null), swComponentSuppressionState_e.swComponentFullyResolved, swComponentSuppressionState_e.swComponentResolved);
            Assert.True(addin.HasOpenDoc(part));
            Assert.False(addin.HasOpenDoc(null));

            // Close raises DestroyNotify(0). The Washer-1 notice after it must be ignored, while
            // the part resolved earlier stays followed.
            assembly.Close();
            var later = new PartDocument();
            assembly.RaiseComponentStateChange(new Component2("Washer-1", later), swComponentSuppressionState_e.swComponentResolved, swComponentSuppressionState_e.swComponentFullyResolved);

            Assert.False(addin.HasOpenDoc(assembly));
            Assert.False(addin.HasOpenDoc(later));
            Assert.True(addin.HasOpenDoc(part));
        }

        [Fact]
        public void BehindTheLicenceTheHostsActiveDocumentsAreFollowedUntilDisconnect()
        {
            var host = new SldWorks();
            var assembly = new AssemblyDocument();
            // The assembly is already active before the add-in attaches, so AttachToHost itself
            // has to pick it up.
            host.Activate(assembly);
            var addin = new QuasaRix();
            addin.AttachToHost(host);
            Assert.True(addin.HasOpenDoc(assembly));

            var part = new PartDocument();
            assembly.RaiseComponentStateChange(new Component2("Bolt-1", part), swComponentSuppressionState_e.swComponentResolved, swComponentSuppressionState_e.swComponentFullyResolved);
            var drawing = new PartDocument();
            // Each Activate raises ActiveDocChangeNotify. Switching to the drawing and back to the
            // assembly must add the drawing without dropping the part resolved in the assembly.
            host.Activate(drawing);
            host.Activate(assembly);
            Assert.True(addin.HasOpenDoc(part));
            Assert.True(addin.HasOpenDoc(drawing));

            // After disconnect, a newly activated document is not followed and the earlier
            // assembly is dropped.
            addin.DisconnectFromSW();
            var later = new PartDocument();
            host.Activate(later);
            Assert.False(addin.HasOpenDoc(later));
            Assert.False(addin.HasOpenDoc(assembly));
        }

        [Fact]
        public void DisconnectStopsFollowingEveryDocument()
        {
            var addin = new QuasaRix();
            var assembly = new AssemblyDocument();
            var part = new PartDocument();
            addin.AttachModelDocEventHandler(assembly);
            // A part is attached directly as well, so disconnect has to release both kinds of
            // document.
            addin.AttachModelDocEventHandler(part);

            Assert.True(addin.DisconnectFromSW());
            var later = new PartDocument();
            assembly.RaiseComponentStateChange(new Component2("Bolt-1", later), swComponentSuppressionState_e.swComponentResolved, swComponentSuppressionState_e.swComponentFullyResolved);

            Assert.False(addin.HasOpenDoc(assembly));
            Assert.False(addin.HasOpenDoc(part));
            Assert.False(addin.HasOpenDoc(later));
        }
    }
}
