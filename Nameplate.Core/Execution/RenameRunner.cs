using System.Globalization;
using Nameplate.Core.Renaming;

namespace Nameplate.Core.Execution;

/// <summary>
/// Runs a <see cref="RenamePlan"/> one file at a time. Every file takes two steps: from where it is to its
/// temporary name, then from there to where it is to go. The history is written first and after every step,
/// so every batch can be undone. A file that cannot be renamed is skipped with a reason; the rest of the
/// work goes on. Undo walks the same road back.
/// </summary>
public static class RenameRunner
{
    /// <summary>
    /// Where a file of a batch can be: at its old name, at its temporary name, at its new name, not found,
    /// or not clear which.
    /// </summary>
    private enum Spot { From, Temp, To, Missing, Unclear }

    /// <summary>One scheduled move: where it stands now and where it must get to.</summary>
    private sealed class Job(BatchMove move, Spot at, Spot target)
    {
        public BatchMove Move { get; } = move;

        /// <summary>Where it is when the run begins.</summary>
        public Spot Start { get; } = at;

        public Spot At { get; set; } = at;

        public Spot Target { get; } = target;

        public bool Failed { get; set; }
    }

    /// <summary>
    /// Performs every entry that changes a name and reports how many finished. Every rename is written to
    /// the history, in plan order, before the first name on the disk changes. Then every file goes to a free
    /// temporary name, and from there to its new name.
    /// </summary>
    /// <param name="plan">The plan to do; only its entries that change something are done.</param>
    /// <param name="stepsSummary">A summary of the steps, for the history entry.</param>
    /// <param name="fs">The place the files are.</param>
    /// <param name="history">Where the history is written before and while the plan is done.</param>
    /// <param name="utcNow">When the run happens (injected so a test does not have to wait); defaults to now.</param>
    /// <returns>What was done, what failed, and which batch of history it is.</returns>
    public static RunResult Run(
        RenamePlan plan, string stepsSummary, IFileSystem fs, HistoryStore history, Func<DateTime>? utcNow = null)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(fs);
        ArgumentNullException.ThrowIfNull(history);

        var result = new RunResult();
        var rows = plan.Rows.Where(r => r.WillRename).ToList();
        if (rows.Count == 0)
        {
            return result;
        }
        var started = utcNow is null ? DateTime.UtcNow : utcNow();
        // A local time is converted, but an Unspecified or Utc value is only relabelled as UTC, so
        // an injected clock must already give UTC.
        started = started.Kind == DateTimeKind.Local ? started.ToUniversalTime() : DateTime.SpecifyKind(started, DateTimeKind.Utc);
        var batch = new Batch
        {
            Id = started.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + "-" + DiskFacts.Hex(3),
            StartedUtc = started,
            Folder = rows[0].Item.Folder,
            StepsSummary = stepsSummary ?? string.Empty,
            State = BatchState.Running
        };
        // Old and new names both go in, so no temporary name can land on a name the batch is about
        // to free or fill.
        var taken = new HashSet<string>(DiskFacts.Names);
        var sources = new HashSet<string>(DiskFacts.Names);
        foreach (var row in rows)
        {
            var from = Path.Combine(row.Item.Folder, row.Item.Name);
            // A source listed twice would be moved twice, the second time from a name that is
            // already gone.
            if (!sources.Add(from))
            {
                throw new ArgumentException("The plan renames " + from + " twice.", nameof(plan));
            }
            batch.Moves.Add(new BatchMove { From = from, To = row.NewPath, Stage = MoveStage.Planned });
            taken.Add(from);
            taken.Add(row.NewPath);
        }
        foreach (var move in batch.Moves)
        {
            // Temporary names are picked before the first save, so the history holds every temp
            // path before anything on disk moves.
            move.Temp = DiskFacts.NewTemp(fs, move.From, taken);
        }

        result.BatchId = batch.Id;
        // Nothing has moved yet, so when this save fails every source is reported and the run
        // stops.
        if (!FirstSave(history, batch, result, batch.Moves.Select(m => m.From)))
        {
            return result;
        }
        var jobs = batch.Moves.Select(m => new Job(m, Spot.From, Spot.To)).ToList();
        Execute(batch, jobs, fs, history, result);
        // Set from the move stages rather than the jobs, because a job that failed at its first
        // step still leaves a stage behind.
        batch.State = batch.Moves.All(m => m.Stage == MoveStage.Done) ? BatchState.Done : BatchState.DoneWithFailures;
        TrySave(history, batch);
        // Only jobs that reached the new name count; a file moved back after a failed last step
        // does not.
        result.Done = jobs.Count(j => j.At == Spot.To);
        return result;
    }

    /// <summary>
    /// Why entries of <paramref name="batch"/> cannot be undone right now, each with the path it concerns;
    /// empty when the batch is not <c>Done</c> or <c>DoneWithFailures</c>, or when nothing stands in the way.
    /// </summary>
    public static IReadOnlyList<(string Path, string Reason)> UndoIssues(Batch batch, IFileSystem fs)
    {
        ArgumentNullException.ThrowIfNull(batch);
        ArgumentNullException.ThrowIfNull(fs);
        if (!CanUndo(batch))
        {
            return [];
        }
        // The list of undoable entries is dropped here; only Undo acts on it.
        return Issues(batch, fs, out _);
    }

    /// <summary>
    /// Undoes a finished batch: the files it renamed go back to their old names, in batch order. Each file
    /// goes first to a free temporary name, then to its old name; the history is written first and again
    /// after every step.
    /// </summary>
    public static RunResult Undo(Batch batch, IFileSystem fs, HistoryStore history)
    {
        ArgumentNullException.ThrowIfNull(batch);
        ArgumentNullException.ThrowIfNull(fs);
        ArgumentNullException.ThrowIfNull(history);

        if (!CanUndo(batch))
        {
            throw new InvalidOperationException("Only a batch that is Done or DoneWithFailures can be undone (this one is " + batch.State + ").");
        }
        var result = new RunResult { BatchId = batch.Id };
        result.Skipped.AddRange(Issues(batch, fs, out var work));
        if (work.Count == 0)
        {
            return result;
        }
        // This counts every entry in scope, before Issues has removed any, so a refused entry
        // keeps the result at PartlyUndone instead of Undone.
        var undone = batch.Moves.Count(InUndoScope);
        var snapshot = Snapshot(batch);
        var finished = batch.State;
        var taken = Taken(batch);
        var jobs = new List<Job>();
        foreach (var move in work)
        {
            // A finished file needs a fresh temporary name, since its old temp may now be in use;
            // a file still at its temp name just goes on from there.
            if (move.Stage == MoveStage.Done)
            {
                move.Temp = DiskFacts.NewTemp(fs, move.From, taken);
                jobs.Add(new Job(move, Spot.To, Spot.From));
            }
            else
            {
                jobs.Add(new Job(move, Spot.Temp, Spot.From));
            }
        }
        batch.State = BatchState.Running;
        batch.Undoing = true;
        // Each failure is reported under the path where the file stands now: its new name, or its
        // temp for a file stranded there.
        if (!FirstSave(history, batch, result, jobs.Select(j => PathOf(j.Move, j.Start))))
        {
            // The first save failed, so the in-memory batch goes back to Done or DoneWithFailures
            // and stays undoable.
            Restore(batch, snapshot);
            return result;
        }

        Execute(batch, jobs, fs, history, result);
        var done = jobs.Count(j => j.At == Spot.From);
        // When nothing moved back, the batch keeps its finished state so it can be undone again.
        batch.State = done == undone ? BatchState.Undone : done > 0 ? BatchState.PartlyUndone : finished;
        batch.Undoing = false;
        TrySave(history, batch);
        result.Done = done;
        return result;
    }

    /// <summary>
    /// Settles a batch that was interrupted while <c>Running</c>. Leaving it marks it <c>Left</c> and touches
    /// no file. Otherwise every entry is first located on the disk: finishing carries each file to its new
    /// name (or to its old name where it failed before), ending <c>Done</c> or <c>DoneWithFailures</c>;
    /// putting back carries each file to its old name, ending <c>Undone</c> for an interrupted undo and
    /// <c>PutBack</c> otherwise. Files that are not there, or whose place is not clear, are reported and left.
    /// </summary>
    /// <param name="batch">The batch to settle; it is changed and saved.</param>
    /// <param name="choice">What to do about a run that is no longer going.</param>
    /// <param name="fs">The place the files are.</param>
    /// <param name="history">Where the history is written.</param>
    public static RunResult Recover(Batch batch, RecoveryChoice choice, IFileSystem fs, HistoryStore history)
    {
        ArgumentNullException.ThrowIfNull(batch);
        ArgumentNullException.ThrowIfNull(fs);
        ArgumentNullException.ThrowIfNull(history);
        var result = new RunResult { BatchId = batch.Id };
        if (batch.State != BatchState.Running)
        {
            return result;
        }
        if (choice == RecoveryChoice.Leave)
        {
            batch.State = BatchState.Left;
            batch.Undoing = false;
            TrySave(history, batch);
            return result;
        }
        var putBack = choice == RecoveryChoice.PutBack;
        var goal = putBack ? Spot.From : Spot.To;
        // Locate runs before any stage changes, because it relies on the stages recorded at the
        // interruption.
        var where = Locate(batch, fs);
        var snapshot = Snapshot(batch);
        var taken = Taken(batch);
        var jobs = new List<Job>();
        var settled = 0;
        for (var i = 0; i < batch.Moves.Count; i++)
        {
            var move = batch.Moves[i];
            // Finishing a run still sends a file that already failed or was put back to its old
            // name, instead of retrying its rename.
            var wanted = putBack || KeepsOldName(move) ? Spot.From : Spot.To;
            var at = where[i];
            if (at is Spot.Missing or Spot.Unclear)
            {
                var reason = at == Spot.Missing ? PlainReasons.NoLongerThere : PlainReasons.Unclear;
                move.Error = reason;
                // While putting back, a Done entry that cannot be found keeps Done; while
                // finishing, an unfinished one is marked Failed.
                if (!putBack && move.Stage != MoveStage.Done)
                {
                    move.Stage = MoveStage.Failed;
                }
                result.Failed.Add((move.From, reason));
                continue;
            }
            // These stage updates make the history match the disk before any move, so an
            // interruption after this point still reads correctly.
            if (at == Spot.Temp)
            {
                move.Stage = MoveStage.AtTemp;
            }
            else if (at == Spot.To)
            {
                move.Stage = MoveStage.Done;
            }
            else if (move.Stage == MoveStage.AtTemp || move.Stage == MoveStage.Done)
            {
                move.Stage = MoveStage.Reverted;
            }
            if (at == wanted)
            {
                if (wanted == Spot.To)
                {
                    move.Error = string.Empty;
                }
                // A file already where it belongs counts as settled only when that place is the
                // goal of the whole choice; a failed entry at its old name does not count when
                // finishing.
                if (wanted == goal)
                {
                    settled++;
                }
            }
            else
            {
                // A file at its temp name keeps that name; a file anywhere else gets a new free
                // temp.
                if (at != Spot.Temp)
                {
                    move.Temp = DiskFacts.NewTemp(fs, move.From, taken);
                }
                jobs.Add(new Job(move, at, wanted));
            }
        }
        // With no job to run, nothing on disk changes, so no first save is needed.
        if (jobs.Count > 0
            && !FirstSave(history, batch, result, jobs.Select(j => PathOf(j.Move, j.Start))))
        {
            Restore(batch, snapshot);
            return result;
        }

        Execute(batch, jobs, fs, history, result);
        if (putBack)
        {
            // Put-back ends in Undone or PutBack even when some files were missing; their
            // reasons are kept on the entries.
            batch.State = batch.Undoing ? BatchState.Undone : BatchState.PutBack;
        }
        else
        {
            batch.State = batch.Moves.All(m => m.Stage == MoveStage.Done) ? BatchState.Done : BatchState.DoneWithFailures;
        }
        batch.Undoing = false;
        TrySave(history, batch);
        // Files already in place count alongside those moved there in this run.
        result.Done = settled + jobs.Count(j => j.At == goal);
        return result;
    }

    /// <summary>
    /// Carries the jobs out in two passes: first every job not yet at its temporary name goes there, then
    /// every job that got there goes on to its target. A job whose last step fails is moved back to its other
    /// name, or stays at its temporary name when that fails too. The history is saved after every step.
    /// </summary>
    private static void Execute(Batch batch, List<Job> jobs, IFileSystem fs, HistoryStore history, RunResult result)
    {
        // Every file goes to its temp before any reaches its target, so a target that is another
        // entry's current name has been freed by then; swaps and chains work this way.
        foreach (var job in jobs.Where(j => j.At != Spot.Temp))
        {
            var move = job.Move;
            var from = PathOf(move, job.At);
            try
            {
                fs.Move(from, move.Temp);
                job.At = Spot.Temp;
                move.Stage = MoveStage.AtTemp;
            }
            catch (Exception ex) when (DiskFacts.IsFileError(ex))
            {
                job.Failed = true;
                move.Error = PlainReasons.For(ex, fs, from, move.Temp);
                // A failed first step from the new name leaves the file renamed, so the entry
                // keeps Done.
                move.Stage = job.At == Spot.To ? MoveStage.Done : MoveStage.Failed;
                result.Failed.Add((from, move.Error));
            }
            // A save after every single move means the history is never more than one step behind
            // the disk.
            TrySave(history, batch);
        }
        foreach (var job in jobs.Where(j => !j.Failed && j.At == Spot.Temp))
        {
            var move = job.Move;
            var aimed = PathOf(move, job.Target);
            try
            {
                fs.Move(move.Temp, aimed);
                job.At = job.Target;
                move.Stage = StageAt(job.Target);
                move.Error = string.Empty;
            }
            catch (Exception ex) when (DiskFacts.IsFileError(ex))
            {
                job.Failed = true;
                var reason = PlainReasons.For(ex, fs, move.Temp, aimed);
                // The fallback is the job's other end, so no file is left at a temp name when that
                // name can be freed.
                var back = job.Target == Spot.To ? Spot.From : Spot.To;
                try
                {
                    fs.Move(move.Temp, PathOf(move, back));
                    job.At = back;
                    move.Stage = StageAt(back);
                    move.Error = reason;
                }
                catch (Exception ex2) when (DiskFacts.IsFileError(ex2))
                {
                    // Both moves failed, so the file stays at its temp name and the stage records
                    // it for Recover.
                    move.Stage = MoveStage.AtTemp;
                    move.Error = PlainReasons.StuckAtTemp(reason, back == Spot.From, move.Temp);
                }
                result.Failed.Add((PathOf(move, job.Start), move.Error));
            }
            TrySave(history, batch);
        }
    }

    /// <summary>
    /// Says, for every entry, where the file really stands. A file at its temporary name is there; a
    /// case-only entry is judged by the exact spelling of its new name; any other entry is first looked for
    /// where its stage says it should be, and otherwise at whichever of its names exists and is not claimed
    /// by another entry (<see cref="Spot.Unclear"/> when both are, <see cref="Spot.Missing"/> when neither).
    /// </summary>
    private static Spot[] Locate(Batch batch, IFileSystem fs)
    {
        var where = new Spot[batch.Moves.Count];
        var taken = new HashSet<string>(DiskFacts.Names);
        var expected = new Spot[batch.Moves.Count];
        var nameless = new List<int>();
        for (var i = 0; i < batch.Moves.Count; i++)
        {
            var move = batch.Moves[i];
            // Temp names are unique to the batch, so a file found there needs no further check.
            if (DiskFacts.Exists(fs, move.Temp))
            {
                where[i] = Spot.Temp;
            }
            else if (DiskFacts.CaseOnly(move))
            {
                where[i] = DiskFacts.ExistsExactly(fs, move.To) ? Spot.To : DiskFacts.Exists(fs, move.From) ? Spot.From : Spot.Missing;
                // In a case-only entry the old and new names are the same file, so it claims the
                // old name either way.
                if (where[i] != Spot.Missing)
                {
                    taken.Add(move.From);
                }
            }
            else
            {
                // A file last recorded at its temp but no longer there may be under either name,
                // so it waits for the second pass.
                expected[i] = move.Stage == MoveStage.AtTemp ? Spot.Unclear : move.Stage == MoveStage.Done ? Spot.To : Spot.From;
                // A name that an earlier entry already claimed belongs to that entry, even if the
                // file exists.
                if (expected[i] != Spot.Unclear && !taken.Contains(PathOf(move, expected[i])) && DiskFacts.Exists(fs, PathOf(move, expected[i])))
                {
                    where[i] = expected[i];
                    taken.Add(PathOf(move, expected[i]));
                }
                else
                {
                    nameless.Add(i);
                }
            }
        }
        // This second pass runs after every stage-based claim, so a guess never takes a name that
        // another entry is known to hold.
        foreach (var i in nameless)
        {
            var move = batch.Moves[i];
            var toFree = DiskFacts.Exists(fs, move.To) && !taken.Contains(move.To);
            var fromFree = DiskFacts.Exists(fs, move.From) && !taken.Contains(move.From);
            where[i] = toFree && fromFree ? Spot.Unclear : toFree ? Spot.To : fromFree ? Spot.From : Spot.Missing;
            if (where[i] == Spot.To)
            {
                taken.Add(move.To);
            }
            if (where[i] == Spot.From)
            {
                taken.Add(move.From);
            }
        }
        return where;
    }

    private static bool CanUndo(Batch batch) => batch.State is BatchState.Done or BatchState.DoneWithFailures;

    /// <summary>
    /// The entries an undo concerns: finished ones, and ones left at a known temporary name.
    /// </summary>
    private static bool InUndoScope(BatchMove m) =>
        m.Stage == MoveStage.Done || (m.Stage == MoveStage.AtTemp && m.Temp.Length > 0);

    /// <summary>
    /// One entry per step the disk contradicts, in batch order, with its reason; <paramref name="undoable"/>
    /// gets the entries that can be undone. An entry whose file is not where the batch left it is "not found".
    /// An entry whose old name exists again and is not the new name of another finished entry has its old
    /// name taken; that check repeats until nothing more changes, because refusing one entry can take away
    /// what held another's old name.
    /// </summary>
    private static List<(string Path, string Reason)> Issues(Batch batch, IFileSystem fs, out List<BatchMove> undoable)
    {
        var problems = new List<(int Row, string Path, string Reason)>();
        undoable = [];
        for (var i = 0; i < batch.Moves.Count; i++)
        {
            var move = batch.Moves[i];
            if (!InUndoScope(move))
            {
                continue;
            }
            var at = move.Stage == MoveStage.AtTemp ? move.Temp : move.To;
            // For a case-only rename, only the exact new spelling proves the rename happened,
            // since a case-insensitive lookup finds the file under either name.
            if (move.Stage == MoveStage.Done && DiskFacts.CaseOnly(move) ? DiskFacts.ExistsExactly(fs, move.To) : DiskFacts.Exists(fs, at))
            {
                undoable.Add(move);
            }
            else
            {
                problems.Add((i, at, "not found"));
            }
        }
        var repeat = true;
        while (repeat)
        {
            repeat = false;
            foreach (var move in undoable.ToList())
            {
                // A case-only entry's old name is its own file, so it cannot count as taken.
                if (DiskFacts.Same(move.From, move.To) || !DiskFacts.Exists(fs, move.From))
                {
                    continue;
                }
                // The old name is there again, and no finished entry of this batch holds it: something
                // else has taken it since.
                var holder = undoable.FirstOrDefault(n => !ReferenceEquals(n, move) && n.Stage == MoveStage.Done && DiskFacts.Same(n.To, move.From));
                if (holder is null)
                {
                    undoable.Remove(move);
                    problems.Add((batch.Moves.IndexOf(move), move.Stage == MoveStage.AtTemp ? move.Temp : move.To, "the old name is taken now"));
                    repeat = true;
                }
            }
        }
        // Problems are added in two rounds, so they are sorted back into batch order.
        return problems.OrderBy(p => p.Row).Select(p => (p.Path, p.Reason)).ToList();
    }

    /// <summary>
    /// An entry that failed or was put back, with a reason, stays at its old name when an interrupted run
    /// is finished.
    /// </summary>
    private static bool KeepsOldName(BatchMove m) =>
        m.Error.Length > 0 && m.Stage is MoveStage.Failed or MoveStage.Reverted;

    private static MoveStage StageAt(Spot spot) => spot switch
    {
        Spot.To => MoveStage.Done,
        Spot.From => MoveStage.Reverted,
        _ => MoveStage.AtTemp
    };

    private static string PathOf(BatchMove m, Spot spot) => spot switch
    {
        Spot.From => m.From,
        Spot.To => m.To,
        Spot.Temp => m.Temp,
        _ => throw new ArgumentOutOfRangeException(nameof(spot))
    };

    /// <summary>
    /// Every name the batch uses, old, new and temporary, so that a new temporary name avoids them all.
    /// </summary>
    private static HashSet<string> Taken(Batch batch)
    {
        var taken = new HashSet<string>(DiskFacts.Names);
        foreach (var move in batch.Moves)
        {
            taken.Add(move.From);
            taken.Add(move.To);
            if (move.Temp.Length > 0)
            {
                taken.Add(move.Temp);
            }
        }
        return taken;
    }

    /// <summary>
    /// Writes the batch before any name on the disk changes. A save it cannot make stops the whole attempt,
    /// failing the named <paramref name="paths"/>, so nothing that was asked for happens.
    /// </summary>
    private static bool FirstSave(HistoryStore history, Batch batch, RunResult result, IEnumerable<string> paths)
    {
        try
        {
            history.Save(batch);
            return true;
        }
        catch (Exception ex) when (DiskFacts.IsFileError(ex))
        {
            foreach (var path in paths)
            {
                result.Failed.Add((path, PlainReasons.HistoryNotSaved));
            }
            return false;
        }
    }

    /// <summary>
    /// Writes the batch between steps. A failure here is ignored: the rename itself still happens, only the
    /// history may be behind.
    /// </summary>
    private static void TrySave(HistoryStore history, Batch batch)
    {
        try
        {
            history.Save(batch);
        }
        catch (Exception ex) when (DiskFacts.IsFileError(ex))
        {
        }
    }

    /// <summary>The batch state, whether it was undoing, and the per-row fields, put back by <see cref="Restore"/> after a failed first save.</summary>
    private static (BatchState State, bool Undoing, List<(string Temp, MoveStage Stage, string Error)> Rows) Snapshot(Batch batch) =>
        (batch.State, batch.Undoing, batch.Moves.Select(m => (m.Temp, m.Stage, m.Error)).ToList());

    private static void Restore(Batch batch, (BatchState State, bool Undoing, List<(string Temp, MoveStage Stage, string Error)> Rows) snap)
    {
        batch.State = snap.State;
        batch.Undoing = snap.Undoing;
        for (var i = 0; i < batch.Moves.Count; i++)
        {
            // Restore goes by position, so it expects the move list to have the same length as
            // when the snapshot was taken.
            batch.Moves[i].Temp = snap.Rows[i].Temp;
            batch.Moves[i].Stage = snap.Rows[i].Stage;
            batch.Moves[i].Error = snap.Rows[i].Error;
        }
    }
}
