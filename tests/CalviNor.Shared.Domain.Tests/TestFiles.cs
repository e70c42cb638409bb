/*
 * Gives each test its own uniquely named folder under the system temp path, which is created on
 * construction and deleted with its contents on dispose. File builds a path inside it and, given
 * text, writes that text with CRLF line endings turned into bare newlines.
 */
using System;
using System.IO;

namespace CalviNor.Shared.Domain.Tests
{
    /// <summary>A temporary folder for one test's input and output files.</summary>
    internal sealed class TestFolder : IDisposable
    {
        public TestFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "h1tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        public string File(string name, string text = null)
        {
            var file = System.IO.Path.Combine(Path, name);
            if (text != null) System.IO.File.WriteAllText(file, text.Replace("\r\n", "\n"));
            return file;
        }

        public void Dispose()
        {
            // A deletion that raises IOException is ignored, so cleanup cannot fail the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
