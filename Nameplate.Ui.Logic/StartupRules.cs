namespace Nameplate.Ui.Logic;

/// <summary>
/// Pure launch decisions, kept free of process and window state so they can be tested directly.
/// </summary>
public static class StartupRules
{
    /// <summary>
    /// True when a second launch asked for no folder while another instance is running, so the
    /// window already open serves it.
    /// </summary>
    public static bool HandOffToOpenWindow(bool otherRunning, string? folder) => otherRunning && string.IsNullOrWhiteSpace(folder);
}
