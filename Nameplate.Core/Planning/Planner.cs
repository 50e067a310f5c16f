using Nameplate.Core.Execution;
using Nameplate.Core.Renaming;

namespace Nameplate.Core.Planning;

/// <summary>
/// Turns the list and a name function into a <see cref="RenamePlan"/>: one row per item, in item
/// order, each with its new name and the first problem found with it.
/// </summary>
public static class Planner
{
    /// <summary>
    /// The name function gets the item, its number over the list and its number within its folder,
    /// both counted from 0; a file kept with a main file takes no number.
    /// </summary>
    public static RenamePlan Plan(IReadOnlyList<FileItem> items, Func<FileItem, int, int, string> nameFunction,
        IFileSystem fs, RenameOptions options)
    {
        var mains = options.KeepMatchingTogether ? PairGrouping.MainOf(items) : null;
        var inFolder = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var rows = new List<PlanRow>(items.Count);
        int number = 0;
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (mains != null && mains[i] >= 0)
            {
                rows.Add(new PlanRow(item, item.Name)
                {
                    MainRow = mains[i],
                    KeptWith = NameRules.KeptWithFor(items[mains[i]].Extension)
                });
                continue;
            }
            string folder = NameRules.NormFolder(item.Folder);
            inFolder.TryGetValue(folder, out int n);
            inFolder[folder] = n + 1;
            rows.Add(new PlanRow(item, nameFunction(item, number++, n)));
        }
        return Checked(rows, fs);
    }

    /// <summary>The row's name gets the lowest free number before its extension.</summary>
    public static RenamePlan AddNumber(RenamePlan plan, int row, IFileSystem fs)
    {
        // A file kept with a main file follows its name, so the main row is numbered.
        if (plan.Rows[row].MainRow >= 0) row = plan.Rows[row].MainRow;
        var target = plan.Rows[row];
        var (body, extension) = NameRules.Split(target.NewName, target.Item);
        var taken = Claimed(plan.Rows, target);
        var onDisk = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        var moving = Moving(plan.Rows);
        string name;
        int n = 2;
        do
        {
            name = $"{body} ({n++}){extension}";
        }
        while (taken.Contains(NameRules.Key(target.Item.Folder, name))
            || IsTaken(target, name, fs, onDisk, moving));
        target.NewName = name;
        return Checked(plan.Rows, fs);
    }

    /// <summary>The characters Windows does not allow are taken out of the row's name.</summary>
    public static RenamePlan RemoveCharacter(RenamePlan plan, int row, IFileSystem fs)
    {
        plan.Rows[row].NewName = NameRules.Clean(plan.Rows[row].NewName);
        return Checked(plan.Rows, fs);
    }

    /// <summary>Every problem worked out again for the rows as they stand.</summary>
    public static RenamePlan Recheck(RenamePlan plan, IFileSystem fs) => Checked(plan.Rows, fs);

    /// <summary>Rows with a problem, and the files kept with them, are left out of the run.</summary>
    public static RenamePlan SkipProblems(RenamePlan plan, IFileSystem fs)
    {
        foreach (var row in plan.Rows)
            if (row.Problem != ProblemKind.None)
                row.Skipped = true;
        return Checked(plan.Rows, fs);
    }

    private static RenamePlan Checked(IReadOnlyList<PlanRow> rows, IFileSystem fs)
    {
        // A file kept with a main file follows the main row's new base name, and is skipped with it.
        foreach (var row in rows.Where(r => r.MainRow >= 0))
        {
            var main = rows[row.MainRow];
            row.NewName = NameRules.Split(main.NewName, main.Item).Body + row.Item.Extension;
            row.Skipped |= main.Skipped;
        }
        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows.Where(r => !r.Skipped))
        {
            string key = NameRules.Key(row.Item.Folder, row.NewName);
            counts[key] = counts.GetValueOrDefault(key) + 1;
        }
        var onDisk = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        var moving = Moving(rows);
        foreach (var row in rows)
        {
            row.Unchanged = string.Equals(row.NewName, row.Item.Name, StringComparison.Ordinal);
            var (problem, text, fix) = row.Skipped || row.Unchanged
                ? (ProblemKind.None, string.Empty, RowFix.None)
                : Check(row, fs, counts, onDisk, moving);
            row.Problem = problem;
            row.ProblemText = text;
            row.Fix = fix;
        }
        return new RenamePlan(rows);
    }

    private static (ProblemKind, string, RowFix) Check(PlanRow row, IFileSystem fs,
        Dictionary<string, int> counts, Dictionary<string, HashSet<string>> onDisk, HashSet<string> moving)
    {
        string name = row.NewName;
        if (!DiskFacts.Exists(fs, row.Item.FullPath))
            return (ProblemKind.Missing, NameRules.MissingText, RowFix.None);
        if (NameRules.Split(name, row.Item).Body.Length == 0)
            return (ProblemKind.EmptyName, NameRules.EmptyText, RowFix.None);
        if (NameRules.InvalidCharacterText(name) is { } invalid)
            return (ProblemKind.InvalidCharacter, invalid, RowFix.RemoveCharacter);
        if (NameRules.ReservedNameIn(name) is { } reserved)
            return (ProblemKind.ReservedName, $"Windows keeps the name {reserved} for itself.", RowFix.None);
        if (NameRules.EndsWithSpaceOrDot(name))
            return (ProblemKind.EndsWithSpaceOrDot, NameRules.EndsWithText, RowFix.RemoveCharacter);
        if (row.NewPath.Length > NameRules.MaxPath)
            return (ProblemKind.PathTooLong, NameRules.TooLongText, RowFix.None);
        if (counts.GetValueOrDefault(NameRules.Key(row.Item.Folder, name)) > 1)
            return (ProblemKind.DuplicateInList, NameRules.DuplicateText, RowFix.AddNumber);
        if (IsTaken(row, name, fs, onDisk, moving))
            return (ProblemKind.NameTaken, NameRules.TakenText, RowFix.AddNumber);
        if (fs.IsInUse(row.Item.FullPath))
            return (ProblemKind.InUse, NameRules.InUseText, RowFix.CheckAgain);
        if (fs.IsReadOnly(row.Item.FullPath))
            return (ProblemKind.ReadOnly, NameRules.ReadOnlyText, RowFix.None);
        return (ProblemKind.None, string.Empty, RowFix.None);
    }

    /// <summary>
    /// Whether something in the folder already has the name, other than the item itself and a file
    /// that another row moves away, so swaps and chains are allowed. Case is ignored, as on Windows.
    /// </summary>
    private static bool IsTaken(PlanRow row, string name, IFileSystem fs,
        Dictionary<string, HashSet<string>> onDisk, HashSet<string> moving)
    {
        string key = NameRules.Key(row.Item.Folder, name);
        if (string.Equals(key, NameRules.Key(row.Item.Folder, row.Item.Name), StringComparison.OrdinalIgnoreCase)
            || moving.Contains(key))
            return false;
        if (!onDisk.TryGetValue(row.Item.Folder, out var names))
        {
            try
            {
                names = new HashSet<string>(fs.NamesIn(row.Item.Folder), StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex) when (DiskFacts.IsFileError(ex))
            {
                names = new HashSet<string>();
            }
            onDisk[row.Item.Folder] = names;
        }
        return names.Contains(name);
    }

    /// <summary>The old names of the rows that move away; a skipped or unchanged row keeps its name.</summary>
    private static HashSet<string> Moving(IEnumerable<PlanRow> rows) =>
        new(rows.Where(r => !r.Skipped && !string.Equals(r.NewName, r.Item.Name, StringComparison.Ordinal))
            .Select(r => NameRules.Key(r.Item.Folder, r.Item.Name)), StringComparer.OrdinalIgnoreCase);

    /// <summary>The new names the other rows take.</summary>
    private static HashSet<string> Claimed(IEnumerable<PlanRow> rows, PlanRow except) =>
        new(rows.Where(r => r != except && !r.Skipped).Select(r => NameRules.Key(r.Item.Folder, r.NewName)),
            StringComparer.OrdinalIgnoreCase);
}
