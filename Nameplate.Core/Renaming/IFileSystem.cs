/*
 * Lists the file operations the renaming code needs: existence checks, folder listings with hidden
 * and recursive options, read-only and in-use tests, and moves.
 */
namespace Nameplate.Core.Renaming;

public interface IFileSystem
{
    bool FileExists(string path);

    bool DirectoryExists(string path);

    IReadOnlyList<string> NamesIn(string folder);

    IReadOnlyList<string> FilesIn(string folder, bool recursive, bool includeHidden);

    bool HasSubfolders(string folder);

    bool IsReadOnly(string path);

    bool IsInUse(string path);

    void Move(string from, string to);
}
