using Nameplate.Core.Renaming;

namespace Nameplate.Core.Execution
{
    /// <summary>
    /// Small, host-neutral facts about the disk that the execution
    /// engine needs again and again: whether something exists, whether
    /// two paths are the same file, and a scratch name for the two-step
    /// case-only rename.
    /// </summary>
    internal static class DiskFacts
    {
        /// <summary>
        /// Only these two count as disk trouble; anything else is left to propagate to the caller.
        /// </summary>
        public static bool IsFileError(Exception ex) => ex is IOException
            || ex is UnauthorizedAccessException;

        public static bool Exists(IFileSystem fs, string path)
        {
            // A null or empty path is never there, so callers need no separate check.
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            try
            {
                // Either kind counts, so a folder in the way also blocks a name.
                return fs.FileExists(path) || fs.DirectoryExists(path);
            }
            catch (Exception ex) when (IsFileError(ex))
            {
                // A path the disk refuses to look at reads as absent rather than throwing.
                return false;
            }
        }

        /// <summary>
        /// True when the path is really there with exactly this spelling,
        /// case included — confirmed by the folder's own listing.
        /// FileExists alone is not enough on a case-insensitive disk.
        /// </summary>
        public static bool ExistsExactly(IFileSystem fs, string path)
        {
            if (!Exists(fs, path))
            {
                return false;
            }

            var name = Path.GetFileName(path);

            try
            {
                // A path with no folder part lists the empty string, whatever the file system
                // makes of that.
                foreach (var entry in fs.NamesIn(Path.GetDirectoryName(path) ?? string.Empty))
                {
                    // Ordinal is the point: the listing's spelling must match case for case.
                    if (string.Equals(entry, name, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex) when (IsFileError(ex))
            {
            }

            return false;
        }

        /// <summary>
        /// Same folder and name, ignoring the letters' case. On a
        /// case-insensitive disk that is also the same file.
        /// </summary>
        public static bool Same(string a, string b) => Names.Equals(a, b);

        /// <summary>
        /// True only when the two paths differ by letter case alone, for example "a.txt" to
        /// "A.txt"; such a move needs the scratch-name detour.
        /// </summary>
        public static bool CaseOnly(BatchMove m) =>
            Same(m.From, m.To) && !string.Equals(m.From, m.To, StringComparison.Ordinal);

        public static string NewTemp(IFileSystem fs, string oldPath, ISet<string> taken)
        {
            var folder = Path.GetDirectoryName(oldPath) ?? string.Empty;
            var name = Path.GetFileName(oldPath);
            string temp;

            do
            {
                // Four random bytes give eight hex digits, so a name like "x.txt" becomes
                // "x.txt.<slug>-3f9a01c2.tmp".
                temp = Path.Combine(folder, name + "." + Product.Current.Slug + "-" + Hex(4) + ".tmp");
            }
            while (taken.Contains(temp) || Exists(fs, temp));

            // Reserving the name here stops a later call in the same run from picking it before it
            // exists on disk.
            taken.Add(temp);
            return temp;
        }

        public static string Hex(int bytes) =>
            Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        public static readonly StringComparer Names = StringComparer.OrdinalIgnoreCase;
    }
}
