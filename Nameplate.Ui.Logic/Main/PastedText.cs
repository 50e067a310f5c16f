using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Nameplate.Ui.Logic.Main;

/// <summary>Turns the text of the paste box into the new names it stands for — one per line.</summary>
public static class PastedText
{
    /// <summary>What the box says before anyone has typed.</summary>
    public const string Prompt = "Paste one new name per line, in the same order as the list. The extension is kept.";

    /// <summary>What happens when the number of names does not match the number of files.</summary>
    public const string Hint = "More names than files: the extra names are left out. Fewer: the last files keep their names.";

    /// <summary>The names the pasted text lists, in order.</summary>
    /// <remarks>One per line, trimmed; blank lines are skipped.</remarks>
    public static IReadOnlyList<string> Parse(string? text) =>
        (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')
        .Select(l => l.Trim())
        .Where(l => l.Length > 0)
        .ToArray();

    /// <summary>The heading for renaming the given number of files from a list.</summary>
    public static string Heading(int files) => "Rename " + Words.Count(files, "file", "files") + " from a list";

    /// <summary>
    /// How the names the pasted text lists measure up to the files.
    /// </summary>
    public static string CountText(int names, int files)
    {
        // The counts read "1 name" or "3 names" through Words.Count, so grammar follows each
        // number on its own.
        var text = Words.Count(names, "name", "names") + " for " + Words.Count(files, "file", "files") + ".";
        if (names > files) return text + " The extra " + (names - files).ToString(CultureInfo.InvariantCulture) + " will be left out.";
        // With zero names, no extra sentence is added, because saying that every file keeps its
        // name would only repeat the count.
        if (names < files && names > 0)
            return text + (files - names == 1 ? " The last file keeps its name." : " The last " + (files - names).ToString(CultureInfo.InvariantCulture) + " files keep their names.");
        return text;
    }

    /// <summary>True when there is exactly one name for every file and there is at least one file.</summary>
    public static bool CountsMatch(int names, int files) => names == files && files > 0;
}
