using System;
using System.Collections.Generic;
using System.Drawing;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation;
using Xunit;

namespace Selmevex.Tests.Workstation
{
    /// <summary>
    /// What the Workstation's start reads: its preferences, which its window saves when it
    /// closes, and its command line. The window itself is WPF and does not load here.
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

        /// <summary>
        /// The window reads the process's command line as this test does. The program's own path
        /// is no argument of it: here, where the path starts with "/", it was logged as an unknown
        /// switch (under Windows it became the file to open).
        /// </summary>
        [Fact]
        public void TheProgramsOwnPathIsNoArgumentOfItsCommandLine()
        {
            var logged = new LogRecorder();
            LoggingDocument.Instance.SetApplicationType(LoggingApplicationType.SpawnedProcess);
            LoggingDocument.Instance.SetLoggingTransport(logged);
            try
            {
                new ApplicationCommandLine();
            }
            finally
            {
                LoggingDocument.Instance.SetLoggingTransport(null);
                LoggingDocument.Instance.SetApplicationType(LoggingApplicationType.Run);
            }
            Assert.Empty(logged.Messages);
        }

        private sealed class LogRecorder : ILoggingTransport
        {
            public List<string> Messages { get; } = new List<string>();
            public void TransportLogMessage(LoggingLevel level, string topic, string message) => Messages.Add(message);
        }
    }
}
