/*
 * Static helpers that move IXmlSerializable objects, XmlDocuments and binary data in and out of
 * XML text. Written objects are wrapped in a root element, CoreXmlFragment by default, and reading
 * expects that same wrapper. DataTables are handled specially. On write, each Bitmap column is
 * replaced in a copy by a byte[] column of BMP data whose name ends in [ImageBytes]. On read, such
 * columns become Bitmap columns again under the original name. The base64 helpers stream image or
 * byte data into an XmlWriter and read element content back into a byte array.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using System.Linq;
using System.Globalization;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Utility
{
  public static class XmlHelpers
  {
    /// <summary>
    /// The reader always expects CoreXmlFragment as the outer element, whatever root name was used
    /// when writing, and ReadStartElement throws if it is missing. For a DataTable, the ref
    /// argument is replaced by a new table read from the fragment rather than filled in place, so
    /// callers must use the updated reference.
    /// </summary>
    public static void ReadXmlTextIntoSerializableObject(string xmlText, ref IXmlSerializable serializable, Func<XmlReader, XmlReader> getReaderOverride = null)
    {
      using (var stringReader = new StringReader(xmlText))
      using (var xmlTextReader = new XmlTextReader(stringReader) { XmlResolver = null })
      using (var reader = getReaderOverride == null ? (XmlReader)xmlTextReader : getReaderOverride(xmlTextReader))
      {
        reader.ReadStartElement("CoreXmlFragment");

        // Special Case code to read back in DataTables with image data in it.
        if (serializable is DataTable type)
        {
          using (var ds = new DataSet() { Locale = CultureInfo.InvariantCulture })
          {
            ds.ReadXmlSchema(reader);
            ds.ReadXml(reader);
            var dataTable = ds.Tables[0];
            // ToArray takes a snapshot because columns are added and removed inside the loop.
            foreach (var col in dataTable.Columns.Cast<DataColumn>().ToArray())
            {
              if (col.DataType == typeof(byte[]) && col.ColumnName.EndsWith("[ImageBytes]"))
              {
                // Strips the 12-character [ImageBytes] suffix, so Photo[ImageBytes] becomes Photo.
                // The restored column is appended last, so it changes position among the columns.
                var newColumn = dataTable.Columns.Add(col.ColumnName.Substring(0, col.ColumnName.Length - 12), typeof(Bitmap));
                foreach (DataRow row in dataTable.Rows)
                  row[newColumn] = ConvertBytesToBitmap(row[col] as byte[]);
                dataTable.Columns.Remove(col);
              }
            }
            serializable = dataTable;
          }
        }
        else
        {
          serializable.ReadXml(reader);
        }
      }
    }

    public static string GetXmlTextFromSerializableObject(IXmlSerializable serializable)
    {
      return GetXmlTextFromSerializableObject(serializable, "CoreXmlFragment");
    }

    public static string GetXmlTextFromSerializableObject(IXmlSerializable serializable, string rootElementName)
    {
      using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
      {
        var settings = new XmlWriterSettings { Indent = true };
        using (var writer = XmlWriter.Create(stringWriter, settings))
        {
          writer.WriteStartElement(rootElementName);

          // Special Case code to store DataTables with image data in it.
          if (serializable is DataTable type)
          {
            // Snapshot the columns, since the table being edited is swapped out and changed inside
            // the loop.
            foreach (var col in type.Columns.Cast<DataColumn>().ToArray())
            {
              if (col.DataType == typeof(Bitmap))
              {
                // Copying before the first edit leaves the caller's table with its Bitmap columns.
                // Each later Bitmap column triggers another copy, taken from the previous copy.
                type = type.Copy();
                serializable = type;
                var newColumnName = col.ColumnName + "[ImageBytes]";
                var newColumn = type.Columns.Add(newColumnName, typeof(byte[]));
                foreach (DataRow row in type.Rows)
                  row[newColumn] = ConvertBitmapToBytes(row[col.ColumnName] as Bitmap);
                type.Columns.Remove(col.ColumnName);
              }
            }
          }

          serializable.WriteXml(writer);
          writer.WriteEndElement();
        }
        return stringWriter.ToString();
      }
    }

    private static byte[] ConvertBitmapToBytes(Bitmap bitmap)
    {
      if (bitmap == null)
        return null;
      using (var stream = new MemoryStream())
      {
        bitmap.Save(stream, ImageFormat.Bmp);
        return stream.ToArray();
      }
    }

    private static Bitmap ConvertBytesToBitmap(byte[] bytes)
    {
      if (bytes == null)
        return null;
      // The MemoryStream is left open, because a GDI+ Bitmap needs its source stream for as long
      // as the image lives.
      return new Bitmap(new MemoryStream(bytes));
    }

    public static string GetXmlTextFromXmlDocument(XmlDocument xmlDocument)
    {
      return xmlDocument.OuterXml;
    }

    public static XmlDocument GetXmlDocumentFromXmlText(string xml)
    {
      var xmlDocument = new XmlDocument();
      // Malformed text makes LoadXml throw an XmlException.
      xmlDocument.LoadXml(xml);
      return xmlDocument;
    }

    public static string StripIllegalXmlChars(string s)
    {
      // Keeps only tab, LF, CR and the XML 1.0 character ranges. Surrogate code units are dropped
      // too, so characters outside the Basic Multilingual Plane are removed entirely.
      return new string(s
        .Where(c => c == '\t' || c == '\n' || c == '\r' || (c >= 0x20 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD))
        .ToArray());
    }

    public static void WriteImageAsBase64Png(XmlWriter writer, Image image)
    {
      using (var memoryStream = new MemoryStream())
      {
        image.Save(memoryStream, ImageFormat.Png);
        memoryStream.Position = 0;
        var size = 1000;
        var buffer = new byte[size];
        using (var reader = new BinaryReader(memoryStream))
        {
          int bytesRead;
          do
          {
            // Copies in 1000-byte chunks and stops on the first short read. For example, 2500
            // bytes are read as 1000, 1000 and 500. When the size is an exact multiple, a final
            // read of 0 writes nothing.
            bytesRead = reader.Read(buffer, 0, size);
            writer.WriteBase64(buffer, 0, bytesRead);
          } while (size <= bytesRead);
          reader.Close();
        }
      }
    }

    public static void WriteBytesAsBase64(XmlWriter writer, byte[] bytes)
    {
      writer.WriteBase64(bytes, 0, bytes.Length);
    }

    public static byte[] ReadBytesFromBase64(XmlReader reader)
    {
      using (var memoryStream = new MemoryStream())
      {
        var buffer = new byte[1000];
        var writer = new BinaryWriter(memoryStream);
        int bytesRead;
        // The reader must be positioned on the element holding base64 content. Each call decodes
        // at most 50 bytes into the 1000-byte buffer, and the loop ends when 0 bytes come back.
        while ((bytesRead = reader.ReadElementContentAsBase64(buffer, 0, 50)) > 0)
        {
          writer.Write(buffer, 0, bytesRead);
        }
        return memoryStream.ToArray();
      }
    }
  }
}
