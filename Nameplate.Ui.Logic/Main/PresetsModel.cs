using Nameplate.Core.Renaming;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// The presets window's list: save, rename and delete, on top of <see cref="IPresetSource"/>, which
/// says only how they are kept.
/// <para>
/// A preset is a set of rules, and saving one keeps the rules exactly as they are.
/// </para>
/// </summary>
public sealed class PresetsModel
{
    private readonly IPresetSource _source;
    private readonly List<Preset> _presets;

    public PresetsModel(IPresetSource source)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
        _presets = [.. _source.Load()];
    }

    /// <summary>The presets, in the order they are shown.</summary>
    public IReadOnlyList<Preset> Presets => _presets;

    /// <summary>Whether the last change made here was saved.</summary>
    public bool LastSaveWorked { get; private set; } = true;

    /// <summary>The window's own words, so the tests can pin them.</summary>
    public const string SaveText = "Save these rules as a preset";
    public const string ManageText = "Manage presets";
    public const string ClearText = "Clear rules";

    public static string StepCountText(Preset preset) => Words.Count((preset ?? throw new ArgumentNullException(nameof(preset))).Steps.Count, "rule", "rules");

    /// <summary>
    /// The reason a name cannot be used, or <c>null</c> when it can. <paramref name="renaming"/> is
    /// the preset whose name is being changed: renaming one to what it already is is not a clash.
    /// </summary>
    public string? CheckName(string? name, string? renaming = null)
    {
        // Names are trimmed before checking, matching Preset, which stores the trimmed name.
        var n = (name ?? string.Empty).Trim();
        if (n.Length == 0) return "Type a name for the preset.";
        // Compared without regard to case, because Windows also treats two names that differ only
        // in case as the same file, which is the limit this whole program works within.
        if (_presets.Any(p => string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase) && !string.Equals(p.Name, renaming, StringComparison.OrdinalIgnoreCase)))
            return $"A preset named {n} is already saved. Type another name.";
        return null;
    }

    /// <summary>Saves these rules under <paramref name="name"/>. A preset with no rules, or a name already in use, saves nothing.</summary>
    public bool Save(string? name, IReadOnlyList<Step>? steps)
    {
        // The name is checked with no preset excluded, so saving under an existing name is refused
        // rather than replacing it.
        if (CheckName(name) is not null || steps is null || steps.Count == 0) return false;
        // The rules are copied into a new list so later edits to the rule list do not change the
        // saved preset.
        _presets.Add(new Preset(name!, [.. steps]));
        return Store();
    }

    public bool Rename(string? name, string? newName)
    {
        var i = IndexOf(name);
        // The new name is checked against every preset except the one named here, compared without
        // case.
        if (i < 0 || CheckName(newName, name) is not null) return false;
        // A new Preset replaces the old one in the same place, keeping the order shown and sharing
        // the same rules list.
        _presets[i] = new Preset(newName!, _presets[i].Steps);
        return Store();
    }

    public bool Delete(string? name)
    {
        var i = IndexOf(name);
        if (i < 0) return false;
        _presets.RemoveAt(i);
        return Store();
    }

    /// <summary>The rules a preset has, for putting back into the rule list.</summary>
    public IReadOnlyList<Step>? StepsOf(string? name)
    {
        var i = IndexOf(name);
        return i < 0 ? null : _presets[i].Steps;
    }

    /// <summary>Asked before a preset is deleted: naming what goes, and that nothing on disk is touched.</summary>
    public static (string Heading, string Text, string DeleteWord, string KeepWord) DeleteQuestion(string name) =>
        ($"Delete the preset {name}?", "Its rules are removed from the Presets menu. Your files are not changed.", "Delete preset", "Keep it");

    /// <summary>
    /// The lookup trims and ignores case the same way as CheckName, so a name that passes the check
    /// is also one this can find.
    /// </summary>
    private int IndexOf(string? name) => _presets.FindIndex(p => string.Equals(p.Name, (name ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));

    private bool Store()
    {
        // The whole list is saved on every change; on failure the change still stands in memory
        // and only this flag records it.
        LastSaveWorked = _source.Save(_presets);
        return LastSaveWorked;
    }
}

/// <summary>
/// Where settings are kept between runs: the rename options, and whether the Explorer entry is
/// in place, told apart so the entry can be off while the options are not.
/// </summary>
public interface ISettingsSource
{
    (RenameOptions Options, bool ExplorerMenu) Load();

    /// <summary>Whether everything was saved.</summary>
    bool Save(RenameOptions options, bool explorerMenu);

    // Defaults, so that a source written without these keeps compiling: similar names read as on,
    // and saving that choice reports that it was not kept.

    /// <summary>Whether similar names may be joined.</summary>
    public bool LoadSimilarNames() => true;

    /// <summary>Whether the choice was saved; <c>false</c> for a source that cannot keep it.</summary>
    public bool SaveSimilarNames(bool similar) => false;
}

/// <summary>
/// A named collection of rules, shown on the Presets menu.
/// </summary>
public sealed class Preset
{
    public Preset(string name, IReadOnlyList<Step> steps)
    {
        // A blank or whitespace-only name throws here, so callers check with CheckName first.
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("A preset needs a name.", nameof(name));
        Name = name.Trim();
        Steps = steps ?? throw new ArgumentNullException(nameof(steps));
    }

    public string Name { get; }
    public IReadOnlyList<Step> Steps { get; }
}

/// <summary>
/// One entry on the Add a step menu: a kind of rule, the word for it there, and the short note
/// that tells it apart.
/// </summary>
public sealed class StepMenuEntry
{
    internal StepMenuEntry(StepKind kind, string title, string description)
    {
        Kind = kind;
        Title = title;
        Description = description;
    }

    public StepKind Kind { get; }
    public string Title { get; }
    public string Description { get; }
}

/// <summary>One answer to a question, for the words to print and the value behind them.</summary>
public sealed class Choice<T>
{
    internal Choice(T value, string label)
    {
        Value = value;
        Label = label;
    }

    public T Value { get; }
    public string Label { get; }

    public override string ToString() => Label;
}
