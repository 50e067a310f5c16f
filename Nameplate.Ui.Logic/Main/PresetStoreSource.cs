using System.Collections.Generic;
using System.Linq;
using Nameplate.Core.Execution;
using Nameplate.Core.Renaming;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// The presets kept in Core's <see cref="PresetStore"/>, whose (name, steps) entries become
/// <see cref="Preset"/>s and back.
/// </summary>
public sealed class PresetStoreSource : IPresetSource
{
    private readonly PresetStore _store;

    public PresetStoreSource(PresetStore store) => _store = store;

    public IReadOnlyList<Preset> Load() => _store.Load().Select(p => new Preset(p.name, p.steps)).ToList();

    public bool Save(IReadOnlyList<Preset> presets) =>
        _store.Save(presets.Select(p => (p.Name, (IReadOnlyList<Step>?)p.Steps)).ToList());
}
