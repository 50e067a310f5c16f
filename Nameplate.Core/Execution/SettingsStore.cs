using System.Text.Json;
using System.Text.Json.Nodes;
using Nameplate.Core.Renaming;

namespace Nameplate.Core.Execution;

/// <summary>
/// Keeps the choices that were taken the last time the program ran: whether matching files are renamed
/// together, whether the extension may change, whether folders are renamed, whether hidden files are shown,
/// and whether the Explorer menu is offered. A small file, <c>settings.json</c>, read back on the next run
/// and ignored when it is missing or does not read. Written whole or not at all, so a break in the middle
/// of a write cannot leave a file that does not read.
/// </summary>
public sealed class SettingsStore
{
    public SettingsStore(string file)
    {
        this.File = file ?? throw new ArgumentNullException(nameof(file));
    }

    /// <summary>The settings file.</summary>
    public string File { get; }

    /// <summary>The settings file in the user's application-data folder.</summary>
    public static string DefaultFile
    {
        get
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dalvoto Labs", Product.Current.Name, "settings.json");
        }
    }

    /// <summary>
    /// Reads the saved choices and whether the Explorer menu is offered. An unreadable file (not there, cut
    /// off, or changed by hand) gives the starting choices. Cannot fail.
    /// </summary>
    public (RenameOptions Options, bool ExplorerMenu) Load()
    {
        // These starting choices keep matching files together, keep extensions, leave folders
        // alone and hide hidden files; the Explorer menu defaults to on.
        var fallback = new RenameOptions(true, false, false, false);
        JsonObject? root;
        try
        {
            if (!System.IO.File.Exists(this.File)) return (fallback, true);
            // Property names are case-insensitive, so a file edited by hand with other casing
            // still reads; JSON that is not an object becomes null and gives the defaults.
            root = JsonNode.Parse(System.IO.File.ReadAllText(this.File), new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
        }
        catch (Exception ex) when (StoreErrors.IsReadError(ex))
        {
            return (fallback, true);
        }
        if (root is null) return (fallback, true);
        // A key that is missing or not a boolean falls back to the starting choice on its own, so
        // one bad entry does not reset the others.
        bool Get(string name, bool fb) => StepJson.Flag(root, name, fb, out var r) ? r : fb;
        return (new RenameOptions(
            Get("keepMatchingTogether", fallback.KeepMatchingTogether),
            Get("changeExtension", fallback.ChangeExtension),
            Get("renameFolders", fallback.RenameFolders),
            Get("showHidden", fallback.ShowHidden)), Get("explorerMenu", true));
    }

    /// <summary>Records the choices of this run so the next one starts with them, and whether the Explorer menu is offered. Returns whether the save reached the disk; a failure leaves the old choices and changes nothing.</summary>
    public bool Save(RenameOptions options, bool explorerMenu)
    {
        if (options is null)
        {
            return false;
        }
        var root = new JsonObject
        {
            ["keepMatchingTogether"] = options.KeepMatchingTogether,
            ["changeExtension"] = options.ChangeExtension,
            ["renameFolders"] = options.RenameFolders,
            ["showHidden"] = options.ShowHidden,
            ["explorerMenu"] = explorerMenu
        };
        try
        {
            // Indented output keeps the file readable when edited by hand; Load accepts it either
            // way.
            AtomicFile.Write(this.File, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            return true;
        }
        catch (Exception ex) when (StoreErrors.IsWriteError(ex))
        {
            return false;
        }
    }
}

/// <summary>Which exceptions mean a small option file could not be read or written.</summary>
internal static class StoreErrors
{
    public static bool IsWriteError(Exception ex) =>
        ex is IOException or UnauthorizedAccessException or NotSupportedException or ArgumentException or System.Security.SecurityException;

    public static bool IsReadError(Exception ex) =>
        ex is JsonException || IsWriteError(ex);
}
