using System;
using System.Collections.Generic;

namespace Nameplate.Ui.Logic.Main;

/// <summary>One run of text in the New name, and whether the pass changed it.</summary>
public readonly struct NamePart
{
    public NamePart(string text, bool changed)
    {
        Text = text;
        Changed = changed;
    }

    /// <summary>The run's characters.</summary>
    public string Text { get; }

    /// <summary>True where the pass changed the name and <see cref="Text"/> holds the new characters.</summary>
    public bool Changed { get; }
}

/// <summary>The later name split into the runs the pass changed and the runs it kept, for the results table to draw them differently.</summary>
/// <remarks>
/// Case insensitive, because that is how Windows compares a new name with the one already in the
/// folder. A longest common subsequence rather than simple prefix-and-suffix stripping, so a
/// repeated character does not end a run early. A single kept character between two changed ones
/// is shown as changed.
/// </remarks>
public static class NameDiff
{
    /// <summary>Names longer than this are not compared; the work grows with the product of the two lengths.</summary>
    public const int MaxLength = 400;

    /// <summary>The name split into kept and changed runs, in order; a single unchanged run when the names are too long or differ only in case.</summary>
    public static IReadOnlyList<NamePart> Parts(string oldName, string newName)
    {
        oldName = oldName ?? string.Empty;
        newName = newName ?? string.Empty;
        // An empty new name has no runs at all, not one empty run.
        if (newName.Length == 0) return Array.Empty<NamePart>();
        // With no old name, the whole new name counts as changed.
        if (oldName.Length == 0) return new[] { new NamePart(newName, true) };

        // The length cap keeps the table to at most 401 × 401 ints; a case-only rename is drawn as
        // unchanged, in line with the case-insensitive compare.
        if (oldName.Length > MaxLength || newName.Length > MaxLength
            || string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase))
        {
            return new[] { new NamePart(newName, false) };
        }

        // Upper-casing both sides makes the compare case-insensitive; the runs are still cut from
        // newName, so the user sees the original case.
        string old = oldName.ToUpperInvariant();
        string cur = newName.ToUpperInvariant();
        int n = old.Length, m = cur.Length;

        // lcs[i, j] is the longest common subsequence of old[i..] and cur[j..].
        var lcs = new int[n + 1, m + 1];
        // The table fills from the ends backward, so that lcs[i + 1, *] and lcs[*, j + 1] already
        // hold their values when they are read.
        for (int i = n - 1; i >= 0; i--)
        {
            for (int j = m - 1; j >= 0; j--)
            {
                lcs[i, j] = old[i] == cur[j]
                    ? lcs[i + 1, j + 1] + 1
                    : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
            }
        }

        var changed = new bool[m];
        int x = 0, y = 0;
        while (y < m)
        {
            // A match moves past both characters, so the walk keeps the new character as
            // unchanged.
            if (x < n && old[x] == cur[y]) { x++; y++; continue; }

            // On a tie, old characters are skipped first, which puts off marking new characters as
            // changed until no match is left.
            if (x < n && lcs[x + 1, y] >= lcs[x, y + 1]) x++;   // an old character left out of the new name
            else { changed[y] = true; y++; }                    // a new character not in the old name
        }

        // A single kept character between two changed ones is shown as changed.
        for (int j = 1; j < m - 1; j++)
            if (!changed[j] && changed[j - 1] && changed[j + 1]) changed[j] = true;

        // Runs hold only new-name characters, so dropped old characters are not shown.
        var parts = new List<NamePart>();
        int start = 0;
        // j == m flushes the last run. Example: "ab" to "aXb" gives "a" kept, "X" changed, "b"
        // kept.
        for (int j = 1; j <= m; j++)
            if (j >= m || changed[j] != changed[start])
            {
                parts.Add(new NamePart(newName.Substring(start, j - start), changed[start]));
                start = j;
            }

        return parts;
    }
}
