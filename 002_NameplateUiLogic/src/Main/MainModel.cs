using Nameplate.Core.Renaming;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// One file's line in the second table, already worded — the name before, the name it turns
/// into and why it stays as it is, in words the person can read.
/// </summary>
public sealed class RowView
{
    /// <summary>A row of the second table.</summary>
    /// <param name="index">Its position in the working list.</param>
    /// <param name="oldName">The name before.</param>
    /// <param name="newName">The name the rules give it.</param>
    /// <param name="parts">The name with what a step changed marked.</param>
    /// <param name="dimmed">Whether the rename will not touch it.</param>
    /// <param name="note">Why not, in words.</param>
    /// <param name="problem">Why it cannot be renamed, or <c>null</c>.</param>
    internal RowView(int index, string oldName, string newName,
        IReadOnlyList<NamePart> parts, bool dimmed, string note, string? problem,
        Core.Renaming.RowFix fix, Core.Renaming.RowNaming naming = Core.Renaming.RowNaming.FollowsSteps,
        bool canChooseNaming = false, bool editing = false)
    {
        // Naming defaults to following the rules, and a row cannot choose its naming unless told
        // so; the Chip getter then shows no label.
        Naming = naming;
        CanChooseNaming = canChooseNaming;
        IsEditing = editing;
        Index = index;
        OldName = oldName;
        NewName = newName;
        Parts = parts;
        Dimmed = dimmed;
        Note = note;
        Problem = problem;
        Fix = fix;
    }

    /// <summary>Its position in the working list.</summary>
    public int Index { get; }

    /// <summary>The name before.</summary>
    public string OldName { get; }

    /// <summary>The name the rules give it.</summary>
    public string NewName { get; }

    /// <summary>The name with what a step changed marked.</summary>
    public IReadOnlyList<NamePart> Parts { get; }

    /// <summary>Whether the rename will not touch it.</summary>
    public bool Dimmed { get; }

    /// <summary>Why not, in words.</summary>
    public string Note { get; }

    /// <summary>Why it cannot be renamed, or <c>null</c>.</summary>
    public string? Problem { get; }

    /// <summary>The fix offered for the row.</summary>
    public Core.Renaming.RowFix Fix { get; }

    /// <summary>The fix, in words. <c>null</c> when none is offered.</summary>
    public string? FixText => MainModel.FixText(Fix);

    /// <summary>How the row is named — <see cref="RowNaming.Own"/> shows a little <c>Own name</c> beside the name so it stands out.</summary>
    public RowNaming Naming { get; }

    /// <summary>The little label for it, or the empty string when the row cannot choose its naming.</summary>
    public string Chip => CanChooseNaming ? EditTexts.Chip(Naming) : string.Empty;

    /// <summary>Whether a row can be given its own name, by typing into its cell.</summary>
    public bool CanChooseNaming { get; }

    /// <summary>Whether the row is being edited right now.</summary>
    public bool IsEditing { get; }
}

/// <summary>
/// One step of the list of rules, already worded — in order, with what it changes in plain
/// words and the line that says why it cannot be planned yet.
/// </summary>
public sealed class StepView
{
    /// <summary>A line of the list.</summary>
    /// <param name="index">Its position in the list.</param>
    /// <param name="step">The step it carries.</param>
    /// <param name="title">The number and the title, worded.</param>
    /// <param name="summary">What the step does, in plain words.</param>
    /// <param name="problem">Why it cannot be planned yet, or <c>null</c>.</param>
    /// <param name="example">What the step does to one of the names, in plain words.</param>
    /// <param name="open">Whether the row is showing its settings.</param>
    /// <param name="justAdded">Whether the step was just added.</param>
    internal StepView(int index, Step step, string title, string summary,
        string? problem, string example, bool open, bool justAdded = false)
    {
        // Index starts at 0; the number shown to the person is Index plus 1.
        JustAdded = justAdded;
        Index = index;
        Step = step;
        Title = title;
        Summary = summary;
        Problem = problem;
        Example = example;
        IsOpen = open;
    }

    /// <summary>Its position in the list.</summary>
    public int Index { get; }

    /// <summary>The number the person counts it by — 1 for the first step.</summary>
    public int Number => Index + 1;

    /// <summary>The step it carries.</summary>
    public Step Step { get; }

    /// <summary>The kind of step.</summary>
    public StepKind Kind => StepCatalog.KindOf(Step);

    /// <summary>The number and the title.</summary>
    public string Title { get; }

    /// <summary>What the step does, in plain words.</summary>
    public string Summary { get; }

    /// <summary>Why the step cannot be planned yet, or <c>null</c>.</summary>
    public string? Problem { get; }

    /// <summary>What the step does to one of the names, in plain words.</summary>
    public string Example { get; }

    /// <summary>Whether the row is showing its settings.</summary>
    public bool IsOpen { get; }

    /// <summary>Whether the step was just added.</summary>
    public bool JustAdded { get; }
}

/// <summary>
/// <para>
/// The question that decides whether subfolders are included, with the two labels of its
/// switch. Worded here rather than in the wpf layer's window, so that the tests check the
/// words the person reads.
/// </para>
/// </summary>
public sealed class SubfolderQuestion
{
    /// <summary>The one question it asks.</summary>
    /// <param name="text">The question, already worded.</param>
    internal SubfolderQuestion(string text) => Text = text;

    /// <summary>The heading above the question.</summary>
    public string Heading => "Include the subfolders too?";

    /// <summary>The one question, already worded.</summary>
    public string Text { get; }

    /// <summary>The switch's include label.</summary>
    public string Include => "Include subfolders";

    /// <summary>The switch's only-here label.</summary>
    public string ThisFolderOnly => "This folder only";
}

/// <summary>
/// <para>
/// The question Main asks about an undo: its heading, its text, why, and the button.
/// </para>
/// </summary>
public sealed class UndoQuestion
{
    /// <summary>The question, worded.</summary>
    /// <param name="heading">The question's heading.</param>
    /// <param name="text">The question.</param>
    /// <param name="details">Why, or <c>null</c>.</param>
    /// <param name="action">The button's text.</param>
    /// <param name="nothingToUndo">Whether the button is disabled.</param>
    internal UndoQuestion(string heading, string text, string? details, string action, bool nothingToUndo)
    {
        // The button text is kept even when NothingToUndo disables it, so the disabled button
        // still reads the same.
        Heading = heading;
        Text = text;
        Details = details;
        Action = action;
        NothingToUndo = nothingToUndo;
    }

    /// <summary>The question's heading.</summary>
    public string Heading { get; }

    /// <summary>The question.</summary>
    public string Text { get; }

    /// <summary>Why, or <c>null</c>.</summary>
    public string? Details { get; }

    /// <summary>The button's text, even when it is disabled.</summary>
    public string Action { get; }

    /// <summary>Whether the button is disabled — there is nothing to undo.</summary>
    public bool NothingToUndo { get; }
}
