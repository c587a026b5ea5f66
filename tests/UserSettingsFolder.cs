using System;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Tests
{
    /// <summary>
    /// User settings kept in a folder of the test's own while it lives: Mono keeps them under
    /// XDG_DATA_HOME. Settings are saved (other tests may have turned saving off); both are put
    /// back afterwards.
    /// </summary>
    public sealed class UserSettingsFolder : IDisposable
    {
        private readonly TestFolder folder = new TestFolder();
        private readonly string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly bool persisted = CoreApplicationSettingsPersistenceSettingSingleton.Instance.IsPersistenceEnabled;

        public UserSettingsFolder()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder.Path);
            CoreApplicationSettingsPersistenceSettingSingleton.Instance.IsPersistenceEnabled = true;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            CoreApplicationSettingsPersistenceSettingSingleton.Instance.IsPersistenceEnabled = persisted;
            folder.Dispose();
        }
    }
}
