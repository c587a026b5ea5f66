/*
 * Parses recipe change instructions and document property updates, given as command-line text or
 * as JSON, into value-type records. The text path runs ParseAndValidate, which pulls name='value'
 * pairs out of one string with a regular expression and rejects unknown names; the pairs are then
 * mapped onto a RecipeUpdateSetting or DocumentProperty. The JSON path accepts either a bare array
 * of updates or an object with optional update, copy and delete arrays, and both shapes send
 * update entries through ParseUpdateSettingsJson. In both paths a missing actionId or
 * sequenceNumber comes out as -1, and a missing replacementOptionValue raises an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Selmevex.Core.Client.CoreSOAClient
{
   public struct RecipeUpdateSetting
   {
      public int ActionId { get; set; }

      public string ActionType { get; set; }

      public string FormatId { get; set; }

      public string SettingName { get; set; }

      public string SettingValue { get; set; }

      public string ReplacementValue { get; set; }

      public int SequenceNumber { get; set; }
   }

   /// <summary>
   /// CopyUpdates is a field, not a property. The JSON parser always sets it, using an empty list
   /// when a copy entry has no update array.
   /// </summary>
   public struct RecipeCopySetting
   {
      private int actionId;

      public List<RecipeUpdateSetting> CopyUpdates;

      public int ActionId
      {
         get => actionId;
         set => actionId = value;
      }
   }

   public struct RecipeDeleteSetting
   {
      public int ActionId { get; set; }
   }

   public struct DocumentProperty
   {
      public string Name { get; set; }

      public string Value { get; set; }
   }

   public static class RecipeUpdateSettingParser
   {
      #region Constant Members

      /// <summary>
      /// Parameter regex. Matches:
      /// * name='[value]'
      /// </summary>
      private static readonly Regex ParameterRegex =
          new Regex("(\\S+?)='(.*?)'", RegexOptions.Compiled | RegexOptions.CultureInvariant);

      /// <summary>
      /// Used by the text parser and by every JSON update entry, so a key added here becomes valid
      /// in both. Names are compared case-sensitively.
      /// </summary>
      private static readonly HashSet<string> ValidParameters =
          new HashSet<string> { "actionId", "actionType", "formatId", "sequenceNumber", "optionKey", "optionValue", "replacementOptionValue" };

      private static readonly HashSet<string> ValidPropertyUpdateParameters =
        new HashSet<string> { "name", "value" };

      #endregion Constant Members

      #region Methods

      /// <summary>
      /// Example: "actionId='12' optionKey='Color' replacementOptionValue='Red'" yields ActionId
      /// 12, SequenceNumber -1, empty ActionType and FormatId, SettingName Color, a null
      /// SettingValue and ReplacementValue Red.
      /// </summary>
      public static RecipeUpdateSetting ParseRecipeUpdateSetting(string textValue)
      {
         Dictionary<string, string> parameters = ParseAndValidate(textValue, ValidParameters);
         var retObj = new RecipeUpdateSetting();
         string s;
         // TryGetValue leaves s null on a miss, which the check below relies on. int.Parse throws
         // for text such as '1.5' or 'abc'.
         parameters.TryGetValue("actionId", out s);
         if (s != null)
         {
            retObj.ActionId = int.Parse(s, CultureInfo.InvariantCulture);
         }
         else
         {
            // -1 marks an absent id. An explicit actionId='0' stays 0 on this path, whereas the
            // JSON path turns 0 into -1.
            retObj.ActionId = -1;
         }

         parameters.TryGetValue("actionType", out s);
         retObj.ActionType = s ?? "";

         parameters.TryGetValue("formatId", out s);
         retObj.FormatId = s ?? "";

         parameters.TryGetValue("sequenceNumber", out s);
         if (s != null)
         {
            retObj.SequenceNumber = int.Parse(s, CultureInfo.InvariantCulture);
         }
         else
         {
            retObj.SequenceNumber = -1;
         }

         // An absent optionKey or optionValue leaves SettingName or SettingValue null, while an
         // absent actionType or formatId becomes an empty string.
         parameters.TryGetValue("optionKey", out s);
         if (s != null)
         {
            retObj.SettingName = s;
         }

         if (parameters.TryGetValue("optionValue", out s))
         {
            retObj.SettingValue = s;
         }

         parameters.TryGetValue("replacementOptionValue", out s);
         // Only absence fails: replacementOptionValue='' passes and sets an empty replacement.
         if (s == null)
         {
            throw new Exception("replacementOptionValue is required");
         }

         retObj.ReplacementValue = s;

         return retObj;
      }

      public static DocumentProperty ParsePropertyUpdateSetting(string textValue)
      {
         Dictionary<string, string> parameters = ParseAndValidate(textValue, ValidPropertyUpdateParameters);
         var retObj = new DocumentProperty();
         parameters.TryGetValue("name", out string s);
         // name='' is rejected like a missing name, but value='' is accepted, so a property can be
         // set to an empty string.
         if (string.IsNullOrEmpty(s))
         {
            throw new Exception("name is required");
         }

         if (!parameters.TryGetValue("value", out string value))
         {
            throw new Exception("value is required");
         }

         retObj.Name = s;
         retObj.Value = value;

         return retObj;
      }

      private static Dictionary<string, string> ParseAndValidate(string textValue, HashSet<string> validParameters)
      {
         // Each match takes the shortest run of non-space characters before =' as the name and
         // everything up to the next quote as the value. A value therefore cannot contain a quote,
         // and text between matches is dropped without error. An empty string gives no pairs.
         MatchCollection parms = ParameterRegex.Matches(textValue);
         var retVal = new Dictionary<string, string>();
         foreach (Match m in parms)
         {
            if (m.Groups.Count != 3) // group_count==3, catch invalid // parameters
            {
               throw new Exception("Invalid value:  '" + textValue + "'");
            }

            // Add throws on a repeated name, so name='a' name='b' fails instead of keeping either
            // value.
            retVal.Add(m.Groups[1].Value, m.Groups[2].Value);
         }

         // Names are checked only after the whole string is collected, so a duplicate is reported
         // before an unknown name.
         foreach (KeyValuePair<string, string> pair in retVal)
         {
            if (validParameters.All(p => p != pair.Key))
            {
               throw new Exception("Invalid parameter: '" + pair.Key + "'");
            }
         }

         return retVal;
      }

      public static (IEnumerable<RecipeDeleteSetting> deleteSettings, IEnumerable<RecipeCopySetting> copyUpdates, IEnumerable<RecipeUpdateSetting> updates) ParseRecipeUpdateJson(string json)
      {
         // Malformed JSON makes JsonDocument.Parse throw. A root array is the older form, which
         // holds updates only.
         JsonElement root = JsonDocument.Parse(json).RootElement;
         if (root.ValueKind == JsonValueKind.Array)
         {
            // Backwards compatibility
            List<RecipeUpdateSetting> updates = ParseUpdateSettingsJson(root);
            return (new List<RecipeDeleteSetting>(), new List<RecipeCopySetting>(), updates);
         }

         return ParseSettingsJson(root);
      }

      private static (IEnumerable<RecipeDeleteSetting> deleteSettings, IEnumerable<RecipeCopySetting> copyUpdates, IEnumerable<RecipeUpdateSetting> updates) ParseSettingsJson(JsonElement root)
      {
         var retDeleteSettings = new List<RecipeDeleteSetting>();
         var retCopyUpdates = new List<RecipeCopySetting>();
         var retUpdates = new List<RecipeUpdateSetting>();
         // A missing key, or one whose value is not an array, is skipped silently, so {} yields
         // three empty lists.
         if (root.TryGetProperty("update", out JsonElement update) && (update.ValueKind == JsonValueKind.Array))
         {
            retUpdates = ParseUpdateSettingsJson(update);
         }

         if (root.TryGetProperty("copy", out JsonElement copy) && (copy.ValueKind == JsonValueKind.Array))
         {
            foreach (JsonElement copySetting in copy.EnumerateArray())
            {
               var newSetting = new RecipeCopySetting();

               if (copySetting.TryGetProperty("actionId", out JsonElement actionIdElement))
               {
                  // GetInt32 throws when the value is not a number that fits in an Int32.
                  newSetting.ActionId = actionIdElement.GetInt32();
               }
               else
               {
                  throw new Exception("actionId is required for \"copy\" element");
               }

               // The nested update value is not checked for being an array;
               // ParseUpdateSettingsJson calls GetArrayLength, which throws if it is not one.
               if (copySetting.TryGetProperty("update", out JsonElement updateElement))
               {
                  newSetting.CopyUpdates = ParseUpdateSettingsJson(updateElement);
               }
               else
               {
                  newSetting.CopyUpdates = new List<RecipeUpdateSetting>();
               }

               retCopyUpdates.Add(newSetting);
            }
         }

         if (root.TryGetProperty("delete", out JsonElement delete) && (delete.ValueKind == JsonValueKind.Array))
         {
            foreach (JsonElement deleteSetting in delete.EnumerateArray())
            {
               if (deleteSetting.TryGetProperty("actionId", out JsonElement actionIdElement))
               {
                  retDeleteSettings.Add(new RecipeDeleteSetting() { ActionId = actionIdElement.GetInt32() });
               }
               else
               {
                  throw new Exception("actionId is required for \"delete\" element");
               }
            }
         }

         // The tuple order is delete, copy, update, the reverse of the order in which they are
         // parsed.
         return (retDeleteSettings, retCopyUpdates, retUpdates);
      }

      private static List<RecipeUpdateSetting> ParseUpdateSettingsJson(JsonElement root)
      {
         var retVal = new List<RecipeUpdateSetting>(root.GetArrayLength());
         foreach (JsonElement element in root.EnumerateArray())
         {
            // Every property name of an entry is checked before any value is read, against the
            // same set the text path uses.
            foreach (JsonProperty entry in element.EnumerateObject())
            {
               if (!ValidParameters.Contains(entry.Name))
               {
                  throw new Exception("Invalid property: '" + entry.Name + "'");
               }
            }

            // Here 0 stands for absent and is turned into -1 below, so {"actionId":0} and a
            // missing actionId both give -1.
            int actionId = 0;
            int sequenceNumber = 0;
            string replacementOptionValue = null;
            string formatId = "";
            string actionType = "";
            string optionKey = null;
            string optionValue = null;
            if (element.TryGetProperty("actionId", out JsonElement actionIdElement))
            {
               actionId = actionIdElement.GetInt32();
            }

            if (element.TryGetProperty("sequenceNumber", out JsonElement sequenceNumberElement))
            {
               sequenceNumber = sequenceNumberElement.GetInt32();
            }

            if (element.TryGetProperty("replacementOptionValue", out JsonElement replacementOptionValueElement))
            {
               // GetString returns null for a JSON null, which then fails the required check like
               // a missing value; it throws for a number or any other non-string.
               replacementOptionValue = replacementOptionValueElement.GetString();
            }

            if (replacementOptionValue is null)
            {
               throw new Exception("replacementOptionValue is required");
            }

            if (element.TryGetProperty("formatId", out JsonElement formatIdElement))
            {
               formatId = formatIdElement.GetString();
            }

            if (element.TryGetProperty("actionType", out JsonElement actionTypeElement))
            {
               actionType = actionTypeElement.GetString();
            }

            if (element.TryGetProperty("optionKey", out JsonElement optionKeyElement))
            {
               optionKey = optionKeyElement.GetString();
            }

            if (element.TryGetProperty("optionValue", out JsonElement optionValueElement))
            {
               optionValue = optionValueElement.GetString();
            }

            retVal.Add(new RecipeUpdateSetting()
            {
               ActionId = actionId == 0 ? -1 : actionId,
               FormatId = formatId,
               ActionType = actionType,
               ReplacementValue = replacementOptionValue,
               SequenceNumber = sequenceNumber == 0 ? -1 : sequenceNumber,
               SettingName = optionKey,
               SettingValue = optionValue
            });
         }

         return retVal;
      }

      #endregion Methods
   }
}
