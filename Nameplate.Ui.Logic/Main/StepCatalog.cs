using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nameplate.Core.Renaming;
using Nameplate.Core.Steps;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// Everything shown by one rule: its descriptions, the words and forms it offers, its short name
/// and its one-line summary. The task panes and the steps editor read it, so a phrase is written
/// once and used in every place where the rule appears.
/// </summary>
public static class StepCatalog
{
    /// <summary>A new step of the given kind, holding the values its page starts with.</summary>
    public static Step Create(StepKind kind) => kind switch
    {
        StepKind.ReplaceText => new ReplaceTextStep(string.Empty, string.Empty, false, false),
        StepKind.AddText => new AddTextStep(string.Empty, TextPlace.Start, 0),
        StepKind.Remove => new RemoveStep(RemoveFrom.Start, 1, 1, RemoveWhat.Characters, string.Empty,
            CharacterKinds.None, string.Empty, RemoveWhere.Everywhere, false),
        StepKind.Number => new NumberStep(1, 3, NumberPlace.End, NumberSeparator.Space, 1, 1, false, 0),
        StepKind.ChangeCase => new ChangeCaseStep(CaseKind.Title),
        StepKind.UseDate => new UseDateStep(DateSource.Taken, DateFormat.IsoDate, DatePlace.Start),
        StepKind.ReformatDate => new ReformatDateStep(DateOrder.MonthFirst, DateStyle.IsoDate),
        StepKind.CleanUp => new CleanUpStep(true, false, true, true),
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };

    /// <summary>The rule a step describes.</summary>
    public static StepKind KindOf(Step step) => step switch
    {
        ReplaceTextStep => StepKind.ReplaceText,
        AddTextStep => StepKind.AddText,
        RemoveStep => StepKind.Remove,
        NumberStep => StepKind.Number,
        ChangeCaseStep => StepKind.ChangeCase,
        UseDateStep => StepKind.UseDate,
        ReformatDateStep => StepKind.ReformatDate,
        CleanUpStep => StepKind.CleanUp,
        null => throw new ArgumentNullException(nameof(step)),
        _ => throw new ArgumentException("Unknown kind of rule " + step.GetType().Name, nameof(step)),
    };

    /// <summary>The menu title for a rule, e.g. <c>Replace text</c>.</summary>
    public static string Title(StepKind kind) => Menu.First(m => m.Kind == kind).Title;

    /// <summary>
    /// The short name of a step for lists where titles like <c>Replace text</c> are too long:
    /// <c>Replace</c>, <c>Add text</c>, <c>Remove</c>, <c>Number</c>, the chosen case for Change case,
    /// <c>Date</c>, <c>Reformat date</c> and <c>Clean up</c>. Any other step falls back to its <see cref="Title"/>.
    /// </summary>
    public static string ShortName(Step step) => step switch
    {
        ReplaceTextStep => "Replace",
        AddTextStep => "Add text",
        RemoveStep => "Remove",
        NumberStep => "Number",
        ChangeCaseStep c => Label(Cases, c.Case),
        UseDateStep => "Date",
        ReformatDateStep => "Reformat date",
        CleanUpStep => "Clean up",
        _ => Title(KindOf(step)),
    };

    /// <summary>The rules of a pass on one line, e.g. <c>Remove, Clean up</c>.</summary>
    public static string Summary(IEnumerable<Step> steps) =>
        string.Join(", ", (steps ?? Array.Empty<Step>()).Select(ShortName));

    /// <summary>The strip's statement while the pasted box is closed.</summary>
    public const string PastedSummary = "Paste new names";

    /// <summary>
    /// Every line from here to the lists below is shown beside a rule's controls, so a change in
    /// wording changes what the user reads in the pane.
    /// </summary>
    public const string ReplaceHint = "Every match in the name is replaced.";
    public const string MatchCaseLabel = "Match upper and lower case exactly";
    public const string PatternLabel = "Find with a pattern (regular expression)";
    public const string NumberHint = "Files are numbered in the order of the list. Click a column heading to change the order.";
    public const string DateHint = "Files without a date taken use the date modified.";
    public const string WordsHint = "Separate words with commas. Every match is removed, in any case, with the space next to it.";
    public const string KeepOnlyLabel = "Keep only these and remove everything else";
    public const string MorePlacesLabel = "More places";
    public const string MorePlacesHint = "More places: after a number of characters, or as the whole name.";
    public const string EachFolderLabel = "Start again in each folder";
    /// <summary>
    /// The sample dates here are written to match the DateStyles labels, so each form in this
    /// sentence is one the user can also choose.
    /// </summary>
    public const string ReformatHint = "Finds dates like 2026-07-04, 07-04-2026, 07/04/26, 20260704, 4 Jul 2026 and Jul 4 2026 in each name.";
    public const string NoDateNote = "No date found.";
    public const string CaseExampleName = "my CAD file";

    /// <summary>The rules' menu entries, in the order the menu lists them.</summary>
    public static IReadOnlyList<StepMenuEntry> Menu { get; } = new[]
    {
        new StepMenuEntry(StepKind.ReplaceText, "Replace text", "Find text and put something else in its place"),
        new StepMenuEntry(StepKind.AddText, "Add text", "At the start, at the end or at a position"),
        new StepMenuEntry(StepKind.Remove, "Remove", "Characters, words or kinds of characters"),
        new StepMenuEntry(StepKind.Number, "Number", "001, 002, 003 and so on"),
        new StepMenuEntry(StepKind.ChangeCase, "Change case", "lower, UPPER, Title Case, Sentence case"),
        new StepMenuEntry(StepKind.UseDate, "Use a date", "Date taken, modified or created"),
        new StepMenuEntry(StepKind.ReformatDate, "Reformat date", "Change how a date in the name is written"),
        new StepMenuEntry(StepKind.CleanUp, "Clean up", "Underscores, dots and extra spaces"),
    };

    /// <summary>Values on Remove's first card.</summary>
    public static IReadOnlyList<Choice<RemoveWhat>> RemoveWhats { get; } = new Choice<RemoveWhat>[]
    {
        new(RemoveWhat.Characters, "Characters"),
        new(RemoveWhat.Words, "Words"),
        new(RemoveWhat.Kinds, "Kinds of characters"),
    };

    /// <summary>Values on Remove's second card, used when Kinds was chosen.</summary>
    public static IReadOnlyList<Choice<CharacterKinds>> CharacterKindChoices { get; } = new Choice<CharacterKinds>[]
    {
        new(CharacterKinds.Letters, "Letters (a to z)"),
        new(CharacterKinds.Digits, "Digits (0 to 9)"),
        new(CharacterKinds.Symbols, "Symbols ( ! # $ % & _ - + = . , )"),
        new(CharacterKinds.Brackets, "Brackets ( ( ) [ ] { } )"),
        new(CharacterKinds.These, "These characters:"),
    };

    /// <summary>Where in the name Remove takes out words or kinds of characters.</summary>
    public static IReadOnlyList<Choice<RemoveWhere>> RemoveWheres { get; } = new Choice<RemoveWhere>[]
    {
        new(RemoveWhere.Everywhere, "Everywhere"),
        new(RemoveWhere.Start, "At the start"),
        new(RemoveWhere.End, "At the end"),
    };

    /// <summary>
    /// The first choice matches the default that Create gives a new Reformat date step, so a new
    /// step opens on the first card value.
    /// </summary>
    public static IReadOnlyList<Choice<DateOrder>> DateOrders { get; } = new Choice<DateOrder>[]
    {
        new(DateOrder.MonthFirst, "Month first (July 4)"),
        new(DateOrder.DayFirst, "Day first (7 April)"),
    };

    /// <summary>Values on one Reformat date card.</summary>
    public static IReadOnlyList<Choice<DateStyle>> DateStyles { get; } = new Choice<DateStyle>[]
    {
        new(DateStyle.IsoDate, "2026-07-04"),
        new(DateStyle.Compact, "20260704"),
        new(DateStyle.DayMonthYear, "04-07-2026"),
        new(DateStyle.MonthDayYear, "07-04-2026"),
        new(DateStyle.MonthNameFirst, "Jul 4 2026"),
        new(DateStyle.DayMonthName, "4 Jul 2026"),
    };

    /// <summary>Values on Add text's first card.</summary>
    public static IReadOnlyList<Choice<TextPlace>> TextPlaces { get; } = new Choice<TextPlace>[]
    {
        new(TextPlace.Start, "At the start"),
        new(TextPlace.End, "At the end"),
        new(TextPlace.AfterCharacters, "After"),
    };

    /// <summary>Where Remove takes out characters.</summary>
    public static IReadOnlyList<Choice<RemoveFrom>> RemovePlaces { get; } = new Choice<RemoveFrom>[]
    {
        new(RemoveFrom.Start, "From the start"),
        new(RemoveFrom.End, "From the end"),
        new(RemoveFrom.Range, "A range"),
    };

    /// <summary>Values on Number's place card.</summary>
    public static IReadOnlyList<Choice<NumberPlace>> NumberPlaces { get; } = new Choice<NumberPlace>[]
    {
        new(NumberPlace.Start, "At the start"),
        new(NumberPlace.End, "At the end"),
    };

    /// <summary>The places for a number listed under More places.</summary>
    public static IReadOnlyList<Choice<NumberPlace>> NumberMorePlaces { get; } = new Choice<NumberPlace>[]
    {
        new(NumberPlace.AfterCharacters, "After"),
        new(NumberPlace.WholeName, "As the whole name"),
    };

    /// <summary>
    /// Create gives a new number step Space, so a new step's separator card opens on the first
    /// entry here.
    /// </summary>
    public static IReadOnlyList<Choice<NumberSeparator>> Separators { get; } = new Choice<NumberSeparator>[]
    {
        new(NumberSeparator.Space, "Space"),
        new(NumberSeparator.Dash, "Dash (-)"),
        new(NumberSeparator.Underscore, "Underscore (_)"),
        new(NumberSeparator.Nothing, "Nothing"),
    };

    /// <summary>1 to 6, with how 1 comes out at that width beside each digit count.</summary>
    public static IReadOnlyList<Choice<int>> Digits { get; } = Enumerable.Range(1, StepEngine.MaxDigits)
        .Select(d => new Choice<int>(d, d.ToString(CultureInfo.InvariantCulture) + " (" +
            1.ToString(CultureInfo.InvariantCulture).PadLeft(d, '0') + ")")).ToArray();

    /// <summary>
    /// ShortName reads this list for a Change case step, so the label here is also the step's name
    /// in the steps list and in Summary.
    /// </summary>
    public static IReadOnlyList<Choice<CaseKind>> Cases { get; } = new Choice<CaseKind>[]
    {
        new(CaseKind.Lower, "lower case"),
        new(CaseKind.Upper, "UPPER CASE"),
        new(CaseKind.Title, "Title Case"),
        new(CaseKind.CapitalizeEveryWord, "Capitalize Every Word"),
        new(CaseKind.Sentence, "Sentence case"),
    };

    /// <summary>
    /// The first choice is the default Create uses, and DateHint says what happens to a file that
    /// has no date taken.
    /// </summary>
    public static IReadOnlyList<Choice<DateSource>> DateSources { get; } = new Choice<DateSource>[]
    {
        new(DateSource.Taken, "Date taken (photos)"),
        new(DateSource.Modified, "Date modified"),
        new(DateSource.Created, "Date created"),
    };

    /// <summary>
    /// These labels are sample outputs, not format strings; renaming one changes only what the card
    /// shows.
    /// </summary>
    public static IReadOnlyList<Choice<DateFormat>> DateFormats { get; } = new Choice<DateFormat>[]
    {
        new(DateFormat.IsoDate, "2026-07-04"),
        new(DateFormat.IsoDateTime, "2026-07-04 15-30"),
        new(DateFormat.Compact, "20260704"),
        new(DateFormat.Short, "Jul 4 2026"),
    };

    /// <summary>
    /// The first entry is what Create gives a new Use a date step.
    /// </summary>
    public static IReadOnlyList<Choice<DatePlace>> DatePlaces { get; } = new Choice<DatePlace>[]
    {
        new(DatePlace.Start, "At the start"),
        new(DatePlace.End, "At the end"),
        new(DatePlace.ReplaceName, "Replace the name"),
    };

    /// <summary>
    /// The labels are in the order of CleanUpStep's four flags; Create switches on the first, third
    /// and fourth, so a new step leaves dots alone.
    /// </summary>
    public static IReadOnlyList<string> CleanUpLabels { get; } = new[]
    {
        "Underscores to spaces",
        "Dots to spaces (not the extension)",
        "Remove double spaces",
        "Remove spaces at the start and end",
    };

    /// <summary>The value's display text, falling back to its <see cref="string"/> form.</summary>
    public static string Label<T>(IReadOnlyList<Choice<T>> choices, T value)
    {
        // A null list is a caller error, while a value missing from the list falls back to its own
        // text instead of failing.
        if (choices is null) throw new ArgumentNullException(nameof(choices));
        // A value with no entry shows its enum name through the invariant culture, so a newly
        // added enum member still shows something before it is given a label.
        return choices.FirstOrDefault(c => EqualityComparer<T>.Default.Equals(c.Value, value))?.Label
            ?? (Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
    }

    /// <summary>A numeric box's text as an integer inside a range, falling back when it is not a number.</summary>
    /// <remarks>The current culture is tried first, then the invariant one.</remarks>
    public static int ParseNumber(string? text, int min, int max, int fallback)
    {
        // Both tries trim first, so " 12 " reads as 12, and a number written for the invariant
        // culture still parses when the current culture reads it differently.
        if (!int.TryParse((text ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out int value)
            && !int.TryParse((text ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            // Empty, null, non-numeric and out-of-int-range text all land here, and the fallback
            // is returned as given, without being clamped.
            return fallback;
        }

        // A number that parses is forced into range: with min 1 and max 6, "9" gives 6 and "-2"
        // gives 1.
        return Math.Max(min, Math.Min(max, value));
    }

    /// <summary>True when a number step uses any of its further options: counting by other than 1, repeating each number, or starting again in each folder.</summary>
    public static bool HasMore(NumberStep? step) =>
        step is not null && (step.CountBy != 1 || step.Repeat != 1 || step.EachFolder);

    /// <summary>True for the places of a number that are listed under More places.</summary>
    public static bool IsMorePlace(NumberPlace place) => place is NumberPlace.AfterCharacters or NumberPlace.WholeName;

    /// <summary>The sample name written in the given case.</summary>
    public static string CaseExample(CaseKind kind) => StepEngine.ChangeCase(kind, CaseExampleName);
}
