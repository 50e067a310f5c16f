using System.Net;
using System.Text;
using Nameplate.Core;
using Nameplate.Core.Diagnostics;
using Nameplate.Core.Execution;
using Nameplate.Core.Planning;
using Nameplate.Core.Renaming;
using Nameplate.Core.Steps;
using Nameplate.Core.Updates;

namespace Nameplate.Tests;

/// <summary>The Core's jobs through the engine as <c>new Engine()</c> joins it, on real files in a temp folder.</summary>
public sealed class CoreTests : IDisposable
{
    /// <summary>
    /// Each instance gets a fresh folder. xUnit builds a new instance for every test, so tests
    /// never share files.
    /// </summary>
    readonly string _root = Path.Combine(Path.GetTempPath(), "np-core-" + Guid.NewGuid().ToString("N"));
    readonly string _dir;
    readonly Engine _engine;
    readonly RenameOptions _options = new();

    public CoreTests()
    {
        _dir = Directory.CreateDirectory(Path.Combine(_root, "files")).FullName;
        // History is kept beside the files folder, not inside it, so listings of _dir see only the
        // test's own files.
        _engine = new Engine(new RealFileSystem(), new RealFileFacts(), new HistoryStore(Path.Combine(_root, "history")));
    }

    public void Dispose()
    {
        // Attributes are reset first because a recursive delete fails on read-only files, and one
        // test marks a file read-only.
        foreach (var f in Directory.GetFiles(_root, "*", SearchOption.AllDirectories))
            File.SetAttributes(f, FileAttributes.Normal);
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// Each file's content is its own relative name, so reading a file after a rename tells which
    /// original ended up there.
    /// </summary>
    string Make(string relative)
    {
        var path = Path.Combine(_dir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, relative);
        return path;
    }

    /// <summary>
    /// Creates the files, then expands them without recursing into subfolders.
    /// </summary>
    IReadOnlyList<FileItem> Items(params string[] names) => _engine.Expand(names.Select(Make).ToList(), false, _options);

    static string[] Names(RenamePlan plan) => plan.Rows.Select(r => r.NewName).ToArray();

    static Step Add(string text) => new AddTextStep(text, TextPlace.End);

    [Fact]
    public void Expand_turns_files_and_folders_into_the_list()
    {
        var a = Make("a.txt");
        Make("b.txt");
        Make("sub/c.txt");
        Make(".hidden");
        // The same path twice, an uppercase spelling of it, and a path that does not exist
        // together give a single item.
        Assert.Single(_engine.Expand(new[] { a, a.ToUpperInvariant(), a, Path.Combine(_dir, "gone.txt") }, false, _options));
        // Without recursion the subfolder's file is left out. The hidden file is also left out
        // until ShowHidden is set.
        Assert.Equal(new[] { "a.txt", "b.txt" }, _engine.Expand(new[] { _dir }, false, _options).Select(i => i.Name));
        Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, _engine.Expand(new[] { _dir }, true, _options).Select(i => i.Name));
        Assert.Contains(_engine.Expand(new[] { _dir }, false, _options with { ShowHidden = true }), i => i.Name == ".hidden");
        // With RenameFolders on, expanding the folder gives the folder itself as the only item.
        var folder = Assert.Single(_engine.Expand(new[] { _dir }, true, _options with { RenameFolders = true }));
        Assert.True(folder.IsFolder);
        Assert.True(_engine.HasSubfolders(_dir));
        Assert.False(_engine.HasSubfolders(Path.Combine(_dir, "sub")));
        // Only files below subfolders count, which here is c.txt in sub.
        Assert.Equal(1, _engine.FilesInSubfolders(_dir, _options));
    }

    [Fact]
    public void Plan_applies_each_kind_of_step()
    {
        var photo = Make("04.07.2026 my__trip.jpg");
        // A fixed modified time gives UseDateStep a known date to put at the front.
        File.SetLastWriteTime(photo, new DateTime(2026, 7, 4, 10, 0, 0));
        var items = _engine.Expand(new[] { photo }, false, _options);
        string One(Step step) => Names(_engine.Plan(items, new[] { step }, _options))[0];

        Assert.Equal("04.07.2026 my__trip new.jpg", One(new AddTextStep(" new", TextPlace.End)));
        Assert.Equal("04.07.2026 my__TRIP.jpg", One(new ReplaceTextStep("trip", "TRIP")));
        // The eleven characters are the ten-character date and the space after it.
        Assert.Equal("my__trip.jpg", One(new RemoveStep(From: RemoveFrom.Start, Count: 11)));
        Assert.Equal("04.07.2026 my__trip 001.jpg", One(new NumberStep()));
        Assert.Equal("04.07.2026 MY__TRIP.jpg", One(new ChangeCaseStep(CaseKind.Upper)));
        Assert.StartsWith("2026-07-04", One(new UseDateStep(DateSource.Modified)));
        Assert.StartsWith("2026-07-04 my__trip", One(new ReformatDateStep(DateOrder.DayFirst)));
        // CleanUp turns the double underscore into a single space.
        Assert.Equal("04.07.2026 my trip.jpg", One(new CleanUpStep()));

        Assert.Equal("04.07.2026 my__trip!.jpg", _engine.NewName(new[] { Add("!") }, items[0], 0, _options));
        // A step with an unbalanced pattern is described with a Problem; a plain-text step is not.
        var described = _engine.DescribeStep(new ReplaceTextStep("(", "x", UsePattern: true));
        Assert.False(string.IsNullOrEmpty(described.Title));
        Assert.NotNull(described.Problem);
        Assert.Null(_engine.DescribeStep(Add("x")).Problem);
    }

    [Fact]
    public void Problems_are_found_and_fixed()
    {
        Make("taken.txt");
        var items = Items("a.txt", "b.txt", "c.txt");

        // Each replacement touches one file: a collides with the existing taken.txt, and b and c
        // both become same.
        var plan = _engine.Plan(items, new[] { new ReplaceTextStep("a", "taken"), new ReplaceTextStep("b", "same"), new ReplaceTextStep("c", "same") }, _options);
        Assert.Equal(new[] { ProblemKind.NameTaken, ProblemKind.DuplicateInList, ProblemKind.DuplicateInList }, plan.Rows.Select(r => r.Problem));
        Assert.All(plan.Rows, r => Assert.Equal(RowFix.AddNumber, r.Fix));
        Assert.False(plan.CanRename);
        plan = _engine.Fix(plan, 0, RowFix.AddNumber);
        // The number added is (2) because taken.txt already holds the plain name.
        Assert.Equal("taken (2).txt", plan.Rows[0].NewName);
        Assert.Equal(ProblemKind.None, plan.Rows[0].Problem);
        // Fixing b alone is enough, because c is then the only file named same.
        plan = _engine.Fix(plan, 1, RowFix.AddNumber);
        Assert.True(plan.CanRename);

        plan = _engine.Plan(items, new[] { new ReplaceTextStep("a", "a?") }, _options);
        Assert.Equal(ProblemKind.InvalidCharacter, plan.Rows[0].Problem);
        Assert.Equal("Windows does not allow ? in a name.", plan.Rows[0].ProblemText);
        Assert.Equal("a.txt", _engine.Fix(plan, 0, RowFix.RemoveCharacter).Rows[0].NewName);

        // con is a reserved device name on Windows, and replacing b with nothing leaves an empty
        // name.
        plan = _engine.Plan(items, new[] { new ReplaceTextStep("a", "con"), new ReplaceTextStep("b", "") }, _options);
        Assert.Equal(ProblemKind.ReservedName, plan.Rows[0].Problem);
        Assert.Equal(ProblemKind.EmptyName, plan.Rows[1].Problem);
        Assert.Equal(ProblemKind.None, plan.Rows[2].Problem);
        plan = _engine.SkipProblems(plan);
        Assert.True(plan.Rows[0].Skipped && plan.Rows[1].Skipped);
        // Skipped rows no longer count as problems.
        Assert.Equal(0, plan.Problems);
    }

    [Fact]
    public void Missing_read_only_too_long_and_dot_ended_names_are_problems()
    {
        Make("x.txt");
        Make("x (2).txt");
        var items = Items("a.txt", "b.txt", "c.txt", "d.txt", "e");
        // Deleted after expanding, so the plan still lists the file and reports it as Missing.
        File.Delete(items[1].FullPath);
        File.SetAttributes(items[3].FullPath, FileAttributes.ReadOnly);
        // Each pasted name keeps its file's extension. The 250 c's push the path past the limit,
        // and e has no extension, so "e." ends with a dot.
        var plan = _engine.PlanPasted(items, new[] { "x", "b2", new string('c', 250), "d2", "e." }, _options);
        Assert.Equal(new[] { ProblemKind.NameTaken, ProblemKind.Missing, ProblemKind.PathTooLong, ProblemKind.ReadOnly, ProblemKind.EndsWithSpaceOrDot },
            plan.Rows.Select(r => r.Problem));
        Assert.Equal("e", _engine.Fix(plan, 4, RowFix.RemoveCharacter).Rows[4].NewName);
        // x (2).txt is also taken, so the fix moves on to (3).
        Assert.Equal("x (3).txt", _engine.Fix(plan, 0, RowFix.AddNumber).Rows[0].NewName);
    }

    [Fact]
    public void Swaps_and_chains_are_no_problem_and_run()
    {
        var items = Items("a.txt", "b.txt", "c.txt");
        // c.txt gets its own content so its move to d.txt can be checked.
        File.WriteAllText(Path.Combine(_dir, "c.txt"), "C");
        // The plan is a→b, b→c, c→d. Every target is a name the plan itself frees, and such a name
        // is not counted as taken.
        var plan = _engine.PlanPasted(items, new[] { "b", "c", "d" }, _options);
        Assert.True(plan.CanRename);
        var result = _engine.Run(plan, "chain");
        Assert.Equal(3, result.Done);
        Assert.Equal("C", File.ReadAllText(Path.Combine(_dir, "d.txt")));
        Assert.Equal("a.txt", File.ReadAllText(Path.Combine(_dir, "b.txt")));

        // A swap, where each name is the other file's target.
        plan = _engine.PlanPasted(Items("x.txt", "y.txt"), new[] { "y", "x" }, _options);
        Assert.True(plan.CanRename);
        _engine.Run(plan, "swap");
        Assert.Equal("x.txt", File.ReadAllText(Path.Combine(_dir, "y.txt")));
    }

    [Fact]
    public void A_skipped_row_keeps_its_name_taken()
    {
        var items = Items("a.txt", "b.txt");
        // b counts as free because a row moves it away. Once that row is skipped, b stays and the
        // first row's target is taken again.
        var plan = _engine.PlanPasted(items, new[] { "b", "a?" }, _options);
        Assert.Equal(ProblemKind.None, plan.Rows[0].Problem);
        plan = _engine.SkipProblems(plan);
        Assert.True(plan.Rows[1].Skipped);
        Assert.Equal(ProblemKind.NameTaken, plan.Rows[0].Problem);
    }

    [Fact]
    public void Matching_files_are_kept_together_only_when_asked()
    {
        var items = Items("photo.jpg", "photo.xmp", "other.jpg");
        var step = new[] { new NumberStep(Where: NumberPlace.WholeName) };
        var plan = _engine.Plan(items, step, _options);
        // photo.xmp takes photo.jpg's number and is tied to its row, so other.jpg gets 002.
        Assert.Equal(new[] { "001.jpg", "001.xmp", "002.jpg" }, Names(plan));
        Assert.Equal(0, plan.Rows[1].MainRow);
        Assert.Equal("Kept with its photo", plan.Rows[1].KeptWith);
        Assert.Equal(new[] { "001.jpg", "002.xmp", "003.jpg" }, Names(_engine.Plan(items, step, _options with { KeepMatchingTogether = false })));
    }

    [Fact]
    public void Numbers_count_within_each_folder()
    {
        var items = _engine.Expand(new[] { Make("a/x.txt"), Make("a/y.txt"), Make("b/z.txt") }, false, _options);
        // Numbers have one digit and restart at 1 in each folder.
        var plan = _engine.Plan(items, new[] { new NumberStep(Digits: 1, EachFolder: true) }, _options);
        Assert.Equal(new[] { "x 1.txt", "y 2.txt", "z 1.txt" }, Names(plan));
    }

    [Fact]
    public void Undo_of_every_file_is_Undone()
    {
        var result = _engine.Run(_engine.Plan(Items("a.txt"), new[] { Add("!") }, _options), "Add !");
        Assert.Equal(1, _engine.Undo(result.BatchId).Done);
        Assert.Equal(BatchState.Undone, _engine.History()[0].State);
        Assert.True(File.Exists(Path.Combine(_dir, "a.txt")));
    }

    [Fact]
    public void A_case_only_change_is_a_rename()
    {
        // Only the case differs, yet the row is not Unchanged and the rename still runs.
        var plan = _engine.PlanPasted(Items("a.txt"), new[] { "A" }, _options);
        Assert.False(plan.Rows[0].Unchanged);
        Assert.Equal(1, _engine.Run(plan, "case").Done);
        Assert.Equal(new[] { "A.txt" }, Directory.GetFiles(_dir).Select(Path.GetFileName));
    }

    /// <summary>A run stopped after its first file reached its new name and while the second stood at its temp name.</summary>
    Batch Interrupted()
    {
        var history = new HistoryStore(Path.Combine(_root, "history"));
        string P(string n) => Path.Combine(_dir, n);
        // The disk matches the stages below: a is at its new name, b at its temp name, and c is
        // untouched.
        Make("a-new.txt");
        Make("b.tmp");
        Make("c.txt");
        var batch = new Batch
        {
            Id = "20261213-100000-000-abcdef", StartedUtc = DateTime.UtcNow, Folder = _dir, State = BatchState.Running,
            Moves =
            {
                new BatchMove { From = P("a.txt"), To = P("a-new.txt"), Temp = P("a.tmp"), Stage = MoveStage.Done },
                new BatchMove { From = P("b.txt"), To = P("b-new.txt"), Temp = P("b.tmp"), Stage = MoveStage.AtTemp },
                new BatchMove { From = P("c.txt"), To = P("c-new.txt"), Temp = P("c.tmp"), Stage = MoveStage.Planned },
            }
        };
        // Saved as Running, so the engine reports it as unfinished.
        history.Save(batch);
        return batch;
    }

    [Theory]
    [InlineData(RecoveryChoice.Finish, BatchState.Done, "a-new.txt b-new.txt c-new.txt")]
    [InlineData(RecoveryChoice.Leave, BatchState.Left, "a-new.txt b.tmp c.txt")]
    public void An_interrupted_run_is_recovered(RecoveryChoice choice, BatchState state, string names)
    {
        var batch = Interrupted();
        Assert.Equal(batch.Id, _engine.Unfinished()?.Id);
        _engine.Recover(batch.Id, choice);
        Assert.Equal(state, _engine.History()[0].State);
        Assert.Null(_engine.Unfinished());
        // Ordinal ordering keeps the joined names independent of culture and of the order the
        // listing returns.
        Assert.Equal(names, string.Join(" ", Directory.GetFiles(_dir).Select(Path.GetFileName).Order(StringComparer.Ordinal)));
    }

    [Fact]
    public void A_bad_presets_or_settings_file_gives_defaults()
    {
        var presets = new PresetStore(Path.Combine(_dir, "presets.json"));
        var settings = new SettingsStore(Path.Combine(_dir, "settings.json"));
        // Both files hold text that cannot be read as JSON.
        File.WriteAllText(settings.File, "{ not json");
        File.WriteAllText(presets.File, "[[[");
        Assert.Equal(new RenameOptions(), settings.Load().Options);
        Assert.Empty(presets.Load());
    }

    /// <summary>
    /// Answers every request with the given status and body, and records the requested URI.
    /// </summary>
    sealed class Site(HttpStatusCode status, string body) : HttpMessageHandler
    {
        public Uri? Asked;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Asked = request.RequestUri;
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
        }
    }

    [Fact]
    public async Task Update_check_reads_the_sites_reply()
    {
        var site = new Site(HttpStatusCode.OK, """{"latest":{"version":"9.1.0","released":"2026-11-30","url":"https://vendor.example/get"}}""");
        var result = await new UpdateCheck(site).RunAsync(Product.Current);
        // The query names the product.
        Assert.Contains("nameplate", site.Asked!.Query);
        Assert.Equal("Version 9.1.0 is available (released 2026-11-30).", result.Text);
        Assert.Equal("https://vendor.example/get", result.LinkUrl);

        Assert.True((await new UpdateCheck(new Site(HttpStatusCode.InternalServerError, "")).RunAsync(Product.Current)).Problem);
        // The same reply with a different link is read as null.
        Assert.Null(UpdateCheck.Read("""{"latest":{"version":"9.1.0","released":"2026-11-30","url":"https://evil.example/x"}}"""));
        // A latest version below the current one is not a problem.
        Assert.False(UpdateCheck.Result(UpdateCheck.Read("""{"latest":{"version":"0.9","released":"2026-01-01"}}"""), "1.0.0", true).Problem);
    }

    [Fact]
    public void The_log_writes_its_events()
    {
        var log = new AppLog(Path.Combine(_root, "logs", "n.log"));
        log.Info("app.start", ("major", 1));
        log.Error("app.crash", new InvalidOperationException("secret"));
        var text = File.ReadAllText(log.FilePath);
        Assert.Contains("INFO app.start", text);
        Assert.Contains("ERROR app.crash", text);
        // Free text in place of an event name throws.
        Assert.Throws<ArgumentException>(() => log.Info("free text here"));
    }
}
