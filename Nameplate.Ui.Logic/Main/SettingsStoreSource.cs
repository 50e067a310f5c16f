using Nameplate.Core.Execution;
using Nameplate.Core.Renaming;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// The settings kept in Core's <see cref="SettingsStore"/>. The store has no key for similar
/// names, so that choice keeps the interface's defaults.
/// </summary>
public sealed class SettingsStoreSource : ISettingsSource
{
    private readonly SettingsStore _store;

    public SettingsStoreSource(SettingsStore store) => _store = store;

    public (RenameOptions Options, bool ExplorerMenu) Load() => _store.Load();

    public bool Save(RenameOptions options, bool explorerMenu) => _store.Save(options, explorerMenu);
}
