using Nameplate.Core.Renaming;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// <para>
/// One row of History, already worded — dates, spelt out, and how many files the rename
/// touched, so the layer above never decides a word or a threshold.
/// </para>
/// </summary>
public sealed class HistoryRow
{
    /// <summary>A row of History, already worded.</summary>
    /// <param name="id">The batch's id.</param>
    /// <param name="when">When it happened, spelt out already.</param>
    /// <param name="folder">The folder's own name.</param>
    /// <param name="folderPath">The folder it was renamed in, in full.</param>
    /// <param name="count">How many files it touched, in words.</param>
    /// <param name="steps">The steps it applied, in plain words.</param>
    /// <param name="state">What state it is in, in words.</param>
    /// <param name="canUndo">Whether it still can be undone.</param>
    internal HistoryRow(string id, string when, string folder, string folderPath, string count, string steps, string state, bool canUndo)
    {
        Id = id;
        When = when;
        Folder = folder;
        FolderPath = folderPath;
        Count = count;
        Steps = steps;
        State = state;
        CanUndo = canUndo;
    }

    /// <summary>The batch's id.</summary>
    public string Id { get; }

    /// <summary>When it happened, spelt out already.</summary>
    public string When { get; }

    /// <summary>The folder's own name.</summary>
    public string Folder { get; }

    /// <summary>The folder it was renamed in, in full.</summary>
    public string FolderPath { get; }

    /// <summary>How many files it touched, in words.</summary>
    public string Count { get; }

    /// <summary>The steps it applied, in plain words.</summary>
    public string Steps { get; }

    /// <summary>What state it is in, in words.</summary>
    public string State { get; }

    /// <summary>Whether it still can be undone.</summary>
    public bool CanUndo { get; }
}

/// <summary>
/// <para>
/// What Main's <b>History</b> button holds: past batches, newest first, each one a row
/// that can be undone individually. The table and the wording of one row's dialog live
/// here, not in Main, so that the settled words and the settled state of every button
/// are tested like every other batch's.
/// </para>
/// </summary>
public sealed class HistoryModel
{
    private readonly INameplateEngine _engine;
    private readonly Func<DateTime> _nowUtc;
    private readonly TimeZoneInfo _zone;
    private IReadOnlyList<Batch> _batches = Array.Empty<Batch>();

    /// <summary>
    /// <para>Loads the history.</para>
    /// </summary>
    /// <param name="engine">The engine whose history this is.</param>
    /// <param name="nowUtc">Now, in UTC; defaults to the real clock.</param>
    /// <param name="zone">The time zone used for the times; defaults to the local one.</param>
    public HistoryModel(INameplateEngine engine, Func<DateTime>? nowUtc = null, TimeZoneInfo? zone = null)
    {
        // Refresh below calls the engine at once, so a missing engine fails here rather than
        // later.
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        // The clock and zone are injectable so the Today and Yesterday wording can be tested at
        // fixed times.
        _nowUtc = nowUtc ?? (() => DateTime.UtcNow);
        _zone = zone ?? TimeZoneInfo.Local;
        // Rows are filled while constructing, so a new model already shows the history.
        Refresh();
    }

    /// <summary>The heading of the history.</summary>
    public const string Heading = "History";

    /// <summary>A sentence under it about every rename being there and undoable.</summary>
    public const string Description = "Every rename on this computer, newest first.";

    /// <summary>The row's one button.</summary>
    public const string UndoText = "Undo this rename";

    /// <summary>The batches shown, one row each, newest first.</summary>
    public IReadOnlyList<HistoryRow> Rows { get; private set; } = Array.Empty<HistoryRow>();

    /// <summary>The selected row, or <c>-1</c>.</summary>
    public int Selected { get; set; } = -1;

    /// <summary>The selected batch can be undone.</summary>
    public bool CanUndo => Selected >= 0 && Selected < Rows.Count && Rows[Selected].CanUndo;

    /// <summary>The selected row's batch id, or the empty string.</summary>
    public string SelectedId => Selected >= 0 && Selected < Rows.Count ? Rows[Selected].Id : string.Empty;

    /// <summary>Selects the row of a batch, by id; <c>false</c> when it is not shown.</summary>
    /// <param name="batchId">The batch's id.</param>
    /// <returns>
    /// <c>true</c> when it was selected.
    /// </returns>
    public bool Select(string batchId)
    {
        // Ids are compared exactly; with duplicate ids the first row wins.
        for (var i = 0; i < Rows.Count; i++)
            if (Rows[i].Id == batchId)
            {
                Selected = i;
                return true;
            }

        // The selection is left untouched when the id is not shown.
        return false;
    }

    /// <summary>Loads the history again, keeping the selection when the row is still there.</summary>
    public void Refresh()
    {
        // The id is read before the rows are replaced, because SelectedId looks at the old rows
        // and the old index.
        var selectedId = SelectedId;
        _batches = _engine.History();
        Rows = _batches.Select(Row).ToList();
        // The old index may point at a different batch once the list changes, so it is dropped and
        // found again by id.
        Selected = -1;
        if (selectedId.Length > 0) Select(selectedId);
        // With the old batch gone, or nothing picked before, the newest row is chosen, so a
        // non-empty history always has a selection; an empty one stays at -1.
        if (Selected < 0 && Rows.Count > 0) Selected = 0;
    }

    /// <summary>The sentence History says when it holds nothing.</summary>
    public string EmptyText => "Nothing renamed yet. Every rename shows here, so you can undo it later.";

    /// <summary>Every file the batch touched, as (name before, name after) pairs.</summary>
    /// <param name="batchId">The batch's id.</param>
    /// <returns>
    /// The moves; empty when the batch is not there.
    /// </returns>
    public IReadOnlyList<(string Before, string After)> Files(string batchId) =>
        (_batches.FirstOrDefault(b => b.Id == batchId)?.Moves
            ?? new List<BatchMove>())
        .Select(m => (Words.NameOf(m.From), Words.NameOf(m.To))).ToList();

    /// <summary>
    /// <para>
    /// The confirmation for clearing everything, worded here so the tone and the terms
    /// match the rest of the window.
    /// </para>
    /// </summary>
    /// <returns>
    /// The heading, the text, the button and the other button.
    /// </returns>
    public (string Heading, string Text, string Action, string Keep) ClearQuestion =>
        ("Clear the history?",
            (Rows.Count == 1
                ? "The rename in History can no longer be undone."
                : $"The {Rows.Count} renames in History can no longer be undone.") + " Your files are not changed.",
            "Clear history",
            "Keep it");

    /// <summary>Clears the whole history.</summary>
    public void Clear()
    {
        // The rows are reloaded after clearing so the table, selection and ClearQuestion count
        // follow what the engine now holds.
        _engine.ClearHistory();
        Refresh();
    }

    /// <summary>How the time of a batch is shown — today, yesterday, or a spelt-out date.</summary>
    /// <param name="startedUtc">When it happened, in UTC.</param>
    /// <returns>
    /// Its text.
    /// </returns>
    public string WhenText(DateTime startedUtc)
    {
        // The stored time is forced to UTC kind, since ConvertTimeFromUtc rejects a Local kind
        // value.
        var local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(startedUtc, DateTimeKind.Utc), _zone);
        // Today is taken in the same zone as the batch, so the day boundary is the one the person
        // sees, not UTC midnight.
        var today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(_nowUtc(), DateTimeKind.Utc), _zone).Date;
        var time = local.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
        if (local.Date == today) return $"Today, {time}";
        // A batch from one local day back reads "Yesterday, 9:05 PM"; anything older falls through
        // to a date.
        if (local.Date == today.AddDays(-1)) return $"Yesterday, {time}";
        // The year is added only when it differs from this year, e.g. "Mar 4, 9:05 PM" against
        // "Mar 4 2023, 9:05 PM".
        var date = local.Year == today.Year ? "MMM d" : "MMM d yyyy";
        return $"{local.ToString(date, System.Globalization.CultureInfo.InvariantCulture)}, {time}";
    }

    /// <summary>How a batch's state is worded.</summary>
    /// <param name="state">The state.</param>
    /// <returns>
    /// The wording; <c>Can undo</c> for a <see cref="BatchState.DoneWithFailures"/> batch — it is
    /// still undoable, so saying <c>Did not finish</c> would be a lie about the controls.
    /// </returns>
    public static string StateText(BatchState state) => state switch
    {
        BatchState.Done => "Can undo",
        BatchState.DoneWithFailures => "Can undo",
        BatchState.Undone => "Undone",
        BatchState.PartlyUndone => "Partly undone",
        BatchState.PutBack => "Put back",
        BatchState.Left => "Left as it was",
        _ => "Did not finish",
    };

    /// <summary>Whether a batch in that state can still be undone.</summary>
    /// <param name="state">The state.</param>
    /// <returns>
    /// <c>true</c> when it can.
    /// </returns>
    public static bool Undoable(BatchState state) => state is BatchState.Done or BatchState.DoneWithFailures;

    /// <summary>
    /// The full folder path is kept beside its short name so the row can show both.
    /// </summary>
    private HistoryRow Row(Batch b)
    {
        // Failed moves, and moves put back after a failure, are left out of the count, so a batch
        // of 10 moves with 2 failed reads as 8 files.
        var files = b.Moves.Count(m => m.Stage != MoveStage.Failed && !(m.Stage == MoveStage.Reverted && m.Error.Length > 0));
        return new HistoryRow(b.Id, WhenText(b.StartedUtc), Words.NameOf(b.Folder), b.Folder,
            Words.Count(files, "file", "files"),
            // A rename from an older version kept no record of its steps, and no sentence is
            // invented for one afterwards.
            string.IsNullOrWhiteSpace(b.StepsSummary) ? "Rules not recorded" : b.StepsSummary,
            StateText(b.State), Undoable(b.State));
    }
}
