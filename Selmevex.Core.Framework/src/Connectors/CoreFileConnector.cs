using System;
using System.IO;

namespace Selmevex.Core.Framework.Connectors
{
    /// <summary>
    /// Reads and writes one file on disk, named by FilePath. A write stream keeps what the file
    /// holds, so a caller may seek to its end and append; whatever lies beyond the last byte
    /// written is dropped when the stream is closed through CloseStream.
    /// </summary>
    public class CoreFileConnector : IDataConnector
    {
        private Stream dataStream;

        public DataConnectorType GetDataConnectorType()
        {
            return DataConnectorType.FileSystem;
        }

        public Stream DataStream => dataStream;

        public string FilePath { get; set; }

        public bool OpenWriteStream()
        {
            try
            {
                CloseStream();
                string folder = Path.GetDirectoryName(Path.GetFullPath(FilePath));
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                dataStream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                return true;
            }
            catch (Exception)
            {
                dataStream = null;
                return false;
            }
        }

        public bool ReadStream()
        {
            try
            {
                CloseStream();
                dataStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return true;
            }
            catch (Exception)
            {
                dataStream = null;
                return false;
            }
        }

        public void CloseStream()
        {
            if (dataStream == null)
                return;
            try
            {
                // A stream the caller closed itself can no longer be written or trimmed.
                if (dataStream.CanWrite)
                    dataStream.SetLength(dataStream.Position);
            }
            finally
            {
                dataStream.Dispose();
                dataStream = null;
            }
        }
    }
}
