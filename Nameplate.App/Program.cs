/*
 * Keeps one instance running. A later launch hands its paths to the first over a named pipe within
 * five seconds, or activates it when it has no paths, and starts its own app if that fails.
 */
using System.Windows;
using Nameplate.Ui.Logic.Startup;
using Mutex = System.Threading.Mutex;

namespace Nameplate.App;

public static class Program
{
	[STAThread]
	public static int Main(string[] args)
	{
		using var guard = new Mutex(true, Platform.SingleInstance.MutexName, out var first);
		if (!first)
		{
			if (args.Length > 0 && PathHandOff.TrySend(PathHandOff.PipeName(Core.Product.Current.Slug), args, TimeSpan.FromSeconds(5))) return 0;
			if (args.Length == 0 && Platform.SingleInstance.ActivateOther()) return 0;
		}
		return new App().Start(args);
	}
}
