using System;
using System.Collections.Generic;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// Orders names the way a person counts: <c>photo2</c> before <c>photo10</c>, and
/// <c>photo 1</c> before <c>photo 2</c>.
/// </summary>
/// <remarks>
/// Runs of digits are compared by their value, ignoring leading zeros; other characters are
/// compared one by one without regard to case. Names that read the same are ordered ordinally.
/// </remarks>
public sealed class NaturalOrder : IComparer<string>
{
    /// <summary>Shared, as the comparer holds no state.</summary>
    public static NaturalOrder Instance { get; } = new NaturalOrder();

    /// <summary>
    /// Compares two names: a negative answer puts <paramref name="x"/> first.
    /// </summary>
    public int Compare(string? x, string? y)
    {
        // Two nulls, or the same string twice, compare equal; otherwise null sorts before any
        // name.
        if (ReferenceEquals(x, y)) return 0;
        if (x is null) return -1;
        if (y is null) return 1;

        int i = 0, j = 0;
        while (i < x.Length && j < y.Length)
        {
            if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
            {
                int a = i, b = j;
                while (i < x.Length && char.IsDigit(x[i])) i++;
                while (j < y.Length && char.IsDigit(y[j])) j++;

                // With the zeros off, so the length of what is left is the size of the number
                // and 007 keeps standing where 7 does.
                string ai = x.Substring(a, i - a).TrimStart('0');
                // A run made only of zeros trims to empty, so "0" and "00" compare equal here and
                // the ordinal tiebreak settles them at the end.
                string bi = y.Substring(b, j - b).TrimStart('0');
                // A shorter trimmed run is the smaller number, so "9" sorts before "10" with no
                // parsing and no overflow on long digit runs.
                if (ai.Length != bi.Length) return ai.Length.CompareTo(bi.Length);

                // At equal length, ordinal order on digits is the same as numeric order.
                int same = string.CompareOrdinal(ai, bi);
                if (same != 0) return same;
            }
            else
            {
                // Case folding uses the invariant culture, so the order does not change with the
                // user's locale.
                int c = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                if (c != 0) return c;

                i++;
                j++;
            }
        }

        // When one name is a prefix of the other, the one with less left over comes first: "photo"
        // before "photo1".
        int remainder = (x.Length - i).CompareTo(y.Length - j);
        if (remainder != 0) return remainder;

        // The two read the same; settle it on the characters themselves so a sort is deterministic.
        return string.CompareOrdinal(x, y);
    }
}
