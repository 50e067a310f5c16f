/*
 * Checks and tidies candidate names against Windows naming limits, and supplies the message text
 * for each problem it finds. It flags control characters and nine punctuation characters, device
 * names such as CON or COM1 that come before the first dot, and names that end in a space or dot.
 * Split separates a name into body and extension, and Key builds folder-plus-name keys with
 * backslash separators. The extension sets choose the wording shown for a sidecar file that stays
 * beside a video, a photo or any other file.
 */
using Nameplate.Core.Renaming;

namespace Nameplate.Core.Planning;

// Operating-system rules on what a Windows file name may contain or be.
internal static class NameRules
{
    // Windows can hold a path of up to 260 characters, counting the null.
    public const int MaxPath = 259;

    public const string TakenText = "A file with this name is already in the folder.";
    public const string DuplicateText = "Two files in the list would get this name.";
    public const string EndsWithText = "Windows does not allow a name that ends with a space or a dot.";
    public const string TooLongText = "The full path would be longer than Windows allows.";
    public const string EmptyText = "The new name would be empty.";
    public const string InUseText = "The file is open in another program. Close it, then check again.";
    public const string ReadOnlyText = "The file is read-only.";
    public const string MissingText = "The file is no longer in its folder.";
    public const string InvisibleText = "Windows does not allow an invisible character in a name.";

    /// <summary>
    /// Built once when the type is first used, and compared without case, so "con" and "Con" both
    /// match.
    /// </summary>
    private static readonly HashSet<string> Reserved = BuildReserved();

    // Sidecars that belong to the file they sit next to - subtitles,
    // photo sidecars, lyrics and the rest.
    public static readonly HashSet<string> SidecarExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".xmp", ".aae", ".thm", ".srt", ".vtt", ".ass", ".ssa",
        ".sub", ".idx", ".lrc", ".cue", ".json"
    };

    private static readonly HashSet<string> VideoExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".mp4", ".mov", ".mkv", ".avi", ".m4v", ".wmv", ".mts", ".m2ts",
        ".3gp", ".webm", ".mpg", ".mpeg"
    };

    private static readonly HashSet<string> PhotoExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".heic", ".heif", ".tif", ".tiff", ".dng",
        ".cr2", ".cr3", ".nef", ".arw", ".orf", ".rw2", ".raf"
    };

    /// <summary>
    /// Adds the four device names plus COM1 to COM9 and LPT1 to LPT9, 22 entries in all; COM0 and
    /// LPT0 are not included.
    /// </summary>
    private static HashSet<string> BuildReserved()
    {
        var reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "CON", "PRN", "AUX", "NUL" };
        for (int i = 1; i <= 9; i++)
        {
            reserved.Add("COM" + i);
            reserved.Add("LPT" + i);
        }
        return reserved;
    }

    /// <summary>
    /// Video is checked before photo. An extension found in neither set, including an empty one,
    /// gets the general wording.
    /// </summary>
    public static string KeptWithFor(string mainExtension) =>
        VideoExtensions.Contains(mainExtension) ? "Kept with its video"
            : PhotoExtensions.Contains(mainExtension) ? "Kept with its photo"
            : "Kept with its file";

    private const string Disallowed = "\\/:*?\"<>|";

    /// <summary>
    /// Anything below 32, such as tab or newline, counts as disallowed, along with each character
    /// in Disallowed.
    /// </summary>
    public static bool IsDisallowed(char c) => c < 32 || Disallowed.IndexOf(c) >= 0;

    public static string? InvalidCharacterText(string name)
    {
        foreach (char c in name)
        {
            if (!IsDisallowed(c)) continue;
            // Only the first bad character is reported. A control character gets the
            // invisible-character text, because quoting it would show nothing.
            return c < 32 ? InvisibleText : $"Windows does not allow {c} in a name.";
        }
        return null;
    }

    /// <summary>
    /// The stem is the part before the first dot, with trailing spaces removed. For example, "con
    /// .txt" gives "CON" and "Com1.tar.gz" gives "COM1". A name that is not reserved gives null.
    /// </summary>
    public static string? ReservedNameIn(string name)
    {
        int dot = name.IndexOf('.');
        string stem = (dot < 0 ? name : name[..dot]).TrimEnd(' ');
        return Reserved.Contains(stem) ? stem.ToUpperInvariant() : null;
    }

    public static bool EndsWithSpaceOrDot(string name) =>
        name.Length > 0 && (name[^1] == ' ' || name[^1] == '.');

    /// <summary>
    /// Bad characters are dropped, not replaced, and then trailing spaces and dots are trimmed. The
    /// result can be empty: "?." loses the ? and then the dot.
    /// </summary>
    public static string Clean(string name)
    {
        var result = new System.Text.StringBuilder(name.Length);
        foreach (char c in name)
            if (!IsDisallowed(c))
                result.Append(c);
        return result.ToString().TrimEnd(' ', '.');
    }

    // The part of a name that carries its own meaning, and its extension.
    // A folder keeps its name whole.
    public static (string Body, string Extension) Split(string name, FileItem item)
    {
        if (item.IsFolder || item.Extension.Length == 0)
            return (name, string.Empty);
        // When the name still ends with the item's extension, that many characters form the
        // extension, keeping the case as typed. For example, with ".JPG" on the item, "Beach.jpg"
        // gives ("Beach", ".jpg").
        if (name.EndsWith(item.Extension, StringComparison.OrdinalIgnoreCase))
            return (name[..^item.Extension.Length], name[^item.Extension.Length..]);
        // Otherwise the split falls at the last dot, so ".hidden" gives an empty body. A name with
        // no dot gets an empty extension.
        int dot = name.LastIndexOf('.');
        return dot >= 0 ? (name[..dot], name[dot..]) : (name, string.Empty);
    }

    /// <summary>
    /// "C:/Photos/" and "C:\Photos" both become "C:\Photos", so the two forms of a folder give
    /// equal keys.
    /// </summary>
    public static string NormFolder(string folder) =>
        folder.Replace('/', '\\').TrimEnd('\\');

    /// <summary>
    /// Case is kept as given, so keys that differ only in case must be compared with a comparer
    /// that ignores case.
    /// </summary>
    public static string Key(string folder, string name) => NormFolder(folder) + '\\' + name;
}
