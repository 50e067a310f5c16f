using NP = Nameplate.Core.Planning;

namespace Nameplate.Core.Renaming;

/// <summary>
/// One step of a renaming: a small, plain rule you can name.
/// </summary>
/// <remarks>
/// A base record so <see cref="Equals(Step)"/> is plain value equality.
/// </remarks>
public abstract record Step;

/// <summary>
/// Removes text from the name: a count of characters from a position, given
/// words, kinds of characters or given characters, optionally keeping only
/// what matches instead.
/// </summary>
public sealed record RemoveStep(
    RemoveFrom From = RemoveFrom.Start,
    int Count = 1,
    int Position = 1,
    RemoveWhat What = RemoveWhat.Characters,
    string Words = "",
    CharacterKinds Kinds = CharacterKinds.None,
    string These = "",
    RemoveWhere Where = RemoveWhere.Everywhere,
    bool KeepOnly = false) : Step;

/// <summary>Adds text to the name at the chosen place.</summary>
public sealed record AddTextStep(
    string Text,
    TextPlace Where = TextPlace.Start,
    int AfterCharacters = 0) : Step;

/// <summary>
/// Replaces a search text in the name.  When <see cref="UsePattern"/> is off,
/// the search text is matched literally.
/// </summary>
public sealed record ReplaceTextStep(
    string Find, string ReplaceWith,
    bool MatchCase = false,
    bool UsePattern = false) : Step;

/// <summary>
/// Adds a running number to the name: where it starts, how many digits, where
/// it goes and how it is separated from the rest.
/// </summary>
public sealed record NumberStep(
    int StartAt = 1,
    int Digits = 3,
    NumberPlace Where = NumberPlace.End,
    NumberSeparator Separator = NumberSeparator.Space,
    int CountBy = 1,
    int Repeat = 1,
    bool EachFolder = false,
    int AfterCharacters = 0) : Step;

/// <summary>
/// Change Case: the words set to a case.
/// A closed set, because Kebab, Camel, and Underscore also change the separator.
/// </summary>
public sealed record ChangeCaseStep(CaseKind Case = CaseKind.Title) : Step;

/// <summary>
/// Use Date: put a date, taken or modified, on the name.
/// </summary>
public sealed record UseDateStep(
    DateSource Source = DateSource.Taken,
    DateFormat Format = DateFormat.IsoDate,
    DatePlace Where = DatePlace.Start
) : Step;

/// <summary>
/// Reformat Date: a date that is already in the name, rewritten.
/// One tool takes order and style together, because
/// ambiguous dates need the order.
/// </summary>
public sealed record ReformatDateStep(
    DateOrder Order = DateOrder.MonthFirst,
    DateStyle Write = DateStyle.IsoDate
) : Step;

/// <summary>
/// Clean Up: one tool for the four small repairs, so none of them wastes a list
/// slot and a control of its own.
/// Underscores, double spaces and trimming are <em>on</em> by default; dots are off.
/// </summary>
public sealed record CleanUpStep(
    bool Underscores = true,
    bool Dots = false,
    bool DoubleSpaces = true,
    bool Trim = true
) : Step;

/// <summary>
/// What one row does instead of the list's recipe.
/// </summary>
public sealed record RowOverride(RowNaming Naming, string OwnName = "");

/// <summary>
/// One row of the preview list.
/// </summary>
public sealed class PlanRow
{
    /// <summary>
    /// The item must not be null. A null newName is stored as empty text, so NewName and NewPath
    /// never hold null.
    /// </summary>
    public PlanRow(FileItem item, string newName)
    {
        Item = item ?? throw new ArgumentNullException(nameof(item));
        NewName = newName ?? string.Empty;
    }

    /// <summary>the file as it is</summary>
    public FileItem Item { get; }

    /// <summary>what it becomes</summary>
    public string NewName { get; set; }

    /// <summary>the folder with New Name on the end</summary>
    public string NewPath => Path.Combine(Item.Folder, NewName);

    /// <summary>the reason this row will not rename, if it will not</summary>
    public ProblemKind Problem { get; set; }

    /// <summary>what Fix this could have, for this Problem</summary>
    public RowFix Fix { get; set; }

    /// <summary>the name it was given already</summary>
    public bool Unchanged { get; set; }

    /// <summary>Skipped – left out of the rename, not a Problem</summary>
    public bool Skipped { get; set; }

    /// <summary>
    /// How this row's name was given —<see cref="RowNaming.FollowRules"/>
    /// unless its tags said otherwise.
    /// </summary>
    public RowNaming Naming { get; set; }

    /// <summary>whether this row will be renamed</summary>
    public bool WillRename =>
        !Unchanged
        && !Skipped
        && Problem == ProblemKind.None;

    /// <summary>The problem's own sentence.</summary>
    public string ProblemText { get; set; } = string.Empty;

    /// <summary>
    /// The other files this row is renamed together with, by its main row's name
    /// – <em>"Moves with photo.jpg"</em>.
    /// Empty on a main row and on a file alone.
    /// </summary>
    public string KeptWith { get; set; } = string.Empty;

    /// <summary>
    /// This row's main row – <c>-1</c> on a main row and on a file alone,
    /// as <see cref="NP.PairGrouping.MainOf"/> finds it.
    /// </summary>
    public int MainRow { get; set; } = -1;
}

/// <summary>
/// What the Preview list and the Confirmation sheet show, and whether Rename
/// can be pressed.
/// </summary>
public sealed class RenamePlan
{
    public RenamePlan(IReadOnlyList<PlanRow> rows)
    {
        // Rows must not be null. The list is kept as given, and the counts below are worked out
        // from it each time they are read.
        Rows = rows ?? throw new ArgumentNullException(nameof(rows));
    }

    /// <summary>every row, in the order the list shows them</summary>
    public IReadOnlyList<PlanRow> Rows { get; }

    /// <summary>how many rows will be renamed</summary>
    public int WillRename =>
        Rows.Count(
            r =>
                r.WillRename
        );

    /// <summary>
    /// How many rows have a Problem and are not Skipped.
    /// </summary>
    public int Problems =>
        Rows.Count(
            r =>
                r.Problem != ProblemKind.None
                && !r.Skipped
        );

    /// <summary>
    /// How many rows are left as they are – counted apart from
    /// WillRename, because none of them is a Problem.
    /// </summary>
    public int UnchangedCount =>
        Rows.Count(
            r =>
                r.Unchanged
        );

    /// <summary>
    /// whether Rename can be pressed – at least one row
    /// to rename, and no row with a Problem left in it.
    /// </summary>
    public bool CanRename => WillRename > 0 && Problems == 0;
}

/// <summary>
/// One move in a Rename Result's record. The
/// two paths are complete ones, and <see cref="Stage"/> tells how far the move got.
/// </summary>
public sealed class BatchMove
{
    /// <summary>where the file stood before the move</summary>
    public string From { get; set; } = string.Empty;

    /// <summary>where the move puts the file</summary>
    public string To { get; set; } = string.Empty;

    /// <summary>the temporary name the file is first put at</summary>
    public string Temp { get; set; } = string.Empty;

    /// <summary>Temp or Done – where the move has got to</summary>
    public MoveStage Stage { get; set; }

    /// <summary>what had gone wrong, recorded when a failure is kept</summary>
    public string Error { get; set; } = string.Empty;
}

/// <summary>
/// One rename run, as it stands in History.
/// </summary>
public sealed class Batch
{
    /// <summary>
    /// The key that Undo, UndoIssues and Recover look a batch up by, compared exactly.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public DateTime StartedUtc { get; set; }
    public string Folder { get; set; } = string.Empty;
    public string StepsSummary { get; set; } = string.Empty;
    public BatchState State { get; set; }
    /// <summary>
    /// The moves in the order they were recorded. Undo walks this list, and Undoing is true while
    /// it does so.
    /// </summary>
    public List<BatchMove> Moves { get; set; } = new();

    /// <summary>
    /// True while an undo is walking <see cref="Moves"/>, before it is saved.
    /// </summary>
    public bool Undoing { get; set; }
}

/// <summary>
/// What a run came to, to put in the report.
/// </summary>
public sealed class RunResult
{
    /// <summary>
    /// The number of moves that finished. Failed and Skipped each pair a source path with the
    /// reason, for the report.
    /// </summary>
    public int Done { get; set; }
    public string BatchId { get; set; } = string.Empty;
    public List<(string From, string Reason)> Failed { get; } = new();
    public List<(string From, string Reason)> Skipped { get; } = new();
}

/// <summary>
/// The engine – what the app is asked.
/// Every rule lives here and nowhere else; <c>Nameplate.App</c> asks for a
/// preview each time something changes, and presses Rename with the same plan.
/// </summary>
public sealed class Engine : INameplateEngine
{
    private readonly IFileSystem _fs;
    private readonly IFileFacts _facts;
    private readonly Execution.HistoryStore _history;

    /// <summary>the application's own: real files, real folder</summary>
    public Engine()
        : this(new Planning.RealFileSystem(), new Steps.RealFileFacts(), new Execution.HistoryStore(
                Execution.HistoryStore.DefaultFolder
            )) { }

    /// <summary>
    /// Every seam must be given. A null file system, facts source or history store throws here
    /// rather than at the first preview or run.
    /// </summary>
    public Engine(IFileSystem fs, IFileFacts facts, Execution.HistoryStore history)
    {
        _fs = fs ?? throw new ArgumentNullException(nameof(fs));
        _facts = facts ?? throw new ArgumentNullException(nameof(facts));
        _history = history ?? throw new ArgumentNullException(nameof(history));
    }

    /// <summary>
    /// Paths and folders into the starting list, against the seams rather than against disk.
    /// </summary>
    public IReadOnlyList<FileItem> Expand(
        IEnumerable<string> paths,
        bool includeSubfolders,
        RenameOptions options
    ) => Planning.ItemList.Expand(paths, includeSubfolders, _fs, options);

    /// <summary>Whether a folder has any folders in it.</summary>
    public bool HasSubfolders(string folder) => _fs.HasSubfolders(folder);

    /// <summary>How many more files the subfolders hold.</summary>
    public int FilesInSubfolders(string folder, RenameOptions options) =>
        _fs.FilesIn(folder, true, options.ShowHidden).Count
        - _fs.FilesIn(folder, false, options.ShowHidden).Count;

    /// <summary>
    /// A step's title, description and problem
    /// (<see cref="Steps.StepEngine"/>'s own <see cref="Steps.StepEngine.Describe"/>
    /// and <see cref="Steps.StepEngine.StepProblem"/>).
    /// </summary>
    public (string Title, string Description, string? Problem) DescribeStep(Step step) =>
        (
               Steps.StepEngine.Title(step),
               Steps.StepEngine.Describe(step),
               Steps.StepEngine.StepProblem(step)
        );

    /// <summary>
    /// The name a file gets under the steps.
    /// </summary>
    public string? NewName(
        IReadOnlyList<Step> steps,
        FileItem item,
        int number,
        RenameOptions options
    ) =>
        Steps.StepEngine.NewName(
                steps,
                item,
                number,
                _facts,
                options
        );

    /// <summary>
    /// The change a pasted list makes.
    /// </summary>
    public RenamePlan PlanPasted(
        IReadOnlyList<FileItem> items,
        IReadOnlyList<string> names,
        RenameOptions options
    ) => Planning.Planner.Plan(items, Planning.PastedNames.NameFunction(names), _fs, options);

    /// <summary>
    /// The plan for the steps, with no row overrides.
    /// </summary>
    public RenamePlan Plan(
        IReadOnlyList<FileItem> items,
        IReadOnlyList<Step> steps,
        RenameOptions options
    ) => Plan(items, steps, options, new Dictionary<string, RowOverride>());

    /// <summary>
    /// The plan for the steps, where a row that has an override keeps its name
    /// or takes its own name instead of the recipe's.
    /// </summary>
    public RenamePlan Plan(
        IReadOnlyList<FileItem> items,
        IReadOnlyList<Step> steps,
        RenameOptions options,
        IReadOnlyDictionary<string, RowOverride> overrides
    )
    {
        // Overrides are looked up by full path ignoring case, so a key that differs from the
        // item's path only in letter case still matches. When two keys differ only in case, the
        // later one in the dictionary's order wins.
        var map = new Dictionary<string, RowOverride>(StringComparer.OrdinalIgnoreCase);
        foreach (var kv in (overrides ?? new Dictionary<string, RowOverride>()))
            map[kv.Key] = kv.Value;
        // Counts the steps that report a problem before planning, so a change in that count after
        // planning can be seen. The count is by number only, so a step that gains a problem while
        // another loses one leaves it equal and no second plan is made.
        int before = steps.Count(s => Steps.StepEngine.StepProblem(s) != null);
        var plan = Planning.Planner.Plan(
            items,
            (item, n, inFolder) =>
            {
                // A row override is used before the recipe. KeepName returns the file's current
                // name. OwnName is used only when its text is not empty; an empty OwnName falls
                // through to the recipe's name.
                if (map.TryGetValue(item.FullPath, out var o))
                {
                    if (o.Naming == RowNaming.KeepName)
                        return item.Name;
                    if (o.Naming == RowNaming.OwnName && o.OwnName.Length > 0)
                        return o.OwnName;
                }
                return Steps.StepEngine.NewName(
                       steps,
                       item,
                       n,
                       _facts,
                       options,
                       inFolder
                );
            },
            _fs,
            options
        );
        // Plan again if the number of steps with a problem changed while planning.
        if (steps.Count(s => Steps.StepEngine.StepProblem(s) != null) != before)
            plan = Planning.Planner.Plan(
                items,
                (item, n, inFolder) =>
                {
                    // This is the same override-then-recipe choice as in the first plan, repeated
                    // so that the second plan names rows the same way.
                    if (map.TryGetValue(item.FullPath, out var o))
                    {
                        if (o.Naming == RowNaming.KeepName)
                            return item.Name;
                        if (o.Naming == RowNaming.OwnName && o.OwnName.Length > 0)
                            return o.OwnName;
                    }
                    return Steps.StepEngine.NewName(
                           steps,
                           item,
                           n,
                           _facts,
                           options,
                           inFolder
                    );
                },
                _fs,
                options
            );
        // Marks each row with how it was named. A row kept with a main row takes the override
        // stored under its main row's path, so the files that move together all show the same
        // naming.
        foreach (var row in plan.Rows)
        {
            // MainRow is -1 on a main row and on a file alone, so those rows use their own path.
            // Any other value indexes into plan.Rows.
            string key = row.MainRow >= 0 ? plan.Rows[row.MainRow].Item.FullPath : row.Item.FullPath;
            if (!map.TryGetValue(key, out var o))
                continue;
            // An OwnName override with empty text did not change the name in the name function, so
            // the row keeps its default Naming here too. That keeps the row's label in step with
            // the name it was actually given.
            if (o.Naming != RowNaming.OwnName || o.OwnName.Length != 0)
                row.Naming = o.Naming;
        }
        // The plan is returned even when it has Problem rows; CanRename on the plan decides
        // whether Rename can be pressed.
        return plan;
    }

    /// <summary>
    /// The suggestion for one cell – the panel
    /// never calls into <c>Nameplate.Core.Editing</c> directly.
    /// </summary>
    public Editing.EditSuggestion? SuggestRules(string before, string after, bool similar) =>
        Editing.EditInference.Suggest(before, after, similar);

    /// <summary>
    /// Fix – repair a Problem row by adding a number or removing
    /// a character, and otherwise check the plan again.
    /// </summary>
    public RenamePlan Fix(RenamePlan plan, int row, RowFix fix) =>
        fix switch
        {
            RowFix.AddNumber => Planning.Planner.AddNumber(plan, row, _fs),
            RowFix.RemoveCharacter => Planning.Planner.RemoveCharacter(plan, row, _fs),
            _ => Planning.Planner.Recheck(plan, _fs),
        };

    /// <summary>
    /// Skip problems rows.
    /// </summary>
    public RenamePlan SkipProblems(RenamePlan plan) => Planning.Planner.SkipProblems(plan, _fs);

    /// <summary>
    /// Rename – the two-stage, checked run behind the button –
    /// against the seams rather than against disk.
    /// <paramref name="stepsSummary"/> is this run's steps, already summarised.
    /// </summary>
    public RunResult Run(RenamePlan plan, string stepsSummary) =>
        Execution.RenameRunner.Run(plan, stepsSummary, _fs, _history);

    /// <summary>
    /// The batches in History.
    /// </summary>
    public IReadOnlyList<Batch> History() => _history.All();

    /// <summary>
    /// A batch left unfinished.
    /// </summary>
    public Batch? Unfinished() => _history.Unfinished();

    /// <summary>
    /// The files an Undo on this batch could not put back, with the reason.
    /// </summary>
    public IReadOnlyList<(string Path, string Reason)> UndoIssues(string batchId) =>
        Execution.RenameRunner.UndoIssues(Find(batchId), _fs);

    /// <summary>
    /// Undo a batch.
    /// </summary>
    public RunResult Undo(string batchId) =>
        Execution.RenameRunner.Undo(Find(batchId), _fs, _history);

    /// <summary>
    /// Continue an unfinished batch or roll it back, with
    /// its two choices.
    /// </summary>
    public RunResult Recover(string batchId, RecoveryChoice choice) =>
        Execution.RenameRunner.Recover(Find(batchId), choice, _fs, _history);

    /// <summary>
    /// Clear History, the files untouched.
    /// </summary>
    public void ClearHistory() => _history.Clear();

    /// <summary>
    /// Matches the batch id with exact, case-sensitive string equality. An id that is not in
    /// History throws ArgumentException, so Undo, UndoIssues and Recover never run on a missing
    /// batch.
    /// </summary>
    private Batch Find(string id) =>
        _history.All().FirstOrDefault(
             b => b.Id == id
        )
        ?? throw new ArgumentException(
            $"No batch {id} in History.",
            nameof(id)
        );
}
