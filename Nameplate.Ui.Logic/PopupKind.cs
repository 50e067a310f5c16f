namespace Nameplate.Ui.Logic;

/// <summary>
/// What a popup says happened, plus <see cref="Information"/> for a plain statement that is neither
/// a success nor a problem.
/// </summary>
public enum PopupKind
{
    /// <summary>
    /// The default value of the enum, so an unset kind reads as a plain statement.
    /// </summary>
    Information,

    /// <summary>Something is asking before going ahead.</summary>
    Question,

    /// <summary>
    /// Success, Warning and Error are what a notice says happened; Question is kept for popups that
    /// ask before going ahead.
    /// </summary>
    Success,

    Warning,

    Error
}

/// <summary>
/// What a popup's button stands for — fixed by name rather than by where the button sits.
/// </summary>
public enum PopupRole
{
    /// <summary>An ordinary answer: Close, Finish or Continue.</summary>
    Normal,

    /// <summary>The answer a person who just wants to get on with it should pick.</summary>
    Recommended,

    /// <summary>The way out — Cancel, No and the close cross.</summary>
    Cancel,

    /// <summary>A reply that gives something up or discards it.</summary>
    Destructive
}
