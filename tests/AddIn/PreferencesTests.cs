using System;
using System.Linq;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Solidworks.Addin;
using Xunit;

namespace Selmevex.Tests.AddIn
{
    /// <summary>
    /// Mono keeps user settings under XDG_DATA_HOME: each test points it at a folder of its own.
    /// Mono writes a setting that was read but not set as empty, so the tests save set values only.
    /// </summary>
    public sealed class PreferencesTests : IDisposable
    {
        private readonly UserSettingsFolder settings = new UserSettingsFolder();

        public void Dispose() => settings.Dispose();

        [Fact]
        public void TheSectionOrderIsKeptInThePreferences()
        {
            var preferences = new AddInPreferences();
            var order = new ObjectOrderViewModel();
            order.InitFromString(preferences.ObjectOrder);
            SectionDetails objects = order.ObjectOrder.Single(s => s.SectionId == PdfSectionId.Objects);
            order.ObjectOrder.Remove(objects);
            order.ObjectOrder.Insert(0, objects);
            objects.Attach = true;

            preferences.ObjectOrder = order.ToString();
            preferences.Save();
            var read = new ObjectOrderViewModel();
            read.InitFromString(new AddInPreferences().ObjectOrder);

            Assert.Equal("Objects,True,True;TitleBlock,False,True;Template,False,True;BomTables,False,True;ExternalContent,False,True;", read.ToString());
        }
    }
}
