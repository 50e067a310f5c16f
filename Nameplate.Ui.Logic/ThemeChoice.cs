namespace Nameplate.Ui.Logic;

/// <summary>The theme chosen with the theme toggle.</summary>
public enum ThemeChoice { FollowWindows, Light, Dark }

/// <summary>
/// The theme a window is actually drawing — what <see cref="ThemeChoice.FollowWindows"/> resolves
/// to.
/// </summary>
public enum ThemeMode { Light, Dark }
