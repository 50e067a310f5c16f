using System.Collections.Generic;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// Where a person's presets live and how they are read back.
/// </summary>
public interface IPresetSource
{
    /// <summary>Best effort — a missing, empty or unreadable file yields the default and no error.</summary>
    IReadOnlyList<Preset> Load();

    /// <summary>Writes the presets, or returns <see langword="false"/> without raising.</summary>
    bool Save(IReadOnlyList<Preset> presets);
}

/// <summary>
/// What about a pass's list or order changed.
/// </summary>
public enum ModelChange
{
    /// <summary>Passes or steps were added, removed or reordered.</summary>
    Structure,

    /// <summary>A pass took on or lost its plan.</summary>
    Plan,

    /// <summary>Only an individual step's values changed.</summary>
    Edit
}
