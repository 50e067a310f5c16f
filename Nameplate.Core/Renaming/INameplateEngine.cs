using Nameplate.Core.Editing;

namespace Nameplate.Core.Renaming;

public interface INameplateEngine
{
    IReadOnlyList<FileItem> Expand(
        IEnumerable<string> paths, bool includeSubfolders, RenameOptions options);

    bool HasSubfolders(string folder);

    /// <summary>How many files lie in the folder's subfolders.</summary>
    int FilesInSubfolders(string folder, RenameOptions options);

    /// <summary>What one step does: its title, its description and its problem, if any.</summary>
    (string Title, string Description, string? Problem) DescribeStep(Step step);

    /// <summary>One row's new name, worked out on its own.</summary>
    string? NewName(IReadOnlyList<Step> steps, FileItem item, int number, RenameOptions options);

    /// <summary>
    /// Works out every row's new name and the problems found with it.
    /// </summary>
    RenamePlan Plan(
        IReadOnlyList<FileItem> items, IReadOnlyList<Step> steps, RenameOptions options);

    /// <summary>
    /// Overrides give rows their own naming instead of the steps.
    /// </summary>
    RenamePlan Plan(
        IReadOnlyList<FileItem> items, IReadOnlyList<Step> steps, RenameOptions options,
        IReadOnlyDictionary<string, RowOverride> overrides);

    /// <summary>The rules that one hand edit could stand for.</summary>
    EditSuggestion? SuggestRules(string before, string after, bool similar);

    /// <summary>
    /// Pasted names are matched to the items one per row.
    /// </summary>
    RenamePlan PlanPasted(
        IReadOnlyList<FileItem> items, IReadOnlyList<string> names, RenameOptions options);

    RenamePlan Fix(RenamePlan plan, int row, RowFix fix);

    /// <summary>
    /// Leaves rows that have problems out of the run.
    /// </summary>
    RenamePlan SkipProblems(RenamePlan plan);

    RunResult Run(RenamePlan plan, string stepsSummary);

    IReadOnlyList<Batch> History();

    /// <summary>
    /// The batch that did not finish, or null when every batch finished.
    /// </summary>
    Batch? Unfinished();

    /// <summary>The files an undo could not put back, each with the reason.</summary>
    IReadOnlyList<(string Path, string Reason)> UndoIssues(string batchId);

    RunResult Undo(string batchId);

    /// <summary>
    /// Applies the chosen recovery to a batch that did not finish.
    /// </summary>
    RunResult Recover(string batchId, RecoveryChoice choice);
    void ClearHistory();
}
