namespace Nameplate.Core.Renaming;

/// <summary>
/// The options that change how renaming behaves <em>as a whole</em>, before
/// any step is involved.
/// </summary>
/// <remarks>
/// A record, not a mutable bag: changing one option means making a new value
/// and handing that to its owner.
/// </remarks>
/// <param name="KeepMatchingTogether">Keep matching items renamed in step; on by default.</param>
/// <param name="ChangeExtension">Let the steps change the ending too.</param>
/// <param name="RenameFolders">Rename folders as well as files.</param>
/// <param name="ShowHidden">Include hidden items.</param>
public sealed record RenameOptions(
    bool KeepMatchingTogether = true,
    bool ChangeExtension = false,
    bool RenameFolders = false,
    bool ShowHidden = false);
