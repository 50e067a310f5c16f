using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nameplate.Core.Renaming;

namespace Nameplate.Ui.Logic.Main;

/// <summary>Small helpers for turning counts and file paths into words the user reads in a notice.</summary>
public static class Words
{
    /// <summary>A count with its noun: <c>1 file</c>, <c>3 files</c>.</summary>
    public static string Count(int n, string one, string many) =>
        n.ToString(CultureInfo.InvariantCulture) + " " + (n == 1 ? one : many);

    /// <summary>
    /// What to call a set of items: <c>file</c>/<c>files</c>, <c>folder</c>/<c>folders</c> when
    /// every item is a folder, and <c>item</c>/<c>items</c> when the set mixes the two — so a
    /// notice never says "files" about a list of folders or "folders" while a file is in it.
    /// </summary>
    public static (string One, string Many) Noun(IEnumerable<FileItem> items)
    {
        // A null set is read as empty and so gets "file"/"files".
        var all = items?.ToList() ?? new List<FileItem>();
        // The count check matters: All is true for an empty set, and without it no items would
        // read as "folders".
        if (all.Count > 0 && all.All(i => i.IsFolder)) return ("folder", "folders");
        // Once the folder-only case is ruled out, any single folder means the set is mixed.
        if (all.Any(i => i.IsFolder)) return ("item", "items");
        return ("file", "files");
    }

    /// <summary>The file name at the end of a path; empty for an empty path, the path itself when it holds no separator.</summary>
    public static string NameOf(string path)
    {
        if (string.IsNullOrEmpty(path)) return string.Empty;
        // Trailing separators come off first, so a folder path "C:\a\b\" still yields "b" rather
        // than empty.
        string trimmed = path.TrimEnd('\\', '/');
        // Both separators are checked, so a path written with forward slashes splits the same way.
        int slash = Math.Max(trimmed.LastIndexOf('\\'), trimmed.LastIndexOf('/'));
        // A path made only of separators trims to empty and returns empty.
        return slash < 0 ? trimmed : trimmed.Substring(slash + 1);
    }

    /// <summary>One item per line: the name at the end of each path, followed by its detail when there is one.</summary>
    public static string Lines(IEnumerable<(string Path, string Detail)> items) =>
        string.Join(Environment.NewLine, (items ?? Array.Empty<(string, string)>()).Select(i =>
            NameOf(i.Path) + (string.IsNullOrWhiteSpace(i.Detail) ? string.Empty : "   " + i.Detail.Trim())));
}
