using System;
using System.Collections.Generic;
using System.Linq;
using Nameplate.Core.Editing;
using Nameplate.Core.Renaming;
using Nameplate.Core.Steps;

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
        RowFix fix, RowNaming naming = RowNaming.FollowRules,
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
    public RowFix Fix { get; }

    /// <summary>The fix, in words. <c>null</c> when none is offered.</summary>
    public string? FixText => MainModel.FixText(Fix);

    /// <summary>How the row is named — <see cref="RowNaming.OwnName"/> shows a little <c>Own name</c> beside the name so it stands out.</summary>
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

/// <summary>
/// The Main screen, working for Windows and Linux the same way. The window is a
/// thin layer that turns clicks and keys into calls on this class, and repaints
/// only when it says the view changed.
/// </summary>
public sealed class MainModel
{
    private readonly INameplateEngine _engine;
    private readonly List<FileItem> _items = new();
    private readonly List<Step> _steps = new();
    /// <summary>
    /// Full paths of files set aside by Skip problems. Paths are compared without regard to case,
    /// as they are everywhere in this class.
    /// </summary>
    private readonly HashSet<string> _skipped = new(StringComparer.OrdinalIgnoreCase);
    private List<string>? _pasted;
    private RenamePlan _plan = new(Array.Empty<PlanRow>());
    private RenameOptions _options;
    private AfterRun? _after;
    /// <summary>
    /// Keyed by full path. Replan drops entries for files that are no longer in the list.
    /// </summary>
    private readonly Dictionary<string, RowOverride> _overrides = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Steps are told apart by reference, so a rule added by Use for all stays marked even when an
    /// equal rule is already in the list.
    /// </summary>
    private readonly HashSet<Step> _justAdded = new(ReferenceEqualityComparer.Instance);
    private readonly ISettingsSource? _settings;

    // Whether rules are suggested for similar names, remembered between runs
    // where there are settings to keep it in.
    private bool _similar = true;

    // The name being typed for one row. These belong to the view, not to the
    // plan.
    private string? _editPath;
    private string _editText = string.Empty;
    private string _editBefore = string.Empty;
    private string _editProblem = string.Empty;
    private EditOffer? _offer;

    public MainModel(INameplateEngine engine, RenameOptions? options = null, ISettingsSource? settings = null)
    {
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        // With no options given, only the first of the four flags is set.
        _options = options ?? new RenameOptions(true, false, false, false);
        _settings = settings;
        // When no settings source is given, suggesting rules for similar names starts on and is
        // not saved.
        if (_settings != null) _similar = _settings.LoadSimilarNames();
    }

    public event EventHandler<ModelChange>? Changed;

    public INameplateEngine Engine => _engine;

    public IReadOnlyList<FileItem> Items => _items;

    public IReadOnlyList<Step> Steps => _steps;

    public RenamePlan Plan => _plan;

    public RenameOptions Options
    {
        get => _options;
        set
        {
            _options = value ?? throw new ArgumentNullException(nameof(value));
            Replan(ModelChange.Structure);
        }
    }

    /// <summary>Which step the rule list has open, if any.</summary>
    public int OpenStep { get; private set; } = -1;

    public SortColumn? SortedBy { get; private set; }

    public bool SortDescending { get; private set; }

    /// <summary>True once a run has been done, until something changes again.</summary>
    public bool ShowingResult => _after != null;

    /// <summary>The batch a run wrote to the history, for undo.</summary>
    public string LastBatchId => _after?.BatchId ?? string.Empty;

    /// <summary>
    /// What to ask before folders with subfolders are added, while folders are
    /// not renamed. Null where there is nothing to ask.
    /// </summary>
    public SubfolderQuestion? AskBeforeAdding(IEnumerable<string> paths)
    {
        // When folders are renamed, there is no question to ask.
        if (_options.RenameFolders) return null;
        var folders = (paths ?? Array.Empty<string>())
            .Where(p => !string.IsNullOrWhiteSpace(p) && _engine.HasSubfolders(p)).ToList();
        if (folders.Count == 0) return null;

        // Counted the way the engine reads the options.
        int more = folders.Sum(f => _engine.FilesInSubfolders(f, _options));
        string head = folders.Count == 1
            ? Words.NameOf(folders[0]) + " has subfolders"
            : Words.Count(folders.Count, "folder", "folders") + " have subfolders";
        string tail = more > 0
            ? " with " + Words.Count(more, "more file", "more files") + "."
            : ", but no more files in them.";
        return new SubfolderQuestion(
            head + tail + " Only files are renamed, not the folders, unless you choose otherwise in Settings.");
    }

    /// <summary>
    /// Adds files and folders to the list, skipping what is already there.
    /// Reports how many were added.
    /// </summary>
    public int Add(IEnumerable<string> paths, bool includeSubfolders)
    {
        var given = (paths ?? Array.Empty<string>()).Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
        if (given.Count == 0) return 0;

        // Files already listed are skipped before the engine's expansion is added, and so are
        // duplicates within that expansion. For example, adding the same folder twice adds nothing
        // the second time.
        var have = new HashSet<string>(_items.Select(i => i.FullPath), StringComparer.OrdinalIgnoreCase);
        int added = 0;
        foreach (FileItem item in _engine.Expand(given, includeSubfolders, _options))
        {
            if (have.Add(item.FullPath)) { _items.Add(item); added++; }
        }

        // A new file has no place until the list is sorted again, so a sort
        // already chosen is withdrawn rather than quietly put in the wrong
        // order. Nothing added, nothing forgotten.
        if (added > 0) { SortedBy = null; Replan(ModelChange.Structure); }
        return added;
    }

    public void ClearList()
    {
        _items.Clear();
        _skipped.Clear();
        SortedBy = null;
        Replan(ModelChange.Structure);
    }

    /// <summary>
    /// Orders the list by a name header of the window. Picking the header
    /// already sorted turns it around, as it does in any list of files. The
    /// sort is withdrawn when files are added, the list is cleared or a run is
    /// done.
    /// </summary>
    public void SortBy(SortColumn column)
    {
        // An empty list keeps the sort it had, so the header state does not change on an empty
        // list.
        if (_items.Count == 0) return;
        // The first pick of a header sorts ascending. Picking the same header again turns the
        // order around, and picking it a third time turns it back.
        SortDescending = SortedBy == column && !SortDescending;
        SortedBy = column;

        // The name to sort by for the New name header is the one each file
        // will get, whether a rule made it or it was set by hand or typed into
        // the list, taken from the plan rather than looked up apart from it.
        var newNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Rows that follow another row are listed under the same file. The last of them wins the
        // key.
        foreach (PlanRow row in _plan.Rows) newNames[row.Item.FullPath] = row.NewName;
        string Name(FileItem i) => column == SortColumn.NewName && newNames.TryGetValue(i.FullPath, out var n)
            ? n : i.Name;

        // Stable where the key ties, so equal names keep their order, and
        // natural, so 2 comes before 10.
        var sorted = _items.Select((item, at) => (item, at))
            .OrderBy(p => Name(p.item), NaturalOrder.Instance)
            .ThenBy(p => p.at)
            .Select(p => p.item).ToList();
        // Reversing after a stable sort also reverses the order of equal names. For example, ties
        // at positions 0 and 1 come out as 1 then 0.
        if (SortDescending) sorted.Reverse();
        _items.Clear();
        _items.AddRange(sorted);
        Replan(ModelChange.Structure);
    }

    /// <summary>Adds a rule of a kind, with the engine's usual starting wording.</summary>
    public void AddStep(StepKind kind) => AddStep(StepCatalog.Create(kind));

    /// <summary>Adds a rule, for one made elsewhere.</summary>
    public void AddStep(Step step)
    {
        // Any structural edit to the rules clears the marks left by Use for all.
        _justAdded.Clear();
        _steps.Add(step ?? throw new ArgumentNullException(nameof(step)));
        // Adding a rule leaves paste mode, because the rules and the pasted names cannot both name
        // the files.
        _pasted = null;
        OpenStep = _steps.Count - 1;
        Replan(ModelChange.Structure);
    }

    public void RemoveStep(int index)
    {
        _justAdded.Clear();
        CheckStep(index);
        _steps.RemoveAt(index);
        // The open index follows the removal. Removing the open rule closes it, and removing an
        // earlier rule shifts the open index down by one. For example, if 3 is open and 1 is
        // removed, 2 is open.
        OpenStep = OpenStep == index ? -1 : OpenStep > index ? OpenStep - 1 : OpenStep;
        Replan(ModelChange.Structure);
    }

    /// <summary>Puts a rule where another one is; the one being edited follows the move.</summary>
    public void MoveStep(int from, int to)
    {
        _justAdded.Clear();
        CheckStep(from);
        // The target is clamped into the list, so a drop past either end lands on the first or
        // last place.
        to = Math.Max(0, Math.Min(_steps.Count - 1, to));
        if (from == to) return;

        // The open rule is held by reference before the move, because its index may change when
        // another rule moves past it.
        Step? open = OpenStep >= 0 ? _steps[OpenStep] : null;
        Step step = _steps[from];
        _steps.RemoveAt(from);
        _steps.Insert(to, step);
        OpenStep = open == null ? -1 : IndexOfReference(open);
        Replan(ModelChange.Structure);
    }

    /// <summary>
    /// Shows the fields a rule is changed with, or goes back to the list of
    /// rules when that rule is open already. Opening another one jumps to it.
    /// </summary>
    public void Open(int index)
    {
        CheckStep(index);
        OpenStep = OpenStep == index ? -1 : index;
        Changed?.Invoke(this, ModelChange.Structure);
    }

    public void CloseSteps()
    {
        if (OpenStep < 0) return;
        OpenStep = -1;
        Changed?.Invoke(this, ModelChange.Structure);
    }

    /// <summary>Replaces a rule with its changed wording.</summary>
    public void UpdateStep(int index, Step step)
    {
        CheckStep(index);
        _steps[index] = step ?? throw new ArgumentNullException(nameof(step));
        // Only the wording changed, so the rule list keeps its shape and only the plan is
        // repainted.
        Replan(ModelChange.Plan);
    }

    /// <summary>
    /// Puts a set of rules in place of the ones there. It clears any pasted
    /// names.
    /// </summary>
    public void UseSteps(IEnumerable<Step> steps)
    {
        _justAdded.Clear();
        _steps.Clear();
        _steps.AddRange(steps ?? Array.Empty<Step>());
        _pasted = null;
        OpenStep = -1;
        Replan(ModelChange.Structure);
    }

    public void ClearSteps() => UseSteps(Array.Empty<Step>());

    /// <summary>How one rule reads, its detail, and whether it is finished.</summary>
    public StepView Describe(int index)
    {
        CheckStep(index);
        Step step = _steps[index];
        (string heading, string detail, string? problem) = _engine.DescribeStep(step);

        string preview = string.Empty;
        // A rule that still has a problem, or an empty file list, gets no preview. The preview
        // always uses the first file in the list, with only this one rule applied.
        if (problem == null && _items.Count > 0)
        {
            FileItem subject = _items[0];
            preview = subject.Name + " to " + _engine.NewName(new[] { step }, subject, 0, _options);
        }
        return new StepView(index, step, heading, detail, problem, preview,
            index == OpenStep, _justAdded.Contains(step));
    }

    public IReadOnlyList<StepView> DescribeSteps() => Enumerable.Range(0, _steps.Count).Select(Describe).ToList();

    /// <summary>What the rules come to, in a few words.</summary>
    public string StepsSummary
    {
        get
        {
            if (PasteMode) return StepCatalog.PastedSummary;
            // The Own names part is added only when a row typed by hand actually renames the file.
            if (!_plan.Rows.Any(r => r.Naming == RowNaming.OwnName && r.WillRename)) return StepCatalog.Summary(_steps);
            return _steps.Count > 0 ? StepCatalog.Summary(_steps) + ", " + EditTexts.OwnNamesSummary : EditTexts.OwnNamesSummary;
        }
    }

    /// <summary>True when paste mode is on, which leaves the rule list out of the way.</summary>
    public bool PasteMode => _pasted != null;

    public IReadOnlyList<string> PastedNames => _pasted ?? (IReadOnlyList<string>)Array.Empty<string>();

    public void UsePastedNames(IEnumerable<string> names)
    {
        // Blank lines are dropped and the rest are trimmed, so the count of names can differ from
        // the pasted line count.
        _pasted = (names ?? Array.Empty<string>()).Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).ToList();
        OpenStep = -1;
        Replan(ModelChange.Structure);
    }

    public void StopPastedNames()
    {
        if (_pasted == null) return;
        _pasted = null;
        Replan(ModelChange.Structure);
    }

    /// <summary>Names typed against the number of files, for the pane under them.</summary>
    public string PasteCountText => PastedText.CountText(PastedNames.Count, _items.Count);

    /// <summary>The words for the fix a problem row offers.</summary>
    public static string FixText(RowFix fix) => fix switch
    {
        RowFix.AddNumber => "Add a number",
        RowFix.RemoveCharacter => "Remove it",
        RowFix.CheckAgain => "Check again",
        _ => string.Empty,
    };

    /// <summary>Carries out the fix a problem row offers.</summary>
    public void ApplyFix(int row)
    {
        if (row < 0 || row >= _plan.Rows.Count) throw new ArgumentOutOfRangeException(nameof(row));
        RowFix fix = _plan.Rows[row].Fix;
        // A row with no fix, or a screen showing a finished run, does nothing. The fix only
        // changes this plan and does not outlive the next Replan.
        if (fix == RowFix.None || ShowingResult) return;

        // The engine's result replaces the plan directly, without a Replan, so the edit in
        // progress and the shown run are kept.
        _plan = _engine.Fix(_plan, row, fix);
        Changed?.Invoke(this, ModelChange.Plan);
    }

    /// <summary>Sets the problem files aside until the list is cleared or a run is done.</summary>
    public void SkipProblems()
    {
        if (ShowingResult) return;
        // Remembered as well as applied, so a rebuild of the plan brings the
        // skip back on the file it still concerns.
        foreach (PlanRow row in _plan.Rows)
            if (row.Problem != ProblemKind.None) _skipped.Add(row.Item.FullPath);
        // The paths are recorded before the engine marks rows skipped, so Replan can mark them
        // again after a rebuild.
        _plan = _engine.SkipProblems(_plan);
        Changed?.Invoke(this, ModelChange.Plan);
    }

    /// <summary>A new name for one file, or how it should be named, chosen alone beside the rules.</summary>
    public IReadOnlyDictionary<string, RowOverride> Overrides => _overrides;

    /// <summary>
    /// Whether one row's naming can be chosen on its own: before a run, outside
    /// paste mode, and not on a row that follows another one.
    /// </summary>
    public bool CanChooseNaming(int row) => _after == null && !PasteMode && row >= 0 && row < _plan.Rows.Count
                                            && _plan.Rows[row].MainRow < 0;

    /// <summary>
    /// Chooses how one row is named: OwnName opens the row for typing, KeepName
    /// keeps its current name, and anything else gives it back to the rules.
    /// </summary>
    public void SetNaming(int row, RowNaming naming)
    {
        if (!CanChooseNaming(row)) return;

        string path = _plan.Rows[row].Item.FullPath;
        switch (naming)
        {
            case RowNaming.OwnName:
                StartEdit(row);
                return;
            case RowNaming.KeepName:
                _overrides[path] = new RowOverride(RowNaming.KeepName, "");
                break;
            default:
                // If the row had no override, nothing changed and no rebuild happens.
                if (!_overrides.Remove(path)) return;
                break;
        }
        Replan(ModelChange.Plan);
    }

    /// <summary>True while a name is being typed.</summary>
    public bool IsEditing => _editPath != null;

    /// <summary>The row being edited in the plan, or -1.</summary>
    public int EditingRow
    {
        get
        {
            if (_editPath == null) return -1;
            // The row is found by path, not by index, because sorting or rebuilding the plan can
            // move it.
            for (int row = 0; row < _plan.Rows.Count; row++)
                if (string.Equals(_plan.Rows[row].Item.FullPath, _editPath, StringComparison.OrdinalIgnoreCase))
                    return row;
            return -1;
        }
    }

    /// <summary>What is being typed.</summary>
    public string EditText => _editText;

    /// <summary>The new name the row had before it was opened.</summary>
    public string EditBefore => _editBefore;

    /// <summary>What is being typed, marked against what the row had, for the row as it is typed.</summary>
    public IReadOnlyList<DiffSegment> EditSegments => TrackChanges.Segments(_editBefore, _editText);

    /// <summary>Why the name could not be chosen, when it could not.</summary>
    public string EditProblem => _editProblem;

    /// <summary>The choices after OK, null while the name is still being typed.</summary>
    public EditOffer? Offer => _offer;

    /// <summary>Whether rules are suggested for similar names, passed on to the engine's suggestion.</summary>
    public bool SimilarNames
    {
        get => _similar;
        set
        {
            // Setting the same value again does not write the setting or repaint.
            if (_similar == value) return;
            _similar = value;
            _settings?.SaveSimilarNames(value);

            // Only the suggestion depends on this, the name in the list does not.
            if (_offer == null) return;
            // Only an offer already made is rebuilt. Typing that has not been confirmed is left
            // alone.
            _offer = MakeOffer();
            Changed?.Invoke(this, ModelChange.Plan);
        }
    }

    /// <summary>Names the row's own way, with its new name to start with.</summary>
    public bool StartEdit(int row)
    {
        if (!CanChooseNaming(row)) return false;

        PlanRow subject = _plan.Rows[row];
        _editPath = subject.Item.FullPath;
        // Editing starts from the name the plan would give the file, not its current name.
        _editBefore = subject.NewName;
        _editText = subject.NewName;
        _editProblem = string.Empty;
        _offer = null;
        Changed?.Invoke(this, ModelChange.Plan);
        return true;
    }

    /// <summary>Takes what was typed. Ignored once OK has been pressed.</summary>
    public void UpdateEdit(string? text)
    {
        // Once OK has made an offer, the text is frozen until the choice is made or the edit is
        // cancelled.
        if (_editPath == null || _offer != null) return;
        _editText = text ?? string.Empty;
        _editProblem = string.Empty;
        Changed?.Invoke(this, ModelChange.Edit);
    }

    /// <summary>
    /// Takes the typed name, sets Offer and returns true. Empty text is refused
    /// with a line to say why, and text the row already had ends the edit;
    /// both return false.
    /// </summary>
    public bool FinishEdit()
    {
        // Calling this again after an offer returns true without rebuilding the offer.
        if (_editPath == null || _offer != null) return _offer != null;

        string text = _editText.Trim();
        if (text.Length == 0)
        {
            _editProblem = EditTexts.EmptyName;
            Changed?.Invoke(this, ModelChange.Edit);
            return false;
        }

        // The text is compared after trimming and with case counted, so a change of case alone
        // still counts as an edit.
        if (string.Equals(text, _editBefore, StringComparison.Ordinal))
        {
            CancelEdit();
            return false;
        }

        _editText = text;
        _offer = MakeOffer();
        Changed?.Invoke(this, ModelChange.Plan);
        return true;
    }

    /// <summary>Leaves the row as it was before.</summary>
    public void CancelEdit()
    {
        if (_editPath == null) return;
        EndEdit();
        Changed?.Invoke(this, ModelChange.Plan);
    }

    /// <summary>Adds the suggested rules after the ones already present, so the other files change too.</summary>
    public void UseForAll()
    {
        if (_editPath == null || _offer is not { CanUseForAll: true } offer) return;

        // These values are copied before Replan, because Replan calls EndEdit and clears the edit
        // fields.
        string? edited = _editPath;
        string typed = _editText;
        _justAdded.Clear();
        foreach (Step rule in offer.Rules)
        {
            _steps.Add(rule);
            _justAdded.Add(rule);
        }
        OpenStep = -1;

        // When the new rules already give the typed name, an override is not needed, and any
        // earlier one is removed.
        if (offer.ReproducesTyped)
        {
            // The rules end up giving this file the typed name on their own.
            _overrides.Remove(edited);
        }
        else
        {
            // The rules do not give it the name that was typed, so that name is
            // kept as its own way of naming on top of the rules.
            _overrides[edited] = new RowOverride(RowNaming.OwnName, typed);
        }
        Replan(ModelChange.Structure);
    }

    /// <summary>Keeps the rules as they are and names the file by hand.</summary>
    public void OnlyThisFile()
    {
        if (_editPath == null || _offer == null) return;
        // This is saved as an override, so Replan keeps the typed name even after later rule
        // changes.
        _overrides[_editPath] = new RowOverride(RowNaming.OwnName, _editText);
        Replan(ModelChange.Plan);
    }

    /// <summary>Drops the marks on the rules just added.</summary>
    public void ClearJustAdded()
    {
        if (_justAdded.Count == 0) return;
        _justAdded.Clear();
        Changed?.Invoke(this, ModelChange.Structure);
    }

    /// <summary>One rule, as a sentence, in the wording the summary bar uses.</summary>
    public string RuleLine(Step rule)
    {
        (string heading, string detail, _) = _engine.DescribeStep(rule ?? throw new ArgumentNullException(nameof(rule)));
        if (detail.Length == 0) return heading;
        StepKind kind = StepCatalog.KindOf(rule);
        // For these kinds, the detail already reads as a whole sentence, so the heading is left
        // off.
        return kind is StepKind.Number or StepKind.AddText or StepKind.Remove ? detail : heading + ": " + detail;
    }

    /// <summary>
    /// Whether anything will name the files: pasted names, a rule, or a name
    /// typed for a row.
    /// </summary>
    private bool HasNaming => PasteMode
        || _steps.Count > 0
        || _overrides.Values.Any(o => o.Naming == RowNaming.OwnName && o.OwnName.Length > 0);

    /// <summary>What rows kept or named by hand add to the summary bar, or nothing where there are none.</summary>
    private string OwnWayText()
    {
        int kept = _plan.Rows.Count(r => r.Naming == RowNaming.KeepName);
        int edited = _plan.Rows.Count(r => r.Naming == RowNaming.OwnName);
        var parts = new List<string>();
        if (kept > 0) parts.Add(kept == 1 ? "1 keeps its name" : kept + " keep their names");
        if (edited > 0) parts.Add(edited == 1 ? "1 has its own name" : edited + " have their own names");
        return parts.Count == 0 ? string.Empty : " " + string.Join(", ", parts) + ".";
    }

    private void EndEdit()
    {
        _editPath = null;
        _editText = string.Empty;
        _editBefore = string.Empty;
        _editProblem = string.Empty;
        _offer = null;
    }

    /// <summary>
    /// Works out the suggested rules for the name just typed, and what adding
    /// them does for the other files.
    /// </summary>
    private EditOffer MakeOffer()
    {
        string path = _editPath ?? string.Empty;
        string typed = _editText;
        (string noun, string plural) = Words.Noun(_items);
        int count = _items.Count;

        // What the other rows would be: every rule as it stands, and every
        // override except this row's own.
        var others = new Dictionary<string, RowOverride>(_overrides, StringComparer.OrdinalIgnoreCase);
        others.Remove(path);
        RenamePlan before = _engine.Plan(_items, _steps, _options, others);

        // Which row the edited file is, so the file can be told apart from the
        // others that come out with the same current name.
        int row = -1;
        for (int i = 0; i < before.Rows.Count; i++)
            if (string.Equals(before.Rows[i].Item.FullPath, path, StringComparison.OrdinalIgnoreCase)) { row = i; break; }

        // If the file is not found in the plan, the name shown when editing began is used instead.
        string current = row >= 0 ? before.Rows[row].NewName : _editBefore;
        EditSuggestion suggestion;
        try { suggestion = _engine.SuggestRules(current, typed, _similar); }
        catch (Exception ex) when (ex is not OutOfMemoryException) { suggestion = new EditSuggestion(Array.Empty<Step>(), EditTexts.NoRuleFits); }

        // With no rules to suggest, the offer carries the problem text and cannot be used for all
        // files.
        if (suggestion.Problem != null || suggestion.Rules.Count == 0)
            return new EditOffer(_similar, Array.Empty<Step>(), Array.Empty<string>(), string.Empty, string.Empty, string.Empty, string.Empty,
                string.IsNullOrWhiteSpace(suggestion.Problem) ? EditTexts.NoRuleFits : suggestion.Problem!, string.Empty, false);

        var rules = suggestion.Rules.ToList();
        var after = _steps.Concat(rules).ToList();
        RenamePlan present = _engine.Plan(_items, after, _options, others);

        // The plans are compared row by row over the rows both have. This assumes both list the
        // files in the same order.
        int shared = Math.Min(before.Rows.Count, present.Rows.Count);
        int changed = 0;
        for (int i = 0; i < shared; i++)
            if (!string.Equals(before.Rows[i].NewName, present.Rows[i].NewName, StringComparison.Ordinal)) changed++;

        // The other rows are walked from the edited one round the list, so the
        // first that would change and the first that would not are the two the
        // preview shows. Only rows named by the rules alone are shown.
        string moves = string.Empty, movesTo = string.Empty, stays = string.Empty;
        for (int step = 1; step < shared; step++)
        {
            // The walk goes around the list starting after the edited row. For example, with row 3
            // in 5 rows, it looks at 4, 0, 1 and 2. When the row is not found, the walk starts
            // from 0.
            int index = (Math.Max(row, 0) + step) % shared;
            PlanRow beforeRow = before.Rows[index];
            if (index == row || beforeRow.MainRow >= 0 || beforeRow.Naming != RowNaming.FollowRules) continue;

            bool move = !string.Equals(beforeRow.NewName, present.Rows[index].NewName, StringComparison.Ordinal);
            if (move && moves.Length == 0) { moves = beforeRow.Item.Name; movesTo = present.Rows[index].NewName; }
            else if (!move && stays.Length == 0) { stays = beforeRow.Item.Name + " stays as it is"; }
            // The walk stops once one changed row and one unchanged row have both been found.
            if (moves.Length > 0 && stays.Length > 0) break;
        }

        string summary = count == 1 ? "Changes the " + noun + "." : "Changes " + changed + " of the " + Words.Count(count, noun, plural) + ".";
        // The button names the files. For example, with 3 photos it reads "Use for all 3 photos".
        string useText = count switch { 1 => "Use as a rule", 2 => "Use for both " + plural, _ => "Use for all " + Words.Count(count, noun, plural) };

        // Whether leaving the rules as they are names the edited file itself as
        // typed, so the choices can say which of the two they do.
        bool reproduces = row >= 0 && row < present.Rows.Count
                          && string.Equals(present.Rows[row].NewName, typed, StringComparison.Ordinal);
        return new EditOffer(_similar, rules, rules.Select(RuleLine).ToList(), moves, movesTo, stays, summary, null, useText, reproduces);
    }

    /// <summary>
    /// The problem of the first rule whose wording has one, as the bar says it,
    /// or null.
    /// </summary>
    public string? StepProblem
    {
        get
        {
            if (PasteMode) return null;
            // Rules are numbered from 1 in the message, the way the rule list shows them.
            for (int index = 0; index < _steps.Count; index++)
            {
                string? reported = _engine.DescribeStep(_steps[index]).Problem;
                if (reported != null) return "Rule " + (index + 1) + " has a problem: " + reported;
            }
            return null;
        }
    }

    /// <summary>
    /// The headers over the file view. Before a run they say what the column
    /// holds; afterwards the original column reads Before, so renamed against
    /// not-renamed is plain.
    /// </summary>
    public (string Before, string Now) Headings =>
        ShowingResult ? ("Before", "Name now") : ("Current name", "New name");

    // ------------------------------------------------------------------ files

    /// <summary>The file view, as rows.</summary>
    public IReadOnlyList<RowView> Rows()
    {
        // The date orders of the finished Reformat date rules. A row in which
        // none of them finds a date says so.
        var dateOrders = PasteMode
            ? new List<DateOrder>()
            : _steps.OfType<ReformatDateStep>()
                .Where(s => _engine.DescribeStep(s).Problem == null)
                .Select(s => s.Order)
                .Distinct()
                .ToList();

        // After a run, the view shows the result rows instead of the plan.
        if (_after != null)
        {
            return _after.Rows
                .Select((r, i) => new RowView(i, r.Before, r.Now, Array.Empty<NamePart>(), !r.Renamed, r.Note,
                    string.Empty, RowFix.None, RowNaming.FollowRules, false, false))
                .ToList();
        }

        var rows = new List<RowView>(_plan.Rows.Count);
        for (int i = 0; i < _plan.Rows.Count; i++)
        {
            PlanRow row = _plan.Rows[i];
            // A skipped row hides its problem, so no fix is offered for it.
            string problem = row.Problem != ProblemKind.None && !row.Skipped ? row.ProblemText : string.Empty;
            // A kept row gets no note, so "No change." does not repeat what the Keep mark already
            // says.
            bool kept = row.Naming == RowNaming.KeepName && row.MainRow < 0;
            string note = row.Skipped ? "Skipped. It keeps its name."
                : kept ? string.Empty
                : NoDateFound(row, dateOrders) ? StepCatalog.NoDateNote
                : row.Unchanged ? "No change."
                : row.KeptWith;
            IReadOnlyList<NamePart> parts = row.Unchanged || row.Skipped
                ? new[] { new NamePart(row.NewName, false) }
                : NameDiff.Parts(row.Item.Name, row.NewName);
            bool editing = _editPath != null
                && string.Equals(_editPath, row.Item.FullPath, StringComparison.OrdinalIgnoreCase);

            rows.Add(new RowView(i, row.Item.Name, row.NewName, parts, row.Unchanged || row.Skipped,
                note ?? string.Empty,
                problem, problem.Length > 0 ? row.Fix : RowFix.None,
                row.Naming, CanChooseNaming(i), editing));
        }
        return rows;
    }

    /// <summary>
    /// True where a Reformat date rule is in the list and none of its date
    /// orders finds a date in a row named by the rules alone, either in its
    /// current name or in its new one.
    /// </summary>
    private static bool NoDateFound(PlanRow r, List<DateOrder> dateOrders)
    {
        if (dateOrders.Count == 0 || r.MainRow >= 0 || r.Naming != RowNaming.FollowRules) return false;
        foreach (DateOrder order in dateOrders)
        {
            if (DateText.HasDate(r.Item.Name, order) || DateText.HasDate(r.NewName, order))
                return false;
        }
        return true;
    }

    /// <summary>
    /// The whole summary bar: how many files will be renamed, the problems,
    /// and what can be done about them.
    /// </summary>
    public BottomSentence Sentence
    {
        get
        {
            (string noun, string plural) = Words.Noun(_items);
            if (_after != null) return _after.Sentence;
            if (_items.Count == 0) return new BottomSentence(string.Empty, "Add files or folders to start.", "", "");
            if (IsEditing) return new BottomSentence(string.Empty, EditTexts.EditingSentence, "", "");

            int count = _plan.Rows.Count;
            // If nothing will name the files, only the count is shown, with a hint to add a rule.
            if (!HasNaming) return new BottomSentence(Words.Count(count, noun, plural), " in the list. Add a rule to change the names.", "", "");

            string? problem = StepProblem;
            if (problem != null) return new BottomSentence(string.Empty, problem, "", "");

            int changed = _plan.WillRename;
            int problems = _plan.Problems;
            int skipped = _plan.Rows.Count(r => r.Skipped);
            string problemsText = problems switch { 0 => string.Empty, 1 => "1 has a problem.", _ => problems + " have a problem." };
            string actionText = problems switch { 0 => string.Empty, 1 => "Skip it", _ => "Skip them" };
            // What rows kept or named by hand add, and the skipped ones.
            string ownWayText = OwnWayText();
            string skippedText = skipped switch { 0 => string.Empty, 1 => " 1 is skipped.", _ => " " + skipped + " are skipped." };
            string otherText = ownWayText + skippedText;

            if (changed == 0)
            {
                string beginning = problems > 0
                    ? (count == 1 ? "The " + noun + " cannot be renamed yet." : "None of the " + Words.Count(count, noun, plural) + " can be renamed yet.")
                    : (count == 1 ? "The " + noun + " would keep its name." : "None of the " + Words.Count(count, noun, plural) + " would change.");
                return new BottomSentence(string.Empty, beginning + otherText, problemsText, actionText);
            }
            return new BottomSentence(changed == count ? Words.Count(count, noun, plural) : changed + " of " + Words.Count(count, noun, plural),
                " will be renamed." + otherText, problemsText, actionText);
        }
    }

    /// <summary>True when Rename can be chosen.</summary>
    public bool CanRename => _after == null && !IsEditing && _items.Count > 0 && HasNaming && _plan.CanRename && StepProblem == null;

    /// <summary>What the rename button is called.</summary>
    public string RenameText
    {
        get
        {
            if (_after != null || _plan.WillRename == 0 || !HasNaming) return "Rename";
            (string noun, string plural) = Words.Noun(_items);
            return "Rename " + Words.Count(_plan.WillRename, noun, plural);
        }
    }

    /// <summary>
    /// Renames every file the plan can, and returns the result sentence and the
    /// batch an undo can name.
    /// </summary>
    public NoticeText Rename()
    {
        if (!CanRename) throw new InvalidOperationException("Rename is not available now.");

        RenamePlan planned = _plan;
        string summary = StepsSummary;
        (string noun, string plural) = Words.Noun(_items);
        RunResult result = _engine.Run(planned, summary);
        AfterRun after = ApplyRun(planned, result, summary);

        // Every row that will not be renamed is counted as skipped, whether it was skipped,
        // unchanged or kept.
        int renamed = planned.WillRename,
            skipped = planned.Rows.Count - renamed;
        return RunTexts.Renamed(result, renamed, skipped, after.Failed.Count, noun, plural);
    }

    /// <summary>
    /// Tries again the files the last run could not rename, with the names they
    /// were to get, checked once more first.
    /// </summary>
    public NoticeText TryFailedAgain()
    {
        if (_after == null || _after.Failed.Count == 0)
            throw new InvalidOperationException("Nothing failed in the last rename.");

        (string noun, string plural) = Words.Noun(_items);
        var rows = _after.Failed.Select(f => new PlanRow(f.item, f.name)).ToList();
        // Fix with -1 rechecks every row again before the retry.
        RenamePlan planned = _engine.Fix(new RenamePlan(rows), -1, RowFix.CheckAgain);

        if (!planned.CanRename)
        {
            var problems = planned.Rows
                .Where(r => r.Problem != ProblemKind.None)
                .Select(r => (r.Item.FullPath, r.ProblemText)).ToList();
            // The count is at least 1, so the message never speaks of 0 files.
            int count = Math.Max(1, problems.Count);
            return new NoticeText(PopupKind.Warning,
                count == 1 ? "The file still cannot be renamed." : "The " + count + " " + plural + " still cannot be renamed.",
                "They keep their old names.", Words.Lines(problems), null, "");
        }

        RunResult result = _engine.Run(planned, _after.Summary);
        AfterRun after = ApplyRun(planned, result, _after.Summary, _after);
        return RunTexts.Renamed(result, planned.WillRename, 0, after.Failed.Count, noun, plural);
    }

    /// <summary>The question an undo asks, for the batch.</summary>
    public UndoQuestion? AskBeforeUndo(string batchId)
        => RunTexts.UndoQuestion(
            _engine.History().FirstOrDefault(b => b.Id == batchId), _engine.UndoIssues(batchId));

    /// <summary>Puts the files of the batch back, and returns what happened.</summary>
    public NoticeText Undo(string batchId)
    {
        Batch? batch = _engine.History().FirstOrDefault(b => b.Id == batchId);
        (string noun, string plural) = Words.Noun(_items);
        RunResult result = _engine.Undo(batchId);

        // Keep the list pointed at the files it holds now.
        if (batch != null)
        {
            var back = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (BatchMove move in batch.Moves)
                if (move.To.Length > 0 && move.From.Length > 0) back[move.To] = move.From;
            // Files the undo failed on or skipped keep their current paths, matched on either end
            // of the move.
            var undone = new HashSet<string>(result.Failed.Concat(result.Skipped).Select(f => f.From), StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < _items.Count; i++)
            {
                // Only listed files whose move was undone are pointed back at their former path.
                if (back.TryGetValue(_items[i].FullPath, out string? original) && !undone.Contains(_items[i].FullPath) && !undone.Contains(original))
                    _items[i] = new FileItem(original, _items[i].IsFolder);
            }
        }

        // Undo always leaves the result view and rebuilds the plan, even when no batch was found.
        _after = null;
        Replan(ModelChange.Structure);
        return RunTexts.Undone(result, noun, plural);
    }

    /// <summary>Rebuilds the plan.</summary>
    public void Refresh() => Replan(ModelChange.Structure);

    // --------------------------------------------------------------- internal

    private AfterRun ApplyRun(RenamePlan plan, RunResult result, string summary, AfterRun? previous = null)
    {
        var failedReason = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach ((string path, string reason) in result.Failed) failedReason[path] = reason;

        var rows = new List<AfterRow>();
        var failed = new List<(FileItem item, string name)>();
        var renamedTo = new Dictionary<string, FileItem>(StringComparer.OrdinalIgnoreCase);

        foreach (PlanRow row in plan.Rows)
        {
            if (!row.WillRename)
            {
                rows.Add(new AfterRow(row.Item.Name, row.Item.Name, false,
                    row.Skipped ? "Skipped. It kept its name." : row.Unchanged ? "No change." : string.Empty));
            }
            else if (failedReason.TryGetValue(row.Item.FullPath, out string? reason))
            {
                rows.Add(new AfterRow(row.Item.Name, row.Item.Name, false, "Not renamed. " + reason));
                failed.Add((row.Item, row.NewName));
            }
            else
            {
                rows.Add(new AfterRow(row.Item.Name, row.NewName, true, string.Empty));
                // Only renamed files get a new path. Failed files keep their old one.
                renamedTo[row.Item.FullPath] = new FileItem(row.NewPath, row.Item.IsFolder);
            }
        }

        // The list keeps pointing at the files it holds, wherever they are now.
        for (int i = 0; i < _items.Count; i++)
            if (renamedTo.TryGetValue(_items[i].FullPath, out FileItem? moved)) _items[i] = moved;

        // A retry keeps the earlier rows, with the ones renamed now in place of
        // those that had failed.
        if (previous != null)
        {
            // Result rows are matched by their Before name, not by path. When two rows share a
            // name, the first renamed one wins.
            var retried = rows.Where(r => r.Renamed).GroupBy(r => r.Before, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            // Rows that were renamed earlier stay as they were. Only rows that had failed are
            // replaced.
            rows = previous.Rows.Select(r => !r.Renamed && retried.TryGetValue(r.Before, out AfterRow? now) ? now : r).ToList();
        }

        (string noun, string plural) = Words.Noun(_items);
        int renamed = rows.Count(r => r.Renamed),
            skipped = rows.Count(r => r.Note.StartsWith("Skipped", StringComparison.Ordinal)),
            same = rows.Count(r => r.Note == "No change."),
            notRenamed = rows.Count(r => r.Note.StartsWith("Not renamed", StringComparison.Ordinal));
        string skippedText = skipped switch { 0 => string.Empty, 1 => " 1 was skipped.", _ => " " + skipped + " were skipped." };

        var sentence = new BottomSentence(Words.Count(renamed, noun, plural) + " renamed.",
            skippedText + (same == 0 ? string.Empty : " " + same + " needed no change."),
            notRenamed == 0 ? string.Empty : notRenamed + " could not be renamed.", "");
        _after = new AfterRun(result.BatchId, summary, rows, failed, sentence);
        // A finished run forgets skips and the sort, as the SortBy summary says.
        _skipped.Clear();
        SortedBy = null;

        Changed?.Invoke(this, ModelChange.Structure);
        return _after;
    }

    private void Replan(ModelChange change)
    {
        // Any rebuild leaves the result view and cancels the name being typed.
        _after = null;
        EndEdit();
        // Overrides for files no longer in the list are dropped.
        if (_overrides.Count > 0)
        {
            var listed = new HashSet<string>(_items.Select(i => i.FullPath), StringComparer.OrdinalIgnoreCase);
            foreach (string key in _overrides.Keys.Where(k => !listed.Contains(k)).ToList()) _overrides.Remove(key);
        }
        // An empty list gets an empty plan without calling the engine.
        if (_items.Count == 0) _plan = new RenamePlan(Array.Empty<PlanRow>());
        else if (_pasted != null) _plan = _engine.PlanPasted(_items, _pasted, _options);
        else _plan = _engine.Plan(_items, _steps, _options, _overrides);

        // Problem files set aside before are set aside again where they still
        // have a problem, and the plan is checked once more.
        if (_skipped.Count > 0)
        {
            bool any = false;
            foreach (PlanRow row in _plan.Rows)
                if (row.Problem != ProblemKind.None && !row.Skipped && _skipped.Contains(row.Item.FullPath))
                { row.Skipped = true; any = true; }
            if (any) _plan = _engine.Fix(_plan, -1, RowFix.CheckAgain);
        }
        Changed?.Invoke(this, change);
    }

    private int IndexOfReference(Step step)
    {
        for (int index = 0; index < _steps.Count; index++) if (ReferenceEquals(_steps[index], step)) return index;
        return -1;
    }

    private void CheckStep(int index)
    {
        if (index < 0 || index >= _steps.Count) throw new ArgumentOutOfRangeException(nameof(index));
    }

    /// <summary>One file's line after a run.</summary>
    private sealed class AfterRow
    {
        public AfterRow(string before, string now, bool renamed, string note)
        {
            Before = before; Now = now; Renamed = renamed; Note = note;
        }

        public string Before { get; }
        public string Now { get; }
        public bool Renamed { get; }
        public string Note { get; }
    }

    /// <summary>Everything the file view needs after a run, so the view switching and undo stay in one place.</summary>
    private sealed class AfterRun
    {
        public AfterRun(string batchId, string summary, List<AfterRow> rows, List<(FileItem item, string name)> failed, BottomSentence sentence)
        {
            BatchId = batchId;
            Summary = summary;
            Rows = rows;
            Failed = failed;
            Sentence = sentence;
        }

        public string BatchId { get; }
        public string Summary { get; }
        public List<AfterRow> Rows { get; }
        public List<(FileItem item, string name)> Failed { get; }
        public BottomSentence Sentence { get; }
    }
}
