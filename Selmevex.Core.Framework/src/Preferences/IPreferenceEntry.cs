/*
 * A key paired with an untyped value that readers must cast.
 */
namespace Selmevex.Core.Framework.Preferences
{
    public interface IPreferenceEntry
    {
        string Key { get; set; }
        object Value { get; set; }
    }
}
