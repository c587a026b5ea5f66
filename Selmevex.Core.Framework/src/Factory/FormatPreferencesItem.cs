/*
 * A preferences entry that also records, fixed at construction, the FormatId of the format whose
 * category, name and settings it passes to PreferencesItem.
 */
namespace Selmevex.Core.Framework.Factory
{
    public class FormatPreferencesItem : PreferencesItem
    {
        public FormatPreferencesItem(string category, string name, Selmevex.Core.Framework.Preferences.ICoreApplicationSettings preferences, Selmevex.Core.Framework.Formats.FormatId formatId) : 
            base (category, name, preferences)
        {
            this.FormatId = formatId;
        }

        public Selmevex.Core.Framework.Formats.FormatId FormatId { get; }
    }
}
