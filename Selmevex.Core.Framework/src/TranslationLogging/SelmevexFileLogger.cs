/*
 * Writes formatted lines to a file in one of two modes. A non-shared logger keeps one writer open
 * from construction until Close or Dispose. A shared logger opens and closes the file around every
 * line, so the file is not held between writes.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Selmevex.Core.Framework.TranslationLogging
{
    using System.IO;

    class SelmevexFileLogger : SelmevexFormattedLogger, IDisposable
    {
        String fileName;
        bool shared;

        FileStream fileStream;
        StreamWriter writer;


        public SelmevexFileLogger(string fileName, bool shared)
        {
            this.fileName = fileName;
            this.shared = shared;
            if (!shared)
            {
                // In non-shared mode, errors from File.Open, such as a missing directory, come
                // from the constructor. In shared mode they come from the first log call.
                OpenFile();
            }
        }

        void OpenFile()
        {
            // A file of its own starts empty; a shared one, opened for each line, is appended to.
            fileStream = File.Open(fileName, shared ? FileMode.Append : FileMode.Create, FileAccess.Write);
            writer = new StreamWriter(fileStream);
        }

        void CloseFile()
        {
            // Disposing the writer also closes the FileStream beneath it. The field is not set to
            // null afterwards.
            if (writer != null)
            {
                writer.Flush();
                writer.Dispose();
            }
        }

        protected override void WriteLine(string line)
        {
            // Each line in shared mode costs a full open, write, flush and close.
            if (shared)
            {
                OpenFile();
            }
            writer.WriteLine(line);
            if (shared)
            {
                CloseFile();
            }
        }

        public void Close()
        {
            // In shared mode nothing is open between lines, so there is nothing to close.
            if (!shared)
            {
                CloseFile();
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
