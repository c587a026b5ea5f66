using System;
using System.IO;

namespace Selmevex.Core.Framework.Connectors
{
    /// <summary>
    /// Kind of backing store; callers check it before casting to a specific connector interface.
    /// </summary>
    public enum DataConnectorType
    {
        Stream, Object, Database, CoreWebService,
        /// <summary>
        /// A file on disk; File is another name for the same kind.
        /// </summary>
        FileSystem, File = FileSystem
    }

    /// <summary>
    /// Common connector contract; DataStream is valid only after a successful open or read and
    /// before CloseStream.
    /// </summary>
    public interface IDataConnector
    {
        /// <summary>
        /// Method form of the connector kind, fixed per implementation.
        /// </summary>
        DataConnectorType GetDataConnectorType();

        Stream DataStream { get; }

        /// <summary>
        /// Location used by stream-based connectors when opening or reading.
        /// </summary>
        string FilePath { get; set; }

        /// <summary>
        /// Opens the stream for XML stream writing and sets <see cref="DataStream"/> to the opened stream. 
        /// </summary>
        /// <returns>True if successful, or false if any error occurs.</returns>
        bool OpenWriteStream();

        /// <summary>
        /// Reads the stream into XML and sets <see cref="DataStream"/> to the results.
        /// </summary>
        /// <returns>True if successful, or false of any error occurs.</returns>
        bool ReadStream();

        /// <summary>
        /// Closes the stream.
        /// </summary>
        void CloseStream();
    }
}
