/*
 * Turns recipe edit instructions into the settings structs, from either a command-line text form
 * of key='value' pairs or a JSON document. On the text path each string goes through
 * ParseAndValidate, which pulls out the pairs and rejects unknown keys, and the result then fills
 * a RecipeUpdateSetting or a DocumentProperty. The JSON path accepts either a bare array of
 * updates or an object with update, copy and delete arrays, and sends every update list through
 * ParseUpdateSettingsJson. Both paths require replacementOptionValue and set a missing action ID
 * or sequence number to -1. Bad input raises an exception instead of giving a partial result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Selmevex.Core.Client.CoreSOAClient
{
    public static class RecipeUpdateSettingParser
	{
        /// <summary>
        /// Captures a key of non-space characters, matched lazily up to the first =', and a value
        /// running up to the next single quote. A value can therefore hold spaces but never a
        /// single quote, and any text outside the pairs is ignored. For example, formatId='a b'
        /// optionKey='File' yields formatId mapped to "a b" and optionKey mapped to "File".
        /// </summary>
        private static readonly Regex ParameterRegex = new Regex(@"(\S+?)='(.*?)'", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Lists the keys accepted by both the text form and each JSON update object. Matching is
        /// case-sensitive, so "ActionId" is rejected.
        /// </summary>
        private static readonly HashSet<string> ValidParameters = new HashSet<string>(
            new string[]
            {
                "actionId",
                "actionType",
                "formatId",
                "sequenceNumber",
                "optionKey",
                "optionValue",
                "replacementOptionValue"
            }
        );
        /// <summary>
        /// Lists the only keys that ParsePropertyUpdateSetting accepts.
        /// </summary>
        private static readonly HashSet<string> ValidPropertyUpdateParameters = new HashSet<string>(
            new string[]
            {
                "name",
                "value",
            }
        );

		public static RecipeUpdateSetting ParseRecipeUpdateSetting(string textValue)
        {
            var parameters = ParseAndValidate(textValue, ValidParameters);

            var result = new RecipeUpdateSetting();

            // A missing actionId becomes -1. A given one must be an invariant-culture integer, or
            // int.Parse throws: actionId='12' gives 12, while actionId='x' fails.
            parameters.TryGetValue("actionId", out var actionId);
            if (actionId != null)
                result.ActionId = int.Parse(actionId, CultureInfo.InvariantCulture);
            else
                result.ActionId = -1;

            parameters.TryGetValue("actionType", out var actionType);
            // A missing actionType or formatId becomes an empty string, and Program later treats
            // an empty formatId as the wildcard format.
            result.ActionType = actionType ?? ""; 

            parameters.TryGetValue("formatId", out var formatId);
            result.FormatId = formatId ?? ""; 

            parameters.TryGetValue("sequenceNumber", out var sequenceNumber);
            if (sequenceNumber != null)
                result.SequenceNumber = int.Parse(sequenceNumber, CultureInfo.InvariantCulture);
            else
                result.SequenceNumber = -1;

            // SettingName and SettingValue stay null when their keys are absent, because the
            // struct starts out with default fields.
            parameters.TryGetValue("optionKey", out var optionKey);
            if (optionKey != null)
                result.SettingName = optionKey;

            parameters.TryGetValue("optionValue", out var optionValue);
            if (optionValue != null)
                result.SettingValue = optionValue;

            // The key must be present, but an empty value such as replacementOptionValue='' is
            // accepted.
            parameters.TryGetValue("replacementOptionValue", out var replacementOptionValue);
            if (replacementOptionValue == null)
                throw new System.Exception("replacementOptionValue is required");

            result.ReplacementValue = replacementOptionValue;

            return result;
        }

        /// <summary>
        /// Parses text of the form name='...' value='...'. The name must be non-empty, while the
        /// value only has to be present and may be empty.
        /// </summary>
        public static DocumentProperty ParsePropertyUpdateSetting(string textValue)
        {
            var parameters = ParseAndValidate(textValue, ValidPropertyUpdateParameters);

            var result = new DocumentProperty();

            parameters.TryGetValue("name", out var propertyName);
            if (string.IsNullOrEmpty(propertyName))
                throw new System.Exception("name is required");

            parameters.TryGetValue("value", out var propertyValue);
            if (propertyValue == null)
                throw new System.Exception("value is required");

            result.Name = propertyName;
            result.Value = propertyValue;
            return result;
        }

        private static Dictionary<string, string> ParseAndValidate(string textValue, HashSet<string> validParameters)
        {
            var matches = ParameterRegex.Matches(textValue);
            var setting = new System.Collections.Generic.Dictionary<string, string>();
            // A repeated key makes Dictionary.Add throw, so each key may appear only once. Input
            // with no matches gives an empty dictionary, which passes validation.
            foreach (var match in matches)
            {
                var theMatch = match as Match;
                if (theMatch.Groups.Count != 3)
                    throw new System.Exception($"Invalid value:  '{textValue}'");
                setting.Add(theMatch.Groups[1].Value, theMatch.Groups[2].Value);
            }

            foreach (var pair in setting)
            {
                // The lambda is true when no allowed name equals the key, that is, when the key is
                // unknown. All pairs are collected before any of them is checked.
                if (validParameters.All(p => p != pair.Key))
                    throw new System.Exception($"Invalid parameter: '{pair.Key}'");
            }
            return setting;
        }

        /// <summary>
        /// A root array is read as a plain update list with no copies and no deletes. Any other
        /// root goes to ParseSettingsJson, which expects an object. Malformed JSON throws from
        /// JsonDocument.Parse.
        /// </summary>
        public static (IEnumerable<RecipeDeleteSetting>, IEnumerable<RecipeCopySetting>, IEnumerable<RecipeUpdateSetting>) ParseRecipeUpdateJson(string json)
        {
            JsonElement parsedSettings = JsonDocument.Parse(json).RootElement;

            if (parsedSettings.ValueKind == JsonValueKind.Array)
            {
                var settings = ParseUpdateSettingsJson(parsedSettings);
                var noDeletes = new List<RecipeDeleteSetting>();
                var noCopies = new List<RecipeCopySetting>();
                return (noDeletes, noCopies, settings);
            }

            return ParseSettingsJson(parsedSettings);
        }

        /// <summary>
        /// Each section is optional and read on its own, and a section that is present but not an
        /// array is skipped without error. The tuple always comes back in the order deletes,
        /// copies, updates, whatever order the keys have in the JSON.
        /// </summary>
        private static (IEnumerable<RecipeDeleteSetting>, IEnumerable<RecipeCopySetting>, IEnumerable<RecipeUpdateSetting>) ParseSettingsJson(JsonElement root)
        {
            var deletes = new List<RecipeDeleteSetting>();
            var copies = new List<RecipeCopySetting>();
            var updates = new List<RecipeUpdateSetting>();

            if (root.TryGetProperty("update", out var updateElement) && (updateElement.ValueKind == JsonValueKind.Array))
            {
                updates = ParseUpdateSettingsJson(updateElement);
            }

            if (root.TryGetProperty("copy", out var copyElement) && (copyElement.ValueKind == JsonValueKind.Array))
            {
                foreach (var copyObject in copyElement.EnumerateArray())
                {
                    var copySetting = new RecipeCopySetting();
                    // GetInt32 throws if actionId is not a JSON number that fits in an int.
                    if (copyObject.TryGetProperty("actionId", out var actionIdElement)) {
                        copySetting.ActionId = actionIdElement.GetInt32();                        
                    } else {
                        throw new System.Exception("actionId is required for \"copy\" element");
                    }
                    // The nested update must be an array, because ParseUpdateSettingsJson calls
                    // GetArrayLength, which throws on any other kind.
                    if (copyObject.TryGetProperty("update", out var updatesForCopyElement)) {
                        copySetting.CopyUpdates = ParseUpdateSettingsJson(updatesForCopyElement);
                    } else {
                        // It's fine not to specify any updates in a copy element
                        copySetting.CopyUpdates = new List<RecipeUpdateSetting>();
                    }

                    copies.Add(copySetting);
                }
            }

            if (root.TryGetProperty("delete", out var deleteElement) && (deleteElement.ValueKind == JsonValueKind.Array))
            {
                foreach(var deleteObject in deleteElement.EnumerateArray()) {
                    // A delete entry carries only an ID, and every entry must have one or the
                    // whole parse fails.
                    if (deleteObject.TryGetProperty("actionId", out var actionIdElement)) {
                        deletes.Add(new RecipeDeleteSetting{ActionId = actionIdElement.GetInt32()});                        
                    } else {
                        throw new System.Exception("actionId is required for \"delete\" element");
                    }
                }
            }
            return (deletes, copies, updates);
        }

        /// <summary>
        /// Every element must be a JSON object. Each property name is checked against
        /// ValidParameters before any value is read, so a single unknown key fails the whole list.
        /// </summary>
        private static List<RecipeUpdateSetting> ParseUpdateSettingsJson(JsonElement root) 
        {
            var updates = new List<RecipeUpdateSetting>(root.GetArrayLength());

            foreach (var item in root.EnumerateArray())
            {
                foreach (var prop in item.EnumerateObject())
                {
                    if (!ValidParameters.Contains(prop.Name))
                    {
                        throw new System.Exception($"Invalid property: '{prop.Name}'");
                    } 
                }
                // Both values default to 0, and 0 is mapped to -1 when the struct is built. As a
                // result, an explicit actionId or sequenceNumber of 0 also ends up as -1.
                var actionIdRaw = 0;
                var sequenceNumberRaw = 0;
                if ( item.TryGetProperty("actionId", out var actionIdElement) ) 
                {
                    actionIdRaw = actionIdElement.GetInt32();
                }
                if ( item.TryGetProperty("sequenceNumber", out var sequenceNumberElement) ) 
                {
                    sequenceNumberRaw = sequenceNumberElement.GetInt32();
                }

                string replacementOptionValue = null; 
                // GetString throws for values that are not strings. A JSON null returns null, so
                // it fails the required check just as a missing key does.
                if ( item.TryGetProperty("replacementOptionValue", out var replacementOptionValueElement) ) 
                {
                   replacementOptionValue = replacementOptionValueElement.GetString();
                }
                if (replacementOptionValue == null)
                    throw new System.Exception("replacementOptionValue is required");

                // A missing formatId or actionType defaults to an empty string, as in the text
                // parser, while a missing optionKey or optionValue stays null.
                var formatId = "";
                if ( item.TryGetProperty("formatId", out var formatIdElement) )
                {
                   formatId = formatIdElement.GetString();
                }

                var actionType = "";
                if ( item.TryGetProperty("actionType", out var actionTypeElement) )
                {
                    actionType = actionTypeElement.GetString();
                }

                string optionKey = null;
                if ( item.TryGetProperty("optionKey", out var optionKeyElement) )
                {
                    optionKey = optionKeyElement.GetString();                
                }

                string optionValue = null;
                if ( item.TryGetProperty("optionValue", out var optionValueElement) )
                {
                    optionValue = optionValueElement.GetString();  
                }

                // For example, {"actionId":0,"replacementOptionValue":"x"} yields ActionId -1,
                // SequenceNumber -1, empty FormatId and ActionType, and a null SettingName and
                // SettingValue.
                var updateSetting = new RecipeUpdateSetting
                {
                    ActionId = (actionIdRaw == 0) ? -1 : actionIdRaw,
                    FormatId = formatId,
                    ActionType = actionType,
                    ReplacementValue = replacementOptionValue,
                    SequenceNumber = (sequenceNumberRaw == 0) ? -1 : sequenceNumberRaw,
                    SettingName = optionKey,
                    SettingValue = optionValue,
                };

                updates.Add(updateSetting);
            }
            return updates;
        }
    }
}
