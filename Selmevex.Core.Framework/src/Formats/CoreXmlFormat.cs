/*
 * Reads and writes documents as XML, using an XmlSerializer built for a document type plus extra
 * types, and only through file-system connectors. Retrieval reads the connector stream and
 * deserializes it. For two legacy root element names, it re-reads the file by path, renames the
 * root text and retries from memory. Errors are logged and reported through errorMessage, and the
 * connector stream is closed on every path. Saving serializes to the connector's write stream,
 * reporting progress when a tracker is given, and returns false on any exception.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
    public class CoreXmlFormat : CoreFormat
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used. Retrieving a file then fails
        /// inside the general catch with a logged error and a null result, and saving returns
        /// false.
        /// </summary>
        private readonly XmlSerializer xmlSerializer;

        public override FormatId Id => FormatIds.CoreXmlFormatId;

        #region Constructors

        public CoreXmlFormat()
        {
        }

        public CoreXmlFormat(Type docType, Type[] extraTypes)
        {
            xmlSerializer = new XmlSerializer(docType, extraTypes);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Return the document stored in the specified data connector.
        /// </summary>
        public override object RetrieveDocument(IDataConnector dataConnector, out string errorMessage)
        {
            // Stays empty on success, for non-file-system connectors, and when a parse failure has
            // no inner exception.
            errorMessage = "";
            object doc = null;
            XmlReader reader = null;
            try
            {
                // Other connector types read nothing and return null with an empty errorMessage.
                if (dataConnector.GetDataConnectorType() == DataConnectorType.FileSystem)
                {
                    dataConnector.ReadStream();

                    // If the connector yields no stream, nothing is deserialized and null is
                    // returned.
                    if (dataConnector.DataStream != null)
                    {
                        // The virtual hook lets a derived format supply its own reader.
                        reader = GetXmlReader(dataConnector);
                        doc = xmlSerializer.Deserialize(reader);
                    }
                }
            }
            catch (FileNotFoundException fileEx)
            {
                // The early return still runs the finally block, so the connector stream is
                // closed.
                errorMessage = string.Format(CultureInfo.InvariantCulture, "Exception in CoreXmlFormat.ReadDocument(){0}", fileEx);
                LoggingDocument.Instance.Log(Logging.LoggingLevel.Error, "error", errorMessage);
                return null;
            }
            catch (InvalidOperationException e2)
            {
                // XmlSerializer wraps parse failures in InvalidOperationException, and the inner
                // message names the unexpected root element that is tested below.
                if (e2.InnerException != null)
                {
                    errorMessage = e2.InnerException.Message;
                    StringBuilder modifiedXml = null;
                    if (e2.InnerException.Message.Contains("<AutomationDoc xmlns=''> was not expected"))
                    {
                        // There are some old automation doc files that don't use CaxFileFormat at the root and thus
                        // xmlSerializer.Deserialize() fails Read them in and change AutomationDoc to CaxFileFormat.
                        modifiedXml = new StringBuilder();
                        // The file is read again from FilePath rather than from DataStream. Lines
                        // are joined with no separator, and the later Replace changes every
                        // occurrence of the text anywhere in the document, not only the root
                        // element.
                        var sr = new StreamReader(dataConnector.FilePath);
                        var line = sr.ReadLine();
                        while (line != null)
                        {
                            modifiedXml.Append(line);
                            line = sr.ReadLine();
                        }
                        modifiedXml.Replace("AutomationDoc", "CaxFileFormat");
                    }
                    else if (e2.InnerException.Message.Contains("<CadProjectDocument xmlns=''> was not expected"))
                    {
                        // There are some old CadProjectDocument files that don't use CpxFileFormat at the root and thus
                        // xmlSerializer.Deserialize() fails Read them in and change CadProjectDocument to CpxFileFormat.
                        modifiedXml = new StringBuilder();
                        var sr = new StreamReader(dataConnector.FilePath);
                        var line = sr.ReadLine();
                        while (line != null)
                        {
                            modifiedXml.Append(line);
                            line = sr.ReadLine();
                        }
                        modifiedXml.Replace("CadProjectDocument", "CpxFileFormat");
                    }
                    // This is null when neither legacy root was recognised; doc then stays null
                    // and errorMessage holds the inner message.
                    if (modifiedXml != null)
                    {
                        var ms = new MemoryStream();
                        // Encoded as UTF-8 without a byte order mark for the retry.
                        var bytes = new UTF8Encoding(false).GetBytes(modifiedXml.ToString());
                        ms.Write(bytes, 0, bytes.Length);

                        try
                        {
                            // Writing left the position at the end, so the stream is rewound or
                            // the reader would see no content.
                            ms.Seek(0, SeekOrigin.Begin);
                            reader = XmlReader.Create(ms);
                            // A failed retry is ignored, leaving doc null. Even after a successful
                            // retry, errorMessage still carries the first inner message.
                            doc = xmlSerializer.Deserialize(reader);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception e2)
            {
                // For any other failure, the message is returned to the caller, and both the outer
                // and inner exceptions are logged.
                errorMessage = e2.Message;
                LoggingDocument.Instance.Log(Logging.LoggingLevel.Error, "error", string.Format(CultureInfo.InvariantCulture, "Exception in CoreXmlFormat.ReadDocument(), outer exception{0}", e2));
                if (e2.InnerException != null)
                {
                    LoggingDocument.Instance.Log(Logging.LoggingLevel.Error, "error", string.Format(CultureInfo.InvariantCulture, "Exception in CoreXmlFormat.ReadDocument(), inner exception{0}", e2.InnerException));
                }
            }
            finally
            {
                if (dataConnector != null)
                {
                    // Runs on every path, including the early return and the legacy retry.
                    dataConnector.CloseStream();
                }
                reader?.Close();
                reader?.Dispose();
            }

            return doc;
        }

        protected virtual XmlReader GetXmlReader(IDataConnector dataConnector)
        {
            return XmlReader.Create(dataConnector.DataStream);
        }

        /// <summary>
        /// Save the document to the specified data connector.
        /// </summary>
        public override bool SaveDocument(object document, IDataConnector dataConnector, ProgressTracker progressTracker)
        {
            try
            {
                // Non-file-system connectors write nothing but still return true.
                if (dataConnector.GetDataConnectorType() == DataConnectorType.FileSystem)
                {
                    dataConnector.OpenWriteStream();

                    if (progressTracker != null)
                    {
                        // With a tracker, serialization goes through a writer that reports
                        // progress as it writes.
                        XmlTextWriter progressiveWriter = new XmlTextWriterWithProgress(progressTracker, dataConnector.DataStream);
                        xmlSerializer.Serialize(progressiveWriter, document);
                    }
                    else
                    {
                        xmlSerializer.Serialize(dataConnector.DataStream, document);
                    }
                }
            }
            catch (Exception e)
            {
                LoggingDocument.Instance.Log(Logging.LoggingLevel.Error, "error", "Exception in CoreXmlFormat.SaveDocument()" + e);
                // The finally block still closes the connector stream before false is returned.
                return false;
            }
            finally
            {
                dataConnector.CloseStream();
            }

            return true;
        }

        public override string GetPopularName()
        {
            return "CoreXmlFormat";
        }

        /// <summary>
        /// Read and write share one license bit, and sealing keeps derived formats from changing
        /// it.
        /// </summary>
        public sealed override int ReadBit => 512;

        public sealed override int WriteBit => 512;

        #endregion Overrides
    }
}
