using System.Diagnostics;
using System.Runtime.InteropServices;
using Nameplate.Core;

namespace Nameplate.App.Platform;

public static class SingleInstance
{
	const int SwRestore = 9;

	// Local names live in the user's own session, and the user name keeps two people on one
	// session apart, the same way the hand-off pipe is named.
	public static string MutexName => $@"Local\{Product.Current.Slug}.{Environment.UserName}.instance";

	// Brings the running instance's main window to the front, restoring it when it is minimized.
	// Returns false when no such window was found or Windows refused the switch, so the caller
	// can open its own window instead.
	public static bool ActivateOther()
	{
		using var current = Process.GetCurrentProcess();
		foreach (var other in Process.GetProcessesByName(current.ProcessName))
		{
			using (other)
			{
				// Another session's windows are out of reach, and a process still starting up has
				// no main window yet.
				if (other.Id == current.Id || other.SessionId != current.SessionId) continue;
				var window = other.MainWindowHandle;
				if (window == IntPtr.Zero) continue;
				if (IsIconic(window)) ShowWindow(window, SwRestore);
				if (SetForegroundWindow(window)) return true;
			}
		}
		return false;
	}

	[DllImport("user32.dll")]
	static extern bool SetForegroundWindow(IntPtr window);

	[DllImport("user32.dll")]
	static extern bool ShowWindow(IntPtr window, int command);

	[DllImport("user32.dll")]
	static extern bool IsIconic(IntPtr window);
}
