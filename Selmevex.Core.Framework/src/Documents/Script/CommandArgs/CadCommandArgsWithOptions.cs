/*
 * Keeps an action's options in a dictionary keyed by preference key and carries them through
 * cloning, preprocessing and the recipe XML. Clone gives the copy its own dictionary, and
 * Preprocess builds on Clone and rewrites only plain string values. On reading, the base reader
 * hands each child element to ReadXmlElement, which parses Option children by their type
 * attribute. On writing, a subclass puts out its own attributes first and then calls
 * WriteXmlContent, which writes one Option per non-null value. Values are turned to and from text
 * through CoreApplicationSettings; a string array is the one type written as Item children.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// An action with options by preference key, for the format or data connector it hands them
    /// to. In a recipe each option is an Option key="..." type="..." value="..." child (a string
    /// array as Item children).
    /// </summary>
    [Serializable]
    public abstract class CadCommandArgsWithOptions : CadCommandArgs, IArgsWithOptions
    {
        /// <summary>
        /// Each value keeps its own runtime type, and that type is what the type attribute records;
        /// a null value can be held here but is never written.
        /// </summary>
        protected Dictionary<string, object> options = new Dictionary<string, object>();

        protected CadCommandArgsWithOptions(string commandName) : base(commandName)
        {
        }

        public override ICommandArgs Clone()
        {
            var clone = (CadCommandArgsWithOptions)base.Clone();
            // The copy gets its own dictionary, so adding or removing its options leaves this
            // instance alone; values are copied by reference, so a string array is shared by both.
            clone.options = new Dictionary<string, object>(options);
            return clone;
        }

        /// <summary>
        /// A copy whose text options have the preprocessor variables replaced.
        /// </summary>
        public override ICommandArgs Preprocess(IDictionary<string, string> preprocessorVariables)
        {
            var clone = (CadCommandArgsWithOptions)Clone();
            var preprocessor = new ScriptPreprocessor(preprocessorVariables);
            // Keys are taken from this instance, which holds the same keys as the clone. Only
            // plain string values go through the preprocessor, so numbers, flags and string arrays
            // pass unchanged.
            foreach (string key in options.Keys.ToList())
            {
                if (clone.options[key] is string text)
                    clone.options[key] = preprocessor.Process(text);
            }

            return clone;
        }

        #region Options

        public int OptionsCount => options.Count;

        public object GetOption(string key)
        {
            // Returns null both for a missing key and for a key set to null; HasOption tells the
            // two apart.
            options.TryGetValue(key, out object value);
            return value;
        }

        public void SetOption(string key, object value)
        {
            // Adds or overwrites. A null value keeps the key here, but WriteXmlContent leaves it
            // out, so the key is gone after a write and a read.
            options[key] = value;
        }

        public bool HasOption(string key)
        {
            return options.ContainsKey(key);
        }

        public ListDictionary GetOptionsListDictionary()
        {
            // Fills a fresh ListDictionary in the dictionary's enumeration order; changes to the
            // result do not reach the options.
            var list = new ListDictionary();
            foreach (var option in options)
                list.Add(option.Key, option.Value);
            return list;
        }

        public void RemoveOption(string key)
        {
            options.Remove(key);
        }

        #endregion

        #region Xml

        protected override bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            // Called for each child element of the action; returning false leaves any element that
            // is not an Option to the caller. A repeated key replaces the earlier value.
            if (reader.LocalName != "Option")
                return false;

            string key = reader.GetAttribute("key");
            // The true argument makes an unknown type name fail the read instead of giving null. A
            // core-library name written by TypeName resolves from its full name alone.
            Type type = Type.GetType(reader.GetAttribute("type"), true);
            if (type == typeof(string[]))
            {
                var items = new List<string>();
                // An empty Option element gives an empty array; otherwise the text of each child
                // element is read until the end tag.
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();
                    while (reader.MoveToContent() == XmlNodeType.Element)
                        items.Add(reader.ReadElementContentAsString());
                    reader.ReadEndElement();
                }
                else
                {
                    // Moves past the empty element, so the reader ends where it would after
                    // ReadEndElement.
                    reader.Read();
                }

                options[key] = items.ToArray();
            }
            else
            {
                // Any other type comes from the value attribute; Skip then moves past the element
                // and anything inside it.
                options[key] = CoreApplicationSettings.ConvertValueFromString(reader.GetAttribute("value"), type);
                reader.Skip();
            }

            return true;
        }

        /// <summary>
        /// Writes the Option children; a subclass writes its attributes before calling this.
        /// </summary>
        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            foreach (var option in options)
            {
                // A null value has no runtime type to record, so it is left out.
                if (option.Value == null)
                    continue;
                writer.WriteStartElement("Option");
                writer.WriteAttributeString("key", option.Key);
                writer.WriteAttributeString("type", TypeName(option.Value.GetType()));
                if (option.Value is string[] items)
                {
                    foreach (string item in items)
                        writer.WriteElementString("Item", item);
                }
                else
                {
                    writer.WriteAttributeString("value", ConvertOptionToString(option.Value));
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The name a recipe gives a type: its full name for the core library's types, else the
        /// assembly-qualified name.
        /// </summary>
        protected static string TypeName(Type type)
        {
            // Example: an int option is written as System.Int32, while a type from any other
            // assembly carries its assembly-qualified name so that Type.GetType can find it again
            // when reading.
            return type.Assembly == typeof(string).Assembly ? type.FullName : type.AssemblyQualifiedName;
        }

        private static string ConvertOptionToString(object value)
        {
            // ConvertValueToString is generic, so it is bound to the value's runtime type at run
            // time; for example, an int option calls ConvertValueToString<int>.
            MethodInfo convert = typeof(CoreApplicationSettings).GetMethod(nameof(CoreApplicationSettings.ConvertValueToString));
            return (string)convert.MakeGenericMethod(value.GetType()).Invoke(null, new[] { value });
        }

        #endregion
    }
}
