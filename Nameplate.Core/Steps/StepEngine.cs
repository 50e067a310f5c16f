/*
 * Turns an ordered list of steps into a new name for one file or folder. NewName cuts off the
 * extension unless the options say to change it, and sends each step through Apply, which picks
 * one private change method by the step's type. It then joins the extension back on. Each change
 * takes a string and returns a string, and only UseDate reads anything through IFileFacts.
 * Describe, Title and the Describe helpers build the text shown for a step, and they reuse
 * NumberText, WordList, NoKinds and FormatDate so the text matches what the change does. The class
 * is static and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Nameplate.Core.Renaming;

namespace Nameplate.Core.Steps
{
    /// <summary>
    /// Every available way to change a name. Pure functions, one per kind, so each can be
    /// tested and described on its own.
    ///
    /// Each one takes a name and gives one back, which keeps it separate from the file itself
    /// (reading its dates, or anything else held by <see cref="IFileFacts"/>).
    /// </summary>
    public static class StepEngine
    {
        /// <summary>The most digits a number is padded to.</summary>
        public const int MaxDigits = 6;

        /// <summary>
        /// The whole sequence on one file. A step that cannot work on this input, or goes wrong,
        /// is left out rather than stopping the rest.
        /// </summary>
        public static string NewName(IReadOnlyList<Step>? steps, FileItem item, int number, IFileFacts facts,
            RenameOptions options, int numberInFolder = -1)
        {
            // A negative value, including the default of -1, means the caller has no per-folder
            // count, so steps set to count in each folder use the run-wide number instead.
            if (numberInFolder < 0) numberInFolder = number;
            // A null item gives an empty name before the options or steps are looked at.
            if (item == null) return string.Empty;

            // With ChangeExtension the steps see the full Name and nothing is held back. Otherwise
            // they see only BaseName, and Extension is appended unchanged at the end.
            bool changeExtension = options != null && options.ChangeExtension;
            string name = changeExtension ? item.Name : item.BaseName;
            string extension = changeExtension ? string.Empty : item.Extension;
            // With no step list, the name comes back as it was, with its extension.
            if (steps == null) return name + extension;

            // Changing the extension shows what the name will be, so a case step does not
            // quietly change where it ends and the extension joins back onto different letters.
            bool keepLastDot = changeExtension && !item.IsFolder;

            // For a folder keepLastDot is false, so steps that honour it treat every dot in a
            // folder's name as part of the name.
            foreach (Step step in steps)
            {
                // Null steps and steps that StepProblem reports are skipped, and the name passes
                // through them unchanged.
                if (step == null || StepProblem(step) != null) continue;
                // A step that goes wrong leaves the name as it was, the same as one that is not
                // valid, and the steps after it still run.
                try { name = Apply(step, name, item, number, numberInFolder, facts, keepLastDot); }
                catch (Exception e) when (!(e is OutOfMemoryException)) { }
            }
            // The held-back extension, which is empty when the extension is being changed, is
            // joined back after every step has run.
            return name + extension;
        }

        /// <summary>
        /// Why a step will not run yet, or null when it will. A step that cannot work is left out
        /// of the preview, so its name stays unchanged.
        /// </summary>
        public static string? StepProblem(Step step)
        {
            // Only a pattern replace with a non-empty Find can have a problem, and Patterns
            // decides what it is. An empty Find is never a problem because Replace leaves the name
            // alone for it.
            if (step is ReplaceTextStep r && r.UsePattern && !string.IsNullOrEmpty(r.Find))
                return Patterns.Problem(r.Find, r.MatchCase);
            return null;
        }

        /// <summary>What a step will do, in words, for the rule's summary line and the step list.</summary>
        public static string Describe(Step step)
        {
            // Each step type has its own describer, and a type not listed here gives an empty
            // description.
            switch (step)
            {
                case ReplaceTextStep r: return DescribeReplace(r);
                case AddTextStep a: return DescribeAdd(a);
                case RemoveStep m: return DescribeRemove(m);
                case NumberStep n: return DescribeNumber(n);
                case ChangeCaseStep c: return CaseLabel(c.Case);
                case UseDateStep d: return DescribeDate(d);
                // A fixed sample date is written in the chosen style, and the order is added in
                // words after it.
                case ReformatDateStep d: return "Write dates as " + DateText.Write(new DateTime(2026, 7, 4), d.Write)
                    + (d.Order == DateOrder.DayFirst ? " (day first)" : " (month first)");
                case CleanUpStep c: return DescribeCleanUp(c);
                default: return string.Empty;
            }
        }

        /// <summary>The name of a kind of step, for where it has none of its own settings yet.</summary>
        public static string Title(Step step)
        {
            // Any step type not listed falls back to the generic title.
            return step switch
            {
                ReplaceTextStep _ => "Replace text",
                AddTextStep _ => "Add text",
                RemoveStep _ => "Remove",
                NumberStep _ => "Number",
                ChangeCaseStep _ => "Change case",
                UseDateStep _ => "Use a date",
                ReformatDateStep _ => "Reformat date",
                CleanUpStep _ => "Clean up",
                _ => "Step",
            };
        }

        /// <summary>
        /// The guarded cases come before the plain cases of the same type. A Words or Kinds removal
        /// and a whole-name number go through OutsideExtension so a kept extension survives. A
        /// removal by character count and the other number places work on the whole string.
        /// </summary>
        private static string Apply(Step step, string name, FileItem item, int number, int numberInFolder,
            IFileFacts facts, bool keepLastDot)
        {
            switch (step)
            {
                case ReplaceTextStep r: return Replace(r, name);
                case AddTextStep a: return AddText(a, name);
                // For example, with keepLastDot and the name "a b.txt", a word removal sees only
                // "a b" and ".txt" is put back after it.
                case RemoveStep m when m.What != RemoveWhat.Characters:
                    return OutsideExtension(name, keepLastDot, b => m.What == RemoveWhat.Words ? RemoveWords(m.Words, b) : RemoveKinds(m, b));
                case RemoveStep m: return Remove(m, name);
                case NumberStep n when n.Where == NumberPlace.WholeName:
                    // EachFolder chooses the per-folder count over the run-wide number for both
                    // number forms.
                    return OutsideExtension(name, keepLastDot, b => Number(n, b, n.EachFolder ? numberInFolder : number));
                case NumberStep n: return Number(n, name, n.EachFolder ? numberInFolder : number);
                case ChangeCaseStep c: return ChangeCase(c.Case, name);
                case UseDateStep d: return UseDate(d, name, item, facts);
                case ReformatDateStep d: return DateText.Reformat(name, d.Order, d.Write);
                case CleanUpStep c: return CleanUp(c, name, keepLastDot);
                default: return name;
            }
        }

        // --- each change ---

        private static string Replace(ReplaceTextStep r, string name)
        {
            // Null text in either field counts as empty.
            string find = r.Find ?? string.Empty;
            string with = r.ReplaceWith ?? string.Empty;
            // An empty search string returns early, because string.Replace throws on an empty old
            // value.
            if (find.Length == 0 || name.Length == 0) return name;
            // A plain replace is ordinal, and it ignores case unless MatchCase is set.
            return r.UsePattern ? Patterns.Replace(find, r.MatchCase, name, with)
                : name.Replace(find, with, r.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An empty Text leaves the name alone. End, and any place value not listed, appends the
        /// text.
        /// </summary>
        private static string AddText(AddTextStep a, string name)
        {
            string text = a.Text ?? string.Empty;
            if (text.Length == 0) return name;
            switch (a.Where)
            {
                case TextPlace.Start: return text + name;
                case TextPlace.AfterCharacters:
                {
                    // The offset is clamped to the name's length, so it can't go out of range. For
                    // example, "Trip" with "-x" after 2 characters gives "Tr-xip", and an offset
                    // of 99 appends.
                    int at = SafeIndex(name, Clamp(a.AfterCharacters, 0, name.Length));
                    return name.Insert(at, text);
                }
                default: return name + text;
            }
        }

        private static string Remove(RemoveStep m, string name)
        {
            // The count is clamped to the name's length, so removing 10 characters from "abc"
            // empties it and a count of zero or less changes nothing.
            int count = Clamp(m.Count, 0, name.Length);
            if (count == 0) return name;
            switch (m.From)
            {
                // Both the Start and End cuts go through SafeIndex, so a surrogate pair at the cut
                // point is removed or kept whole.
                case RemoveFrom.Start: return name.Substring(SafeIndex(name, count));
                case RemoveFrom.End: return name.Substring(0, SafeIndex(name, name.Length - count));
                default:
                {
                    // Position is 1-based and floored at 1. A start past the last character leaves
                    // the name unchanged.
                    int start = Clamp(m.Position, 1, int.MaxValue) - 1;
                    if (start >= name.Length) return name;
                    // The sum is done in long so it can't overflow before it is capped at the
                    // length. For example, "Holiday" at position 3 with count 2 gives start 2 and
                    // end 4, which leaves "Hoday".
                    int end = (int)Math.Min((long)start + count, name.Length);
                    start = SafeIndex(name, start);
                    end = SafeIndex(name, end);
                    return name.Substring(0, start) + name.Substring(end);
                }
            }
        }

        /// <summary>
        /// An empty name, or a whole-name number, gives just the number text with no separator.
        /// </summary>
        private static string Number(NumberStep n, string name, int number)
        {
            string text = NumberText(n, number);
            if (name.Length == 0 || n.Where == NumberPlace.WholeName) return text;
            // The Space choice and any separator value not listed give a single space.
            string between = n.Separator switch { NumberSeparator.Dash => "-", NumberSeparator.Underscore => "_", NumberSeparator.Nothing => string.Empty, _ => " " };
            switch (n.Where)
            {
                case NumberPlace.Start: return text + between + name;
                case NumberPlace.AfterCharacters:
                {
                    int split = SafeIndex(name, Clamp(n.AfterCharacters, 0, name.Length));
                    string head = name.Substring(0, split), tail = name.Substring(split);
                    // A separator goes only on a side that has text. With a dash and "01", after 1
                    // character "AB" becomes "A-01-B", and after 0 characters it becomes "01-AB".
                    return head + (head.Length > 0 ? between : string.Empty) + text + (tail.Length > 0 ? between : string.Empty) + tail;
                }
                default: return name + between + text;
            }
        }

        /// <summary>The counter number at a position, as text: start, padded, by the step, repeated.</summary>
        internal static string NumberText(NumberStep n, int position)
        {
            // Dividing by Repeat makes each value last for Repeat positions. Repeat and CountBy
            // below 1 count as 1, and a negative position counts as 0.
            int row = Math.Max(0, position) / Math.Max(1, n.Repeat);
            // For example, StartAt 1, CountBy 2, Repeat 2 and Digits 3 at position 3 give row 1,
            // value 3, and the text "003".
            long value = n.StartAt + (long)row * Math.Max(1, n.CountBy);
            // The long product avoids overflow, and negative values are floored at 0.
            value = Math.Max(0, value);
            // The D format pads to at least the clamped digit count, from 1 to 6, and never
            // shortens, so 1234 with 2 digits stays "1234".
            return value.ToString("D" + Clamp(n.Digits, 1, MaxDigits).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>A plain count's number at a position, as text.</summary>
        internal static string FormatNumber(int startAt, int number, int digits)
        {
            // A plain count is built as a NumberStep so it pads and floors by the same rules as
            // NumberText.
            return NumberText(new NumberStep(startAt, digits, NumberPlace.End, NumberSeparator.Space, 1, 1, false, 0), number);
        }

        /// <summary>
        /// Runs a change on the whole name, or, when the last dot is kept, on the part before it,
        /// putting the rest back afterwards.
        /// </summary>
        private static string OutsideExtension(string name, bool keepLastDot, Func<string, string> change)
        {
            // An index of 0 or less covers a name with no dot and one whose only dot comes first,
            // such as ".hidden". In both cases the whole name is changed, while "My file.txt"
            // changes only "My file".
            int index = keepLastDot ? name.LastIndexOf('.') : -1;
            if (index <= 0) return change(name);
            return change(name.Substring(0, index)) + name.Substring(index);
        }

        // --- RemoveWords: the end of a word is a space or its end, not another letter ---

        internal static List<string> WordList(string? words)
        {
            // Words are split on commas and trimmed, blanks are dropped, and a repeat in any case
            // keeps its first spelling, so "the, The ,a,," gives "the" and "a".
            var result = new List<string>();
            foreach (string part in (words ?? string.Empty).Split(','))
            {
                string w = part.Trim();
                if (w.Length > 0 && !result.Exists(x => string.Equals(x, w, StringComparison.OrdinalIgnoreCase))) result.Add(w);
            }
            return result;
        }

        private static string RemoveWords(string? words, string name)
        {
            List<string> list = WordList(words);
            if (list.Count == 0 || name.Length == 0) return name;
            // Sorting longest first lets a phrase such as "new york" match before the shorter
            // "new" would cut it apart.
            list.Sort((a, b) => b.Length.CompareTo(a.Length));            // the longer one first, so it is removed right the first time

            string result = name;
            int i = 0;
            // At each position the first word in the list that matches, ignoring case, at a word
            // boundary is taken. If none matches, the scan moves one character on.
            while (i < result.Length)
            {
                string? found = null;
                foreach (string w in list)
                {
                    if (i + w.Length > result.Length) continue;
                    if (string.Compare(result, i, w, 0, w.Length, StringComparison.OrdinalIgnoreCase) != 0) continue;
                    // A boundary is checked only where the word's own edge is a letter, digit or
                    // surrogate, so a word like "(1)" still matches right after letters.
                    if (IsWordChar(w[0]) && i > 0 && IsWordChar(result[i - 1])) continue;            // part of a bigger word
                    int end = i + w.Length;
                    // The same check at the word's far end stops "cat" from matching inside
                    // "cats".
                    if (IsWordChar(w[w.Length - 1]) && end < result.Length && IsWordChar(result[end])) continue;
                    found = w;
                    break;
                }
                if (found == null) { i++; continue; }
                // Only one space is taken with the word, so "a the b" loses "the " and becomes "a
                // b".
                int start = i, finish = i + found.Length;
                // One space goes with it: the one after it when there is one, else the one before.
                if (finish < result.Length && result[finish] == ' ') finish++;
                else if (start > 0 && result[start - 1] == ' ') start--;
                result = result.Substring(0, start) + result.Substring(finish);
                // Scanning again from the cut point lets a word that has just become adjacent be
                // found. For example, "the the cat" loses both copies of "the" and leaves "cat".
                i = start;
            }
            return result;
        }

        /// <summary>
        /// Surrogate halves count as word characters, so a character outside the basic plane never
        /// acts as a word boundary.
        /// </summary>
        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || char.IsSurrogate(c);

        // --- RemoveCharacters: the kinds to remove, told apart the way a word list is ---

        internal static bool IsKind(char c, CharacterKinds kinds, string? these)
        {
            // The checks run in this order and any single match counts, so a character is removed
            // if it fits any chosen kind.
            if ((kinds & CharacterKinds.Letters) != 0 && char.IsLetter(c)) return true;
            if ((kinds & CharacterKinds.Digits) != 0 && char.IsDigit(c)) return true;
            bool bracket = IsBracket(c);
            if ((kinds & CharacterKinds.Brackets) != 0 && bracket) return true;
            // Symbols means anything that is not a letter, digit or white space and is not one of
            // the six brackets, so brackets are counted only through their own flag.
            if ((kinds & CharacterKinds.Symbols) != 0 && !bracket && !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c)) return true;
            return (kinds & CharacterKinds.These) != 0 && !string.IsNullOrEmpty(these) && these!.IndexOf(c) >= 0;
        }

        private static bool IsBracket(char c) => c == '(' || c == ')' || c == '[' || c == ']' || c == '{' || c == '}';

        /// <summary>Nothing chosen, so nothing to do; and a blank <c>These</c> is nothing chosen.</summary>
        internal static bool NoKinds(RemoveStep m)
        {
            // Only the five known flags are kept. These counts only when its string is not empty.
            CharacterKinds kinds = m.Kinds & (CharacterKinds.Letters | CharacterKinds.Digits | CharacterKinds.Symbols | CharacterKinds.Brackets | CharacterKinds.These);
            if (string.IsNullOrEmpty(m.These)) kinds &= ~CharacterKinds.These;
            return kinds == CharacterKinds.None;
        }

        private static string RemoveKinds(RemoveStep m, string name)
        {
            // KeepOnly flips the test, so with it set the characters outside the chosen kinds are
            // the ones that go.
            bool Goes(char c) => IsKind(c, m.Kinds, m.These) != m.KeepOnly;
            if (NoKinds(m) || name.Length == 0) return name;
            switch (m.Where)
            {
                // Only the leading run of removable characters is cut, and the cut point goes
                // through SafeIndex.
                case RemoveWhere.Start:
                {
                    int start = 0;
                    while (start < name.Length && Goes(name[start])) start++;
                    return name.Substring(SafeIndex(name, start));
                }
                // Only the trailing run of removable characters is cut, working back from the end.
                case RemoveWhere.End:
                {
                    int end = name.Length;
                    while (end > 0 && Goes(name[end - 1])) end--;
                    return name.Substring(0, SafeIndex(name, end));
                }
                default:
                {
                    // Everywhere: a run of removed characters also takes a space after it, or two
                    // words that stood around it would come out with the space doubled.
                    var sb = new StringBuilder(name.Length);
                    // This flag records whether anything was dropped since the last space, so a
                    // space is skipped only where a removal caused a double space.
                    bool removedSinceSpace = false;
                    foreach (char c in name)
                    {
                        if (Goes(c)) { removedSinceSpace = true; continue; }
                        // For example, removing digits from "Track 01 Intro" drops "01", skips the
                        // second space, and gives "Track Intro".
                        if (c == ' ' && sb.Length > 0 && sb[sb.Length - 1] == ' ' && removedSinceSpace) continue;
                        if (c == ' ') removedSinceSpace = false;
                        sb.Append(c);
                    }
                    string result = sb.ToString();
                    // A space left at an end by the removal is trimmed, but a space the name
                    // already had at that end is kept.
                    if (result.StartsWith(" ", StringComparison.Ordinal) && !name.StartsWith(" ", StringComparison.Ordinal)) result = result.TrimStart(' ');
                    if (result.EndsWith(" ", StringComparison.Ordinal) && !name.EndsWith(" ", StringComparison.Ordinal)) result = result.TrimEnd(' ');
                    return result;
                }
            }
        }

        /// <summary>Changes the letters of a name, keeping the rest of it, for the companion too.</summary>
        public static string ChangeCase(CaseKind kind, string? name)
        {
            // A null name gives an empty string. All the case rules use invariant culture, so the
            // result does not depend on the machine's culture.
            if (name == null) return string.Empty;
            switch (kind)
            {
                case CaseKind.Lower: return name.ToLowerInvariant();
                case CaseKind.Upper: return name.ToUpperInvariant();
                case CaseKind.Sentence:
                {
                    // The whole name is lowered and then only the first letter is raised, so "2
                    // BIG dogs" becomes "2 Big dogs".
                    char[] chars = name.ToLowerInvariant().ToCharArray();
                    for (int i = 0; i < chars.Length; i++)
                        if (char.IsLetter(chars[i])) { chars[i] = char.ToUpperInvariant(chars[i]); break; }
                    return new string(chars);
                }
                case CaseKind.CapitalizeEveryWord:
                {
                    // Every word's first letter is a capital, and the rest as they were, for a
                    // name like The.World.Is.Yours, where Title Case's lower case loses the rest.
                    // A hyphened or underscored word counts each part.
                    var capsOut = new StringBuilder(name.Length);
                    // The first character and any character after a space, hyphen, underscore or
                    // dot is raised, and all other characters keep their case. For example,
                    // "the.world-is_yours" becomes "The.World-Is_Yours".
                    bool capsStart = true;
                    foreach (char x in name)
                    {
                        capsOut.Append(capsStart ? char.ToUpperInvariant(x) : x);
                        capsStart = IsWordBreak(x);
                    }
                    return capsOut.ToString();
                }
                default:
                {
                    // Title case, and any case value not listed, raises the first character of
                    // each word and lowers the rest, so "hELLO wORLD" becomes "Hello World".
                    var sb = new StringBuilder(name.Length);
                    bool start = true;
                    foreach (char c in name)
                    {
                        sb.Append(start ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
                        start = IsWordBreak(c);
                    }
                    return sb.ToString();
                }
            }
        }

        /// <summary>The characters after which a new word starts.</summary>
        private static bool IsWordBreak(char ch)
            => ch == ' ' || ch == '-' || ch == '_' || ch == '.';

        // --- UseDate ---

        private static string UseDate(UseDateStep d, string name, FileItem item, IFileFacts facts)
        {
            // With no source of facts the name is left unchanged.
            if (facts == null) return name;
            // Date taken, the default, falls back to the modified date when none is found.
            string text = FormatDate(d.Source switch
            {
                DateSource.Modified => facts.Modified(item.FullPath),
                DateSource.Created => facts.Created(item.FullPath),
                _ => facts.DateTaken(item.FullPath) ?? facts.Modified(item.FullPath),
            }, d.Format);
            // At the start, the default, or at the end, the date is joined to the name with a
            // space, and an empty name gets the date alone.
            return d.Where switch
            {
                DatePlace.End => name.Length == 0 ? text : name + " " + text,
                DatePlace.ReplaceName => text,
                _ => name.Length == 0 ? text : text + " " + name,
            };
        }

        internal static string FormatDate(DateTime date, DateFormat format)
        {
            // With the sample 4 July 2026 15:30 the four formats give "2026-07-04 15-30",
            // "20260704", "Jul 4 2026" and "2026-07-04". Invariant culture keeps the month
            // abbreviation fixed, and the time uses a hyphen rather than a colon.
            string f = format switch { DateFormat.IsoDateTime => "yyyy-MM-dd HH-mm", DateFormat.Compact => "yyyyMMdd", DateFormat.Short => "MMM d yyyy", _ => "yyyy-MM-dd" };
            return date.ToString(f, CultureInfo.InvariantCulture);
        }

        // --- CleanUp ---

        /// <summary>Underscores and full stops become spaces; repeats and the ends are tidied afterwards.</summary>
        private static string CleanUp(CleanUpStep c, string name, bool keepLastDot)
        {
            // Replacing one character with another keeps the length, so the last dot's index,
            // found in the name as passed in, stays right during the loop.
            char[] chars = name.ToCharArray();
            int lastDot = keepLastDot ? name.LastIndexOf('.') : -1;
            for (int i = 0; i < chars.Length; i++)
            {
                if (c.Underscores && chars[i] == '_') chars[i] = ' ';
                else if (c.Dots && chars[i] == '.' && i != lastDot) chars[i] = ' ';
            }
            string result = new string(chars);
            // Each run of spaces is collapsed to one.
            if (c.DoubleSpaces)
            {
                var sb = new StringBuilder(result.Length);
                foreach (char ch in result)
                    if (!(ch == ' ' && sb.Length > 0 && sb[sb.Length - 1] == ' ')) sb.Append(ch);
                result = sb.ToString();
            }
            if (c.Trim)
            {
                // The dot is searched for again because collapsing spaces may have moved it. For
                // example, Underscores with Trim turn "My_file_.txt" into "My file" + "." + "txt".
                if (keepLastDot && lastDot >= 0)
                {
                    // Both sides of the kept extension's dot are trimmed on their own.
                    int index = result.LastIndexOf('.');
                    result = index < 0 ? result.Trim() : result.Substring(0, index).Trim() + "." + result.Substring(index + 1).Trim();
                }
                else result = result.Trim();
            }
            return result;
        }

        // --- descriptions ---

        private static string DescribeReplace(ReplaceTextStep r)
        {
            // An empty Find is described as not ready. An empty ReplaceWith reads as "nothing".
            if (string.IsNullOrEmpty(r.Find)) return "Nothing to find yet";
            string with = string.IsNullOrEmpty(r.ReplaceWith) ? "nothing" : Show(r.ReplaceWith);
            return "Replace " + Show(r.Find) + " with " + with;
        }

        private static string DescribeAdd(AddTextStep a)
        {
            if (string.IsNullOrEmpty(a.Text)) return "Nothing to add yet";
            // A negative offset is shown as 0, as AddText clamps it.
            string place = a.Where switch { TextPlace.Start => "at the start", TextPlace.AfterCharacters => "after " + Characters(Math.Max(0, a.AfterCharacters)), _ => "at the end" };
            return "Add " + Show(a.Text) + " " + place;
        }

        private static string DescribeRemove(RemoveStep m)
        {
            if (m.What == RemoveWhat.Words)
            {
                // The same WordList parsing as the change is used, so repeated and blank entries
                // are not shown. The sentence is capped at 60 characters.
                List<string> w = WordList(m.Words);
                if (w.Count == 0) return "Nothing to remove yet";
                return Shorten((w.Count == 1 ? "Remove the word " : "Remove the words ") + string.Join(", ", w));
            }
            if (m.What == RemoveWhat.Kinds)
            {
                // When NoKinds is false at least one part is always added below, so parts is never
                // empty.
                if (NoKinds(m)) return "Nothing to remove yet";
                var parts = new List<string>();
                if ((m.Kinds & CharacterKinds.Letters) != 0) parts.Add("letters");
                if ((m.Kinds & CharacterKinds.Digits) != 0) parts.Add("digits");
                if ((m.Kinds & CharacterKinds.Symbols) != 0) parts.Add("symbols");
                if ((m.Kinds & CharacterKinds.Brackets) != 0) parts.Add("brackets");
                if ((m.Kinds & CharacterKinds.These) != 0 && !string.IsNullOrEmpty(m.These)) parts.Add("the characters " + Show(m.These!));
                // The last two parts are joined with "and", so three kinds read "letters, digits
                // and brackets".
                string list = parts.Count == 1 ? parts[0] : string.Join(", ", parts.GetRange(0, parts.Count - 1)) + " and " + parts[parts.Count - 1];
                if (m.KeepOnly)
                {
                    // With KeepOnly, only the Start and End cases are phrased as removal.
                    return m.Where switch { RemoveWhere.Start => "Remove all but " + list + " at the start", RemoveWhere.End => "Remove all but " + list + " at the end", _ => "Keep only " + list };
                }
                string placeRemove = m.Where switch { RemoveWhere.Start => " at the start", RemoveWhere.End => " at the end", _ => " everywhere" };
                return "Remove " + list + placeRemove;
            }
            // This is the character-count form. A count of 0 or less is described as not ready,
            // and the position is floored at 1 to match Remove.
            if (m.Count <= 0) return "Nothing to remove yet";
            return m.From switch { RemoveFrom.Start => m.Count == 1 ? "Remove the first character" : "Remove the first " + Characters(m.Count), RemoveFrom.End => m.Count == 1 ? "Remove the last character" : "Remove the last " + Characters(m.Count), _ => "Remove " + Characters(m.Count) + " from position " + Math.Max(1, m.Position).ToString(CultureInfo.InvariantCulture) };
        }

        private static string DescribeNumber(NumberStep n)
        {
            // Two samples are enough for a plain count. A step size or repeat gets a third, so
            // StartAt 1, Repeat 2 and Digits 2 shows "01, 01, 02".
            string example = Math.Max(1, n.CountBy) == 1 && Math.Max(1, n.Repeat) == 1
                ? NumberText(n, 0) + ", " + NumberText(n, 1)
                : NumberText(n, 0) + ", " + NumberText(n, 1) + ", " + NumberText(n, 2);
            string place = n.Where switch { NumberPlace.Start => " at the start", NumberPlace.AfterCharacters => " after " + Characters(Math.Max(0, n.AfterCharacters)), NumberPlace.WholeName => " as the whole name", _ => " at the end" };
            return example + place + (n.EachFolder ? ", again in each folder" : string.Empty);
        }

        private static string DescribeDate(UseDateStep d)
        {
            string source = d.Source switch { DateSource.Modified => "Date modified", DateSource.Created => "Date created", _ => "Date taken" };
            string place = d.Where switch { DatePlace.End => "at the end", DatePlace.ReplaceName => "replaces the name", _ => "at the start" };
            // A fixed sample date with a time is shown, so the time format is visible too.
            return source + " " + place + " (" + FormatDate(new DateTime(2026, 7, 4, 15, 30, 0), d.Format) + ")";
        }

        private static string DescribeCleanUp(CleanUpStep c)
        {
            var parts = new List<string>();
            if (c.Underscores) parts.Add("underscores");
            if (c.Dots) parts.Add("dots");
            if (c.DoubleSpaces) parts.Add("double spaces");
            if (c.Trim) parts.Add("spaces at the ends");
            if (parts.Count == 0) return "Nothing to clean up";
            string list = string.Join(", ", parts);
            // Only the first letter is raised, giving for example "Dots, double spaces".
            return char.ToUpperInvariant(list[0]) + list.Substring(1);
        }

        /// <summary>
        /// Each label is written in the case it names, and Title Case is the fallback, as it is in
        /// ChangeCase.
        /// </summary>
        private static string CaseLabel(CaseKind kind) => kind switch
        {
            CaseKind.Lower => "lower case",
            CaseKind.Upper => "UPPER CASE",
            CaseKind.Sentence => "Sentence case",
            CaseKind.CapitalizeEveryWord => "Capitalize Every Word",
            _ => "Title Case",
        };

        /// <summary>
        /// "character" is made plural for any count other than 1, including 0.
        /// </summary>
        private static string Characters(int n) => n.ToString(CultureInfo.InvariantCulture) + (n == 1 ? " character" : " characters");

        /// <summary>
        /// Text is trimmed and cut to 30 characters plus an ellipsis. Text made only of spaces is
        /// named in words, since trimming would show nothing.
        /// </summary>
        private static string Show(string text)
        {
            string t = text.Trim();
            if (t.Length == 0) return text.Length == 1 ? "a space" : "spaces";
            return t.Length > 30 ? t.Substring(0, 30) + "..." : t;
        }

        /// <summary>
        /// Text longer than 60 characters is cut to 60 plus an ellipsis.
        /// </summary>
        private static string Shorten(string text) => text.Length > 60 ? text.Substring(0, 60) + "..." : text;

        /// <summary>
        /// min is checked first, so if min is above max the result is min.
        /// </summary>
        private static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);

        /// <summary>
        /// Moves <paramref name="index"/> past a surrogate pair when it falls between its two
        /// halves, so a cut never leaves half a character behind.
        /// </summary>
        private static int SafeIndex(string s, int index)
        {
            // For example, in "a😀b" the index 2 falls between the halves of the emoji and becomes
            // 3. Index 0 and the length itself are returned as they are.
            return index > 0 && index < s.Length && char.IsLowSurrogate(s[index]) && char.IsHighSurrogate(s[index - 1])
                ? index + 1 : index;
        }
    }
}
