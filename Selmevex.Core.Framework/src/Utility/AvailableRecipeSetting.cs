using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// One overridable value found in a recipe. SequenceNumber tells apart repeated occurrences of
    /// the same action type and format.
    /// </summary>
    public class AvailableRecipeSetting
    {
        public AvailableRecipeSetting(ActionInfo actionInfo, FormatId formatId, int sequenceNumber, string settingName,
            object settingValue)
        {
            ActionInfo = actionInfo;
            FormatId = formatId;
            SequenceNumber = sequenceNumber;
            SettingName = settingName;
            SettingValue = settingValue;
        }

        public ActionInfo ActionInfo { get; }
        public FormatId FormatId { get; }
        public int SequenceNumber { get; }
        public string SettingName { get; }
        public object SettingValue { get; }
    }

    /// <summary>
    /// The purpose of this recipe visitor is simply to find all settings that are contained within the recipe so that they can be
    /// displayed to the caller.
    /// </summary>
    public class GetRecipeSettingsVisitor : IRecipeVisitor
    {
        /// <summary>
        /// Settings collect in the order they are visited. Nothing in this class clears the list,
        /// so one instance keeps adding across visits.
        /// </summary>
        private readonly List<AvailableRecipeSetting> settings = new List<AvailableRecipeSetting>();

        /// <summary>
        /// This tracks how many times a particular action has appeared in the recipe with the given settings.  It needs to be reset before
        /// traveling a recipe to get a list.
        /// </summary>
        private readonly ActionSequenceNumberTracker actionSequenceNumberTracker = new ActionSequenceNumberTracker();

        public void VisitImportExportAction(ActionInfo actionInfo, FormatId specifiedFormatId, string filename,
            Action<string> updateFilenameFunc)
        {
            // A multi-file encoded name is expanded into one entry per file plus a '|' joined
            // entry under FileKey. A single name is stored under FileKey directly.
            if (MultiFilenameHelpers.IsMultiFileEncodedString(filename))
            {
                VisitArrayPreferencePrivate(actionInfo, specifiedFormatId, FindAndReplaceRecipeVisitor.FileKey,
                    MultiFilenameHelpers.DecodeMultipleFilenames(filename).Select(fn => fn),
                    FindAndReplaceRecipeVisitor.FileItemKey);
            }
            else
            {
                FoundItem(actionInfo, specifiedFormatId, FindAndReplaceRecipeVisitor.FileKey, filename);
            }
        }

        public void VisitFilenamePreference(ActionInfo actionInfo, FormatId specifiedFormatId,
            PreferenceKeyAttribute preferenceKey, string filename, Action<string> updateFilenameFunc)
        {
            FoundItem(actionInfo, specifiedFormatId, preferenceKey, filename);
        }

        public void VisitArrayOfFilenamesPreference(ActionInfo actionInfo, FormatId specifiedFormatId,
            PreferenceKeyAttribute preferenceKey, IEnumerable<string> filenames, Action<IEnumerable<string>> updateFilenamesFunc)
        {
            VisitArrayPreferencePrivate(actionInfo, specifiedFormatId, preferenceKey, filenames,
                FindAndReplaceRecipeVisitor.FileItemKey);
        }

        public void VisitArrayPreference(ActionInfo actionInfo, FormatId specifiedFormatId,
            PreferenceKeyAttribute preferenceKey, IEnumerable<string> items, Action<IEnumerable<string>> updateItemsFunc)
        {
            VisitArrayPreferencePrivate(actionInfo, specifiedFormatId, preferenceKey, items,
                FindAndReplaceRecipeVisitor.ItemKey);
        }

        /// <summary>
        /// items is enumerated twice, once per item and once by Aggregate, so it must yield the
        /// same sequence each time.
        /// </summary>
        private void VisitArrayPreferencePrivate(ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute preferenceKey, IEnumerable<string> items, PreferenceKeyAttribute individualItemKey)
        {
            foreach (var item in items)
            {
                FoundItem(actionInfo, specifiedFormatId, individualItemKey, item);
            }

            // store the aggregated string as well.  Until we revisit how find & replace uses these strings, it will have to be good enough for display
            // purposes because the File is the most common usage of these.
            var aggregatedSettings = items.Aggregate("", (prev, current) => (string.IsNullOrEmpty(prev) ? "" : prev + "|") + current);
            // The aggregate joins items with '|': ["a","b"] gives "a|b". A leading empty item adds
            // no separator: ["","b"] gives "b".
            FoundItem(actionInfo, specifiedFormatId, preferenceKey, aggregatedSettings);
        }

        public void VisitSimplePreference<T>(ActionInfo actionInfo, FormatId specifiedFormatId,
            PreferenceKeyAttribute preferenceKey, T value, Action<T> updateValueFunc)
        {
            FoundItem(actionInfo, specifiedFormatId, preferenceKey, value);
        }

        /// <summary>
        /// Every found item asks the tracker for a sequence number keyed by action type, format and
        /// action id.
        /// </summary>
        private void FoundItem<T>(ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute settingName,
            T value)
        {
            settings.Add(
                new AvailableRecipeSetting(actionInfo, specifiedFormatId, actionSequenceNumberTracker.StoreAndGetSequenceNumber(actionInfo.ActionType, specifiedFormatId, actionInfo.ActionId), settingName.Key, value));
        }

        /// <summary>
        /// Returns a read-only view of all the settings that this visitor has "visited".
        /// </summary>
        public IEnumerable<AvailableRecipeSetting> AvailableSettings => settings.AsReadOnly();

        /// <summary>
        /// Generates a message the explains to the caller what settings are available that can be overridden, along with
        /// a recommended way (a JSON example) provide the settings to the {@see UpdateRecipeVisitor}
        /// </summary>
        public string FormatAvailableSettings(string recipeName)
        {
            var result = "Recipe '" + recipeName + "' contains the following settings that can be overridden:" + Environment.NewLine;
            foreach (var setting in AvailableSettings)
            {
                // Sequence number 1 is left out here and in the JSON, so only later occurrences
                // name it.
                var sequenceNumberString = setting.SequenceNumber == 1 ? "" : "sequenceNumber='" + setting.SequenceNumber.ToString(CultureInfo.InvariantCulture) + "' ";
                // InvalidId means no format, so the formatId part is omitted.
                var formatIdString = setting.FormatId == FormatId.InvalidId ? "" : $"formatId='{setting.FormatId}' ";
                result +=
                    FormattableString.Invariant($"   actionId='{setting.ActionInfo.ActionId}' actionType='{setting.ActionInfo.ActionType}' {formatIdString}{sequenceNumberString}optionKey='{setting.SettingName}' optionValue='{CoreApplicationSettings.ConvertValueToString(setting.SettingValue)}'{Environment.NewLine}");
            }
            result += Environment.NewLine;

            // Please Note: This comment is tied to the 2024.0 version of Core Interact8 in particular UpdateRecipeVisitor.cs and its processing of sequenceNubmers.  In the future, if the contract
            // changes this will require the same attention.
            result += Environment.NewLine;
            result +=
                "Here is the recommended way to specify new values for these settings - add the following, including the [] brackets to a .json file and reference the .json file on the command line (ex:  -recipeupdatefile mysettings.json):" +
                Environment.NewLine;
            result += FormatAvailableSettingsAsRecommendedJson();

            return result;
        }

        public string FormatAvailableSettingsAsRecommendedJson()
        {
            // we don't want find/replace information - we treat the container "file" preference books with the individual "file"s however when it
            // comes to the UI, we are goign to want to avoid the container and show the individual found/replaced items as discrete answers.
            var answers = AvailableSettings.Where(s => s.SettingName != FindAndReplaceRecipeVisitor.FileItemKey.Key &&
                                                       s.SettingName != FindAndReplaceRecipeVisitor.ItemKey.Key).ToArray();

            var lastSettingIndex = answers.Length - 1;
            var result = "{" + Environment.NewLine +
                "  \"update\": [" + Environment.NewLine;

            // Ignore null for sequenceNumber so that it doesn't even print those pieces.  This keeps the 2023.2 syntax 100% backward compatible.
            var jsonSerializerOptions = new System.Text.Json.JsonSerializerOptions
            {
                AllowTrailingCommas = false,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                WriteIndented = false
            };
            // The converter writes the fields in a fixed order and itself skips a null formatId or
            // sequenceNumber. Relaxed escaping leaves characters such as '+' and non-ASCII text
            // unescaped.
            jsonSerializerOptions.Converters.Add(new JsonSettingConverter());



            for (var index = 0; index <= lastSettingIndex; ++index)
            {
                var setting = answers[index];
                var jsonSetting = new JsonSetting
                {
                    actionType = setting.ActionInfo.ActionType.ToString(),
                    formatId = setting.FormatId == FormatId.InvalidId ? null : setting.FormatId.ToString(),
                    // Please Note: This comment is tied to the 2024.0 version of Core Interact8 in particular UpdateRecipeVisitor.cs and its processing of sequenceNubmers.  In the future, if the contract
                    // changes this will require the same attention.
                    sequenceNumber = setting.SequenceNumber == 1 ? (int?)null : setting.SequenceNumber,
                    optionKey = setting.SettingName,
                    replacementOptionValue = CoreApplicationSettings.ConvertValueToString(setting.SettingValue)
                };
                // A comma follows every entry except the last, keeping the array valid since
                // trailing commas are disallowed.
                result += "    " + System.Text.Json.JsonSerializer.Serialize(jsonSetting, jsonSerializerOptions) +
                    (index < lastSettingIndex ? "," : "") + Environment.NewLine;
            }

            result +=
                "  ]" + Environment.NewLine +
                "}";
            return result;
        }

        /// <summary>
        /// Simplistic and quick, conversion of the <see cref="AvailableSettings"/>
        /// into an array of <see cref="Selmevex.Core.Framework.WebService.RecipeSetting"/>
        /// </summary>
        public Selmevex.Core.Framework.WebService.RecipeSetting[] TransformAvailableSettingsToRecipeSettings()
        {
            // Unlike the JSON, a missing format gives an empty FormatId and SequenceNumber -1. "F"
            // writes flag names for the action type. SettingValue uses its own ToString rather
            // than ConvertValueToString.
            return AvailableSettings.Select(s =>
            {
                var noFormat = s.FormatId == FormatId.InvalidId;
                return new Selmevex.Core.Framework.WebService.RecipeSetting
                {
                    ActionId = s.ActionInfo.ActionId,
                    ActionType = s.ActionInfo.ActionType.ToString("F"),
                    FormatId = noFormat ? "" : s.FormatId.ToString(),
                    SequenceNumber = noFormat ? -1 : s.SequenceNumber,
                    SettingName = s.SettingName,
                    SettingValue = s.SettingValue.ToString()
                };
            }).ToArray();
        }


        #region InternalData
        private class JsonSetting
        {
            public string actionType { get; set; }
            public string formatId { get; set; }
            public int? sequenceNumber { get; set; }
            public string optionKey { get; set; }
            public string replacementOptionValue { get; set; }
        }

        /// <summary>
        /// Write-only converter: reading always throws NotSupportedException.
        /// </summary>
        private class JsonSettingConverter : System.Text.Json.Serialization.JsonConverter<JsonSetting>
        {
            public override JsonSetting Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
            {
                throw new NotSupportedException();
            }

            public override void Write(System.Text.Json.Utf8JsonWriter writer, JsonSetting value, System.Text.Json.JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                writer.WriteString("actionType", value.actionType);
                if (value.formatId != null)
                {
                    writer.WriteString("formatId", value.formatId);
                }
                if (value.sequenceNumber != null)
                {
                    writer.WriteNumber("sequenceNumber", value.sequenceNumber.Value);
                }
                writer.WriteString("optionKey", value.optionKey);
                writer.WriteString("replacementOptionValue", value.replacementOptionValue);
                writer.WriteEndObject();
            }
        }
        #endregion
    }
}
