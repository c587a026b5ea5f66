/*
 * Gives each test a new directory named by a fresh GUID under the temp path's selmevex-tests
 * folder. File and Write return paths inside it, and Dispose deletes it recursively.
 */
using System;
using System.IO;

namespace Selmevex.Tests
{
    /// <summary>A folder of its own for one test's input and output files, removed afterwards.</summary>
    public sealed class TestFolder : IDisposable
    {
        public TestFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "selmevex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public string Write(string name, string content)
        {
            string file = File(name);
            System.IO.File.WriteAllText(file, content);
            return file;
        }

        public void Dispose()
        {
            // An IOException from deletion is ignored, leaving the folder behind rather than
            // failing the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
