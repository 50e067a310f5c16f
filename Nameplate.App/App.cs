/*
 * Starts the WPF application and wires crash logging. It builds one engine, settings, presets and
 * main model, offers to recover an unfinished batch, then opens the main window and runs the
 * dispatcher loop. Meanwhile a named pipe takes paths from later launches and, on the UI thread,
 * either adds them to the newest open window or opens a new window sharing the same engine,
 * settings and presets.
 */
using System.Windows;
using System.Windows.Threading;
using Nameplate.App.Platform;
using Nameplate.App.Windows;
using Nameplate.Core;
using Nameplate.Core.Diagnostics;
using Nameplate.Core.Execution;
using Nameplate.Core.Renaming;
using Nameplate.Ui.Logic;
using Nameplate.Ui.Logic.Main;
using Nameplate.Ui.Logic.Startup;


namespace Nameplate.App;

public sealed class App : Application
{
	static readonly CancellationTokenSource Closing = new();
	static AppLog? _log;
	/// <summary>
	/// Created on first use, so the crash handlers and every later caller write to one log file.
	/// </summary>
	public static AppLog Log => _log ??= new(AppLog.DefaultPath);
	public static string CrashHeading => Product.Current.Name + " hit an unexpected error";
	/// <summary>
	/// Counts dispatcher exceptions for OnUnhandled; only the first three are swallowed.
	/// </summary>
	int _crashes;

	public static void ResolveTheme()
	{
		Theme.SetMode(ThemePalette.Resolve(ThemeChoice.FollowWindows, SystemTheme.AppsUseLightTheme()));
	}

	internal int Start(string[] args)
	{
		ShutdownMode = ShutdownMode.OnMainWindowClose;
		DispatcherUnhandledException += OnUnhandled;
		AppDomain.CurrentDomain.UnhandledException += (_, e) =>
		{
			if (e.ExceptionObject is Exception exception) Log.Error("app.crash", exception);
		};
		var version = Product.Current.Version;
		Log.Info("app.start", ("major", version.Major), ("minor", version.Minor), ("patch", version.Build), ("args", args.Length));
		ResolveTheme();
		SystemTheme.Listen();
		var engine = new Engine();
		var settingsFile = new SettingsStoreSource(new(SettingsStore.DefaultFile));
		var settings = new SettingsModel(settingsFile, on => ExplorerMenu.Set(on));
		ExplorerMenu.Set(settings.ExplorerMenu);
		var presets = new PresetsModel(new PresetStoreSource(new(PresetStore.DefaultFile)));
		var model = new MainModel(engine, settings.Options, settingsFile);
		// Explicit shutdown while the recovery prompt runs, so a window closing before the main
		// window exists cannot end the process.
		ShutdownMode = ShutdownMode.OnExplicitShutdown;
		var unfinished = AskAboutUnfinished(engine);
		var window = new MainWindow(model, settings, presets, args);
		if (unfinished != null) window.ShowWhenOpen(unfinished);
		MainWindow = window;
		// From here the app ends only when the last window closes, so windows opened by hand-off
		// keep it alive after the main window closes.
		ShutdownMode = ShutdownMode.OnLastWindowClose;
		// Gets the launch time only when this process was started with paths; JoinsNewestWindow
		// then decides whether incoming paths join the newest window.
		var router = new HandOffRouter(args.Length == 0 ? null : DateTime.UtcNow);
		var newest = window;
		var newestOpen = true;
		window.Closed += (_, _) => newestOpen = false;
		// The callback fires off the UI thread, so its work is queued to the dispatcher.
		var pipe = PathHandOff.Listen(PathHandOff.PipeName(Product.Current.Slug), paths => Dispatcher.BeginInvoke(() =>
		{
			Log.Info("handoff.received", ("paths", paths.Count));
			if (router.JoinsNewestWindow(DateTime.UtcNow) && newestOpen)
			{
				var target = newest;
				// A window not yet loaded takes the paths once its Loaded event fires.
				if (target.IsLoaded) target.AddPaths(paths);
				else target.Loaded += (_, _) => target.AddPaths(paths);
				target.Activate();
				return;
			}
			var fresh = new MainWindow(new(engine, settings.Options, settingsFile), settings, presets, paths);
			newest = fresh;
			newestOpen = true;
			// Clears the flag only if this window is still the newest, so closing an older window
			// leaves a newer one as the target.
			fresh.Closed += (_, _) => { if (newest == fresh) newestOpen = false; };
			fresh.Show();
			fresh.Activate();
		}));
		// Listen may return null, and the pipe is disposed even if the loop throws.
		try
		{
			var code = Run(window);
			Closing.Cancel();
			Log.Info("app.exit", ("code", code));
			return code;
		}
		finally { pipe?.Dispose(); }
	}

	static NoticeText? AskAboutUnfinished(INameplateEngine engine)
	{
		var batch = engine.Unfinished();
		if (batch == null) return null;
		Log.Info("recovery.asked", ("moves", batch.Moves.Count));
		var choices = RecoveryTexts.Choices(batch);
		var index = Messages.Choose(null, PopupKind.Warning, RecoveryTexts.HeadingFor(batch), RecoveryTexts.Text(batch), "Close", choices.Select(c => c.Option).ToArray());
		// An index outside the choices, such as Close, means the user declined, so nothing is
		// recovered and no notice is shown.
		if (index < 0 || index >= choices.Count) return null;
		var choice = choices[index].Choice;
		var result = engine.Recover(batch.Id, choice);
		Log.Info("recovery.answered", ("choice", (int)choice), ("done", result.Done), ("failed", result.Failed.Count));
		return RecoveryTexts.Result(choice, result);
	}

	void OnUnhandled(object sender, DispatcherUnhandledExceptionEventArgs e)
	{
		Log.Error("app.unhandled", e.Exception);
		_crashes++;
		// From the fourth exception on, the event stays unhandled so WPF ends the app instead of
		// showing the dialog again.
		if (_crashes > 3) return;
		e.Handled = true;
		Messages.Error(MainWindow, CrashHeading, $"Close {Product.Current.Name} and start it again. If it happens again, send the diagnostic log to support@brightfold.example. It holds no file names or text you typed.", $"Diagnostic log: {Log.FilePath}");
	}
}
