/*
 * Builds a modal WPF question window from a heading, optional text, details, an optional
 * caller-supplied input box, link alternatives and footer buttons. A PopupPlan supplies the width,
 * dot color, coral, default and cancel indices, and whether Copy appears. Button clicks, link
 * clicks, Escape and closing the window all end in Answer or the Closing handler, and the
 * _answered flag makes only the first answer count. Ask shows the window modally, clearing cursors
 * around it, and returns Choice. Ringed wraps each button in a Grid with an overlaid focus ring,
 * and FuncConverter is a separate one-way binding converter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Nameplate.Ui.Logic;
using MediaBrushes = System.Windows.Media.Brushes;

namespace Nameplate.App.Windows;

// The product's question window. It shows a 15px title and an optional 13px sentence or
// two. Optional details sit in a read-only box. An optional input has a check line below
// it. Each alternative gets one coral link line. A footer holds an optional Copy link and
// the buttons. The plan decides the dot color, which button is coral and which is the
// default. Escape cancels.
internal sealed class MessageDialog : Window
{
    /// <summary>
    /// Kept after construction because Escape, Closing and Answer all need CancelIndex.
    /// </summary>
    private readonly PopupPlan _plan;
    /// <summary>
    /// Set once an answer is recorded, so a second click is ignored and Closing does not overwrite
    /// Choice.
    /// </summary>
    private bool _answered;
    private readonly TextBox _input;
    private readonly Func<string, string> _check;
    /// <summary>
    /// Stays null unless both an input and a check were passed; Answer tests this before showing a
    /// problem.
    /// </summary>
    private TextBlock _checkLine;

    /// <summary>
    /// Starts at -1 and is set by Answer or by Closing; a link click also leaves it at -1 because
    /// the link handler calls Answer(-1).
    /// </summary>
    public int Choice { get; private set; } = -1;

    /// <summary>If the human clicked a secondary link rather than a button, which one; -1
    /// if they answered by button, Escape, or Enter.</summary>
    public int Link { get; private set; } = -1;

    /// <summary>
    /// The input box is moved into this layout and its Margin is overwritten. The check returns
    /// null when the text is acceptable, or else a message to show under the box.
    /// </summary>
    public MessageDialog(Window owner, PopupKind kind, string heading, string text, string details,
        PopupButton[] buttons, PopupChoice[] choices, PopupPlan plan,
        TextBox input = null, Func<string, string> check = null)
    {
        _plan = plan;
        _input = input;
        _check = check;
        if (owner != null)
        {
            Owner = owner;
        }
        Title = PopupRules.Product;
        Theme.Apply(this);
        Width = plan.Width;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;
        // With no owner the window centers on the screen and gets its own taskbar entry so it can
        // still be found.
        ShowInTaskbar = owner == null;
        WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        AutomationProperties.SetAutomationId(this, "Nameplate.Message");

        var content = new StackPanel { Margin = new Thickness(20, 8, 24, 4) };
        var header = new DockPanel();
        var dot = new Border
        {
            Width = 8, Height = 8, CornerRadius = new CornerRadius(4), Background = Theme.Brush(plan.DotKey),
            VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 7, 12, 0)
        };
        DockPanel.SetDock(dot, Dock.Left);
        header.Children.Add(dot);
        var words = new StackPanel();
        words.Children.Add(new TextBlock
        {
            Text = heading, FontSize = 15, FontWeight = FontWeights.SemiBold,
            Foreground = Theme.Text, TextWrapping = TextWrapping.Wrap
        });
        if (!string.IsNullOrEmpty(text))
        {
            words.Children.Add(new TextBlock
            {
                Text = text, FontSize = 13, LineHeight = 19.5, LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                Foreground = Theme.Text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0)
            });
        }
        // Whitespace-only details are skipped and the rest are trimmed. The box stops growing at
        // 160px and then scrolls, and it stays read-only but selectable.
        if (!string.IsNullOrWhiteSpace(details))
        {
            words.Children.Add(new Border
            {
                Background = Theme.Field, BorderBrush = Theme.Divider, BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4), Padding = new Thickness(10, 8, 10, 8), Margin = new Thickness(0, 10, 0, 0),
                Child = new TextBox
                {
                    Text = details.Trim(), IsReadOnly = true, TextWrapping = TextWrapping.Wrap,
                    FontFamily = Theme.MonoFont, FontSize = 12, Foreground = Theme.Muted,
                    Background = MediaBrushes.Transparent, BorderThickness = new Thickness(0),
                    Padding = new Thickness(0), MinHeight = 0, MaxHeight = 160,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                }
            });
        }
        if (input != null)
        {
            input.Margin = new Thickness(0, 12, 0, 0);
            words.Children.Add(input);
            if (check != null)
            {
                _checkLine = new TextBlock
                {
                    Foreground = Theme.Bad, FontSize = 13, TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 6, 0, 0), Visibility = Visibility.Collapsed
                };
                words.Children.Add(_checkLine);
                // Any edit hides a stale check message until the next attempt to confirm.
                input.TextChanged += delegate { _checkLine.Visibility = Visibility.Collapsed; };
            }
            // Focus goes to the input on load, which is why the link and button loops below skip
            // their focus hooks when an input exists.
            Loaded += delegate { input.Focus(); input.SelectAll(); };
        }
        header.Children.Add(words);
        content.Children.Add(header);

        for (var k = 0; k < choices.Length; k++)
        {
            // A C# for loop shares one k across iterations, so the click handler captures this
            // per-iteration copy instead.
            var index = k;
            var link = new Button
            {
                Content = new TextBlock
                {
                    Text = "→  " + choices[k].Label, FontSize = 13, FontWeight = FontWeights.SemiBold,
                    Foreground = Theme.Accent, TextWrapping = TextWrapping.Wrap
                },
                HorizontalAlignment = HorizontalAlignment.Left, Cursor = Cursors.Hand
            };
            // Named may yield null, in which case the default button style stays. The local values
            // set after it override any matching style setters.
            var linkStyle = Theme.Named("T.LinkButton");
            if (linkStyle != null)
            {
                link.Style = linkStyle;
            }
            link.FontWeight = FontWeights.SemiBold;
            link.FontSize = 13;
            link.Foreground = Theme.Accent;
            link.FocusVisualStyle = null;
            link.IsDefault = k == plan.DefaultLink;
            AutomationProperties.SetName(link, choices[k].Label);
            if (choices[k].Note != null)
            {
                AutomationProperties.SetHelpText(link, choices[k].Note);
            }
            // Link is recorded before Answer so the caller can read it once the dialog closes.
            // Answer(-1) never runs the input check because -1 is not 0.
            link.Click += delegate { Link = index; Answer(-1); };
            var ringedLink = Ringed(link, 0, 6);
            ringedLink.HorizontalAlignment = HorizontalAlignment.Left;
            // The first link sits 14px below the header and each later link sits 10px below the
            // previous one.
            ringedLink.Margin = new Thickness(0, k == 0 ? 14 : 10, 0, 0);
            content.Children.Add(ringedLink);
            if (k == plan.DefaultLink && input == null)
            {
                Loaded += delegate { link.Focus(); };
            }
            // The note appears both as help text for automation and as a muted line indented 22px
            // under its link.
            if (choices[k].Note != null)
            {
                content.Children.Add(new TextBlock
                {
                    Text = choices[k].Note, FontSize = 12, Foreground = Theme.Muted,
                    TextWrapping = TextWrapping.Wrap, Margin = new Thickness(22, 2, 0, 0)
                });
            }
        }

        var row = new DockPanel();
        if (plan.ShowsCopy)
        {
            var copy = new Button
            {
                Content = new TextBlock { Text = "Copy", FontSize = 13 },
                Foreground = Theme.Accent, VerticalAlignment = VerticalAlignment.Center,
                Cursor = Cursors.Hand, ToolTip = "Copy this message as plain text"
            };
            var copyStyle = Theme.Named("T.LinkButton");
            if (copyStyle != null)
            {
                copy.Style = copyStyle;
            }
            copy.Margin = new Thickness(0);
            copy.Padding = new Thickness(0);
            copy.HorizontalAlignment = HorizontalAlignment.Left;
            AutomationProperties.SetName(copy, "Copy");
            // Clipboard.SetText can throw COMException while another process holds the clipboard.
            // The label then reports that instead of closing the dialog, and after success it
            // reads "Copied".
            copy.Click += delegate
            {
                try
                {
                    Clipboard.SetText(PopupRules.CopyText(heading, text, details));
                    ((TextBlock)copy.Content).Text = "Copied";
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    ((TextBlock)copy.Content).Text = "The clipboard is busy; try again";
                }
            };
            DockPanel.SetDock(copy, Dock.Left);
            row.Children.Add(copy);
        }
        var actions = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        row.Children.Add(actions);
        for (var k = 0; k < buttons.Length; k++)
        {
            // A per-iteration copy again, so each button answers with its own index.
            var index = k;
            var b = Theme.Button(buttons[k].Label, k == plan.CoralIndex);
            b.MinWidth = PopupRules.ButtonMinWidth;
            b.MinHeight = 32;
            b.Height = 32;
            b.FontSize = 13;
            b.Padding = new Thickness(18, 0, 18, 0);
            b.Margin = new Thickness(0);
            b.IsDefault = k == plan.DefaultIndex;
            b.FocusVisualStyle = null;
            // Destructive buttons get the Bad brush for their text, whether or not they are coral.
            if (buttons[k].Role == PopupRole.Destructive)
            {
                b.Foreground = Theme.Bad;
            }
            AutomationProperties.SetName(b, buttons[k].Label);
            b.Click += delegate { Answer(index); };
            // The first button has no left gap, later ones are spaced 8px apart, and the ring
            // radius is 20 to match the rounded buttons.
            actions.Children.Add(Ringed(b, k == 0 ? 0 : 8, 20));
            if (k == plan.DefaultIndex && input == null)
            {
                Loaded += delegate { b.Focus(); };
            }
        }

        // The content sits above a footer strip with a top divider that holds Copy and the
        // buttons.
        var shell = new StackPanel();
        shell.Children.Add(content);
        shell.Children.Add(new Border
        {
            Background = Theme.Surface, BorderBrush = Theme.Divider, BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(16, 12, 16, 12), Margin = new Thickness(0, 16, 0, 0),
            Child = row
        });
        Content = shell;

        // PreviewKeyDown tunnels from the window down, so Escape is caught before the focused
        // control sees it. Marking it handled stops it going further.
        PreviewKeyDown += delegate (object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
            {
                return;
            }
            e.Handled = true;
            Answer(_plan.CancelIndex);
        };
        // Runs for closes that did not come through Answer, such as the title bar close button,
        // and records them as the cancel choice. When Answer closes the window, _answered is
        // already true and Choice is kept.
        Closing += delegate (object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_answered)
            {
                return;
            }
            _answered = true;
            Choice = _plan.CancelIndex;
        };
    }

    // A 2px Focus ring drawn 4px outside the button is shown while the button has keyboard
    // focus or is the defaulted button. The ring is an overlay in the same Grid cell, so the
    // button template and its hover and pressed states stay untouched.
    private static FrameworkElement Ringed(Button button, double left, double radius)
    {
        // The -4 margin pushes the ring 4px past the cell on every side. Hidden rather than
        // Collapsed keeps the cell size unchanged when it appears.
        var ring = new System.Windows.Shapes.Rectangle
        {
            Stroke = Theme.Brush("Focus"), StrokeThickness = 2, RadiusX = radius, RadiusY = radius,
            Margin = new Thickness(-4), IsHitTestVisible = false, Visibility = Visibility.Hidden
        };
        void OnFocusChanged()
        {
            ring.Visibility = button.IsKeyboardFocused || button.IsDefaulted ? Visibility.Visible : Visibility.Hidden;
        }
        button.IsKeyboardFocusedChanged += delegate { OnFocusChanged(); };
        // IsDefaulted has no changed event, so a property descriptor watches it. This lets the
        // ring follow the default button as focus moves between other controls.
        // The watch holds the button, so it is taken up when the button loads and dropped when it unloads.
        var defaulted = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(Button.IsDefaultedProperty, typeof(Button));
        EventHandler onDefaulted = delegate { OnFocusChanged(); };
        // Removing before adding keeps a second Loaded, for example after a reparent, from
        // registering the handler twice.
        button.Loaded += delegate { defaulted?.RemoveValueChanged(button, onDefaulted); defaulted?.AddValueChanged(button, onDefaulted); };
        button.Unloaded += delegate { defaulted?.RemoveValueChanged(button, onDefaulted); };
        // The left margin goes on the cell rather than the button so the ring is spaced along with
        // it.
        var cell = new Grid { Margin = new Thickness(left, 0, 0, 0) };
        cell.Children.Add(button);
        cell.Children.Add(ring);
        return cell;
    }

    private void Answer(int index)
    {
        if (_answered)
        {
            return;
        }
        // Only button 0 is validated, and only when it is not the cancel button and an input
        // exists. For example, with CancelIndex 1 and a check returning "Name is taken", clicking
        // button 0 shows that line, refocuses the box and leaves the dialog open.
        if (index == 0 && index != _plan.CancelIndex && _input != null)
        {
            var problem = _check?.Invoke(_input.Text);
            if (problem != null && _checkLine != null)
            {
                _checkLine.Text = problem;
                _checkLine.Visibility = Visibility.Visible;
                _input.Focus();
                return;
            }
        }
        // The flag is set before Close so the Closing handler sees it and leaves this Choice
        // alone.
        _answered = true;
        Choice = index;
        Close();
    }

    /// <summary>Show the popup modally and return the chosen index. The override cursor and
    /// the owner's cursor are cleared while it is open and restored afterwards.</summary>
    public int Ask()
    {
        var savedCursor = Mouse.OverrideCursor;
        // A Window is a FrameworkElement, so this is non-null whenever Owner is set.
        var owner = Owner as FrameworkElement;
        var savedOwnerCursor = owner?.Cursor;
        Mouse.OverrideCursor = null;
        if (Owner != null)
        {
            owner.Cursor = null;
        }
        try
        {
            // The finally block restores both cursors even if ShowDialog throws.
            ShowDialog();
        }
        finally
        {
            Mouse.OverrideCursor = savedCursor;
            if (Owner != null)
            {
                owner.Cursor = savedOwnerCursor;
            }
        }
        return Choice;
    }
}

/// <summary>A one-way converter backed by a delegate; converting back does nothing.</summary>
public sealed class FuncConverter : IValueConverter
{
    private readonly Func<object, object> _convert;
    public FuncConverter(Func<object, object> convert) => _convert = convert;
    /// <summary>
    /// Only the value reaches the delegate; the target type, parameter and culture are ignored.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => _convert(value);
    /// <summary>
    /// Binding.DoNothing tells the binding to leave the source value unchanged.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
