using System;
using System.Drawing;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// What the Workstation's start reads: its preferences, which its window saves when it
    /// closes. The window itself is WPF and does not load here.
    /// </summary>
    public class WorkstationStartTests
    {
        /// <summary>
        /// Mono keeps user settings under XDG_DATA_HOME, here a folder of the test's own.
        /// </summary>
        [Fact]
        public void ThePreferencesTheWindowSavesAreReadBackAtTheNextStart()
        {
            using (new UserSettingsFolder())
            {
                var saved = new CoreIdePreferences
                {
                    IdeWindowState4 = "Maximized",
                    IdeLocation = new Point(40, 30),
                    IdeSize = new Size(1024, 700),
                    BarAndDockLayout5 = "<Layout><Item Name=\"ViewQueryPanelGroup\" Type=\"LayoutGroup\" Closed=\"false\" /></Layout>",
                    ProductStructureColumns = "PostDeleteUseCount;FaceCount",
                    SelectedCadCommandName = "InspectionPlanningCmd",
                    SelmevexCoreServerUrl = new Uri("http://127.0.0.1:5180"),
                    Password = "geheim",
                    PlacementWidgetSize = PlacementWidgetScreenSize.Sixty,
                };
                saved.SetCustomColors(new[] { Color.FromArgb(255, 10, 20, 30) });
                saved.Save();

                var read = new CoreIdePreferences();

                Assert.Equal("Maximized", read.IdeWindowState4);
                Assert.Equal(new Point(40, 30), read.IdeLocation);
                Assert.Equal(new Size(1024, 700), read.IdeSize);
                Assert.Equal(saved.BarAndDockLayout5, read.BarAndDockLayout5);
                Assert.Equal("PostDeleteUseCount;FaceCount", read.ProductStructureColumns);
                Assert.Equal("InspectionPlanningCmd", read.SelectedCadCommandName);
                Assert.Equal(new Uri("http://127.0.0.1:5180"), read.SelmevexCoreServerUrl);
                Assert.Equal("geheim", read.Password);
                Assert.NotEqual("geheim", read.EncryptedPassword);
                Assert.Equal(PlacementWidgetScreenSize.Sixty, read.PlacementWidgetSize);
                Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), read.GetCustomColors()[0].ToArgb());
            }
        }
    }
}
