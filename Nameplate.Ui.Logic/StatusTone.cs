namespace Nameplate.Ui.Logic;

/// <summary>
/// The state a status cell is showing, named once so every shell colours the same state the same
/// way. Each shell owns its own colours.
/// </summary>
public enum StatusTone
{
    /// <summary>Nothing to report.</summary>
    Neutral,

    /// <summary>Work in progress.</summary>
    Info,

    /// <summary>Something deserving a look.</summary>
    Warning,

    /// <summary>The checker's state.</summary>
    Qc,

    /// <summary>Finished without a problem.</summary>
    Good,

    /// <summary>Could not, or did not happen.</summary>
    Bad,
}
