/*
 * Keeps a recipe action's options as an insertion-ordered key-value list and moves them to and
 * from XML. ReadXml expects the reader on the enclosing element and consumes it whole. WriteXml
 * writes only the Option children, so the caller writes the enclosing element. Preprocess and
 * DeepCopy build copies, and enumeration yields the keys in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// Command options by key, in the order they were first set. In XML each is an Option
    /// key="..." type="..." value="..." element, as in a recipe's actions.
    /// </summary>
    [Serializable]
    public class CommandOptions : ICommandOptions
    {
        /// <summary>
        /// ListDictionary keeps insertion order and searches linearly; setting an existing key
        /// replaces its value in place.
        /// </summary>
        private readonly ListDictionary options = new ListDictionary();

        public int Count => options.Count;

        /// <summary>
        /// Copies the entries only; the values are shared with this object.
        /// </summary>
        public ListDictionary CreateListDictionary()
        {
            var list = new ListDictionary();
            foreach (DictionaryEntry option in options)
                list.Add(option.Key, option.Value);
            return list;
        }

        public void DeepCopy(ICommandOptions inSource)
        {
            options.Clear();
            foreach (string key in inSource)
            {
                object value = inSource.Get(key);
                // ICloneable values are cloned; any other value is shared with the source.
                options[key] = value is ICloneable cloneable ? cloneable.Clone() : value;
            }
        }

        /// <summary>
        /// A missing key gives null, as with any ListDictionary.
        /// </summary>
        public object Get(string key) => options[key];

        public void Set(string key, object value) => options[key] = value;

        public bool HasOption(string key) => options.Contains(key);

        public void Remove(string key) => options.Remove(key);

        /// <summary>
        /// A copy whose text options have the preprocessor variables replaced.
        /// </summary>
        public ICommandOptions Preprocess(ScriptPreprocessor scriptPreprocessor)
        {
            var copy = new CommandOptions();
            foreach (DictionaryEntry option in options)
                copy.Set((string)option.Key, option.Value is string text ? scriptPreprocessor.Process(text) : option.Value);
            return copy;
        }

        /// <summary>
        /// Reads the Option children of the element the reader is on.
        /// </summary>
        public void ReadXml(XmlReader reader, Version version)
        {
            options.Clear();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == "Option")
                    options[reader.GetAttribute("key")] = CoreApplicationSettings.ConvertValueFromString(reader.GetAttribute("value"), Type.GetType(reader.GetAttribute("type"), true));
                reader.Skip();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Null values are left out, so a null option is lost after a write and read back. The
            // type is written assembly-qualified and the value in the invariant culture, so
            // ReadXml can load both again.
            foreach (DictionaryEntry option in options.Cast<DictionaryEntry>().Where(o => o.Value != null))
            {
                writer.WriteStartElement("Option");
                writer.WriteAttributeString("key", (string)option.Key);
                writer.WriteAttributeString("type", option.Value.GetType().AssemblyQualifiedName);
                writer.WriteAttributeString("value", TypeDescriptor.GetConverter(option.Value).ConvertToString(null, CultureInfo.InvariantCulture, option.Value));
                writer.WriteEndElement();
            }
        }

        public IEnumerator<string> GetEnumerator() => options.Keys.Cast<string>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
