/*
 * Base for modal windows that share one layout: a header, a button bar holding the buttons and a
 * status line, and a body, all as children of one DockPanel. The constructor adds the header and
 * button bar first, and a subclass then calls SetBody, AddButton and SetStatus to fill in the
 * rest. Escape closes the window unless a handler has already marked the key as handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Nameplate.Ui.Logic;

namespace Nameplate.App.Windows;

/// <summary>Modal window with the shared header and button bar; subclasses fill the body.</summary>
public class DialogWindow : Window
{
    private readonly DockPanel _root = new();
    private readonly StackPanel _buttons = new() { Orientation = Orientation.Horizontal };
    private readonly TextBlock _status = new()
    {
        Foreground = Theme.Muted,
        TextWrapping = TextWrapping.Wrap,
        VerticalAlignment = VerticalAlignment.Center,
    };

    public DialogWindow(Window owner, string title, string description, IconKind? icon, double width, double height)
    {
        Title = PopupRules.Title(title);
        Icon = Icons.WindowIcon();
        Theme.Apply(this, true);
        Owner = owner;
        ShowInTaskbar = owner is null; // app-modal under a live owner; standalone opens its own window
        WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
        Width = width;
        Height = height;
        // Minimums never exceed the requested size: a width of 600 gives MinWidth 420, and a width
        // of 360 gives 360.
        MinWidth = Math.Min(width, 420);
        MinHeight = Math.Min(height, 300);

        // The header and button bar must stay children 0 and 1, because SetBody relies on the body
        // sitting at index 2.
        _root.Children.Add(Theme.Header(title, description, icon is { } i ? Icons.Vector(i) : null));
        _root.Children.Add(Theme.ButtonBar(_buttons, _status));
        Content = _root;
        KeyDown += (_, e) =>
        {
            // Checking Handled lets a child control that has already consumed Escape keep it
            // without closing the window.
            if (e.Key == Key.Escape && !e.Handled) { e.Handled = true; Close(); }
        };
    }

    protected void SetBody(UIElement body)
    {
        // A second call removes the earlier body before adding the new one.
        if (_root.Children.Count > 2) _root.Children.RemoveAt(2);
        _root.Children.Add(body);
    }

    protected Button AddButton(string text, bool primary, Action onClick, bool isDefault = false, bool isCancel = false)
    {
        var button = Theme.Button(text, primary);
        button.IsDefault = isDefault;
        button.IsCancel = isCancel;
        button.Click += (_, _) => onClick();
        _buttons.Children.Add(button);
        return button;
    }

    protected void SetStatus(string text, System.Windows.Media.Brush? color = null)
    {
        _status.Text = text;
        // A null colour resets the text to Muted, so an earlier colour does not carry over to new
        // text.
        _status.Foreground = color ?? Theme.Muted;
    }

    /// <summary>Scrollable body with the shared padding; the caller adds children.</summary>
    protected static (ScrollViewer Scroll, StackPanel Stack) Body()
    {
        var stack = new StackPanel { Margin = new Thickness(24, 4, 24, 20) };
        var scroll = new ScrollViewer
        {
            Content = stack,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        return (scroll, stack);
    }
}
