using Nameplate.Core.Renaming;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// One setting the settings window shows: its name and the sentence under it.
/// </summary>
public sealed class SettingRow
{
    internal SettingRow(SettingKey key, string title, string hint)
    {
        Key = key;
        Title = title;
        Hint = hint;
    }

    public SettingKey Key { get; }
    public string Title { get; }
    public string Hint { get; }
}

/// <summary>
/// The plain choices in the settings window. Every choice saves as soon as it changes, so closing
/// the window afterwards leaves nothing unsaved.
/// <para>
/// The storage itself is behind <see cref="ISettingsSource"/>; this model only says what gets
/// saved and what the window shows.
/// </para>
/// </summary>
public sealed class SettingsModel
{
    private readonly ISettingsSource _source;
    private readonly Action<bool>? _explorer;

    public SettingsModel(ISettingsSource source, Action<bool>? explorer = null)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
        _explorer = explorer;
        (Options, ExplorerMenu) = _source.Load();
    }

    /// <summary>Raised after a rename option changes, so the rest of the app can update.</summary>
    public event EventHandler<RenameOptions>? OptionsChanged;

    /// <summary>The rename options the next rename uses.</summary>
    public RenameOptions Options { get; private set; }

    /// <summary>Whether the Explorer "Rename with Nameplate…" entry is in place.</summary>
    public bool ExplorerMenu { get; private set; }

    /// <summary>
    /// Whether the last choice made was saved. A failed save is remembered rather than shown
    /// mid-use — the choice still applies now — but the window can say so on request.
    /// </summary>
    public bool LastSaveWorked { get; private set; } = true;

    public bool Get(SettingKey key) => key switch
    {
        SettingKey.KeepTogether => Options.KeepMatchingTogether,
        SettingKey.ChangeExtension => Options.ChangeExtension,
        SettingKey.RenameFolders => Options.RenameFolders,
        SettingKey.ShowHidden => Options.ShowHidden,
        SettingKey.ExplorerMenu => ExplorerMenu,
        _ => throw new ArgumentOutOfRangeException(nameof(key)),
    };

    public void Set(SettingKey key, bool value)
    {
        // An unchanged value returns early, so nothing is saved and no event is raised for a
        // repeated choice.
        if (Get(key) == value) return;
        if (key == SettingKey.ExplorerMenu)
        {
            ExplorerMenu = value;
            // The Explorer entry is changed through the callback before saving; with no callback
            // only the stored flag changes.
            _explorer?.Invoke(value);
        }
        else
        {
            // Any key other than the first three falls to ShowHidden; ExplorerMenu never reaches
            // here, and Get has already thrown for unknown keys.
            Options = key switch
            {
                SettingKey.KeepTogether => Options with { KeepMatchingTogether = value },
                SettingKey.ChangeExtension => Options with { ChangeExtension = value },
                SettingKey.RenameFolders => Options with { RenameFolders = value },
                _ => Options with { ShowHidden = value },
            };
        }
        // Both parts are saved together on every change; a failed save is only recorded and the
        // new value stays in use.
        LastSaveWorked = _source.Save(Options, ExplorerMenu);
        // Only rename options raise the event, because the Explorer entry does not change what a
        // rename does.
        if (key != SettingKey.ExplorerMenu) OptionsChanged?.Invoke(this, Options);
    }

    /// <summary>The settings window's own words, so the tests can pin them.</summary>
    public const string Heading = "Settings";
    public const string Description = "Changes apply right away.";
    public const string SaveFailedText = "The change applies now but could not be saved for next time.";

    /// <summary>The right-click entry's name, with the product's name.</summary>
    public static string ExplorerEntryText => $"Rename with {Nameplate.Core.Product.Current.Name}";

    /// <summary>
    /// Zero gets its own wording so the line never reads "0 renames kept".
    /// </summary>
    public static string HistoryLine(int renames) => renames switch
    {
        1 => "1 rename kept. It stays until you clear it.",
        0 => "No renames kept yet. Each rename is kept until you clear it.",
        _ => $"{renames} renames kept. They stay until you clear them.",
    };

    public static IReadOnlyList<SettingRow> Rows { get; } =
    [
        new(SettingKey.KeepTogether, "Keep matching files together", "A photo and its .xmp, or a video and its .srt, get the same new name."),
        new(SettingKey.ChangeExtension, "Change the extension too", "Off: .jpg, .pdf and other extensions are never changed."),
        new(SettingKey.RenameFolders, "Rename folders as well as files", "Off: folders in the list are opened and their files are renamed."),
        new(SettingKey.ShowHidden, "Show hidden files", "Off: hidden and system files are left out when a folder is added."),
        new(SettingKey.ExplorerMenu, "Right-click in File Explorer", $"Shows \"{ExplorerEntryText}\" when you right-click files or folders."),
    ];
}
