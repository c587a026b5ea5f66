using System;
using System.Drawing;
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
        public void TheDefaultsAreReadAndChangedPreferencesSavedAndReloaded()
        {
            var preferences = new AddInPreferences();
            Assert.Equal(RecipeCreator.Scope.TopLevel, preferences.ExportGdtScope);
            Assert.Equal(RecipeCreator.Quality.Medium, preferences.ExportVisualizationMeshQuality);
            Assert.Equal(Color.FromArgb(200, 220, 240), preferences.SceneBackgroundColor);
            Assert.True(preferences.ToolbarVisible);
            Assert.Equal("", preferences.OutputPath);

            preferences.ExportGdtScope = RecipeCreator.Scope.All;
            preferences.ExportVisualizationMeshQuality = RecipeCreator.Quality.High;
            preferences.SceneBackgroundColor = Color.FromArgb(10, 20, 30);
            preferences.ToolbarVisible = false;
            preferences.Save();

            var read = new AddInPreferences();
            Assert.Equal(RecipeCreator.Scope.All, read.ExportGdtScope);
            Assert.Equal(RecipeCreator.Quality.High, read.ExportVisualizationMeshQuality);
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), read.SceneBackgroundColor.ToArgb());
            Assert.False(read.ToolbarVisible);
        }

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
