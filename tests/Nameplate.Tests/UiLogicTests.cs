/*
 * Exercises the UI-logic models end to end against real files. Each test gets a fresh temp root
 * holding a Photos folder, an Engine on the real file system with its own history folder, and
 * MainModel instances from Main, which write the named files and add them to the list. Tests drive
 * the models only through public calls and check the worded text, row views and what ends up on
 * disk. The later tests check the static wording, layout, parsing and ordering rules directly.
 * Settings, presets and history all live under the same root, so Dispose removes everything a test
 * made.
 */
using Nameplate.Core.Execution;
using Nameplate.Core.Planning;
using Nameplate.Core.Renaming;
using Nameplate.Core.Steps;
using Nameplate.Ui.Logic;
using Nameplate.Ui.Logic.Main;
using Nameplate.Ui.Logic.Startup;

namespace Nameplate.Tests;

/// <summary>The UI logic's models, joined as App.cs joins them, on real files in a temp folder.</summary>
public sealed class UiLogicTests : IDisposable
{
    /// <summary>
    /// A GUID in "N" format (32 hex digits, no dashes) makes the root unique for each test
    /// instance, so runs never share a folder.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "np-ui-" + Guid.NewGuid().ToString("N"));
    private readonly string _dir;
    private readonly Engine _engine;

    public UiLogicTests()
    {
        // The folder's name, Photos, shows up in the expected sentences and in the history's
        // Folder column.
        _dir = Directory.CreateDirectory(Path.Combine(_root, "Photos")).FullName;
        // Stores that tests create directly on this same history folder save batches that
        // _engine.History() and _engine.Unfinished() then read back.
        _engine = new Engine(new RealFileSystem(), new RealFileFacts(), new HistoryStore(Path.Combine(_root, "history")));
    }

    /// <summary>
    /// The recursive delete removes files, settings, presets and history together after every test.
    /// </summary>
    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Only builds a path and creates nothing, so it can name files that must not exist yet.
    /// </summary>
    private string P(string name) => Path.Combine(_dir, name);

    /// <summary>
    /// Each file's content is its own name, so a renamed file can be read back to tell which
    /// original it was. A name such as "sub/b.txt" needs its subfolder to exist first.
    /// </summary>
    private string F(string name)
    {
        File.WriteAllText(P(name), name);
        return P(name);
    }

    /// <summary>
    /// Every call opens a new settings source on the same settings.json, so a later MainModel sees
    /// options saved earlier in the test. The false passed to Add leaves subfolders out.
    /// </summary>
    private MainModel Main(params string[] files)
    {
        var source = new SettingsStoreSource(new SettingsStore(Path.Combine(_root, "settings.json")));
        var main = new MainModel(_engine, new SettingsModel(source).Options, source);
        main.Add(files.Select(F).ToList(), false);
        return main;
    }

    /// <summary>
    /// Reads the new name of each row in list order, from a fresh call to Rows().
    /// </summary>
    private static string[] Names(MainModel main) => main.Rows().Select(r => r.NewName).ToArray();

    /// <summary>
    /// Wraps the parts a rule changed in brackets, e.g. parts "x " (changed) and "1.txt"
    /// (unchanged) give "[x ]1.txt".
    /// </summary>
    private static string Marked(IEnumerable<NamePart> parts) => string.Concat(parts.Select(p => p.Changed ? "[" + p.Text + "]" : p.Text));

    /// <summary>
    /// Builds one recorded move for a history batch. Temp is From with ".tmp" added, and Stage says
    /// how far the move got.
    /// </summary>
    private static BatchMove Move(string from, string to, MoveStage stage) => new() { From = from, To = to, Temp = from + ".tmp", Stage = stage };

    [Fact]
    public void Add_asks_about_subfolders_and_adds_with_or_without_them()
    {
        string a = F("a.txt");
        Directory.CreateDirectory(P("sub"));
        F("sub/b.txt");
        F("sub/c.txt");
        var main = Main();
        // a.txt sits directly in Photos and two files sit in sub, so the question counts 2 more
        // files beyond the top level.
        Assert.Equal("Photos has subfolders with 2 more files. Only files are renamed, not the folders, unless you choose otherwise in Settings.",
            main.AskBeforeAdding([_dir])!.Text);
        // A single file has no subfolders, so nothing is asked.
        Assert.Null(main.AskBeforeAdding([a]));
        // Add returns how many files it added. Without subfolders that is only a.txt; adding the
        // folder again with subfolders adds 2, and Items then holds three distinct names, so a.txt
        // is not listed twice.
        Assert.Equal(1, main.Add([_dir], false));
        Assert.Equal(2, main.Add([_dir], true));
        Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, main.Items.Select(i => i.Name));
        main.ClearList();
        Assert.Empty(main.Items);
    }

    [Fact]
    public void Rules_are_added_changed_moved_removed_and_described()
    {
        var main = Main("a_1.txt", "b_2.txt");
        main.AddStep(StepKind.ReplaceText);
        main.UpdateStep(0, new ReplaceTextStep("a", "x"));
        main.AddStep(StepKind.CleanUp);
        RowView row = main.Rows()[0];
        // Replacing a with x gives "x_1.txt", then clean up turns the underscore into a space,
        // giving "x 1.txt". Only "x " differs from the old name.
        Assert.Equal(("a_1.txt", "x 1.txt", "[x ]1.txt"), (row.OldName, row.NewName, Marked(row.Parts)));
        // "b_2.txt" has no a, so only clean up changes it.
        Assert.Equal("b 2.txt", main.Rows()[1].NewName);

        // Moving rule 1 to position 0 puts Clean up first, and the first rule's view is the one
        // shown open.
        main.MoveStep(1, 0);
        var views = main.DescribeSteps();
        Assert.Equal(("Clean up", "Underscores, double spaces, spaces at the ends", "a_1.txt to a 1.txt", true),
            (views[0].Title, views[0].Summary, views[0].Example, views[0].IsOpen));
        Assert.Equal("Replace a with x", views[1].Summary);
        Assert.Equal("Clean up, Replace", main.StepsSummary);

        // With these arguments the rule reports a problem. The message numbers rules from 1, and
        // any standing problem blocks renaming.
        main.UpdateStep(1, new ReplaceTextStep("(", "x", false, true));
        Assert.StartsWith("Rule 2 has a problem: ", main.StepProblem);
        Assert.False(main.CanRename);
        main.RemoveStep(1);
        Assert.Null(main.StepProblem);
        // UseSteps replaces the whole rule list. A default NumberStep adds a space and a
        // three-digit number, counting from 001.
        main.UseSteps([new NumberStep()]);
        Assert.Equal(new[] { "a_1 001.txt", "b_2 002.txt" }, Names(main));
        main.ClearSteps();
        Assert.Equal("2 files in the list. Add a rule to change the names.", main.Sentence.Text);
    }

    [Fact]
    public void Problems_are_shown_fixed_and_skipped()
    {
        // Replacing x with ? makes an invalid name for the first file only. The second rule turns
        // "by.txt" into "bz.txt".
        var main = Main("ax.txt", "by.txt");
        main.UseSteps([new ReplaceTextStep("x", "?"), new ReplaceTextStep("y", "z")]);
        RowView row = main.Rows()[0];
        Assert.Equal(("a?.txt", "Windows does not allow ? in a name.", "Remove it"), (row.NewName, row.Problem, row.FixText));
        // The rename button counts only the file without a problem, yet CanRename stays false
        // while the problem is neither fixed nor skipped.
        Assert.Equal(("1 of 2 files will be renamed. 1 has a problem.", "Skip it"), (main.Sentence.Text, main.Sentence.SkipText));
        Assert.Equal("Rename 1 file", main.RenameText);
        Assert.False(main.CanRename);

        // The fix drops the "?", so "ax.txt" becomes "a.txt".
        main.ApplyFix(0);
        Assert.Equal(new[] { "a.txt", "bz.txt" }, Names(main));
        Assert.Equal(("2 files will be renamed.", "Rename 2 files"), (main.Sentence.Text, main.RenameText));

        main.Refresh();
        // After Refresh, SkipProblems still finds row 0 to skip. A skipped row keeps its name and,
        // unlike a standing problem, does not block renaming.
        main.SkipProblems();
        Assert.Equal("Skipped. It keeps its name.", main.Rows()[0].Note);
        Assert.Equal("1 of 2 files will be renamed. 1 is skipped.", main.Sentence.Text);
        Assert.True(main.CanRename);
    }

    [Fact]
    public void Matching_files_stay_together_when_numbered_or_skipped()
    {
        // The .jpg and .xmp with the same base name form a pair. The extra x.xmp on disk makes the
        // renamed "photo.xmp" collide.
        var main = Main("photo.jpg", "photo.xmp");
        F("x.xmp");
        main.UseSteps([new ReplaceTextStep("photo", "x")]);
        Assert.Equal("Add a number", main.Rows()[1].FixText);
        // The numbering fix is applied to the pair as a whole, so both files get the same "(2)".
        main.ApplyFix(1);
        Assert.Equal(new[] { "x (2).jpg", "x (2).xmp" }, Names(main));

        // y.jpg collides with the renamed jpg. Skipping it also skips its .xmp partner, and both
        // stay skipped after another rule is added, leaving nothing to rename.
        F("y.jpg");
        main.UseSteps([new ReplaceTextStep("photo", "y")]);
        main.SkipProblems();
        main.AddStep(new CleanUpStep());
        Assert.All(main.Rows(), r => Assert.Equal("Skipped. It keeps its name.", r.Note));
        Assert.False(main.CanRename);
    }

    [Fact]
    public void Sorting_by_a_column_twice_reverses_it()
    {
        var main = Main("b10.txt", "a.txt", "b2.txt");
        main.UseSteps([new ReplaceTextStep("a", "z")]);
        string Order() => string.Join(" ", main.Items.Select(i => i.Name));
        // Natural order puts b2 before b10.
        main.SortBy(SortColumn.CurrentName);
        Assert.Equal("a.txt b2.txt b10.txt", Order());
        // Sorting by the same column again flips the order and sets SortDescending.
        main.SortBy(SortColumn.CurrentName);
        Assert.Equal(("b10.txt b2.txt a.txt", true), (Order(), main.SortDescending));
        // Another column sorts ascending again. The new names are b2, b10 and z (from a), so a.txt
        // goes last.
        main.SortBy(SortColumn.NewName);
        Assert.Equal("b2.txt b10.txt a.txt", Order());
    }

    [Fact]
    public void A_row_can_keep_its_name_or_be_opened_for_its_own()
    {
        var main = Main("a.txt", "b.txt");
        main.AddStep(new AddTextStep("x "));
        // KeepName leaves row 1 as "b.txt" and shows a chip, and the sentence counts it apart from
        // the renamed files.
        main.SetNaming(1, RowNaming.KeepName);
        Assert.Equal(("b.txt", "Keeps its name"), (main.Rows()[1].NewName, main.Rows()[1].Chip));
        Assert.Equal("1 of 2 files will be renamed. 1 keeps its name.", main.Sentence.Text);

        // OwnName opens the row for typing and records it as EditingRow.
        main.SetNaming(0, RowNaming.OwnName);
        Assert.Equal((0, true), (main.EditingRow, main.Rows()[0].IsEditing));

        // FollowRules brings back the rule-made name, clears the chip and ends editing on row 0.
        main.SetNaming(1, RowNaming.FollowRules);
        Assert.Equal(("x b.txt", ""), (main.Rows()[1].NewName, main.Rows()[1].Chip));
        Assert.False(main.IsEditing);
    }

    [Fact]
    public void A_typed_name_becomes_rules_for_all_or_stays_with_its_file()
    {
        var main = Main("IMG_001.jpg", "IMG_002.jpg", "IMG_003.jpg");
        // StartEdit fills EditText with the file's current name.
        Assert.True(main.StartEdit(0));
        Assert.Equal("IMG_001.jpg", main.EditText);
        main.UpdateEdit("Trip_001.jpg");
        // A changed name produces an Offer. This one can become rules that change all 3 files
        // while keeping each file's own number.
        Assert.True(main.FinishEdit());
        EditOffer offer = main.Offer!;
        Assert.Equal((true, "Changes 3 of the 3 files.", "Use for all 3 files"), (offer.CanUseForAll, offer.CountText, offer.UseForAllText));
        main.UseForAll();
        Assert.Equal(new[] { "Trip_001.jpg", "Trip_002.jpg", "Trip_003.jpg" }, Names(main));

        main.StartEdit(1);
        main.UpdateEdit("Special.jpg");
        Assert.True(main.FinishEdit());
        // OnlyThisFile pins the typed name to row 1 alone, marked by the "Own name" chip and by ",
        // Own names" at the end of the summary.
        main.OnlyThisFile();
        Assert.Equal(new[] { "Trip_001.jpg", "Special.jpg", "Trip_003.jpg" }, Names(main));
        Assert.Equal("Own name", main.Rows()[1].Chip);
        Assert.EndsWith(", Own names", main.StepsSummary);
    }

    [Fact]
    public void Pasted_names_rename_the_files_in_order_until_stopped()
    {
        var main = Main("a.txt", "b.txt", "c.txt");
        // " " holds only a space and is dropped, and " Two " is trimmed, which leaves 2 names for
        // 3 files. Each file keeps its own extension.
        main.UsePastedNames(["One", " ", " Two "]);
        Assert.Equal("2 names for 3 files. The last file keeps its name.", main.PasteCountText);
        Assert.Equal(new[] { "One.txt", "Two.txt", "c.txt" }, Names(main));
        Assert.Equal("Paste new names", main.StepsSummary);
        // Stopping paste mode leaves no rules, so the list is back to its prompt.
        main.StopPastedNames();
        Assert.False(main.PasteMode);
        Assert.Equal("3 files in the list. Add a rule to change the names.", main.Sentence.Text);
    }

    [Fact]
    public void Rename_renames_on_disk_and_offers_undo_and_history()
    {
        var main = Main("a.txt", "b.txt");
        main.AddStep(new AddTextStep("x "));
        // The rename works on disk. The notice carries the id of the single batch written to
        // history, which main also keeps as LastBatchId.
        NoticeText notice = main.Rename();
        Assert.True(File.Exists(P("x a.txt")) && File.Exists(P("x b.txt")) && !File.Exists(P("a.txt")));
        Assert.Equal((PopupKind.Success, "Renamed 2 files."), (notice.Kind, notice.Heading));
        Assert.Equal(new[] { NoticeLinkKind.Undo, NoticeLinkKind.ShowInHistory }, notice.Links.Select(l => l.Kind));
        Batch batch = _engine.History().Single();
        Assert.Equal((batch.Id, BatchState.Done, "Add text"), (notice.BatchId, batch.State, batch.StepsSummary));
        Assert.Equal(main.LastBatchId, notice.BatchId);
        Assert.Equal("2 files renamed.", main.Sentence.Text);
    }

    [Fact]
    public void A_file_that_could_not_be_renamed_is_not_counted_and_can_be_tried_again()
    {
        var main = Main("a.txt", "b.txt");
        main.AddStep(new AddTextStep("x "));
        // A file already named "x b.txt" blocks b.txt's new name, so only a.txt is renamed.
        F("x b.txt");
        NoticeText notice = main.Rename();
        Assert.Equal((PopupKind.Error, "Renamed 1 of 2 files.", "1 could not be renamed. It keeps its old name."), (notice.Kind, notice.Heading, notice.Body));
        Assert.Equal(new[] { "Try it again", "Undo" }, notice.Links.Select(l => l.Label));
        // History counts only the file that actually moved.
        Assert.Equal("1 file", new HistoryModel(_engine).Rows.Single().Count);
        // With a.txt's new name moved away and b.txt never renamed, no move is left to undo.
        File.Move(P("x a.txt"), P("moved.txt"));
        Assert.Equal("This rename cannot be undone", main.AskBeforeUndo(notice.BatchId)!.Heading);
        // Removing the blocker lets the retry rename b.txt. Its content shows "x b.txt" is the old
        // b.txt, not the deleted blocker.
        File.Delete(P("x b.txt"));
        Assert.Equal("Renamed 1 file.", main.TryFailedAgain().Heading);
        Assert.Equal("b.txt", File.ReadAllText(P("x b.txt")));

        // In a chain, the file that fails is not also pinned on the row that renamed a file onto its old name.
        var chain = Main("1.txt", "2.txt", "3.txt");
        // Numbering from 2 with one digit maps 1 to 2, 2 to 3 and 3 to 4. The new 4.txt blocks
        // 3.txt, and the other two still go through.
        chain.AddStep(new NumberStep(StartAt: 2, Digits: 1, Where: NumberPlace.WholeName));
        F("4.txt");
        Assert.Equal("Renamed 2 of 3 files.", chain.Rename().Heading);
    }

    [Fact]
    public void Undo_asks_when_a_file_was_renamed_since_and_puts_back_the_rest()
    {
        var main = Main("a.txt", "b.txt");
        main.AddStep(new AddTextStep("x "));
        string id = main.Rename().BatchId;
        // Straight after a rename nothing has changed, so undo needs no question.
        Assert.Null(main.AskBeforeUndo(id));
        // Moving one renamed file away leaves only the other one for undo to put back.
        File.Move(P("x a.txt"), P("moved.txt"));
        UndoQuestion question = main.AskBeforeUndo(id)!;
        Assert.Equal(("Undo part of this rename?", "1 of the 2 files was renamed again or moved since. Nameplate can put the other one back.", "Undo the other one"),
            (question.Heading, question.Text, question.Action));

        NoticeText notice = main.Undo(id);
        Assert.Equal(("Put 1 file back to its old name.", "1 was left as it is: it was renamed again or moved since."), (notice.Heading, notice.Body));
        Assert.True(File.Exists(P("b.txt")) && !File.Exists(P("x b.txt")));
        // The list still shows "x a.txt" for the moved file, while b.txt gets its old name back.
        Assert.Equal(new[] { "x a.txt", "b.txt" }, main.Items.Select(i => i.Name));
        Assert.Equal(BatchState.PartlyUndone, _engine.History().Single().State);
    }

    [Fact]
    public void History_words_each_batch_and_lists_its_files()
    {
        // A fixed "now", clock and time zone make the When texts stable. Each of the seven batches
        // has one state and started an hour before now, a set number of days back.
        var now = new DateTime(2026, 7, 4, 12, 0, 0, DateTimeKind.Utc);
        var store = new HistoryStore(Path.Combine(_root, "history"));
        BatchState[] states = [BatchState.Done, BatchState.DoneWithFailures, BatchState.Undone, BatchState.PartlyUndone, BatchState.PutBack, BatchState.Left, BatchState.Running];
        int[] daysBack = [0, 1, 30, 31, 32, 33, 400];
        for (int i = 0; i < states.Length; i++)
            store.Save(new Batch
            {
                Id = "b" + i, StartedUtc = now.AddHours(-1).AddDays(-daysBack[i]), Folder = _dir, State = states[i],
                StepsSummary = i == 6 ? "" : "Add text",
                Moves = { Move(P("a.txt"), P("x a.txt"), MoveStage.Done), Move(P("b.txt"), P("x b.txt"), i == 1 ? MoveStage.Failed : MoveStage.Done) },
            });

        var history = new HistoryModel(_engine, () => now, TimeZoneInfo.Utc);
        var rows = history.Rows;
        Assert.Equal(new[] { "Can undo", "Can undo", "Undone", "Partly undone", "Put back", "Left as it was", "Did not finish" }, rows.Select(r => r.State));
        // Only Done and DoneWithFailures batches can be undone.
        Assert.Equal(new[] { true, true, false, false, false, false, false }, rows.Select(r => r.CanUndo));
        Assert.Equal(("Today, 11:00 AM", "2 files", "Photos", "Add text"), (rows[0].When, rows[0].Count, rows[0].Folder, rows[0].Steps));
        Assert.Equal(("Yesterday, 11:00 AM", "1 file"), (rows[1].When, rows[1].Count));
        // 30 days back the text shows month and day only, while 400 days back it adds the year. An
        // empty steps summary reads "Rules not recorded".
        Assert.Equal(("Jun 4, 11:00 AM", "May 30 2025, 11:00 AM", "Rules not recorded"), (rows[2].When, rows[6].When, rows[6].Steps));
        Assert.Equal(new[] { ("a.txt", "x a.txt"), ("b.txt", "x b.txt") }, history.Files("b0"));

        // Select returns true for a known id and false for an unknown one. Index 2 is the undone
        // batch, so it cannot be undone again.
        Assert.True(history.Select("b2"));
        Assert.Equal((2, false), (history.Selected, history.CanUndo));
        Assert.False(history.Select("none"));
        // Clear empties both the model's rows and the engine's history.
        history.Clear();
        Assert.Empty(history.Rows);
        Assert.Empty(_engine.History());
    }

    [Fact]
    public void A_rename_left_running_is_worded_and_put_back()
    {
        // Builds the on-disk state of an interrupted rename: two files already moved, the third
        // still under its old name, and the batch saved as Running.
        string a = F("a.txt"), b = F("b.txt"), c = F("c.txt");
        File.Move(a, P("x a.txt"));
        File.Move(b, P("x b.txt"));
        new HistoryStore(Path.Combine(_root, "history")).Save(new Batch
        {
            Id = "20260704-153000-000-abc", StartedUtc = new DateTime(2026, 7, 4, 15, 30, 0, DateTimeKind.Utc), Folder = _dir,
            StepsSummary = "Add text", State = BatchState.Running,
            Moves = { Move(a, P("x a.txt"), MoveStage.Done), Move(b, P("x b.txt"), MoveStage.Done), Move(c, P("x c.txt"), MoveStage.Planned) },
        });

        // Unfinished finds the Running batch. The texts count the 2 Done moves out of 3.
        Batch batch = _engine.Unfinished()!;
        Assert.Equal("The last rename did not finish", RecoveryTexts.HeadingFor(batch));
        Assert.Equal("Nameplate was closed while renaming files in Photos, on July 4 at 3:30 PM. 2 of 3 files had their new names.",
            RecoveryTexts.Text(batch, TimeZoneInfo.Utc));
        var choices = RecoveryTexts.Choices(batch);
        Assert.Equal(new[] { "Put all 3 back as they were", "Finish the rename", "Leave the files as they are" }, choices.Select(c => c.Option.Label));
        Assert.Equal(new[] { RecoveryChoice.PutBack, RecoveryChoice.Finish, RecoveryChoice.Leave }, choices.Select(c => c.Choice));
        // PutBack is the recommended choice, and Finish's note counts the one move still Planned.
        Assert.Equal((true, "Renames the other 1 as planned."), (choices[0].Option.Recommended, choices[1].Option.Note));

        // Putting back restores all three and moves the batch out of Running, so nothing is
        // unfinished afterward.
        NoticeText result = RecoveryTexts.Result(choices[0].Choice, _engine.Recover(batch.Id, choices[0].Choice));
        Assert.Equal((PopupKind.Success, "Put 3 files back as they were."), (result.Kind, result.Heading));
        Assert.True(File.Exists(a) && File.Exists(b) && File.Exists(c) && !File.Exists(P("x a.txt")));
        Assert.Null(_engine.Unfinished());
        Assert.Equal(BatchState.PutBack, _engine.History().Single().State);
    }

    [Fact]
    public void An_undo_left_running_is_worded_as_an_undo_and_finished()
    {
        // Builds an interrupted undo: a.txt already Reverted, b.txt still under its new name, with
        // Undoing set.
        string a = F("a.txt"), b = F("b.txt");
        File.Move(b, P("x b.txt"));
        new HistoryStore(Path.Combine(_root, "history")).Save(new Batch
        {
            Id = "20260704-153000-000-abd", StartedUtc = new DateTime(2026, 7, 4, 15, 30, 0, DateTimeKind.Utc), Folder = _dir,
            State = BatchState.Running, Undoing = true,
            Moves = { Move(a, P("x a.txt"), MoveStage.Reverted), Move(b, P("x b.txt"), MoveStage.Done) },
        });

        Batch batch = _engine.Unfinished()!;
        Assert.Equal("The last undo did not finish", RecoveryTexts.HeadingFor(batch));
        Assert.StartsWith("Nameplate was closed while undoing a rename in Photos, on July 4 at 3:30 PM.", RecoveryTexts.Text(batch, TimeZoneInfo.Utc));
        var choice = RecoveryTexts.Choices(batch)[0];
        // For an undo, PutBack is worded as finishing the undo. The second choice keeps the new
        // names, and its result is worded as finishing the rename.
        Assert.Equal(("Finish the undo", RecoveryChoice.PutBack), (choice.Option.Label, choice.Choice));
        var keep = RecoveryTexts.Choices(batch)[1];
        Assert.Equal(("Keep the new names", "Finished the rename: 1 more file renamed."),
            (keep.Option.Label, RecoveryTexts.Result(keep.Choice, new RunResult { Done = 1 }).Heading));
        // Recovery returns b.txt to its old name and marks the batch Undone.
        _engine.Recover(batch.Id, choice.Choice);
        Assert.Equal(BatchState.Undone, _engine.History().Single().State);
        Assert.True(File.Exists(a) && File.Exists(b));
    }

    [Fact]
    public void Presets_are_saved_renamed_deleted_and_read_back()
    {
        string file = Path.Combine(_root, "presets.json");
        var presets = new PresetsModel(new PresetStoreSource(new PresetStore(file)));
        Step[] tidy = [new CleanUpStep(), new NumberStep(StartAt: 5)];
        Assert.True(presets.Save("Tidy", tidy));
        Assert.True(presets.Save("Other", [new ChangeCaseStep()]));
        Assert.Equal("Type a name for the preset.", presets.CheckName("  "));
        // Names clash regardless of case, so "tidy" and "TIDY" are both refused.
        Assert.Equal("A preset named tidy is already saved. Type another name.", presets.CheckName("tidy"));
        Assert.False(presets.Save("TIDY", tidy));

        var main = Main();
        main.UseSteps(presets.StepsOf("Tidy")!);
        // The steps read back from the preset compare equal, element by element, to the saved
        // ones.
        Assert.Equal(tidy, main.Steps);
        Assert.True(presets.Rename("Tidy", "Neat"));
        Assert.True(presets.Delete("Other"));

        // A new model on the same file shows that the rename and the delete were saved.
        Preset kept = new PresetsModel(new PresetStoreSource(new PresetStore(file))).Presets.Single();
        Assert.Equal("Neat", kept.Name);
        Assert.Equal(tidy, kept.Steps);
    }

    [Fact]
    public void Settings_are_saved_as_they_change_and_read_back()
    {
        string file = Path.Combine(_root, "settings.json");
        var explorer = new List<bool>();
        var changes = new List<RenameOptions>();
        var settings = new SettingsModel(new SettingsStoreSource(new SettingsStore(file)), explorer.Add);
        settings.OptionsChanged += (_, options) => changes.Add(options);
        // Flips every setting once from its current value.
        foreach (SettingKey key in Enum.GetValues<SettingKey>()) settings.Set(key, !settings.Get(key));

        var expected = new RenameOptions(false, true, true, true);
        // The option changes raise OptionsChanged four times, and the last event carries all of
        // them. The explorer-menu change goes only to the callback, once, with false.
        Assert.Equal((4, expected), (changes.Count, changes[^1]));
        Assert.Equal(new[] { false }, explorer);
        var again = new SettingsModel(new SettingsStoreSource(new SettingsStore(file)));
        Assert.Equal((expected, false), (again.Options, again.ExplorerMenu));
    }

    [Fact]
    public async Task Paths_reach_the_running_instance_and_launches_in_a_burst_join_it()
    {
        // Twelve hex characters of a GUID give each run its own pipe name.
        string pipe = "np" + Guid.NewGuid().ToString("N")[..12];
        var received = new TaskCompletionSource<IReadOnlyList<string>>();
        using (PathHandOff.Listen(pipe, paths => received.TrySetResult(paths)))
        {
            // A frame longer than one read, with characters of three bytes that a read boundary splits.
            string[] paths = ["/p/a.txt", "/p/b c.txt", "/p/" + new string('日', 3000)];
            Assert.True(PathHandOff.TrySend(pipe, paths, TimeSpan.FromSeconds(5)));
            // WaitAsync bounds the wait, so a lost message fails the test instead of hanging it.
            Assert.Equal(paths, await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        var start = new DateTime(2026, 7, 4, 12, 0, 0, DateTimeKind.Utc);
        var router = new HandOffRouter(start);
        // A launch exactly one Burst after the last joins the newest window, and one just past two
        // Bursts does not. A router with no start time never joins.
        Assert.True(router.JoinsNewestWindow(start + HandOffRouter.Burst));
        Assert.False(router.JoinsNewestWindow(start + HandOffRouter.Burst * 2 + TimeSpan.FromTicks(1)));
        Assert.False(new HandOffRouter(null).JoinsNewestWindow(start));
    }

    // ------------------------------------------------------------ the rules they rest on

    [Fact]
    public void Counts_are_worded_with_the_noun_for_what_is_listed()
    {
        // If every item is a folder, the noun is "folder". A mix of folders and files gives
        // "item".
        Assert.Equal(("folder", "folders"), Words.Noun([new FileItem("/p/a", true)]));
        Assert.Equal(("item", "items"), Words.Noun([new FileItem("/p/a", true), new FileItem("/p/b.txt")]));

        var result = new RunResult { Done = 3, BatchId = "b" };
        result.Failed.AddRange([("/p/c.txt", "in use"), ("/p/d.txt", "in use")]);
        // 3 done and 2 failed out of 5 give a partial heading, a retry link for the 2 and an undo
        // link for all 3.
        NoticeText notice = RunTexts.Renamed(result, 5, 1, 2);
        Assert.Equal(("Renamed 3 of 5 files.", "2 could not be renamed. They keep their old names."), (notice.Heading, notice.Body));
        Assert.Equal(new[] { "Try those 2 again", "Undo all 3" }, notice.Links.Select(l => l.Label));
        // With no failures the body reports the one file that was left as it was.
        Assert.Equal("1 was left as it was.", RunTexts.Renamed(new RunResult { Done = 2 }, 2, 1, 0).Body);
    }

    [Fact]
    public void The_undo_question_counts_only_the_moves_that_did_not_fail()
    {
        // Three Done moves and one Failed move. Only the Done moves count as undoable.
        var batch = new Batch
        {
            Moves = { Move("/p/a", "/p/x a", MoveStage.Done), Move("/p/b", "/p/x b", MoveStage.Done), Move("/p/c", "/p/x c", MoveStage.Done), Move("/p/d", "/p/x d", MoveStage.Failed) },
        };
        (string, string)[] one = [("/p/x a", "not found")];
        // With no files changed since the rename, there is no question.
        Assert.Null(RunTexts.UndoQuestion(batch, []));
        UndoQuestion part = RunTexts.UndoQuestion(batch, one)!;
        Assert.Equal(("1 of the 3 files was renamed again or moved since. Nameplate can put the other 2 back.", "Undo the other 2", false),
            (part.Text, part.Action, part.NothingToUndo));
        // Three changed entries cover all three Done moves, so the question says nothing can be
        // undone.
        UndoQuestion none = RunTexts.UndoQuestion(batch, [.. one, .. one, .. one])!;
        Assert.Equal(("This rename cannot be undone", "All 3 files were renamed again or moved since. Nothing was changed.", true),
            (none.Heading, none.Text, none.NothingToUndo));
    }

    [Fact]
    public void Popups_are_planned_for_their_kind_and_notices_time_out()
    {
        PopupButton ok = new("OK"), cancel = new("Cancel", PopupRole.Cancel);
        // Plans one popup per kind with a single OK button. The five expected values give each
        // kind its dot key and say whether it offers copying.
        var plans = Enum.GetValues<PopupKind>().Select(k => PopupRules.Plan(k, [ok])).ToList();
        Assert.Equal(new[] { "Primary", "Primary", "Good", "Warning", "Bad" }, plans.Select(p => p.DotKey));
        Assert.Equal(new[] { false, false, false, true, true }, plans.Select(p => p.ShowsCopy));
        Assert.All(plans, p => Assert.Equal((460, 0, 0, 0), (p.Width, p.DefaultIndex, p.CancelIndex, p.CoralIndex)));

        // A destructive button turns the dot to Warning even for Information. The default moves to
        // Cancel at index 1, and no button gets the coral style.
        PopupPlan throwsAway = PopupRules.Plan(PopupKind.Information, [new PopupButton("Delete", PopupRole.Destructive), cancel]);
        Assert.Equal(("Warning", 1, 1, -1), (throwsAway.DotKey, throwsAway.DefaultIndex, throwsAway.CancelIndex, throwsAway.CoralIndex));
        // Choices widen the popup to 540 and remove the default button. The recommended choice, at
        // index 1, becomes the default link.
        PopupPlan linked = PopupRules.Plan(PopupKind.Question, [cancel], [new PopupChoice("a"), new PopupChoice("b", recommended: true)]);
        Assert.Equal((540, -1, 1), (linked.Width, linked.DefaultIndex, linked.DefaultLink));
        // Two default buttons are rejected with an ArgumentException.
        Assert.Throws<ArgumentException>(() => PopupRules.Plan(PopupKind.Question, [ok, ok]));

        // Success notices close after 4 seconds, and Information with true after 12. Error notices
        // never time out.
        Assert.Equal(new TimeSpan?[] { TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(12), null },
            new[] { PopupRules.NoticeTimeout(PopupKind.Success, false), PopupRules.NoticeTimeout(PopupKind.Information, true), PopupRules.NoticeTimeout(PopupKind.Error, false) });
    }

    [Fact]
    public void The_toolbar_drops_labels_then_offline_tools_and_the_rail_narrows_below_1180()
    {
        // With these item widths, 708 shows both labels and offline tools. At 707 the labels go
        // first, at 607 the labels are back but the offline tools go, and at 407 both are gone.
        ToolbarPlan Fit(double width) => ToolbarFit.Choose(width, 500, 200, 100, 100, hasSearch: false);
        Assert.Equal(new[] { (true, true), (false, true), (true, false), (false, false) },
            new[] { 708.0, 707, 607, 407 }.Select(w => (Fit(w).ShowOffline, Fit(w).ShowLabels)));
        BodyPlan wide = BodyFit.Choose(1180, true, 440);
        // At 1180 the rail is 260, the detail pane 300 and the center at least 360. One pixel
        // narrower, the rail drops to 200.
        Assert.Equal((260.0, 300.0, 360.0), (wide.Rail, wide.Detail, wide.CenterMin));
        Assert.Equal(200, BodyFit.Choose(1179, false, 440).Rail);
    }

    [Fact]
    public void Pasted_text_gives_one_trimmed_name_a_line_counted_against_the_files()
    {
        // Lines split on CRLF, CR or LF, are trimmed, and empty ones are dropped.
        Assert.Equal(new[] { "One", "Two", "Three" }, PastedText.Parse(" One\r\n\r\nTwo\rThree \n"));
        // Extra names are counted as left out. When names run short, the last files keep their
        // names, and zero names gives no second sentence.
        Assert.Equal("3 names for 2 files. The extra 1 will be left out.", PastedText.CountText(3, 2));
        Assert.Equal("1 name for 3 files. The last 2 files keep their names.", PastedText.CountText(1, 3));
        Assert.Equal("0 names for 3 files.", PastedText.CountText(0, 3));
    }

    [Fact]
    public void Names_sort_the_way_a_person_counts()
    {
        string[] names = ["photo10", "photo7", "Photo 1", "photo007", "photo", "photo2"];
        // Case is ignored, and digit runs compare by value, so photo2 comes before photo7.
        // "photo007" sorts just ahead of "photo7", which has the same value.
        Assert.Equal(new[] { "photo", "Photo 1", "photo2", "photo007", "photo7", "photo10" }, names.OrderBy(n => n, NaturalOrder.Instance));
    }

    [Fact]
    public void Each_date_style_is_labelled_as_it_writes_4_July_2026()
    {
        // Each date style's label must be exactly the text that style writes for this fixed date.
        foreach (var choice in StepCatalog.DateStyles)
            Assert.Equal(DateText.Write(new DateTime(2026, 7, 4), choice.Value), choice.Label);
    }
}
