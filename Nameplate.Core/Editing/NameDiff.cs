using System.Globalization;

namespace Nameplate.Core.Editing;

/// <summary>
/// What one rename changed, as spans, with edge insertions slid to an end and every change widened
/// so it never splits a run of letters or digits, a mark from its letter, or a surrogate pair.
/// </summary>
internal static class NameDiff
{
    /// <summary>Table cells beyond this and the whole range is one operation.</summary>
    private const long MaxCells = 4_500_000;

    /// <summary>
    /// Order matters: sliding must run before widening, because Widen leaves insertions at either
    /// end of the name untouched.
    /// </summary>
    internal static List<EditOp> Diff(string before, string after)
    {
        var ops = RawDiff(before, after);
        SlideInsertionsToEnds(ops, before, after);
        return Widen(ops, before, after);
    }

    /// <summary>
    /// The changed spans left after trimming the shared prefix and suffix, read from a longest
    /// common subsequence table. When one side is empty, or the table would pass MaxCells, the
    /// whole middle is one change.
    /// </summary>
    private static List<EditOp> RawDiff(string a, string b)
    {
        var ops = new List<EditOp>();
        int prefix = 0;
        // Trimming the shared prefix and suffix first keeps the table small; "photo1" to "photo2"
        // leaves a one-by-one table.
        while (prefix < a.Length && prefix < b.Length && a[prefix] == b[prefix])
        {
            prefix++;
        }
        int suffix = 0;
        // Both bounds subtract prefix so suffix never overlaps the prefix, as in "aa" to "aaa".
        while (suffix < a.Length - prefix && suffix < b.Length - prefix
            && a[a.Length - 1 - suffix] == b[b.Length - 1 - suffix])
        {
            suffix++;
        }
        int m = a.Length - prefix - suffix;
        int n = b.Length - prefix - suffix;
        if (m == 0 && n == 0)
        {
            return ops;
        }
        // The product is taken in long so two large sides cannot overflow int before the MaxCells
        // check.
        if (m == 0 || n == 0 || (long)(m + 1) * (n + 1) > MaxCells)
        {
            ops.Add(new(prefix, prefix + m, prefix, prefix + n));
            return ops;
        }
        // One flat table; within MaxCells no common length passes 65535.
        int stride = n + 1;
        // Each cell holds the common subsequence length of the two remaining tails, filled from
        // the bottom right corner.
        var lengths = new ushort[(m + 1) * stride];
        for (int i = m - 1; i >= 0; i--)
        {
            char ca = a[prefix + i];
            for (int j = n - 1; j >= 0; j--)
            {
                lengths[i * stride + j] = ca == b[prefix + j]
                    ? (ushort)(lengths[(i + 1) * stride + j + 1] + 1)
                    : Math.Max(lengths[(i + 1) * stride + j], lengths[i * stride + j + 1]);
            }
        }
        int bi = 0;
        int bj = 0;
        int changeStart = 0;
        int changeJ = 0;
        bool inChange = false;
        // Walks the table from the top left, opening a change at the first mismatch and closing it
        // at the next match.
        while (bi < m || bj < n)
        {
            if (bi < m && bj < n && a[prefix + bi] == b[prefix + bj])
            {
                if (inChange)
                {
                    ops.Add(new(prefix + changeStart, prefix + bi, prefix + changeJ, prefix + bj));
                    inChange = false;
                }
                bi++;
                bj++;
                continue;
            }
            if (!inChange)
            {
                inChange = true;
                changeStart = bi;
                changeJ = bj;
            }
            // Down wins the tie, so the removal leads and the insertion trails, whole.
            if (bj >= n || (bi < m && lengths[(bi + 1) * stride + bj] >= lengths[bi * stride + bj + 1]))
            {
                bi++;
            }
            else
            {
                bj++;
            }
        }
        // A change still open when both sides run out reaches the end of the trimmed middle.
        if (inChange)
        {
            ops.Add(new(prefix + changeStart, prefix + bi, prefix + changeJ, prefix + bj));
        }
        return ops;
    }

    /// <summary>
    /// An insertion with no other change between it and an end of the name is slid along repeats
    /// of its own text towards that end, and kept there when it reaches it, so text added at an
    /// edge is marked at the edge whichever way the table matched it.
    /// </summary>
    private static void SlideInsertionsToEnds(List<EditOp> ops, string before, string after)
    {
        for (int o = 0; o < ops.Count; o++)
        {
            var e = ops[o];
            if (!e.IsInsertion)
            {
                continue;
            }
            // Only an insertion with no later change before the end of the name may slide right.
            if ((o + 1 < ops.Count ? ops[o + 1].BeforeStart : before.Length) == before.Length)
            {
                int ba = e.BeforeStart;
                int aa = e.AfterStart;
                int ae = e.AfterEnd;
                // Moving right is allowed while the char leaving the insertion equals the char
                // entering it, so the after text stays the same.
                while (ba < before.Length && ae < after.Length && after[aa] == after[ae])
                {
                    ba++;
                    aa++;
                    ae++;
                }
                // A slide that stops short of the end is dropped, leaving the insertion where the
                // table put it.
                if (ba == before.Length)
                {
                    ops[o] = new(ba, ba, aa, ae);
                    continue;
                }
            }
            // Same rule towards the start: only slide left when nothing changes before it.
            if ((o > 0 ? ops[o - 1].BeforeEnd : 0) == 0)
            {
                int bs = e.BeforeStart;
                int aa = e.AfterStart;
                int ae = e.AfterEnd;
                while (bs > 0 && aa > 0 && after[aa - 1] == after[ae - 1])
                {
                    bs--;
                    aa--;
                    ae--;
                }
                if (bs == 0)
                {
                    ops[o] = new(bs, bs, aa, ae);
                }
            }
        }
    }

    private enum Kind
    {
        Letter,
        Digit,
        Other
    }

    /// <summary>
    /// Digits are checked before letters; combining marks count as letters so a mark stays with its
    /// base.
    /// </summary>
    private static Kind KindOf(char c)
    {
        if (char.IsDigit(c))
        {
            return Kind.Digit;
        }
        if (char.IsLetter(c))
        {
            return Kind.Letter;
        }
        var category = char.GetUnicodeCategory(c);
        return category is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark
            or UnicodeCategory.EnclosingMark
            ? Kind.Letter
            : Kind.Other;
    }

    /// <summary>Whether two neighbouring chars belong together and should not be split.</summary>
    private static bool Joined(char left, char right)
    {
        // A high surrogate followed by a low one is always joined, whatever their kinds.
        if (char.IsHighSurrogate(left) && char.IsLowSurrogate(right))
        {
            return true;
        }
        var kindOfLeft = KindOf(left);
        // Other chars never join, so spaces and punctuation stay as natural cut points.
        return kindOfLeft != Kind.Other && kindOfLeft == KindOf(right);
    }

    /// <summary>
    /// Grows each change while a non-empty side of it joins across its edge, then merges changes
    /// that come to meet, until nothing moves.
    /// </summary>
    private static List<EditOp> Widen(List<EditOp> ops, string before, string after)
    {
        bool again = true;
        while (again)
        {
            again = false;
            for (int o = 0; o < ops.Count; o++)
            {
                var e = ops[o];
                // An insertion at either end of the name stays zero-wide.
                if (e.IsInsertion && (e.BeforeStart == 0 || e.BeforeStart == before.Length))
                {
                    continue;
                }
                int start = e.BeforeStart;
                int end = e.BeforeEnd;
                int aStart = e.AfterStart;
                int aEnd = e.AfterEnd;
                // Growth is bounded by neighbouring changes; crossing them is left to the merge
                // pass below.
                int floor = o > 0 ? ops[o - 1].BeforeEnd : 0;
                int ceiling = o + 1 < ops.Count ? ops[o + 1].BeforeStart : before.Length;
                // Widening also checks the after text, so a change that splits a word in only one
                // of the names still grows.
                while (start > floor
                    && (JoinedAt(before, start, end, start) || JoinedAt(after, aStart, aEnd, aStart)))
                {
                    start--;
                    aStart--;
                }
                while (end < ceiling
                    && (JoinedAt(before, start, end, end) || JoinedAt(after, aStart, aEnd, aEnd)))
                {
                    end++;
                    aEnd++;
                }
                if (start != e.BeforeStart || end != e.BeforeEnd)
                {
                    ops[o] = new(start, end, aStart, aEnd);
                    again = true;
                }
            }

            // Changes that meet or overlap become one.
            for (int o = ops.Count - 1; o > 0; o--)
            {
                var left = ops[o - 1];
                var right = ops[o];
                if (left.BeforeEnd >= right.BeforeStart)
                {
                    ops[o - 1] = new(left.BeforeStart, right.BeforeEnd, left.AfterStart, right.AfterEnd);
                    ops.RemoveAt(o);
                    again = true;
                }
            }
        }
        return ops;
    }

    /// <summary>Whether a non-empty span's text is joined across the boundary at index.</summary>
    private static bool JoinedAt(string text, int spanStart, int spanEnd, int index) =>
        spanStart < spanEnd && Joined(text[index - 1], text[index]);
}
