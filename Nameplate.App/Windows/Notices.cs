using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Nameplate.Ui.Logic;
using Nameplate.Ui.Logic.Main;

namespace Nameplate.App.Windows;

/// <summary>
/// The notice after an action: a small frameless window at the top of its owner that closes
/// itself after a while, unless it reports a warning or an error.
/// </summary>
public static class Notices
{
    /// <summary>Tells notices apart from the owner's other owned windows.</summary>
    private sealed class NoticeWindow : Window
    {
    }

    /// <summary>Shows a notice with the links it carries; see the overload below.</summary>
    public static void Show(Window owner, NoticeText notice, Action<NoticeLink>? follow = null) =>
        Show(owner, notice.Kind, notice.Heading, notice.Body, notice.Details, notice.Links, follow);

    /// <summary>
    /// Shows a notice over <paramref name="owner"/>, which must already be showing. Each link
    /// closes the notice and hands the link to <paramref name="follow"/>; without a follow the
    /// links are left out, since nothing would answer them.
    /// </summary>
    public static void Show(Window owner, PopupKind kind, string heading, string? body, string? details,
        IReadOnlyList<NoticeLink>? links = null, Action<NoticeLink>? follow = null)
    {
        // A newer notice replaces one still showing, so two never stack at the same spot.
        foreach (var old in owner.OwnedWindows.OfType<NoticeWindow>().ToList()) old.Close();
        var shown = follow == null ? Array.Empty<NoticeLink>() : links ?? Array.Empty<NoticeLink>();

        var notice = new NoticeWindow
        {
            Owner = owner,
            Title = PopupRules.Product,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            // The owner keeps the keyboard; the notice takes it only when clicked.
            ShowActivated = false,
            SizeToContent = SizeToContent.WidthAndHeight,
            MaxWidth = PopupRules.NoticeMaxWidth,
            WindowStartupLocation = WindowStartupLocation.Manual,
        };
        Theme.Apply(notice, titleBar: false);
        notice.Background = Theme.Surface;
        AutomationProperties.SetAutomationId(notice, "Nameplate.Notice");

        var words = new StackPanel();
        words.Children.Add(new TextBlock
        {
            Text = heading, FontSize = 13, FontWeight = FontWeights.SemiBold,
            Foreground = Theme.Text, TextWrapping = TextWrapping.Wrap,
        });
        if (!string.IsNullOrWhiteSpace(body))
        {
            words.Children.Add(new TextBlock
            {
                Text = body, Foreground = Theme.Text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0),
            });
        }
        if (!string.IsNullOrWhiteSpace(details))
        {
            // Read-only text, so the list can be selected and copied in part.
            words.Children.Add(new Border
            {
                Background = Theme.Field, BorderBrush = Theme.Divider, BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4), Padding = new Thickness(8, 6, 8, 6), Margin = new Thickness(0, 8, 0, 0),
                Child = new TextBox
                {
                    Text = details.Trim(), IsReadOnly = true, TextWrapping = TextWrapping.Wrap,
                    FontFamily = Theme.MonoFont, FontSize = 12, Foreground = Theme.Muted,
                    Background = Brushes.Transparent, BorderThickness = new Thickness(0),
                    Padding = new Thickness(0), MinHeight = 0, MaxHeight = 120,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                },
            });
        }
        var row = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        foreach (var link in shown)
        {
            var button = Link(link.Label);
            button.Click += (_, _) =>
            {
                notice.Close();
                follow!(link);
            };
            row.Children.Add(button);
        }
        if (PopupRules.NoticeShowsCopy(kind))
        {
            var copy = Link("Copy");
            copy.ToolTip = "Copy this message as plain text";
            copy.Click += (_, _) =>
            {
                try
                {
                    Clipboard.SetText(PopupRules.CopyText(heading, body, details));
                    copy.Content = "Copied";
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // Another program holds the clipboard; the notice stays, so it can be tried again.
                    copy.Content = "The clipboard is busy; try again";
                }
            };
            row.Children.Add(copy);
        }
        if (row.Children.Count > 0) words.Children.Add(row);

        var dot = new Border
        {
            Width = 8, Height = 8, CornerRadius = new CornerRadius(4), Background = Theme.Brush(PopupRules.DotKey(kind)),
            VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 6, 10, 0),
        };
        DockPanel.SetDock(dot, Dock.Left);
        var close = Theme.RoundButton("M3.5,3.5 L8.5,8.5 M8.5,3.5 L3.5,8.5", "Close", 24);
        close.VerticalAlignment = VerticalAlignment.Top;
        close.Margin = new Thickness(12, 0, 0, 0);
        close.Click += (_, _) => notice.Close();
        DockPanel.SetDock(close, Dock.Right);
        notice.Content = new Border
        {
            BorderBrush = Theme.Divider,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(14, 10, 10, 12),
            Child = new DockPanel { Children = { dot, close, words } },
        };
        notice.PreviewKeyDown += (_, e) =>
        {
            if (e.Key != Key.Escape) return;
            e.Handled = true;
            notice.Close();
        };

        // Warnings and errors stay until closed; the rest close themselves, later when there is
        // more to read than the heading.
        var hasNotes = !string.IsNullOrWhiteSpace(body) || !string.IsNullOrWhiteSpace(details) || shown.Count > 0;
        if (PopupRules.NoticeTimeout(kind, hasNotes) is { } timeout)
        {
            var timer = new DispatcherTimer { Interval = timeout };
            timer.Tick += (_, _) => notice.Close();
            notice.Closed += (_, _) => timer.Stop();
            timer.Start();
        }

        // The size is known only once the text has wrapped, so the notice is placed whenever it
        // changes size, the first time before it shows.
        notice.SizeChanged += (_, _) =>
        {
            if (NativeWindows.Bounds(owner) is not { } bounds) return;
            var (left, top) = PopupPlacement.TopCentre(bounds.Window, bounds.WorkArea,
                VisualTreeHelper.GetDpi(owner).DpiScaleX, notice.ActualWidth, notice.ActualHeight);
            notice.Left = left;
            notice.Top = top;
        };
        notice.Show();
    }

    /// <summary>A link in the product's link style, in the accent color.</summary>
    private static Button Link(string text)
    {
        var link = new Button { Content = text, Cursor = Cursors.Hand, Margin = new Thickness(0, 0, 16, 0) };
        if (Theme.Named("T.LinkButton") is Style style) link.Style = style;
        // Set after the style, so they hold whether or not the style loaded.
        link.Foreground = Theme.Accent;
        link.FontWeight = FontWeights.SemiBold;
        link.Padding = new Thickness(0);
        AutomationProperties.SetName(link, text);
        return link;
    }
}
