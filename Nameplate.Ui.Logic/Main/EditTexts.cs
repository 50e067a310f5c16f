using System.Collections.Generic;
using Nameplate.Core.Renaming;

namespace Nameplate.Ui.Logic.Main;

/// <summary>One radio choice: the naming, its title and its one-line description.</summary>
public sealed class NamingChoice
{
    /// <summary>A choice.</summary>
    /// <param name="naming">The naming it picks.</param>
    /// <param name="title">Its title.</param>
    /// <param name="description">Its one-line description.</param>
    internal NamingChoice(RowNaming naming, string title, string description)
    {
        // The choice only carries its words; which naming a row actually has is kept on the row,
        // not here.
        Naming = naming;
        Title = title;
        Description = description;
    }

    /// <summary>The naming it picks.</summary>
    public RowNaming Naming { get; }

    /// <summary>Its title.</summary>
    public string Title { get; }

    /// <summary>Its one-line description.</summary>
    public string Description { get; }
}

/// <summary>
/// <para>
/// The words the edit of one name — and the menu a row shows — answer with. Kept in one
/// file so the names are decided once, and the tests can check the words the person
/// reads without opening the window.
/// </para>
/// <para>
/// A row's menu holds three radio choices: <b>Follow the rules</b>, <b>Type its own name</b>
/// and <b>Keep its current name</b>.
/// </para>
/// </summary>
public static class EditTexts
{
    /// <summary>That menu's heading.</summary>
    public const string MenuName = "How this file is named";

    /// <summary>The little label a row shows under <b>Own name</b>.</summary>
    public const string OwnNameChip = "Own name";

    /// <summary>The little label a row shows under <b>Keeps its name</b>.</summary>
    public const string KeepNameChip = "Keeps its name";

    /// <summary>The hint under every name a row can be about to change to.</summary>
    public const string CellHint = "Click to type a new name for this file (or press F2).";

    /// <summary>The hint that says how to finish typing a name.</summary>
    public const string EnterHint = "Enter to finish";

    /// <summary>A sentence that lets the person know, before typing, how to finish.</summary>
    public const string EditingSentence = "Editing a name. Press Esc to cancel.";

    /// <summary>The line under the name when there is nothing left to keep.</summary>
    public const string EmptyName = "Type a name, or press Esc to cancel.";

    /// <summary>The question the offer asks.</summary>
    public const string OfferHeading = "Use this change for the other files?";

    /// <summary>The label of the choice that applies the change to similar names.</summary>
    public const string SimilarLabel = "Similar names";

    /// <summary>The label of the choice that keeps the name exactly as typed.</summary>
    public const string ExactLabel = "Exactly as typed";

    /// <summary>The button that keeps the name for this file only.</summary>
    public const string OnlyThisFile = "Only this file";

    /// <summary>The hint when the change can be used for every file.</summary>
    public const string OfferHint = "The changes become rules you can edit on the left.";

    /// <summary>The hint when the change cannot be used for the other files.</summary>
    public const string ProblemHint = "The name you typed is kept for this file only.";

    /// <summary>The sentence when no rule can be made from the change.</summary>
    public const string NoRuleFits = "This change cannot be made into a rule for the other files.";

    /// <summary>The summary for the rows that have their own names.</summary>
    public const string OwnNamesSummary = "Own names";

    /// <summary>The little label a row shows for its naming.</summary>
    /// <param name="naming">How the row is named.</param>
    /// <returns>The label, or the empty string when the row follows the rules.</returns>
    public static string Chip(RowNaming naming) => naming switch
    {
        RowNaming.OwnName => OwnNameChip,
        RowNaming.KeepName => KeepNameChip,
        _ => string.Empty,
    };

    /// <summary>The menu's choices, in the order they are shown.</summary>
    public static IReadOnlyList<NamingChoice> Choices { get; } = new[]
    {
        new NamingChoice(RowNaming.FollowRules, "Follow the rules", "The name comes from the rules on the left."),
        new NamingChoice(RowNaming.OwnName, "Type its own name", "Only this file. Press F2 on the row to do the same."),
        new NamingChoice(RowNaming.KeepName, "Keep its current name", "This file is not renamed."),
    };
}

/// <summary>
/// What one row's edit offers once typing has stopped: using the change for the other files
/// as rules, or keeping the typed name for this file only.
/// </summary>
public sealed class EditOffer
{
    /// <summary>An offer.</summary>
    /// <param name="similar">Whether the change is offered for similar names.</param>
    /// <param name="rules">The rules the change was written as.</param>
    /// <param name="ruleLines">Those rules, one line each.</param>
    /// <param name="exampleOld">The file's current name.</param>
    /// <param name="exampleNew">The file's shown name.</param>
    /// <param name="exampleStays">What the rules also change on that one.</param>
    /// <param name="countText">How many files the change reaches, in words.</param>
    /// <param name="problem">Why the change cannot be used, or <see langword="null"/>.</param>
    /// <param name="useForAllText">Its button, already spelt out.</param>
    /// <param name="reproducesTyped">Whether the rules spell out the name itself.</param>
    internal EditOffer(bool similar, IReadOnlyList<Step> rules, IReadOnlyList<string> ruleLines,
        string exampleOld, string exampleNew, string exampleStays,
        string countText, string? problem, string useForAllText, bool reproducesTyped)
    {
        // Every value is taken as given; the wording and the rules are decided by whoever builds
        // the offer, and this class only joins them into lines.
        Similar = similar;
        Rules = rules;
        RuleLines = ruleLines;
        ExampleOld = exampleOld;
        ExampleNew = exampleNew;
        ExampleStays = exampleStays;
        CountText = countText;
        Problem = problem;
        UseForAllText = useForAllText;
        ReproducesTyped = reproducesTyped;
    }

    /// <summary>The sentence that asks about it.</summary>
    public string Heading => EditTexts.OfferHeading;

    /// <summary>true while the change is offered for similar names.</summary>
    public bool Similar { get; }

    /// <summary>The rules the change was written as.</summary>
    public IReadOnlyList<Step> Rules { get; }

    /// <summary>Those rules, one line each.</summary>
    public IReadOnlyList<string> RuleLines { get; }

    /// <summary>The file's current name.</summary>
    public string ExampleOld { get; }

    /// <summary>The file's shown name.</summary>
    public string ExampleNew { get; }

    /// <summary>What the rules also change on that example.</summary>
    public string ExampleStays { get; }

    /// <summary>The example, in one line.</summary>
    public string ExampleText
    {
        get
        {
            // An empty old name drops the "to" half entirely, so an offer with no example never
            // reads as " to name".
            var change = ExampleOld.Length > 0 ? ExampleOld + " to " + ExampleNew : string.Empty;
            if (ExampleStays.Length == 0) return change;
            // Three spaces separate the rename from what else the rules change; with no rename the
            // extra text stands alone, e.g. old "a.txt", new "b.txt", stays "x" gives "a.txt to
            // b.txt   x".
            return change.Length == 0 ? ExampleStays : change + "   " + ExampleStays;
        }
    }

    /// <summary>How many files the change reaches, in words.</summary>
    public string CountText { get; }

    /// <summary>Why the change cannot be used, or <see langword="null"/> when it can.</summary>
    public string? Problem { get; }

    /// <summary>True when the change can be used for every file.</summary>
    public bool CanUseForAll => Problem == null && Rules.Count > 0;

    /// <summary>The button that uses the rules for every file — an action, its outcome spelt out.</summary>
    public string UseForAllText { get; }

    /// <summary>The button that keeps the exact name.</summary>
    public string OnlyThisText => EditTexts.OnlyThisFile;

    /// <summary>The line under the buttons.</summary>
    public string Hint => CanUseForAll
        ? EditTexts.OfferHint
        : EditTexts.ProblemHint;

    /// <summary>The two labels of the switch.</summary>
    public (string First, string Second) SwitchLabels => (EditTexts.SimilarLabel, EditTexts.ExactLabel);

    /// <summary>
    /// Not shown to the person; it records whether the rules rebuild the typed name, for use inside
    /// this assembly.
    /// </summary>
    internal bool ReproducesTyped { get; }
}
