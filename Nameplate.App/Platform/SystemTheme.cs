using System.IO;
using System.Security;
using System.Windows;
using Microsoft.Win32;
using Nameplate.App.Windows;

namespace Nameplate.App.Platform;

public static class SystemTheme
{
	const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
	static (int? Light, bool HighContrast) _seen;

	// Raised on the UI thread after the open windows took the new theme. Brushes a window handed
	// to its own elements keep the old colors until the window redraws them here.
	public static event EventHandler? Changed;

	// 1 when Windows gives apps the light theme, 0 for dark, null when the setting cannot be read.
	public static int? AppsUseLightTheme()
	{
		try
		{
			using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
			return key?.GetValue("AppsUseLightTheme") is int value ? value : null;
		}
		catch (Exception e) when (e is SecurityException or UnauthorizedAccessException or IOException) { return null; }
	}

	public static void Listen()
	{
		_seen = (AppsUseLightTheme(), Theme.HighContrast);
		// Windows announces a light or dark switch as a General preference change. WPF updates
		// its high contrast flag in its own handler of the same broadcast, so its change event is
		// followed as well: whichever arrives after the flag changed does the re-theme.
		SystemEvents.UserPreferenceChanged += (_, e) =>
		{
			if (e.Category is UserPreferenceCategory.General or UserPreferenceCategory.Accessibility or UserPreferenceCategory.Color or UserPreferenceCategory.VisualStyle)
				Application.Current?.Dispatcher.InvokeAsync(Refresh);
		};
		SystemParameters.StaticPropertyChanged += (_, e) =>
		{
			if (e.PropertyName == nameof(SystemParameters.HighContrast)) Application.Current?.Dispatcher.InvokeAsync(Refresh);
		};
	}

	static void Refresh()
	{
		// Many unrelated settings arrive as General, so nothing is redrawn unless the light or
		// dark setting or high contrast actually changed.
		var now = (AppsUseLightTheme(), Theme.HighContrast);
		if (now == _seen) return;
		_seen = now;
		App.ResolveTheme();
		// Frameless windows, such as notices, never had a title bar, so they do not get one now.
		foreach (Window window in Application.Current.Windows)
			Theme.Apply(window, window.WindowStyle != WindowStyle.None);
		Changed?.Invoke(null, EventArgs.Empty);
	}
}
