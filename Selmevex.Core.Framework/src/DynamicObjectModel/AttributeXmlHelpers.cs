/*
 * Converts dynamic attribute values to and from the text stored in XML elements, and maps .NET
 * types to short type codes for the same storage. Writing goes through
 * ConvertValueToXmlAndWriteString, which calls ConvertValueToXml and writes a B64 marker attribute
 * when a string had to be stored as base64. Reading goes through the XmlReader overload of
 * ConvertValueFromXml, which looks for that marker and passes the element text to the string
 * overload. That overload handles strings, IXmlSerializable types, XmlDocument, byte arrays,
 * DBNull and types with a TypeConverter. GetOptimizedTypeString and GetTypeFromOptimizedString do
 * the same round trip for type names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public static class AttributeXmlHelpers
    {
        /// <summary>
        /// Name of the marker attribute. The reader only checks whether it is present and ignores
        /// its value.
        /// </summary>
        private const string Base64AttributeName = "B64";

        /// <summary>
        /// Returns the text form of a value and sets badXmlString when that text is base64 rather
        /// than the value itself. A null value gives null, which the writer then skips. The checks
        /// run in this order: strings; IXmlSerializable, by the value's runtime type; XmlDocument
        /// and byte[], by the declared type; then any TypeConverter that can produce a string.
        /// Anything else throws ApplicationException.
        /// </summary>
        private static string ConvertValueToXml(Type attributeType, object attributeValue, out bool badXmlString)
        {
            badXmlString = false;
            if (attributeValue == null)
                return null;

            // XML can't have embedded NIL characters.  If we find some, convert the value to base64
            var stringValue = attributeValue as string;
            if (stringValue != null)
            {
                // Tab, LF and CR are allowed, as are 0x20–0xD7FF and 0xE000–0xFFFD. Any other
                // UTF-16 unit sends the whole string to base64, and that includes the surrogate
                // units 0xD800–0xDFFF, so a character outside the Basic Multilingual Plane also
                // triggers it. Example: a, U+0001, b stops at the second unit.
                foreach (var c in stringValue)
                {
                    if (c == '\t' || c == '\n' || c == '\r')
                        continue;
                    if (c < 0x20 || c > 0xD7FF)
                    {
                        // Doesn't fit within range specified by XML spec; serialize using BinaryFormatter
                        if (c >= 0xE000 && c <= 0xFFFD)
                            continue;

                        // The flag lets the caller write the marker attribute. The payload is the
                        // full BinaryFormatter stream of the string, which
                        // ReadBinaryFormattedString later parses back by its record layout.
                        badXmlString = true;
                        var serializer = new BinaryFormatter();
                        string serializedString;
                        using (var ms = new MemoryStream())
                        {
                            serializer.Serialize(ms, attributeValue);
                            ms.Seek(0, SeekOrigin.Begin);
                            serializedString = Convert.ToBase64String(ms.ToArray());
                        }

                        return serializedString;
                    }
                }

                // No disallowed unit was found, so the text is returned unchanged; an empty string
                // comes back empty and the writer then writes no text.
                return stringValue;
            }

            // Because the runtime type is tested, a subclass that implements IXmlSerializable is
            // written this way even when attributeType is a base type.
            if (attributeValue is IXmlSerializable serializable)
                return XmlHelpers.GetXmlTextFromSerializableObject(serializable);

            if (attributeType == typeof(XmlDocument))
                return XmlHelpers.GetXmlTextFromXmlDocument(attributeValue as XmlDocument);

            if (attributeType == typeof(byte[]))
                return Convert.ToBase64String((byte[])attributeValue);

            TypeConverter converter = null;
            // TypeDescriptor.GetConverter throws ArgumentNullException for a null type. The catch
            // leaves converter null, so the call ends in the ApplicationException below.
            try
            {
                converter = TypeDescriptor.GetConverter(attributeType);
            }
            catch (ArgumentNullException)
            {
                // ignore nil reference exception thrown by TypeDescriptor.GetConverter
            }
            // Invariant culture keeps the text the same on every machine and matches the parse in
            // ConvertValueFromXml. Example: the double 1.5 is written as 1.5 even under a culture
            // that uses a decimal comma.
            if (converter != null && converter.CanConvertTo(typeof(string)))
                return (string)converter.ConvertTo(null, CultureInfo.InvariantCulture, attributeValue, typeof(string));

            throw new ApplicationException(string.Format(CultureInfo.CurrentCulture,
                "Cannot convert the value '{0}' of type '{1}' to an xml fragment. If there " +
                "is no type converter for this type, it must support IXmlSerializable and it must have a constructor that takes no arguments.",
                attributeValue, attributeType));
        }

        /// <summary>
        /// Writes into the element currently open on writer. The B64 attribute has to come before
        /// WriteString, because XmlWriter accepts attributes only while the start tag is still
        /// open. A null or empty result writes no text.
        /// </summary>
        public static void ConvertValueToXmlAndWriteString(XmlWriter writer, Type attributeType, object attributeValue)
        {
            var badXmlString = false;
            var xmlValue = ConvertValueToXml(attributeType, attributeValue, out badXmlString);
            if (badXmlString)
                writer.WriteAttributeString(Base64AttributeName, true.ToString(CultureInfo.InvariantCulture));

            if (!string.IsNullOrEmpty(xmlValue))
                writer.WriteString(xmlValue);
        }

        /// <summary>
        /// isNull takes precedence and returns null. decodeBase64 is used only when the type is
        /// string. Here IXmlSerializable is tested on the declared type, which needs a public
        /// parameterless constructor for Activator.CreateInstance. DBNull returns DBNull.Value and
        /// ignores the text.
        /// </summary>
        public static object ConvertValueFromXml(Type attributeDataType, string xml, bool isNull, bool decodeBase64)
        {
            if (isNull)
                return null;

            if (attributeDataType == typeof(string))
            {
                if (decodeBase64)
                {
                    using (var stream = new MemoryStream())
                    {
                        // Convert.FromBase64String throws FormatException when the text is not
                        // valid base64.
                        var decodedString = Convert.FromBase64String(xml);
                        stream.Write(decodedString, 0, decodedString.Length);
                        stream.Seek(0, SeekOrigin.Begin);
                        return ReadBinaryFormattedString(stream);
                    }
                }

                return xml;
            }

            if (attributeDataType.GetInterface(typeof(IXmlSerializable).FullName) != null)
            {
                var serializableObject = (IXmlSerializable)Activator.CreateInstance(attributeDataType);
                XmlHelpers.ReadXmlTextIntoSerializableObject(xml, ref serializableObject);
                return serializableObject;
            }

            if (attributeDataType == typeof(XmlDocument))
                return XmlHelpers.GetXmlDocumentFromXmlText(xml);

            if (attributeDataType == typeof(byte[]))
                return Convert.FromBase64String(xml);

            if (attributeDataType == typeof(DBNull))
                return DBNull.Value;

            TypeConverter converter = null;
            try
            {
                converter = TypeDescriptor.GetConverter(attributeDataType);
            }
            catch (ArgumentNullException)
            {
                // ignore nil reference exception thrown by TypeDescriptor.GetConverter()
            }
            // Parses with the invariant culture, the same culture the writer used.
            if (converter != null && converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFrom(null, CultureInfo.InvariantCulture, xml);

            throw new ApplicationException(string.Format(CultureInfo.CurrentCulture,
                "Cannot convert the xml fragment '{0}' of type '{1}' to an object instance. If there " +
                "is no type converter for this type, it must support IXmlSerializable and it must have a constructor that takes no arguments.",
                xml, attributeDataType));
        }

        // Reads a string stored in the BinaryFormatter layout without deserializing arbitrary types.
        private static string ReadBinaryFormattedString(Stream stream)
        {
            // leaveOpen is true, so disposing the reader leaves the stream to the caller's using
            // block. ReadString reads a 7-bit encoded length and then that many UTF-8 bytes, the
            // same prefix BinaryFormatter writes for a string. Input that ends early throws
            // EndOfStreamException.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // Serialization header record: record type followed by four 32-bit values
                if (reader.ReadByte() != 0)
                    throw new SerializationException("The encoded value is not a serialized string.");
                // The header fields are skipped without checking their values.
                reader.ReadBytes(16);

                // String record: record type, object id and length-prefixed UTF-8 text
                if (reader.ReadByte() != 6)
                    throw new SerializationException("The encoded value is not a serialized string.");
                // Skips the object id; any value is accepted.
                reader.ReadInt32();
                return reader.ReadString();
            }
        }

        /// <summary>
        /// Expects the reader to be on the element's start tag. The marker has to be read before
        /// ReadElementContentAsString, because that call consumes the element and moves the reader
        /// past its attributes.
        /// </summary>
        public static object ConvertValueFromXml(XmlReader reader, Type attributeDataType, bool isNull)
        {
            var useBase64 = attributeDataType == typeof(string) && reader.GetAttribute(Base64AttributeName) != null;
            return ConvertValueFromXml(attributeDataType, reader.ReadElementContentAsString(), isNull, useBase64);
        }

        /// <summary>
        /// Produces the short codes that GetTypeFromOptimizedString expands. Any other type,
        /// including LinkingText, which has no code here, is written as its assembly-qualified
        /// name.
        /// </summary>
        public static string GetOptimizedTypeString(Type dataType)
        {
            if (dataType == typeof(string))
                return "S";
            if (dataType == typeof(int))
                return "I";
            if (dataType == typeof(float))
                return "F";
            if (dataType == typeof(double))
                return "D";
            if (dataType == typeof(bool))
                return "B";
            if (dataType == typeof(DateTime))
                return "T";
            if (dataType == typeof(decimal))
                return "N";
            if (dataType == typeof(Color))
                return "C";
            if (dataType == typeof(uint))
                return "UI";
            if (dataType == typeof(long))
                return "L";
            if (dataType == typeof(short))
                return "SH";
            if (dataType == typeof(ulong))
                return "UL";
            if (dataType == typeof(byte))
                return "BY";
            if (dataType == typeof(char))
                return "CH";
            if (dataType == typeof(ushort))
                return "US";
            if (dataType == typeof(DataTable))
                return "DT";
            if (dataType == typeof(Bitmap))
                return "BM";
            if (dataType == typeof(NameValuePairs))
                return "NVP";

            return dataType.AssemblyQualifiedName;
        }

        /// <summary>
        /// Expands the codes written by GetOptimizedTypeString and also accepts LT. The dictionary
        /// is rebuilt on every call. Any other text is rewritten from older namespace and assembly
        /// names and then resolved with throwOnError set, so an unresolvable name throws instead of
        /// returning null.
        /// </summary>
        public static Type GetTypeFromOptimizedString(string optimizedTypeString)
        {
            var optimizedDataTypes = new Dictionary<string, Type>
            {
                { "S", typeof(string)},
                { "I", typeof(int)},
                { "F", typeof(float)},
                { "D", typeof(double)},
                { "B", typeof(bool)},
                { "T", typeof(DateTime)},
                { "N", typeof(decimal)},
                { "C", typeof(Color)},
                { "UI", typeof(uint)},
                { "L", typeof(long)},
                { "SH", typeof(short)},
                { "UL", typeof(ulong)},
                { "BY", typeof(byte)},
                { "CH", typeof(char)},
                { "US", typeof(ushort)},
                { "DT", typeof(DataTable)},
                { "BM", typeof(Bitmap)},
                { "NVP", typeof(NameValuePairs)},
                { "LT", typeof(LinkingText)},
            };

            if (optimizedDataTypes.TryGetValue(optimizedTypeString, out var optimizedType))
                return optimizedType;

            var typeString = optimizedTypeString;

            // Note that namespaces are compared as strings since some plugins may be newer/older and we can't enforce
            // linking with same framework core.

            // The NameValuePairs needs to be deserialized from the old type
            if (typeString.StartsWith("Selmevex.Core.Component.UI.Interfaces.DataObjects.NameValuePairs, UIInterfaces"))
            {
                // The whole stored name is replaced, so its version and other parts are dropped.
                typeString = typeof(NameValuePairs).AssemblyQualifiedName;
            }
            // The rewrites run in order on the same string. Example:
            // Selmevex.Core.Framework.Interfaces.Foo, CoreFrameworkInterfaces first gets its
            // assembly renamed, then its namespace shortened, giving Selmevex.Core.Framework.Foo,
            // CoreFrameworkImplementation.
            if (typeString.Contains("CoreFrameworkInterfaces"))
            {
                typeString = typeString.Replace("CoreFrameworkInterfaces", "CoreFrameworkImplementation");
            }
            if (typeString.Contains("Selmevex.Core.Framework.Interfaces"))
            {
                typeString = typeString.Replace("Selmevex.Core.Framework.Interfaces", "Selmevex.Core.Framework");
            }

            if (typeString.Contains("Selmevex.Core.Framework.Implementation"))
            {
                typeString = typeString.Replace("Selmevex.Core.Framework.Implementation", "Selmevex.Core.Framework");
            }

            if (typeString.Contains("Selmevex.Core.Component.Cad.Interfaces.Documents.Primitives"))
            {
                typeString = typeString.Replace("Selmevex.Core.Component.Cad.Interfaces.Documents.Primitives", "Selmevex.Core.Framework.Primitives");
                // Also CadInterfaces.dll has been replaced by CoreFrameworkImplementation.dll
                typeString = typeString.Replace("CadInterfaces", "CoreFrameworkImplementation");
            }

            // Now resolve the class to a type.
            return Type.GetType(typeString, true);
        }

        /// <summary>
        /// Only a null reference and DBNull.Value count as null here; an empty string does not.
        /// </summary>
        public static bool IsNull(object attributeValue)
        {
            return attributeValue == null
                   || attributeValue == DBNull.Value;
        }
    }
}
