/*
 * Copies settings between a preferences object's properties and command options or plain
 * dictionaries by reflection, keyed by PreferenceKeyAttribute. Each public method goes through
 * DoPreferenceKeyOperation, which walks the public properties of the preferences' runtime type and
 * passes each one, with its key, to a callback. When keys are required, properties without the
 * attribute are skipped. The copying callbacks fall back to an older key name and convert strings
 * into enum or IXmlSerializable values. Values headed for options are wrapped in an OptionValue
 * element when they are IXmlSerializable. Other callbacks collect display names, keys or key-value
 * pairs, or run string values through a preprocessor into a second preferences object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
    public static class PreferenceOptionMapper
    {
        public static void SetOptionsFromPreferences(IArgsWithOptions args, ICoreApplicationSettings preferences)
        {
            // Every keyed, readable property is written into args, overwriting any existing option
            // with the same key.
            DoPreferenceKeyOperation<IArgsWithOptions>(args, preferences, true, SetOptionValueFromPreferenceValue);
        }

        public static void SetPreferencesFromOptions(IArgsWithOptions args, ICoreApplicationSettings preferences)
        {
            // Only properties whose key or old key is present in args change; all others keep
            // their values.
            DoPreferenceKeyOperation<IArgsWithOptions>(args, preferences, true, SetPreferenceValueFromOptionValue);
        }

        public static void SetPreferencesFromOptions(ListDictionary optionSettings, ICoreApplicationSettings preferences)
        {
            // Same as the args overload, but looks keys up in a ListDictionary.
            DoPreferenceKeyOperation<ListDictionary>(optionSettings, preferences, true, SetPreferenceValueFromPrimitiveOptionValue);
        }

        public static Dictionary<string, object> GetUserVisiblePreferenceValues(ICoreApplicationSettings preferences)
        {
            var values = new Dictionary<string, object>();

            // With keys not required, every public property is visited and the key argument is
            // null.
            DoPreferenceKeyOperation<ListDictionary>(null, preferences, false,
                                                     delegate(ICoreApplicationSettings prefs, PropertyInfo propertyInfo, PreferenceKeyAttribute key, ListDictionary optionsItem)
                                                         {
                                                             var browsable = CoreApplicationSettings.GetAttributeValue<BrowsableAttribute>(propertyInfo);
                                                             // A property marked Browsable(false) is excluded;
                                                             // one with no Browsable attribute counts as visible.
                                                             if (browsable != null && !browsable.Browsable)
                                                             {
                                                                 return;
                                                             }
                                                             var dispName = CoreApplicationSettings.GetAttributeValue<DisplayNameAttribute>(propertyInfo);
                                                             // A browsable property without a DisplayName
                                                             // attribute is also left out.
                                                             if (dispName == null)
                                                             {
                                                                 return;
                                                             }

                                                             // The result is keyed by display name, so a later
                                                             // property with the same display name overwrites an
                                                             // earlier one.
                                                             values[dispName.DisplayName] = propertyInfo.GetValue(preferences, null);
                                                         });
            return values;
        }

        public static Dictionary<string, PreferenceKeyAttribute> GetKeys(ICoreApplicationSettings preferences)
        {
            var values = new Dictionary<string, PreferenceKeyAttribute>();

            DoPreferenceKeyOperation<ListDictionary>(null, preferences, false,
                                                     delegate(ICoreApplicationSettings prefs, PropertyInfo propertyInfo, PreferenceKeyAttribute key,
                                                              ListDictionary optionsItem)
                                                         {
                                                             // Keys are not required by the walk, so the
                                                             // attribute is read here, and the result is keyed by
                                                             // property name rather than by key string.
                                                             var preferenceKey = CoreApplicationSettings.GetAttributeValue<PreferenceKeyAttribute>(propertyInfo);
                                                             if (preferenceKey != null)
                                                             {
                                                                 values[propertyInfo.Name] = preferenceKey;
                                                             }
                                                         });
            return values;
        }

        public static Dictionary<string, object> GetKeyValuePairs(ICoreApplicationSettings preferences)
        {
            var values = new Dictionary<string, object>();

            DoPreferenceKeyOperation<ListDictionary>(null, preferences, true,
                                                     delegate(ICoreApplicationSettings prefs, PropertyInfo propertyInfo, PreferenceKeyAttribute key,
                                                              ListDictionary optionsItem)
                                                         {
                                                             // Keyed by the key string; a property visited later
                                                             // with the same key string overwrites the earlier
                                                             // value.
                                                             values[key.Key] = propertyInfo.GetValue(preferences, null);
                                                         });
            return values;
        }

        public static void PreprocessPreferences(ICoreApplicationSettings source, ICoreApplicationSettings target, IDictionary<string, string> preprocessorVariables)
        {
            // One preprocessor built from the variables serves every string property.
            var preprocessor = new ScriptPreprocessor(preprocessorVariables);

            DoPreferenceKeyOperation<ListDictionary>(null, source, true,
                                                     delegate(ICoreApplicationSettings prefs, PropertyInfo propertyInfo, PreferenceKeyAttribute key,
                                                              ListDictionary optionsItem)
                                                         {
                                                             if (!propertyInfo.CanRead)
                                                             {
                                                                 return;
                                                             }
                                                             // Each PropertyInfo comes from the source's type and
                                                             // is used to set the target, so the target must be
                                                             // an instance of each property's declaring type or
                                                             // SetValue throws TargetException. Only string
                                                             // values are processed; all others are assigned as
                                                             // they are.
                                                             object propValue = propertyInfo.GetValue(source, null);
                                                             if (propValue is string value)
                                                             {
                                                                 propValue = preprocessor.Process(value);
                                                             }
                                                             SetPreferenceValue(propertyInfo, target, propValue);
                                                         });
        }

        /// <summary>
        /// The optionsItem argument is whatever was passed to DoPreferenceKeyOperation, and it is
        /// the same for every property.
        /// </summary>
        private delegate void PreferenceKeyOperation<in TOptionsItem>(ICoreApplicationSettings preferences, PropertyInfo propertyInfo,
                                                                      PreferenceKeyAttribute key, TOptionsItem optionsItem);

        private static void DoPreferenceKeyOperation<TOptionsItem>(TOptionsItem optionsItem, ICoreApplicationSettings preferences, bool requireKeys,
                                                                   PreferenceKeyOperation<TOptionsItem> operation)
        {
            // A null preferences object makes every operation a no-op, so the collecting methods
            // return empty dictionaries.
            if (preferences == null)
            {
                return;
            }

            // Returns the public instance and static properties of the runtime type, including
            // inherited ones, in no guaranteed order.
            var properties = preferences.GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                PreferenceKeyAttribute key = null;
                if (requireKeys)
                {
                    var preferenceKey = CoreApplicationSettings.GetAttributeValue<PreferenceKeyAttribute>(propertyInfo);
                    if (preferenceKey != null)
                    {
                        key = preferenceKey;
                    }
                }

                // A key is looked up only when keys are required; otherwise it stays null even if
                // the attribute is present.
                if (key == null && requireKeys)
                {
                    continue;
                }

                // An exception from the callback ends the walk, and properties already handled
                // keep their new values.
                operation(preferences, propertyInfo, key, optionsItem);
            }
        }

        private static void SetOptionValueFromPreferenceValue(ICoreApplicationSettings preferences, PropertyInfo propertyInfo, PreferenceKeyAttribute key,
                                                              IArgsWithOptions args)
        {
            try
            {
                // Write-only properties are skipped.
                if (!propertyInfo.CanRead)
                {
                    return;
                }

                object value = propertyInfo.GetValue(preferences, null);
                // IXmlSerializable values become XML text. For a type T whose WriteXml emits
                // `<A/>`, the option becomes `<OptionValue AssemblyQualifiedName="...T's
                // name..."><A/></OptionValue>`. Other values are stored as they are.
                if (value is IXmlSerializable serializableValue)
                {
                    var valueText = new StringBuilder();
                    using (var writer = new XmlTextWriter(new StringWriter(valueText, CultureInfo.InvariantCulture)))
                    {
                        serializableValue.WriteXml(writer);
                        args.SetOption(key.Key, string.Format(CultureInfo.InvariantCulture, "<OptionValue AssemblyQualifiedName=\"{0}\">{1}</OptionValue>",
                                                              value.GetType().AssemblyQualifiedName, valueText));
                    }
                }
                else
                {
                    args.SetOption(key.Key, value);
                }

                // Convert from old key to new key if necessary
                if (key.OldKey != null && args.HasOption(key.OldKey))
                {
                    args.RemoveOption(key.OldKey);
                }
            }
            catch (Exception e)
            {
                // The failure is rethrown as a plain Exception that carries the key, the
                // preferences' ToString and the original message, but not the original exception
                // object.
                throw new Exception(string.Format("Error setting option value for preference key '{0}'. Preferences='{1}'. ", key.Key, preferences) + e.Message);
            }
        }

        private static void SetPreferenceValueFromOptionValue(ICoreApplicationSettings preferences, PropertyInfo propertyInfo, PreferenceKeyAttribute key,
                                                              IArgsWithOptions args)
        {
            // When both keys are present, the current key wins over the old one.
            if (args.HasOption(key.Key))
            {
                SetPreferenceValue(propertyInfo, preferences, args.GetOption(key.Key));
            }
            else if (key.OldKey != null && args.HasOption(key.OldKey))
            {
                SetPreferenceValue(propertyInfo, preferences, args.GetOption(key.OldKey));
            }
        }

        private static void SetPreferenceValueFromPrimitiveOptionValue(ICoreApplicationSettings preferences, PropertyInfo propertyInfo,
                                                              PreferenceKeyAttribute key, ListDictionary dictionary)
        {
            // The same precedence applies as for args: the current key first, then the old key.
            if (dictionary.Contains(key.Key))
            {
                SetPreferenceValue(propertyInfo, preferences, dictionary[key.Key]);
            }
            else if (key.OldKey != null && dictionary.Contains(key.OldKey))
            {
                SetPreferenceValue(propertyInfo, preferences, dictionary[key.OldKey]);
            }
        }

        private static void SetPreferenceValue(PropertyInfo propertyInfo, ICoreApplicationSettings preferences, object value)
        {
            // Enum strings are parsed by member name with Enum.Parse, which is case-sensitive and
            // throws ArgumentException for an unknown name. Non-string values for enum properties
            // fall through to direct assignment.
            if (propertyInfo.PropertyType.IsSubclassOf(typeof(Enum)) && value is string)
            {
                propertyInfo.SetValue(preferences, Enum.Parse(propertyInfo.PropertyType, (string)value), null);
                return;
            }

            if (value is string && propertyInfo.PropertyType.GetInterface(typeof(IXmlSerializable).FullName) != null)
            {
                // The property type needs a parameterless constructor. The new instance is filled
                // by its own ReadXml from the whole string.
                var serializedProperty = (IXmlSerializable)Activator.CreateInstance(propertyInfo.PropertyType);
                using (var reader = new StringReader((string)value))
                using (var xmlReader = new XmlTextReader(reader) { XmlResolver = null })
                {
                    serializedProperty.ReadXml(xmlReader);
                }
                propertyInfo.SetValue(preferences, serializedProperty, null);
                return;
            }

            // No conversion is done here: assigning the string "5" to an int property makes
            // SetValue throw ArgumentException.
            propertyInfo.SetValue(preferences, value, null);
        }
    }
}
