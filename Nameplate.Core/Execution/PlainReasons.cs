using Nameplate.Core.Renaming;

namespace Nameplate.Core.Execution
{
    /// <summary>
    /// Failures are explained from what is really on the disk, not from
    /// which step failed: "the file is open in another program", never
    /// "the rename failed" — and never "nothing changed" when the file
    /// is stuck on its temporary name. The temporary name is an internal
    /// mechanism that only appears here.
    /// </summary>
    internal static class PlainReasons
    {
        public const string NoLongerThere = "The file is no longer there.";
        public const string OpenElsewhere = "The file is open in another program.";
        public const string NameTaken = "A file with the new name is already in the folder.";
        public const string NotAllowed = "Windows did not allow this file to be renamed.";
        public const string DiskFull = "The disk is full.";
        public const string TooLong = "The full path would be longer than Windows allows.";
        public const string CouldNot = "The file could not be renamed.";

        public const string Unclear =
            "It was not clear which file is which, so it was left as it is.";

        public const string HistoryNotSaved =
            "The history could not be saved, so nothing was changed.";

        public static string For(Exception ex, IFileSystem fs, string from, string to)
        {
            // Specific failure kinds first — translate them, never guess.
            if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return NoLongerThere;
            }
            if (ex is UnauthorizedAccessException)
            {
                return NotAllowed;
            }
            if (ex is PathTooLongException)
            {
                return TooLong;
            }

            // Only HRESULTs in the Win32 facility (0x8007xxxx) carry a Win32 code in the low 16
            // bits, e.g. 0x80070020 gives 32; all others give -1.
            var win32 = (ex.HResult & unchecked((int)0xFFFF0000)) == unchecked((int)0x80070000)
                ? ex.HResult & 0xFFFF
                : -1;

            switch (win32)
            {
                case 2: // file not found
                case 3: // path not found
                    return NoLongerThere;
                case 5: // access denied
                    return NotAllowed;
                case 32: // sharing violation
                case 33: // lock violation
                    return OpenElsewhere;
                case 80:  // file exists
                case 183: // already exists
                    return NameTaken;
                case 112: // disk full
                    return DiskFull;
                case 206: // path too long
                    return TooLong;
            }

            // Otherwise, ask the disk what is really there now.
            if (!DiskFacts.Exists(fs, from))
            {
                return NoLongerThere;
            }

            try
            {
                if (fs.IsInUse(from))
                {
                    return OpenElsewhere;
                }
            }
            catch (Exception ex2) when (DiskFacts.IsFileError(ex2))
            {
                // Fall through to the name check.
            }

            // For a case-only rename the target "exists" as the source itself, so it must not be
            // reported as taken.
            if (!DiskFacts.Same(from, to) && DiskFacts.Exists(fs, to))
            {
                return NameTaken;
            }

            // Nothing on disk explains the failure, so the wording stays general instead of
            // guessing.
            return CouldNot;
        }

        /// <summary>
        /// The worst outcome, told plainly: the rename failed and the
        /// file could not get its old or new name back either, so for
        /// now it keeps its internal temporary name.
        /// </summary>
        public static string StuckAtTemp(string reason, bool backToOldName, string temp) =>
            reason + " It could not get its " + (backToOldName ? "old" : "new")
            + " name back either, so for now it is named " + Path.GetFileName(temp) + ".";
    }
}
