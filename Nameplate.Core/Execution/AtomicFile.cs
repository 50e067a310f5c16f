using System.Text;

namespace Nameplate.Core.Execution
{
    /// <summary>
    /// Writes a whole small file so that a reader sees either the old text or the new, never a
    /// torn mix: the text goes to a ".tmp" beside the file first, which then replaces it.
    /// </summary>
    internal static class AtomicFile
    {
        /// <summary>
        /// Throws IOException or UnauthorizedAccessException when the write fails; the old file is
        /// then left as it was.
        /// </summary>
        public static void Write(string path, string text)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            var temp = path + ".tmp";
            File.WriteAllText(temp, text, new UTF8Encoding(false));
            File.Move(temp, path, overwrite: true);
        }
    }
}
