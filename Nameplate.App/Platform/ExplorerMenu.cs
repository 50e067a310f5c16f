using System.IO;
using System.Security;
using Microsoft.Win32;
using Nameplate.Core;
using Nameplate.Ui.Logic.Main;

namespace Nameplate.App.Platform;

public static class ExplorerMenu
{
	// Files take the entry under *, folders under Directory; both under the current user's
	// classes, so no administrator rights are needed.
	static readonly string[] Targets = { "*", "Directory" };

	public static void Set(bool on)
	{
		foreach (var target in Targets)
		{
			var path = $@"Software\Classes\{target}\shell\{Product.Current.Slug}";
			try
			{
				if (!on) Registry.CurrentUser.DeleteSubKeyTree(path, throwOnMissingSubKey: false);
				else if (Environment.ProcessPath is { } exe)
				{
					// Written on every start, so the command follows the program when it moves.
					using var key = Registry.CurrentUser.CreateSubKey(path);
					key.SetValue(string.Empty, SettingsModel.ExplorerEntryText);
					using var command = key.CreateSubKey("command");
					command.SetValue(string.Empty, $"\"{exe}\" \"%1\"");
				}
			}
			catch (Exception e) when (e is SecurityException or UnauthorizedAccessException or IOException)
			{
				App.Log.Warn("explorer.menu-failed", ("on", on ? 1 : 0), ("hresult", e.HResult));
			}
		}
	}
}
