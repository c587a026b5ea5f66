using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// This is an interface for pass-through visiting of recipe files.
    /// The idea here is to have a generic way of parsing recipes without actually
    /// having to deserialize an entire Scene object that could have version
    /// compatibility issues when the recipe file stays the same.
    /// </summary>
    public interface IRecipeVisitor
    {
        /// <summary>
        /// Each visit passes the current value plus a callback, so a visitor may rewrite the value
        /// in the recipe without deserializing the scene.
        /// </summary>
        void VisitImportExportAction(ActionInfo actionInfo, FormatId specifiedFormatId, string filename,
            System.Action<string> updateFilenameFunc);

        /// <summary>
        /// For a preference that holds a single filename; the format id gives context for the
        /// owning action.
        /// </summary>
        void VisitFilenamePreference(ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute preferenceKey,
            string filename, System.Action<string> updateFilenameFunc);

        /// <summary>
        /// The callback replaces the whole list at once rather than updating single entries.
        /// </summary>
        void VisitArrayOfFilenamesPreference(ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute preferenceKey,
            IEnumerable<string> filenames, System.Action<IEnumerable<string>> updateFilenamesFunc);

        /// <summary>
        /// Like the filename array visit, but for preferences whose items are not filenames.
        /// </summary>
        void VisitArrayPreference(ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute preferenceKey,
            IEnumerable<string> items, System.Action<IEnumerable<string>> updateItemsFunc);

        /// <summary>
        /// Catch-all for scalar preferences; T is the preference value type.
        /// </summary>
        void VisitSimplePreference<T>(ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute preferenceKey, T value,
            System.Action<T> updateValueFunc);
    }
}
