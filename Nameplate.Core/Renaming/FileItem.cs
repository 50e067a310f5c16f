namespace Nameplate.Core.Renaming;

/// <summary>
/// One file or folder the app is working on.  Only the full path is stored;
/// the name, folder and ending are carved off it, so nothing is stored twice
/// to fall out of sync.
/// </summary>
public sealed class FileItem
{
    public FileItem(string fullPath, bool isFolder = false)
    {
        if (string.IsNullOrWhiteSpace(fullPath))
            throw new ArgumentException("A path is needed.", nameof(fullPath));
        FullPath = fullPath;
        IsFolder = isFolder;
    }

    public string FullPath { get; }

    public bool IsFolder { get; }

    /// <summary>
    /// Trailing separators are trimmed first, so "C:\Photos\" gives "Photos" rather than an empty
    /// name.
    /// </summary>
    public string Name => Path.GetFileName(FullPath.TrimEnd('\\', '/'));

    public string Folder => Path.GetDirectoryName(FullPath.TrimEnd('\\', '/')) ?? string.Empty;

    /// <summary>
    /// The ending with its dot; empty for folders and for names whose only
    /// dot is the first character.
    /// </summary>
    public string Extension
    {
        get
        {
            if (IsFolder) return string.Empty;
            // A result above zero skips names like ".gitignore", which then have no ending. For
            // "a.tar.gz" the ending is ".gz".
            if (Name.LastIndexOf('.') > 0) return Path.GetExtension(Name);
            return string.Empty;
        }
    }

    /// <summary>
    /// This strips exactly the ending's length, so "a.tar.gz" gives "a.tar".
    /// </summary>
    public string BaseName =>
        Extension.Length != 0 ? Name.Substring(0, Name.Length - Extension.Length) : Name;

    public override string ToString() => FullPath;
}
