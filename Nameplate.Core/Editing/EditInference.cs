using System.Text;
using System.Text.RegularExpressions;
using Nameplate.Core.Renaming;
using Nameplate.Core.Steps;

namespace Nameplate.Core.Editing;

public sealed class EditSuggestion(IReadOnlyList<Step> rules, string problem)
{
    /// <summary>
    /// A null list becomes empty, so Rules is never null.
    /// </summary>
    public IReadOnlyList<Step> Rules { get; } = rules ?? Array.Empty<Step>();
    /// <summary>Why there are no rules. Null when there are.</summary>
    public string Problem { get; } = problem;
}

/// <summary>
/// Turns one edited filename into the rules that make the other.
///
/// Every pair of names has a proof before this returns it: the rules are rebuilt on one name
/// and must produce exactly the other. What cannot be proved is not offered.
/// </summary>
public static class EditInference
{
    public const string ExtensionProblem =
        "Only the name before the extension can become a rule.";
    public const string NothingChanged = "Nothing changed.";
    public const string CannotProblem =
        "This change cannot be made into a rule. It is kept for this file only.";

    /// <summary>More changed stretches than this is a rewrite, and rules are the wrong tool.</summary>
    private const int MaxChanges = 30;
    /// <summary>Runs of letters or digits examined on each side when generalising.</summary>
    private const int MaxContextRuns = 4;
    /// <summary>
    /// Bounds each trial match so that a generated pattern cannot stall a suggestion.
    /// </summary>
    private static readonly TimeSpan PatternTimeout = TimeSpan.FromMilliseconds(200);

    /// <summary>A Suggest that could not: same name, different extension, or nothing left to call the file.</summary>
    private static EditSuggestion Fail(string problem) =>
        new(Array.Empty<Step>(), problem);

    /// <summary>
    /// Rules that turn the name in <paramref name="before"/> into the name in
    /// <paramref name="after"/>, or an explanation of why there are none.
    /// </summary>
    /// <param name="before">The name as it is on disk, extension included.</param>
    /// <param name="after">The name after the edit, extension included.</param>
    /// <param name="similar">With digits in the edit, whether the rule should also match other runs of digits in their place.</param>
    public static EditSuggestion Suggest(string before, string after, bool similar)
    {
        // Any failure in building or checking rules becomes the "cannot" answer. Only
        // OutOfMemoryException propagates.
        try
        {
            return SuggestCore(before, after, similar);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return Fail(CannotProblem);
        }
    }

    private static EditSuggestion SuggestCore(string before, string after, bool similar)
    {
        if (before == null || after == null)
        {
            return Fail(CannotProblem);
        }
        // This comparison is ordinal, so a change of case alone still counts as a change.
        if (before == after)
        {
            return Fail(NothingChanged);
        }

        var item = Item(before);
        var edited = Item(after);
        if (item == null || edited == null)
        {
            return Fail(CannotProblem);
        }
        // The extension is compared ignoring case. The check below then catches names that differ
        // only in the case of the extension.
        if (!string.Equals(item.Extension, edited.Extension, StringComparison.OrdinalIgnoreCase))
        {
            return Fail(ExtensionProblem);
        }

        string from = item.BaseName;
        string to = edited.BaseName;
        // The extensions already matched ignoring case, so equal base names mean only the
        // extension's case changed.
        if (from == to)
        {
            return Fail(ExtensionProblem);
        }
        // A file's name may not be empty; a rule would not help either.
        if (to.Length == 0)
        {
            return Fail(CannotProblem);
        }

        // Only letter case differs: one rule offers to set the case and nothing else.
        if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
        {
            // The order sets priority: the first case that rebuilds the name exactly is offered,
            // and Lower is tried before Upper.
            foreach (CaseKind kind in new[] { CaseKind.Lower, CaseKind.Upper, CaseKind.Title, CaseKind.Sentence })
            {
                var attempt = new Step[] { new ChangeCaseStep(kind) };
                if (Reproduces(attempt, item, to + edited.Extension))
                {
                    return new EditSuggestion(attempt, null);
                }
            }
            return Fail(CannotProblem);
        }

        var edits = NameDiff.Diff(from, to);
        // Zero changes means the diff found nothing despite different names; more than MaxChanges
        // is treated as a rewrite.
        if (edits.Count == 0 || edits.Count > MaxChanges)
        {
            return Fail(CannotProblem);
        }

        // Left to right first, then right to left; the first set of rules that reproduces
        // the name is the one offered.
        foreach (bool leftToRight in new[] { true, false })
        {
            // When the left-to-right rules fail to reproduce the name, the right-to-left set is
            // tried before giving up.
            var rules = Build(from, to, edits, similar, leftToRight);
            if (rules != null && Reproduces(rules, item, to + edited.Extension))
            {
                return new EditSuggestion(rules, null);
            }
        }
        return Fail(CannotProblem);
    }

    /// <summary>
    /// The file as the GUI gets it: name and extension in one string. A name with a path
    /// separator in it is not a single name, so it is refused.
    /// </summary>
    private static FileItem Item(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || name.IndexOf('/') >= 0 || name.IndexOf('\\') >= 0)
        {
            return null;
        }
        // The temp path exists only so FileItem can split name from extension. No file there is
        // touched.
        var item = new FileItem(Path.Combine(Path.GetTempPath(), name), false);
        // An item whose name no longer is what was given to it is not a name at all.
        return item.Name == name ? item : null;
    }

    /// <summary>Runs the rules on one name the way a mass rename does. A rule the engine cannot run is not a reproduction.</summary>
    private static bool Reproduces(IReadOnlyList<Step> rules, FileItem item, string newName)
    {
        foreach (Step rule in rules)
        {
            // One rule the engine would refuse is enough to reject the whole set.
            if (StepEngine.StepProblem(rule) != null)
            {
                return false;
            }
        }
        // Success means ordinal equality with the full new name, extension included.
        return string.Equals(
            StepEngine.NewName(rules, item, 0, new NoDates(), new RenameOptions(true, false, false, false), -1),
            newName, StringComparison.Ordinal);
    }

    /// <summary>
    /// One rule per isolated change, in an order that never edits what an earlier rule wrote.
    /// Null when a change cannot be written as a rule.
    /// </summary>
    private static List<Step> Build(string a, string b, List<EditOp> ops, bool similar, bool leftToRight)
    {
        var rules = new List<Step>(ops.Count);
        string current = a;
        for (int k = 0; k < ops.Count; k++)
        {
            // Going left to right the text to a change's left is already the new name and the
            // text to its right is still the old one; going right to left it is the other way
            // round.
            EditOp op = ops[leftToRight ? k : ops.Count - 1 - k];
            // Left to right, the current text already holds b up to this change, so the change
            // starts at AfterStart. Right to left, the text before it is still a, so it starts at
            // BeforeStart.
            int position = leftToRight ? op.AfterStart : op.BeforeStart;

            string find, after;
            if (leftToRight)
            {
                find = a.Substring(op.BeforeStart, op.BeforeEnd - op.BeforeStart);
                // Example: with a = "cat1" and b = "dog1", changing 0..3 to "dog" expects "dog" +
                // "1" = "dog1".
                after = b.Substring(0, op.AfterEnd) + a.Substring(op.BeforeEnd);
            }
            else
            {
                find = a.Substring(op.BeforeStart, op.BeforeEnd - op.BeforeStart);
                after = a.Substring(0, op.BeforeStart) + b.Substring(op.AfterStart);
            }
            string newText = b.Substring(op.AfterStart, op.AfterEnd - op.AfterStart);
            // Only insertions at the very start or end of a qualify for an Add step; a replacement
            // always becomes a Replace.
            bool first = op.IsInsertion && op.BeforeStart == 0;
            bool last = op.IsInsertion && op.BeforeStart == a.Length;
            Step rule = RuleFor(current, position, find, newText, after, similar, first, last);
            if (rule == null)
            {
                return null;
            }
            rules.Add(rule);
            // Each later rule is derived from the text the earlier ones produce, not from a.
            current = after;
        }
        return rules;
    }

    /// <summary>One rule that turns <paramref name="state"/> into <paramref name="expected"/> by changing <paramref name="x"/> at <paramref name="pos"/> into <paramref name="y"/>, or null.</summary>
    private static Step RuleFor(string state, int pos, string x, string y, string expected,
        bool similar, bool atStart, bool atEnd)
    {
        // An Add is used only when prepending or appending alone gives exactly the expected text.
        if (atStart && string.Equals(y + state, expected, StringComparison.Ordinal))
        {
            return new AddTextStep(y, TextPlace.Start, 0);
        }
        if (atEnd && string.Equals(state + y, expected, StringComparison.Ordinal))
        {
            return new AddTextStep(y, TextPlace.End, 0);
        }

        // Amounts of surrounding text that may be taken along with the change: whole runs,
        // counted outwards from its left end and from its right end.
        var lefts = Boundaries(state, pos, toLeft: true);
        var rights = Boundaries(state, pos + x.Length, toLeft: false);
        // Fewest runs of context first; among equals, the shorter context on the right,
        // then on the left.
        var combos = new List<(int L, int R, int Cost)>();
        for (int l = 0; l < lefts.Count; l++)
        {
            for (int r = 0; r < rights.Count; r++)
            {
                combos.Add((lefts[l], rights[r], l + r));
            }
        }
        // Cost is the number of context runs taken, so the rule with the least context on each
        // side is tried first.
        combos.Sort((p, q) =>
        {
            int byCost = p.Cost.CompareTo(q.Cost);
            return byCost != 0 ? byCost : p.R.CompareTo(q.R) != 0 ? p.R.CompareTo(q.R) : p.L.CompareTo(q.L);
        });

        // With similar names asked for and digits in the change, a pattern that takes any
        // digits is tried first; then the literal text.
        for (int pass = similar && HasDigit(x) ? 0 : 1; pass < 2; pass++)
        {
            foreach ((int cl, int cr, _) in combos)
            {
                // A rule's find may not be empty.
                if (x.Length == 0 && cl == 0 && cr == 0)
                {
                    continue;
                }
                string leftText = state.Substring(pos - cl, cl);
                string rightText = state.Substring(pos + x.Length, cr);
                // First, with a pattern that generalises the numbers in the change. It is only
                // kept when running it gives exactly the expected name.
                if (pass == 0)
                {
                    string find = Regex.Escape(leftText) + Generalise(x) + Regex.Escape(rightText);
                    // "$" is doubled so that new text such as "$1" is written literally and not
                    // taken as a group reference.
                    string with = (leftText + y + rightText).Replace("$", "$$");
                    // Regex.Replace changes every match, so comparing against the whole expected
                    // name rejects a pattern that would also hit somewhere else.
                    if (!PatternGives(find, with, state, expected))
                    {
                        continue;
                    }
                    // Case-sensitive, with the pattern flag on.
                    return new ReplaceTextStep(find, with, true, true);
                }
                else
                {
                    string find = leftText + x + rightText;
                    string with = leftText + y + rightText;
                    // Replace also changes every occurrence. A find that appears twice only passes
                    // when every replacement is wanted, which leaves wider contexts to be tried.
                    if (string.Equals(state.Replace(find, with, StringComparison.Ordinal),
                            expected, StringComparison.Ordinal))
                    {
                        return new ReplaceTextStep(find, with, true, false);
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Lengths of context that end on a run boundary, from <paramref name="at"/> outwards.
    /// The zero is a rule that names only the change.
    /// </summary>
    private static List<int> Boundaries(string s, int at, bool toLeft)
    {
        // Zero context comes first, so a rule naming only the change is preferred.
        var result = new List<int> { 0 };
        int from = at;
        for (int i = 0; i < MaxContextRuns; i++)
        {
            bool more = toLeft ? from > 0 : from < s.Length;
            if (!more)
            {
                break;
            }
            from = toLeft ? RunStart(s, from) : RunEnd(s, from);
            // Each entry is a length measured from at. Lengths grow one run at a time, up to
            // MaxContextRuns runs.
            result.Add(Math.Abs(toLeft ? at - from : from - at));
        }
        return result;
    }

    private enum RunKind { Letter, Digit, Space, Other }

    private static RunKind KindAt(string s, int i)
    {
        char c = s[i];
        if (char.IsDigit(c))
        {
            return RunKind.Digit;
        }
        // Either half of a surrogate pair counts as a letter when the whole pair is a letter, so
        // the pair is not split across runs.
        if (char.IsLetter(c) || char.IsSurrogate(c) &&
            char.IsLetter(s, char.IsHighSurrogate(c) ? i : Math.Max(0, i - 1)))
        {
            return RunKind.Letter;
        }
        var category = char.GetUnicodeCategory(c);
        // Combining marks join the letter run, so context never cuts an accent off its base
        // letter.
        if (category == System.Globalization.UnicodeCategory.NonSpacingMark ||
            category == System.Globalization.UnicodeCategory.SpacingCombiningMark)
        {
            return RunKind.Letter;
        }
        if (char.IsWhiteSpace(c))
        {
            return RunKind.Space;
        }
        return RunKind.Other;
    }

    private static int RunStart(string s, int end)
    {
        int i = end - 1;
        // The walk steps back over a whole surrogate pair, never half of one.
        if (char.IsLowSurrogate(s[i]) && i > 0 && char.IsHighSurrogate(s[i - 1]))
        {
            i--;
        }
        var kind = KindAt(s, i);
        if (kind == RunKind.Other)
        {
            // No run spans these; take the one character.
            return i;
        }
        while (i > 0 && KindAt(s, i - 1) == kind)
        {
            i--;
        }
        // The run starts on a character boundary.
        if (i > 0 && char.IsLowSurrogate(s[i]) && char.IsHighSurrogate(s[i - 1]))
        {
            i--;
        }
        return i;
    }

    private static int RunEnd(string s, int start)
    {
        int i = start;
        var kind = KindAt(s, i);
        if (kind == RunKind.Other)
        {
            // No run spans these on their own; take one character so the walk ends, and never
            // end mid-character.
            i++;
            if (i < s.Length && char.IsLowSurrogate(s[i]) && char.IsHighSurrogate(s[i - 1]))
            {
                i++;
            }
            return i;
        }
        while (i < s.Length && KindAt(s, i) == kind)
        {
            i++;
        }
        if (i < s.Length && char.IsLowSurrogate(s[i]) && char.IsHighSurrogate(s[i - 1]))
        {
            i++;
        }
        return i;
    }

    private static bool HasDigit(string s)
    {
        foreach (char c in s)
        {
            if (char.IsDigit(c))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The same edit on any similar name: every run of digits becomes "any number of digits",
    /// everything else is matched literally.
    /// </summary>
    private static string Generalise(string x)
    {
        var result = new System.Text.StringBuilder();
        int i = 0;
        while (i < x.Length)
        {
            if (char.IsDigit(x[i]))
            {
                while (i < x.Length && char.IsDigit(x[i]))
                {
                    i++;
                }
                // Any length of digits matches. For example, "IMG_0042" becomes IMG_\d+, which
                // matches "IMG_7" as well.
                result.Append(@"\d+");
            }
            else
            {
                int start = i;
                while (i < x.Length && !char.IsDigit(x[i]))
                {
                    i++;
                }
                result.Append(Regex.Escape(x.Substring(start, i - start)));
            }
        }
        return result.ToString();
    }

    /// <summary>Whether the pattern compiles at all and rebuilds the name from it.</summary>
    private static bool PatternGives(string find, string with, string state, string expected)
    {
        try
        {
            // Invalid patterns throw ArgumentException and slow matches hit the timeout; both
            // count as no match.
            var regex = new Regex(find, RegexOptions.CultureInvariant, PatternTimeout);
            return string.Equals(regex.Replace(state, with), expected, StringComparison.Ordinal);
        }
        catch (Exception ex)
        when (ex is ArgumentException || ex is RegexMatchTimeoutException)
        {
            return false;
        }
    }

    /// <summary>Dates mean nothing to a name edit: a rule never asks about them.</summary>
    private sealed class NoDates : IFileFacts
    {
        /// <summary>
        /// Every date question gets an empty or minimum answer. A step that depends on dates cannot
        /// reproduce an edited name.
        /// </summary>
        public DateTime? DateTaken(string path) => null;
        public DateTime Modified(string path) => DateTime.MinValue;
        public DateTime Created(string path) => DateTime.MinValue;
    }
}
