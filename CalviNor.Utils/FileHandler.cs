using System.IO;

namespace CalviNor.Utils
{
    public static class FileHandler
    {
        /// <summary>Writes the text, creating the file's folder first when it is missing.</summary>
        public static void WriteFileSafe(string path, string text)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(path, text);
        }
    }
}
