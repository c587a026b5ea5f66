/*
 * Preference entries as an array, plus lookup of one value by key.
 */
namespace Selmevex.Core.Framework.Preferences
{
    public interface IPreferences
    {
        IPreferenceEntry[] PreferenceEntries { get; }

        object GetPreference(string key);
    }
}
