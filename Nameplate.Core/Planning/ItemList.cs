using Nameplate.Core.Renaming;

namespace Nameplate.Core.Planning;

/// <summary>Dropped or chosen paths turned into the list of items.</summary>
public static class ItemList
{
    /// <summary>
    /// A file is one item; a folder gives its files, or itself when folders are renamed. Missing
    /// paths are left out, and a path listed twice, in any case, comes once.
    /// </summary>
    public static IReadOnlyList<FileItem> Expand(IEnumerable<string> paths, bool includeSubfolders,
        IFileSystem fs, RenameOptions options)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var items = new List<FileItem>();
        void Add(string path, bool isFolder)
        {
            if (seen.Add(path))
                items.Add(new FileItem(path, isFolder));
        }
        foreach (string path in paths)
        {
            if (fs.FileExists(path))
                Add(path, false);
            else if (fs.DirectoryExists(path) && options.RenameFolders)
                Add(path, true);
            else if (fs.DirectoryExists(path))
                foreach (string file in fs.FilesIn(path, includeSubfolders, options.ShowHidden))
                    Add(file, false);
        }
        return items;
    }
}
