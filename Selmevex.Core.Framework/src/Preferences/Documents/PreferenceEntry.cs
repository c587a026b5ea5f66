/*
 * Stores one preference as a key and an object value, and turns it into XML and back through
 * IXmlSerializable. WriteXml picks one of three layouts by the value's runtime type. Primitives
 * and null get a Key and an xsd-typed Value. String arrays and LoggingPolicyEntry also get a Types
 * list of assembly-qualified names ahead of the Key. Anything else is cast to int. ReadXml reads
 * that layout back by wrapping the Value element in a PreferenceValue document and deserializing
 * it with a cached XmlSerializer. Exceptions while reading or writing are caught, so an entry can
 * end up only partly read or written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Selmevex.Core.Framework.Logging.Documents;

namespace Selmevex.Core.Framework.Preferences.Documents {
    /// <summary>
    /// Used for serializing preferences that can be any type that is serializeable.
    /// </summary>
    [Serializable]
    public class PreferenceEntry : IPreferenceEntry, IXmlSerializable {
        private string key;
        private object value;

        /// <summary>
        /// Get the key for this object
        /// </summary>
        public string Key {
            get => key;
            set => key = value;
        }

        /// <summary>
        /// Get the value memeber of this object
        /// </summary>
        public object Value {
            get => value;
            set => this.value = value;
        }

        /// <summary>
        /// No schema is provided for this type.
        /// </summary>
        /// <returns>this method always returns a null value.</returns>
        public XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Deserialize to XmlReader
        /// </summary>
        /// <param name="reader">The XmlReader to read XML from.</param>
        public void ReadXml(XmlReader reader) {
            try {
                reader.ReadStartElement("PreferenceEntry");
                reader.MoveToContent();

                // These are the types the serializer may meet under the object-typed Value. A
                // Types element can only add types that match one of these, because its names are
                // looked up in this list.
                Type[] knownTypeArray = { typeof(object), typeof(object[]), typeof(string),
                                          typeof(PreferenceEntry), typeof(int), typeof(long),
                                          typeof(bool), typeof(float), typeof(double), typeof(string[]), typeof(LoggingPolicyEntry), typeof (PreferenceValue)};

                if (reader.Name == "Types") {
                    reader.ReadStartElement("Types");
                    // The Types body holds a string array written by XmlSerializer, so the same
                    // kind of serializer reads it back.
                    var typesAsStrArray = (string[])new XmlSerializer(typeof(string[])).Deserialize(reader);
                    reader.ReadEndElement();

                    if (typesAsStrArray != null) {
                        var supportedTypes = knownTypeArray;
                        // Each name is matched by assembly-qualified or full name, unknown names
                        // are dropped, and then the whole known list is appended. For example,
                        // Types naming string[] and one unknown type yields string[] followed by
                        // all twelve known types.
                        var typesArray = typesAsStrArray
                            .Select(name => supportedTypes.FirstOrDefault(t => t.AssemblyQualifiedName == name || t.FullName == name))
                            .Where(t => t != null)
                            .Concat(supportedTypes)
                            .ToArray();

                        knownTypeArray = typesArray;
                    }
                }

                // After the Types end tag the reader can sit on whitespace, so it moves to the
                // next content node before expecting Key.
                if (reader.Name != "Key") {
                    reader.MoveToContent();
                }

                reader.ReadStartElement("Key");
                key = reader.ReadString();
                reader.ReadEndElement();
                reader.MoveToContent();

                string content = null;
                // Without a Value element, content stays null and value keeps what it held, which
                // is null for a new entry.
                if (reader.IsStartElement("Value")) {
                    content = reader.ReadOuterXml();
                }

                if (content != null) {
                    // The copied Value element is wrapped in a PreferenceValue root that declares
                    // the xsi and xsd prefixes, so an xsi:type such as xsd:int inside it resolves
                    // during deserialization.
                    var theContentBuilder = new StringBuilder("<?xml version=\"1.0\"?>\r\n");
                    theContentBuilder.Append("<PreferenceValue xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n\r\n");
                    theContentBuilder.Append(content);
                    theContentBuilder.Append("\r\n");
                    theContentBuilder.Append("</PreferenceValue>\r\n");
                    var stream = new System.IO.MemoryStream();
                    // UTF-8, as the declaration above implies, so characters outside ASCII are kept.
                    var sourceBytes = Encoding.UTF8.GetBytes(theContentBuilder.ToString());
                    stream.Write(sourceBytes, 0, sourceBytes.Length);

                    // If deserialization throws, this catch leaves value unchanged and reading
                    // goes on to the entry's end tag.
                    try {
                        // Rewind, because writing left the position at the end of the stream.
                        stream.Seek(0, System.IO.SeekOrigin.Begin);
                        var xmlReader = XmlReader.Create(stream);

                        // The extra types let the object-typed PreferenceValue.Value be read as
                        // string[] or LoggingPolicyEntry as well as xsd primitives. An int written
                        // for an enum comes back as a plain int.
                        var serializer = GetSerializerForTypes(typeof(PreferenceValue), knownTypeArray);

                        var pv = (PreferenceValue)serializer.Deserialize(xmlReader);
                        if (pv != null) {
                            value = pv.Value;
                        }

                        xmlReader.Close();
                        stream.Close();
                    } catch (Exception) {
                    }
                }

                // This closes the PreferenceEntry element. An exception anywhere above skips to
                // the outer catch, which swallows it, so key and value keep whatever was read
                // before it.
                reader.ReadEndElement();
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Serialize the value to an XmlWriter
        /// </summary>
        /// <param name="writer">The XmlWriter to write XML to.</param>
        public void WriteXml(XmlWriter writer) {
            // A null value, such as one read without a Value element, is written as its key alone.
            Type t = value?.GetType();

            // Example: key Retries with value 3 gives the Key element, then a Value element with
            // xsi:type xsd:int and text 3. A bool gets xsd:boolean through GetXsdType.
            if (value is null or string or int or long or float or double or bool) {
                if (key != null) writer.WriteRaw("\r\n    <Key>" + key + "</Key>\r\n    ");
                if (value == null) return;

                writer.WriteStartElement("Value");
                writer.WriteAttributeString("xsi:type", "xsd:" + GetXsdType(t));
                if (value != null) writer.WriteValue(value);
                writer.WriteEndElement();
            } else if (t == typeof(LoggingPolicyEntry) || t == typeof(string[])) {
                Type[] typeArray = { t };

                // Only the value's own type is listed. Its assembly-qualified name is what ReadXml
                // compares against its known types.
                var typeArrayAsStrArray = new string[typeArray.Length];

                for (int i = 0; i < typeArrayAsStrArray.Length; ++i) {
                    typeArrayAsStrArray[i] = typeArray[i].AssemblyQualifiedName;
                }

                // Types must come before Key, which is the order ReadXml expects.
                writer.WriteStartElement("Types");
                new XmlSerializer(typeof(string[])).Serialize(writer, typeArrayAsStrArray);
                writer.WriteEndElement();

                if (key != null) {
                    writer.WriteRaw("\r\n    <Key>" + key + "</Key>\r\n    ");
                }

                writer.WriteStartElement("Value");
                // A string array goes by the XML type name that ReadXml knows it by.
                writer.WriteAttributeString("xsi:type", t == typeof(string[]) ? "ArrayOfString" : t.Name);
                if (value != null) {
                    var stream = new System.IO.MemoryStream();
                    // Serializing through object with t as an extra type produces a whole XML
                    // document whose root wraps the value. The removals below keep only the
                    // content inside that root, so it sits directly in the Value element.
                    GetSerializerForTypes(typeof(object), typeArray).Serialize(stream, value);
                    try {
                        var decodedString = new StringBuilder();
                        decodedString.Append(Encoding.UTF8.GetString(stream.ToArray()));

                        // Remove Xml Declaration
                        decodedString.Remove(0, decodedString.ToString().IndexOf(">", StringComparison.OrdinalIgnoreCase) + 1);
                        // Remove root start tag
                        decodedString.Remove(0, decodedString.ToString().IndexOf(">", StringComparison.OrdinalIgnoreCase) + 1);

                        // The length is taken after the declaration and start tag are gone, so the
                        // next removal runs from the last opening bracket to the end.
                        int endIndex = decodedString.Length;

                        // Remove root end tag
                        decodedString.Remove(decodedString.ToString().LastIndexOf("<", StringComparison.OrdinalIgnoreCase), endIndex - decodedString.ToString().LastIndexOf("<", StringComparison.OrdinalIgnoreCase));

                        stream.Close();
                        writer.WriteRaw(decodedString.ToString());
                    } catch (Exception) {
                    }
                }

                writer.WriteEndElement();
            } else {
                try {
                    // Every other type is written as an int; for values that cannot be cast, such
                    // as enums whose underlying type is not int, the key is written alone.
                    if (key != null) {
                        writer.WriteRaw("\r\n    <Key>" + key + "</Key>\r\n    ");
                    }
                    // This is an unboxing cast, not a conversion, so an enum based on byte or long
                    // throws here even when its value would fit in an int.
                    var convertValueToString = (int)value;

                    writer.WriteStartElement("Value");
                    writer.WriteAttributeString("xsi:type", "xsd:int");
                    if (value != null) writer.WriteValue(convertValueToString);
                    writer.WriteEndElement();
                } catch {
                }
            }
        }

        /// <summary>
        /// Holds serializers keyed by the type-name string built in GetSerializerForTypes and is
        /// shared by all entries, so each type combination builds its XmlSerializer once.
        /// </summary>
        private static readonly Hashtable hashSerializers = new Hashtable();

        /// <summary>
        /// Maps the primitive types handled in WriteXml to XML Schema names. Any other type falls
        /// back to string.
        /// </summary>
        private static string GetXsdType(Type type) {
            if (type == (typeof(string))) return "string";
            if (type == (typeof(int))) return "int";
            if (type == (typeof(long))) return "long";
            if (type == (typeof(float))) return "float";
            if (type == (typeof(double))) return "double";
            if (type == (typeof(bool))) return "boolean";
            return "string";
        }

        /// <summary>
        /// The cache key joins the root type name and each extra type name with no separator, for
        /// example PreferenceValue's full name followed by System.Object, System.Object[] and the
        /// rest. The same types in another order get a separate serializer.
        /// </summary>
        private static XmlSerializer GetSerializerForTypes(Type type, Type[] types) {
            var sequence = new StringBuilder();
            sequence.Append(type);

            foreach (Type tempType in types) {
                sequence.Append(tempType);
            }

            XmlSerializer xmlSerializerResult = (XmlSerializer)hashSerializers[sequence.ToString()];
            if (xmlSerializerResult == null) {
                xmlSerializerResult = new XmlSerializer(type, types);
                hashSerializers.Add(sequence.ToString(), xmlSerializerResult);
            }

            return xmlSerializerResult;
        }
    }
}
