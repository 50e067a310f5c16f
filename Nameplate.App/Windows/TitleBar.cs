using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shell;
using Nameplate.Ui.Logic;

namespace Nameplate.App.Windows;

/// <summary>
/// The themed caption strip: the window's icon and title, and its minimize, maximize and close
/// buttons, drawn in the window's own colors over a WindowChrome frame.
/// </summary>
public static class TitleBar
{
    /// <summary>The strip a window shows; the frame template reads it from here.</summary>
    private static readonly DependencyProperty StripProperty =
        DependencyProperty.RegisterAttached("Strip", typeof(Strip), typeof(TitleBar));

    /// <summary>
    /// One template serves every window: the strip on top, the content below it. It holds no
    /// colors, so a re-theme only swaps the strip.
    /// </summary>
    private static readonly ControlTemplate Frame = BuildFrame();

    /// <summary>Caption buttons draw only their background and glyph, so hover is the one state they show.</summary>
    private static readonly ControlTemplate CaptionButton = BuildCaptionButton();

    /// <summary>The strip's controls, kept together so the window's state can update them.</summary>
    private sealed class Strip : DockPanel
    {
        private const string MaximizeGlyph = "M1.5,1.5 L10.5,1.5 L10.5,10.5 L1.5,10.5 Z";
        private const string RestoreGlyph = "M3.5,1.5 L10.5,1.5 L10.5,8.5 M1.5,3.5 L8.5,3.5 L8.5,10.5 L1.5,10.5 Z";
        internal readonly Button Minimize;
        internal readonly Button Maximize;
        internal readonly Button Close;

        internal Strip(Window window)
        {
            Height = PopupRules.CaptionHeight;
            // Windows' own close button turns red on hover; the palette's red is used when white
            // reads on it, otherwise the close button hovers like the other two.
            var bad = !Theme.HighContrast && PopupRules.CloseHoverUsesBad(ThemePalette.For(Theme.Mode));
            Minimize = NewButton("M1.5,6 L10.5,6", "Minimize", Theme.Hover, Theme.Text);
            Minimize.Click += (_, _) => SystemCommands.MinimizeWindow(window);
            Maximize = NewButton(MaximizeGlyph, "Maximize", Theme.Hover, Theme.Text);
            Maximize.Click += (_, _) =>
            {
                if (window.WindowState == WindowState.Maximized) SystemCommands.RestoreWindow(window);
                else SystemCommands.MaximizeWindow(window);
            };
            Close = NewButton("M1.5,1.5 L10.5,10.5 M10.5,1.5 L1.5,10.5", "Close", bad ? Theme.Bad : Theme.Hover, bad ? Brushes.White : Theme.Text);
            Close.Click += (_, _) => SystemCommands.CloseWindow(window);
            // Docked right in reverse, so they read minimize, maximize, close from the left.
            foreach (var button in new[] { Close, Maximize, Minimize })
            {
                SetDock(button, Dock.Right);
                Children.Add(button);
            }
            var icon = new Image { Height = 16, Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(Window.Icon)) { Source = window });
            SetDock(icon, Dock.Left);
            Children.Add(icon);
            var title = new TextBlock
            {
                FontSize = 12,
                Foreground = Theme.Text,
                Margin = new Thickness(10, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Window.Title)) { Source = window });
            Children.Add(title);
        }

        /// <summary>Follows the window's resize mode, owner and state.</summary>
        internal void Refresh(Window window)
        {
            var resizable = Resizable(window);
            // An owned window counts as a dialog, which never minimizes on its own.
            var (minimize, maximize) = PopupRules.CaptionButtons(resizable, window.Owner != null);
            Minimize.Visibility = minimize ? Visibility.Visible : Visibility.Collapsed;
            Maximize.Visibility = maximize ? Visibility.Visible : Visibility.Collapsed;
            var maximized = window.WindowState == WindowState.Maximized;
            var name = maximized ? "Restore" : "Maximize";
            ((System.Windows.Shapes.Path)Maximize.Content).Data = Geometry.Parse(maximized ? RestoreGlyph : MaximizeGlyph);
            Maximize.ToolTip = name;
            AutomationProperties.SetName(Maximize, name);
        }

        private static Button NewButton(string glyph, string name, Brush hover, Brush hoverText)
        {
            var path = Theme.Glyph(glyph, Theme.Text);
            var button = new Button
            {
                Template = CaptionButton,
                Content = path,
                Width = PopupRules.CaptionButtonWidth,
                Height = PopupRules.CaptionHeight,
                Background = Brushes.Transparent,
                Focusable = false,
                ToolTip = name,
            };
            button.MouseEnter += (_, _) => { button.Background = hover; path.Stroke = hoverText; };
            button.MouseLeave += (_, _) => { button.Background = Brushes.Transparent; path.Stroke = Theme.Text; };
            // Without this the frame would take clicks on the buttons as clicks on the caption.
            WindowChrome.SetIsHitTestVisibleInChrome(button, true);
            AutomationProperties.SetName(button, name);
            return button;
        }
    }

    /// <summary>
    /// Puts the themed strip on the window. Called again on a re-theme, it replaces the strip
    /// built for the previous colors instead of adding a second one.
    /// </summary>
    public static void Attach(Window window)
    {
        var first = window.GetValue(StripProperty) == null;
        var strip = new Strip(window);
        window.SetValue(StripProperty, strip);
        WindowChrome.SetWindowChrome(window, Chrome(window));
        window.Template = Frame;
        if (first)
        {
            // Owner and resize mode are usually set after the theme is applied, so the buttons
            // are settled once the window has loaded, and again whenever its state changes.
            window.Loaded += (_, _) =>
            {
                WindowChrome.SetWindowChrome(window, Chrome(window));
                Refresh(window);
            };
            window.StateChanged += (_, _) => Refresh(window);
        }
        if (window.IsLoaded) Refresh(window);
    }

    private static void Refresh(Window window)
    {
        if (window.GetValue(StripProperty) is not Strip strip) return;
        strip.Refresh(window);
        // A maximized window hangs its resize frame past the monitor's edges; the padding keeps
        // the strip and the content on screen.
        if (Frame.FindName("Root", window) is Border root)
            root.Padding = window.WindowState == WindowState.Maximized ? NativeWindows.MaximizedOverhang(window) : new Thickness(0);
    }

    private static bool Resizable(Window window) =>
        window.ResizeMode is ResizeMode.CanResize or ResizeMode.CanResizeWithGrip;

    private static WindowChrome Chrome(Window window) => new()
    {
        CaptionHeight = PopupRules.CaptionHeight,
        // A one-pixel glass edge keeps the frame's shadow and snapping while the window paints
        // all of its own surface.
        GlassFrameThickness = new Thickness(0, 0, 0, 1),
        ResizeBorderThickness = Resizable(window) ? SystemParameters.WindowResizeBorderThickness : new Thickness(0),
        CornerRadius = new CornerRadius(0),
        UseAeroCaptionButtons = false,
    };

    private static ControlTemplate BuildFrame()
    {
        var root = new FrameworkElementFactory(typeof(Border), "Root");
        root.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        var dock = new FrameworkElementFactory(typeof(DockPanel));
        var strip = new FrameworkElementFactory(typeof(ContentPresenter));
        strip.SetValue(DockPanel.DockProperty, Dock.Top);
        strip.SetBinding(ContentPresenter.ContentProperty, new Binding
        {
            Path = new PropertyPath(StripProperty),
            RelativeSource = RelativeSource.TemplatedParent,
        });
        dock.AppendChild(strip);
        // The decorator gives the content an adorner layer, which focus rectangles are drawn on.
        var adorners = new FrameworkElementFactory(typeof(AdornerDecorator));
        adorners.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
        dock.AppendChild(adorners);
        root.AppendChild(dock);
        var template = new ControlTemplate(typeof(Window)) { VisualTree = root };
        template.Seal();
        return template;
    }

    private static ControlTemplate BuildCaptionButton()
    {
        var face = new FrameworkElementFactory(typeof(Border));
        face.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        var glyph = new FrameworkElementFactory(typeof(ContentPresenter));
        glyph.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        glyph.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        face.AppendChild(glyph);
        var template = new ControlTemplate(typeof(Button)) { VisualTree = face };
        template.Seal();
        return template;
    }
}
