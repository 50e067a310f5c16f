/*
 * Builds the About dialog in code: product heading, wordmark, version badge, an update check, web
 * links and a Close button. The check button runs UpdateCheck asynchronously, writes its text into
 * a status line, and shows a download button only when the result carries a link. Every link and
 * the download button open pages through OpenWeb, which checks the address with
 * UpdateCheck.SafeUrl and logs failures without the address.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Nameplate.Core;
using Nameplate.Core.Updates;

namespace Nameplate.App.Windows;

public sealed class AboutWindow : Window
{
	public const string FreeText = "Free for home and work. No account, no ads, and nothing is sent anywhere except when you click Check for updates.";
	readonly TextBlock _updateLine = new() { VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, Margin = new(10, 0, 0, 0) };
	readonly Button _download = Theme.SmallButton(UpdateCheck.DownloadText);
	/// <summary>
	/// Empty means no download is offered; it is set from each check result and read when the
	/// download button is clicked.
	/// </summary>
	string _downloadUrl = string.Empty;

	public AboutWindow(Window? owner)
	{
		var product = Product.Current;
		Title = Ui.Logic.PopupRules.Title("About");
		Icon = Icons.WindowIcon();
		Theme.Apply(this, titleBar: true);
		Owner = owner;
		// Without an owner the dialog stands alone, so it gets its own taskbar button and centers
		// on screen instead of on the owner.
		ShowInTaskbar = owner == null;
		WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
		ResizeMode = ResizeMode.NoResize;
		Width = 500;
		SizeToContent = SizeToContent.Height;
		var body = new StackPanel { Margin = new(24, 8, 24, 20) };
		var heading = new DockPanel();
		var icon = new Image { Source = ProductIcon.Tile(), Width = 44, Height = 44, Margin = new(0, 0, 14, 0) };
		DockPanel.SetDock(icon, Dock.Left);
		heading.Children.Add(icon);
		var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
		stack.Children.Add(new TextBlock { Text = product.Name, FontSize = 28, FontWeight = FontWeights.SemiBold, Foreground = Theme.Text });
		stack.Children.Add(Theme.Hint(product.Tagline));
		heading.Children.Add(stack);
		body.Children.Add(heading);
		// The second argument is true for dark mode or any high-contrast mode; only the light,
		// non-high-contrast case passes false.
		var wordmark = BrandMark.Wordmark(22, !(Theme.Mode == Ui.Logic.ThemeMode.Light && !Theme.HighContrast));
		wordmark.HorizontalAlignment = HorizontalAlignment.Left;
		wordmark.Margin = new(0, 14, 0, 0);
		wordmark.ToolTip = product.Name + " by Brightfold Studio";
		body.Children.Add(wordmark);
		var row = new WrapPanel { Margin = new(0, 14, 0, 0) };
		row.Children.Add(new Border { Background = Theme.Tint, CornerRadius = new(999), Padding = new(10, 3, 10, 3), VerticalAlignment = VerticalAlignment.Center, Child = new TextBlock { Text = "Version " + product.VersionText, FontFamily = Theme.MonoFont, Foreground = Theme.Accent } });
		var check = Theme.SmallButton(UpdateCheck.ButtonText);
		check.Margin = new(10, 0, 0, 0);
		check.Click += async (_, _) =>
		{
			// Disabled while the request runs, so repeated clicks cannot start overlapping checks.
			check.IsEnabled = false;
			_updateLine.Text = "Checking...";
			_updateLine.Foreground = Theme.Muted;
			var result = await new UpdateCheck().RunAsync(product);
			// Logs only two flags, 1 or 0, not the text or link of the result.
			App.Log.Info("update.check", ("problem", result.Problem ? 1 : 0), ("newer", result.LinkUrl.Length > 0 ? 1 : 0));
			_updateLine.Text = result.Text;
			// A problem shows in warning color, a newer version with a link in normal text, and an
			// up-to-date result in the good color.
			_updateLine.Foreground = result.Problem ? Theme.Warning : result.LinkUrl.Length > 0 ? Theme.Text : Theme.Good;
			_downloadUrl = result.LinkUrl;
			_download.Visibility = _downloadUrl.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
			check.IsEnabled = true;
		};
		row.Children.Add(check);
		body.Children.Add(row);
		var line = new DockPanel { Margin = new(0, 8, 0, 0) };
		_download.Visibility = Visibility.Collapsed;
		_download.Margin = new(10, 0, 0, 0);
		_download.Click += (_, _) => OpenWeb(_downloadUrl);
		DockPanel.SetDock(_download, Dock.Right);
		line.Children.Add(_download);
		_updateLine.Margin = new(0);
		line.Children.Add(_updateLine);
		body.Children.Add(line);
		var links = new WrapPanel { Margin = new(0, 10, 0, 0) };
		AddLink(links, "License", () => OpenWeb($"https://vendor.example/{product.Slug}-license"));
		AddLink(links, "Privacy", () => OpenWeb("https://vendor.example/privacy"));
		AddLink(links, "Help", () => OpenWeb(product.HelpPage));
		AddLink(links, "brightfold.example", () => OpenWeb(product.WebPage));
		var section = new StackPanel();
		// The free-use text is shown only for a product that is not paid.
		if (!product.Paid) section.Children.Add(new TextBlock { Text = FreeText, TextWrapping = TextWrapping.Wrap, Foreground = Theme.Text, LineHeight = 19 });
		section.Children.Add(links);
		body.Children.Add(new Border { Margin = new(0, 14, 0, 0), Child = Theme.Card(section) });
		body.Children.Add(new TextBlock { Text = $"© {DateTime.Now.Year} Brightfold Studio LLC.", Foreground = Theme.Muted, FontSize = 12, Margin = new(0, 14, 0, 0) });
		var close = Theme.Button("Close");
		close.IsCancel = true;
		// Being both cancel and default, Close answers both Escape and Enter.
		close.IsDefault = true;
		close.Click += (_, _) => Close();
		var buttons = new StackPanel { Orientation = Orientation.Horizontal };
		buttons.Children.Add(close);
		var inner = new DockPanel();
		// The button bar is added before the body because a DockPanel fills its remaining space
		// with its last child.
		inner.Children.Add(Theme.ButtonBar(buttons, null));
		inner.Children.Add(body);
		Content = inner;
	}

	static void AddLink(Panel panel, string text, Action onClick)
	{
		var b = Theme.SmallButton(text);
		b.Margin = new(0, 0, 8, 0);
		b.Click += (_, _) => onClick();
		panel.Children.Add(b);
	}

	internal static void OpenWeb(string url)
	{
		// Addresses that fail SafeUrl are ignored without any message.
		if (!UpdateCheck.SafeUrl(url)) return;
		// UseShellExecute hands the address to the system's default handler; Start may return
		// null, hence the null-conditional Dispose.
		try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose(); }
		catch (Exception e) when (e is InvalidOperationException or System.ComponentModel.Win32Exception) { App.Log.Warn("web.open-failed", ("hresult", e.HResult)); }
	}
}
