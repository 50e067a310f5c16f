using Nameplate.Core;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// One run of editor text with its track-changes status.
///
/// <para>The editor renders these as strikethrough / underline runs; <see cref="TrackChanges.Before"/>
/// and <see cref="TrackChanges.After"/> recover the text as it was and as it is.</para>
/// </summary>
public readonly struct DiffSegment
{
    public DiffSegment(string text, DiffKind kind) { Text = text ?? string.Empty; Kind = kind; }
    public string Text { get; }
    public DiffKind Kind { get; }

    /// <summary>
    /// A debug/test form that marks changes without colour — never a finished field value.
    /// </summary>
    public override string ToString() => Kind switch
    {
        DiffKind.Deleted => "[-" + Text + "]",
        DiffKind.Inserted => "[+" + Text + "]",
        _ => Text
    };
}

/// <summary>
/// Track-changes text editing: editing an existing field keeps the old text visible, struck through,
/// with the new text shown after it.
///
/// <para>The diff is per character, by longest common subsequence. A single unchanged character caught
/// between two changes is shown as part of the change, so one edit is not broken up by a coincidental
/// match.</para>
/// </summary>
public static class TrackChanges
{
    /// <summary>Above this length either side, the change is shown as deleted-then-inserted.</summary>
    public const int MaxLength = 400;

    /// <summary>The inserted and deleted runs that turn <paramref name="before"/> into <paramref name="after"/>, in reading order.</summary>
    public static IReadOnlyList<DiffSegment> Segments(string? before, string? after)
    {
        if (before == null) before = string.Empty;
        if (after == null) after = string.Empty;
        // Identical text gives a single Kept segment, or nothing at all when the text is empty.
        if (string.Equals(before, after, StringComparison.Ordinal))
            return before.Length == 0 ? Array.Empty<DiffSegment>() : new[] { new DiffSegment(before, DiffKind.Kept) };
        // This cap bounds the (n+1)×(m+1) table to about 160,000 cells.
        if (before.Length > MaxLength || after.Length > MaxLength)
            return Merge(new[] { new DiffSegment(before, DiffKind.Deleted), new DiffSegment(after, DiffKind.Inserted) });

        int n = before.Length;
        int m = after.Length;

        // lengths[i, j] is the longest common subsequence of before[i..] and after[j..].
        var lengths = new int[n + 1, m + 1];
        for (int i = n - 1; i >= 0; i--)
            for (int j = m - 1; j >= 0; j--)
                lengths[i, j] = before[i] == after[j]
                    ? lengths[i + 1, j + 1] + 1
                    : Math.Max(lengths[i + 1, j], lengths[i, j + 1]);

        var ops = new List<(char Ch, DiffKind Kind)>(n + m);
        int xi = 0, yi = 0;
        while (xi < n || yi < m)
        {
            if (xi < n && yi < m && before[xi] == after[yi])
            {
                ops.Add((before[xi], DiffKind.Kept));
                xi++; yi++;
            }
            else if (yi >= m || (xi < n && lengths[xi + 1, yi] >= lengths[xi, yi + 1]))
            {
                ops.Add((before[xi], DiffKind.Deleted));
                xi++;
            }
            else
            {
                ops.Add((after[yi], DiffKind.Inserted));
                yi++;
            }
        }

        // A lone kept character between two changes becomes a deletion and an insertion of itself.
        for (int i = 1; i < ops.Count - 1; i++)
        {
            if (ops[i].Kind == DiffKind.Kept && ops[i - 1].Kind != DiffKind.Kept && ops[i + 1].Kind != DiffKind.Kept)
            {
                char c = ops[i].Ch;
                ops[i] = (c, DiffKind.Deleted);
                ops.Insert(i + 1, (c, DiffKind.Inserted));
                // The index skips the insertion just added, so it is not tested as a neighbour.
                i++;
            }
        }

        // Each changed run is shown as all of its deleted text followed by all of its inserted text.
        var segments = new List<DiffSegment>();
        int k = 0;
        while (k < ops.Count)
        {
            if (ops[k].Kind == DiffKind.Kept)
            {
                int start = k;
                while (k < ops.Count && ops[k].Kind == DiffKind.Kept) k++;
                segments.Add(new DiffSegment(new string(ops.Skip(start).Take(k - start).Select(o => o.Ch).ToArray()), DiffKind.Kept));
                continue;
            }
            var deleted = new System.Text.StringBuilder();
            var inserted = new System.Text.StringBuilder();
            // Each run of deletions and insertions mixed together collapses into one deleted
            // segment and one inserted segment, in that order.
            while (k < ops.Count && ops[k].Kind != DiffKind.Kept)
            {
                (ops[k].Kind == DiffKind.Deleted ? deleted : inserted).Append(ops[k].Ch);
                k++;
            }
            if (deleted.Length > 0) segments.Add(new DiffSegment(deleted.ToString(), DiffKind.Deleted));
            if (inserted.Length > 0) segments.Add(new DiffSegment(inserted.ToString(), DiffKind.Inserted));
        }
        return Merge(segments);
    }

    /// <summary>What was there before the edit.</summary>
    public static string Before(IEnumerable<DiffSegment> segments) =>
        string.Concat((segments ?? Array.Empty<DiffSegment>()).Where(s => s.Kind != DiffKind.Inserted).Select(s => s.Text));

    /// <summary>What the field is now.</summary>
    public static string After(IEnumerable<DiffSegment> segments) =>
        string.Concat((segments ?? Array.Empty<DiffSegment>()).Where(s => s.Kind != DiffKind.Deleted).Select(s => s.Text));

    /// <summary>Same-kind neighbours become one segment; empty ones are dropped.</summary>
    private static IReadOnlyList<DiffSegment> Merge(IEnumerable<DiffSegment> segments)
    {
        var merged = new List<DiffSegment>();
        foreach (var s in segments)
        {
            // Dropping empty segments keeps an empty side of the long-text path from appearing as
            // a segment.
            if (s.Text.Length == 0) continue;
            if (merged.Count > 0 && merged[merged.Count - 1].Kind == s.Kind)
                merged[merged.Count - 1] = new DiffSegment(merged[merged.Count - 1].Text + s.Text, s.Kind);
            else
                merged.Add(s);
        }
        return merged;
    }
}
