/*
 * Simulates a Windows-style file system in memory behind IFileSystem. Files and folders are stored
 * as normalized backslash paths in dictionaries that ignore case, with separate sets that flag
 * read-only, in-use and hidden paths. AddFile and AddFolder fill in the tree and create any
 * missing ancestor folders, so a later Move into those folders passes the parent check. Move runs
 * an optional injected failure and several checks before it renames anything, carries the flags
 * along, and records each successful move in order. The queries find direct children by comparing
 * each path's parent text with the folder.
 */
namespace Nameplate.Core.Renaming;

public sealed class MemoryFileSystem : IFileSystem
{
    private static readonly StringComparer Cmp = StringComparer.OrdinalIgnoreCase;

    /// <summary>
    /// Each key and its value are the same normalized path. Lookups ignore case, while the value
    /// keeps the casing that was stored last.
    /// </summary>
    private readonly Dictionary<string, string> _files = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _folders = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _readOnly = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _inUse = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _hidden = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Entries are appended only after a move has changed the state. A move that throws adds
    /// nothing.
    /// </summary>
    public List<(string From, string To)> Moves { get; } = new();

    /// <summary>
    /// Called with the normalized source and target before any other check. If it returns an
    /// exception, that exception is thrown and nothing changes.
    /// </summary>
    public Func<string, string, Exception?>? FailMove { get; set; }

    private static string Normalize(string path) => path.Replace('/', '\\').TrimEnd('\\');

    public MemoryFileSystem AddFile(string path, bool readOnly = false, bool inUse = false, bool hidden = false)
    {
        string p = Normalize(path);
        // Adding an existing path again replaces its stored casing. Passing false for a flag does
        // not clear a flag that is already set.
        _files[p] = p;
        AddParents(p);
        if (readOnly) _readOnly.Add(p);
        if (inUse) _inUse.Add(p);
        if (hidden) _hidden.Add(p);
        return this;
    }

    public MemoryFileSystem AddFolder(string path)
    {
        string p = Normalize(path);
        _folders[p] = p;
        AddParents(p);
        return this;
    }

    public void SetInUse(string path, bool inUse)
    {
        if (inUse) _inUse.Add(Normalize(path));
        else _inUse.Remove(Normalize(path));
    }

    public IReadOnlyList<string> AllFiles => _files.Values.OrderBy(p => p, Cmp).ToList();

    /// <summary>
    /// Path separators are converted so that Path.GetDirectoryName splits correctly on any host.
    /// The walk up stops at the first folder already known, or when no parent remains.
    /// </summary>
    private void AddParents(string p)
    {
        string? d = Path.GetDirectoryName(p.Replace('\\', Path.DirectorySeparatorChar))
            ?.Replace(Path.DirectorySeparatorChar, '\\').TrimEnd('\\');
        while (!string.IsNullOrEmpty(d) && !_folders.ContainsKey(d))
        {
            _folders[d] = d;
            d = Path.GetDirectoryName(d.Replace('\\', Path.DirectorySeparatorChar))
                ?.Replace(Path.DirectorySeparatorChar, '\\').TrimEnd('\\');
        }
    }

    private static string ParentOf(string p)
    {
        int i = p.LastIndexOf('\\');
        // A path with no backslash has an empty parent.
        return i < 0 ? string.Empty : p[..i];
    }

    private static string NameOf(string p)
    {
        int i = p.LastIndexOf('\\');
        return i < 0 ? p : p[(i + 1)..];
    }

    public bool FileExists(string path) => _files.ContainsKey(Normalize(path));
    public bool DirectoryExists(string path) => _folders.ContainsKey(Normalize(path));

    /// <summary>
    /// Files and folders are both listed, so a folder's name counts as taken. Only direct children
    /// are returned.
    /// </summary>
    public IReadOnlyList<string> NamesIn(string folder)
    {
        string f = Normalize(folder);
        return _files.Values.Concat(_folders.Values)
            .Where(p => Cmp.Equals(ParentOf(p), f))
            .Select(NameOf)
            .OrderBy(n => n, Cmp)
            .ToList();
    }

    /// <summary>
    /// In recursive mode the prefix includes the trailing backslash, so "C:\Photo" does not match
    /// "C:\Photos2\a.jpg".
    /// </summary>
    public IReadOnlyList<string> FilesIn(string folder, bool recursive, bool includeHidden)
    {
        string f = Normalize(folder);
        return _files.Values
            .Where(p => (recursive
                ? p.StartsWith(f + '\\', StringComparison.OrdinalIgnoreCase)
                : Cmp.Equals(ParentOf(p), f))
                && (includeHidden || !_hidden.Contains(p)))
            .OrderBy(p => p, Cmp)
            .ToList();
    }

    /// <summary>
    /// Only folders directly inside count, not deeper ones.
    /// </summary>
    public bool HasSubfolders(string folder)
    {
        string f = Normalize(folder);
        return _folders.Values.Any(p => Cmp.Equals(ParentOf(p), f));
    }

    public bool IsReadOnly(string path) => _readOnly.Contains(Normalize(path));
    public bool IsInUse(string path) => _inUse.Contains(Normalize(path));

    public void Move(string from, string to)
    {
        string a = Normalize(from);
        string b = Normalize(to);
        Exception? failure = FailMove?.Invoke(a, b);
        if (failure is not null) throw failure;
        if (_inUse.Contains(a))
            throw new IOException("The file is open in another program.");
        // A move to the same path in different case skips the clash check, so a case-only rename
        // works even though the target exists.
        if (!Cmp.Equals(a, b) && (_files.ContainsKey(b) || _folders.ContainsKey(b)))
            throw new IOException("A file with that name already exists.");
        if (!_folders.ContainsKey(ParentOf(b)))
            throw new DirectoryNotFoundException("The folder is missing.");

        // When a path is both a file and a folder, it is treated as a file.
        if (_files.ContainsKey(a))
        {
            _files.Remove(a);
            _files[b] = b;
            Move(_readOnly, a, b);
            Move(_hidden, a, b);
        }
        else if (_folders.ContainsKey(a))
        {
            // A folder move rewrites the folder itself and every file and subfolder under it,
            // keeping the original suffix after the new prefix; read-only and hidden flags go along.
            foreach (var dict in new[] { _files, _folders })
                foreach (string key in dict.Values
                    .Where(p => Cmp.Equals(p, a) || p.StartsWith(a + '\\', StringComparison.OrdinalIgnoreCase))
                    .ToList())
                {
                    // ToList takes a snapshot first, so entries can be removed and re-added while
                    // the loop runs.
                    dict.Remove(key);
                    // For example, moving "C:\A" to "C:\B" turns "C:\A\x\y.jpg" into
                    // "C:\B\x\y.jpg".
                    string moved = b + key[a.Length..];
                    dict[moved] = moved;
                    Move(_readOnly, key, moved);
                    Move(_hidden, key, moved);
                }
        }
        else throw new FileNotFoundException("The file is no longer there.", from);

        Moves.Add((a, b));
    }

    /// <summary>
    /// A flag moves only if the source had it. If the source had none, the target is left as it
    /// was.
    /// </summary>
    private static void Move(HashSet<string> set, string a, string b)
    {
        if (set.Remove(a))
            set.Add(b);
    }
}
