using System;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Nameplate.Ui.Logic;
using ThemeMode = Nameplate.Ui.Logic.ThemeMode;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using FontFamily = System.Windows.Media.FontFamily;
using MessageBox = System.Windows.MessageBox;

namespace Nameplate.App.Windows;

/// <summary>Light and dark themes, with system colors in high contrast mode.</summary>
public static class Theme
{
    /// <summary>Surfaces and text for one palette; without values it hands out system colors.</summary>
    private sealed class Palette
    {
        internal static readonly Palette Light = new(ThemePalette.Light);
        internal static readonly Palette Dark = new(ThemePalette.Dark);

        /// <summary>System colors for users with high contrast turned on.</summary>
        internal static readonly Palette System = new(null);

        private readonly global::System.Collections.Generic.IReadOnlyDictionary<string, string> _values;
        private readonly global::System.Collections.Generic.Dictionary<string, Brush> _brushes = new();

        private Palette(global::System.Collections.Generic.IReadOnlyDictionary<string, string> values) => _values = values;

        /// <summary>Shared frozen brush for the palette key. Windows supplies the colors in contrast mode.</summary>
        internal Brush Get(string key)
        {
            // Each palette with values keeps its own cache, so a brush is built once per key and the
            // same instance is handed to every caller afterwards; the system palette is read anew.
            if (_brushes.TryGetValue(key, out var cached)) return cached;
            // A null value table marks the system palette: keys map to the live Windows system
            // brushes, and any key not listed falls back to the window text color.
            var brush = _values == null
                ? key switch
                {
                    "Bg" or "Field" or "Paper" => SystemColors.WindowBrush,
                    "Hover" or "Surface" or "Surface2" => SystemColors.ControlBrush,
                    "Border" => SystemColors.ControlDarkBrush,
                    "Primary" or "BarReady" or "Tint" => SystemColors.HighlightBrush,
                    "OnPrimary" => SystemColors.HighlightTextBrush,
                    "Muted" or "Disabled" => SystemColors.GrayTextBrush,
                    "Accent" => SystemColors.HighlightBrush,
                    "OnAccent" => SystemColors.HighlightTextBrush,
                    _ => SystemColors.WindowTextBrush,
                }
                : Frozen((Color)ColorConverter.ConvertFromString(_values.TryGetValue(key, out var hex) ? hex : _values["Text"])!);
            if (_values != null) _brushes[key] = brush;
            return brush;
        }

        /// <summary>Fills {{Key}} placeholders in the shared style template.</summary>
        internal string Fill(string xaml)
        {
            // The system palette has no values, so the template keeps its {{Key}} placeholders;
            // Styles never parses it that way, because it returns null in contrast mode first.
            foreach (var pair in _values ?? new global::System.Collections.Generic.Dictionary<string, string>())
                xaml = xaml.Replace("{{" + pair.Key + "}}", pair.Value);
            return xaml;
        }
    }

    /// <summary>
    /// Defaults to light until SetMode runs, matching the initial Mode.
    /// </summary>
    private static Palette _palette = Palette.Light;
    private static readonly System.Collections.Generic.Dictionary<ThemeMode, ResourceDictionary> Loaded = new();

    /// <summary>The active theme.</summary>
    public static ThemeMode Mode { get; private set; } = ThemeMode.Light;
    public static readonly FontFamily UiFont = new("Segoe UI");
    public static readonly FontFamily MonoFont = new("Consolas");
    public static readonly FontFamily ReportFont = new(LayoutMetrics.ReportFont);
    public const double FontSize = LayoutMetrics.FontSize;
    public const double Gap = 8;

    /// <summary>Whether Windows high contrast mode is on, in favor of system colors.</summary>
    public static bool HighContrast => SystemParameters.HighContrast;

    /// <summary>Selects the light or dark palette.</summary>
    public static void SetMode(ThemeMode mode)
    {
        Mode = mode;
        // Any mode other than Dark selects the light palette.
        _palette = mode == ThemeMode.Dark ? Palette.Dark : Palette.Light;
    }
    /// <summary>In contrast mode every token is the user's window, button, text, gray, or highlight color.</summary>
    private static Palette Current => HighContrast ? Palette.System : _palette;
    /// <summary>
    /// Current is read on every access, so toggling high contrast takes effect on the next read; brushes
    /// already assigned to controls keep their old color until the window is re-themed.
    /// </summary>
    public static Brush Accent => Current.Get("Primary");
    public static Brush OnAccent => Current.Get("OnPrimary");
    public static Brush Coral => Current.Get("Accent");
    public static Brush OnCoral => Current.Get("OnAccent");
    public static Brush Background => Current.Get("Bg");
    public static Brush Surface => Current.Get("Surface");
    public static Brush Surface2 => Current.Get("Surface2");
    public static Brush Field => Current.Get("Field");
    public static Brush Divider => Current.Get("Border");
    public static Brush BorderStrong => Current.Get("BorderStrong");
    public static Brush Text => Current.Get("Text");
    public static Brush Muted => Current.Get("Muted");
    public static Brush Good => Current.Get("Good");
    public static Brush Warning => Current.Get("Warning");
    public static Brush Bad => Current.Get("Bad");
    public static Brush Tint => Current.Get("Tint");
    public static Brush Hover => Current.Get("Hover");

    /// <summary>White page. Contrast mode supplies the user's window color.</summary>
    public static Brush Paper => HighContrast ? SystemColors.WindowBrush : Frozen(Colors.White);

    /// <summary>Themed brush for a palette name; callers should not load theme resources themselves.</summary>
    public static Brush Brush(string key) => Current.Get(key);

    /// <summary>Status brush for a tone. Every surface asks here, so the palettes cannot disagree.</summary>
    public static Brush StatusBrush(StatusTone tone) => Current.Get(ThemePalette.KeyOf(tone));

    /// <summary>Symbol colors for the current background: on-dark only in dark mode without high contrast.</summary>
    public static IconTone IconTone => Mode == ThemeMode.Dark && !HighContrast
        ? Windows.IconTone.OnDark : Windows.IconTone.OnLight;

    /// <summary>Window chrome and the shared control styles, per the current theme.</summary>
    public static void Apply(Window window, bool titleBar = true)
    {
        window.Background = Background;
        window.Foreground = Text;
        window.FontFamily = UiFont;
        window.FontSize = FontSize;
        // Whole-pixel edges and layout keep glyphs from bleeding at fractional scale factors.
        window.UseLayoutRounding = true;
        window.SnapsToDevicePixels = true;
        // Display formatting keeps small glyphs crisp.
        TextOptions.SetTextFormattingMode(window, TextFormattingMode.Display);
        // Re-skinning an open window: drop the previous theme's styles before adding this one.
        window.Resources.MergedDictionaries.Clear();
        var styles = Styles();
        if (styles != null) window.Resources.MergedDictionaries.Add(styles);
        // In contrast mode the native frame keeps its system colors, and only solid brushes have a
        // single color to hand to the frame.
        if (!HighContrast && Background is SolidColorBrush bg && Text is SolidColorBrush fg)
        {
            // The divider color is passed as the frame edge only when the title bar is themed;
            // otherwise the edge is left null.
            Color? edge = titleBar && Divider is SolidColorBrush divider ? divider.Color : null;
            // Colors the native frame to match the palette, now or once the window handle exists.
            if (window.IsLoaded || new System.Windows.Interop.WindowInteropHelper(window).Handle != IntPtr.Zero)
                NativeWindows.StyleTitleBar(window, Mode == ThemeMode.Dark, bg.Color, fg.Color, edge);
            else window.SourceInitialized += (_, _) =>
                NativeWindows.StyleTitleBar(window, Mode == ThemeMode.Dark, bg.Color, fg.Color, edge);
        }
        // Runs after the styles are merged, so the title bar is built with this theme's resources
        // in place.
        if (titleBar) TitleBar.Attach(window);
    }
    /// <summary>
    /// Throws rather than returning empty text when the embedded resource name is wrong, so a
    /// missing theme file surfaces in the log written by Styles.
    /// </summary>
    private static string Resource(string name)
    {
        using var stream = typeof(Theme).Assembly.GetManifestResourceStream(name)
            ?? throw new InvalidOperationException($"Missing resource {name}");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>The themed style dictionary, for callers that reach styles without Apply.</summary>
    public static ResourceDictionary? Styles()
    {
        if (HighContrast) return null;
        // One parsed dictionary per mode is shared by every window that applies it.
        if (Loaded.TryGetValue(Mode, out var cached)) return cached;
        ResourceDictionary? dictionary = null;
        try
        {
            var xaml = Resource("Nameplate.App.Theme.xaml");
            // The extras join the same file: only the contents of their dictionary are
            // spliced in before the closing tag of the main one.
            var extra = Resource("Nameplate.App.ThemeExtras.xaml");
            // Skips past the end of the extras' opening tag, attributes and namespaces included,
            // so only the body is copied and the main file's namespaces apply to it.
            var opening = extra.IndexOf('>', extra.IndexOf("<ResourceDictionary", StringComparison.Ordinal)) + 1;
            // Both files must contain a closing "</ResourceDictionary>"; LastIndexOf returning -1
            // would make the slices throw and fall into the catch below.
            var bodyEnd = extra.LastIndexOf("</ResourceDictionary>", StringComparison.Ordinal);
            var insertAt = xaml.LastIndexOf("</ResourceDictionary>", StringComparison.Ordinal);
            // Example: main "<RD ...>A</RD>" and extras "<RD ...>B</RD>" become "<RD ...>AB</RD>",
            // parsed as one dictionary.
            xaml = xaml[..insertAt] + extra[opening..bodyEnd] + xaml[insertAt..];
            // Placeholders are filled after splicing, so the extras can use {{Key}} tokens too.
            dictionary = (ResourceDictionary)XamlReader.Parse(_palette.Fill(xaml));
        }
        catch (Exception ex)
        {
            App.Log.Error("theme.styles-failed", ex);
        }
        // The result is cached per mode even when parsing failed, so a failure is logged once and
        // later calls for that mode return null without parsing again.
        Loaded[Mode] = dictionary!;
        return dictionary;
    }

    /// <summary>Named style from the shared template (T.ActionButton, T.Segment, …).</summary>
    public static Style? Named(string key) => Styles()?[key] as Style;
    public static Style? StyleFor(System.Type type) => Styles()?[type] as Style;

    /// <summary>Bold section heading with a 24 px space above, shared by every page.</summary>
    public static TextBlock Section(string text, double top = 24) => new()
    {
        Text = text,
        FontSize = 14,
        FontWeight = FontWeights.SemiBold,
        Foreground = Text,
        Margin = new Thickness(0, top, 0, 8),
        TextWrapping = TextWrapping.Wrap,
    };

    /// <summary>Number drawn centred inside a ring.</summary>
    public static TextBlock RingText(string text, double ring, double border,
        double fontSize, FontWeight weight, Brush foreground)
    {
        var box = new TextBlock
        {
            Text = text, FontSize = fontSize, FontWeight = weight, Foreground = foreground,
            TextAlignment = TextAlignment.Center, LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
            LineHeight = fontSize,
        };
        ApplyRingText(box, ring, border, fontSize);
        return box;
    }

    /// <summary>Re-centres a ring readout at a new percentage without rebuilding the ring.</summary>
    public static void ApplyRingText(TextBlock box, double ring, double border, double fontSize)
    {
        // Inner gives the box size inside the ring border; the top padding pushes one line of
        // fontSize height down to centre it.
        var inner = RingTextLayout.Inner(ring, border);
        box.Width = inner;
        box.Height = inner;
        box.Padding = new Thickness(0, RingTextLayout.TopPadding(inner, fontSize), 0, 0);
        // Line settings are repeated here so a box not made by RingText is still centred.
        box.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
        box.LineHeight = fontSize;
        box.TextAlignment = TextAlignment.Center;
        box.HorizontalAlignment = HorizontalAlignment.Center;
        box.VerticalAlignment = VerticalAlignment.Center;
        // Tabular numerals keep every digit the same width, so the readout does not shift as the
        // value changes.
        System.Windows.Documents.Typography.SetNumeralAlignment(box, FontNumeralAlignment.Tabular);
    }

    /// <summary>Small uppercase label above a group of fields.</summary>
    public static TextBlock Caption(string text, double top = 20) => new()
    {
        Text = text.ToUpperInvariant(),
        FontSize = 11.5,
        Foreground = Muted,
        Margin = new Thickness(0, top, 0, 6),
    };

    /// <summary>Field label.</summary>
    public static TextBlock Label(string text) => new()
    {
        Text = text,
        Foreground = Text,
        Margin = new Thickness(0, 8, 0, 4),
        TextWrapping = TextWrapping.Wrap,
    };

    /// <summary>Muted hint line under a field.</summary>
    public static TextBlock Hint(string text) => new()
    {
        Text = text,
        Foreground = Muted,
        FontSize = 12,
        LineHeight = 17,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 4, 0, 0),
    };

    /// <summary>Button; the primary action takes the primary style.</summary>
    public static Button Button(string text, bool primary = false)
    {
        // The left margin of Gap spaces buttons laid out in a row; the variants below reset
        // MinWidth and Margin for their own layouts.
        var button = new Button { Content = text, MinWidth = 88, Margin = new Thickness(Gap, 0, 0, 0) };
        if (primary)
        {
            // When the styles did not load, semibold text still marks the primary action.
            if (Named("T.PrimaryButton") is Style primaryStyle) button.Style = primaryStyle;
            else button.FontWeight = FontWeights.SemiBold;
        }
        return button;
    }

    /// <summary>Utility button with an icon and its text present: the icon at 16px.</summary>
    public static Button ToolButton(string text, IconKind? icon, bool primary = false)
    {
        var button = Button(text, primary);
        button.MinWidth = 0;
        // A tool button's gap sits on its right, since tool buttons lead a row rather than trail
        // one.
        button.Margin = new Thickness(0, 0, Gap, 0);
        if (icon != null)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var image = new Image
            {
                Source = primary ? Icons.Mono(icon.Value, OnCoral) : Icons.Vector(icon.Value),
                Width = 16, Height = 16, Margin = new Thickness(-4, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center,
            };
            panel.Children.Add(image);
            panel.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
            button.Content = panel;
        }
        // Set explicitly because the content may be a panel rather than a string, which screen
        // readers cannot name from.
        AutomationProperties.SetName(button, text);
        return button;
    }

    /// <summary>Compact button in the teal style.</summary>
    public static Button TealButton(string text)
    {
        var button = Button(text);
        button.MinWidth = 0;
        button.Margin = new Thickness(0);
        if (Named("T.TealButton") is Style style) button.Style = style;
        else button.FontWeight = FontWeights.SemiBold;
        // Padding and height are set after the style, so they override whatever the style sets.
        button.Padding = new Thickness(12, 3, 12, 3);
        button.MinHeight = 28;
        AutomationProperties.SetName(button, text);
        return button;
    }

    /// <summary>Secondary command in page action bars.</summary>
    public static Button SmallButton(string text)
    {
        var button = Button(text);
        button.MinWidth = 0;
        if (Named("T.SubtleButton") is Style style) button.Style = style;
        else button.Padding = new Thickness(8, 2, 8, 2);
        return button;
    }

    /// <summary>Plain, wrapping text link button.</summary>
    public static Button LinkButton(string text)
    {
        // Wrapped in a TextBlock so long link text wraps; the button does not use Button(), so it
        // has no left gap.
        var button = new Button
        {
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap },
            Tag = text,
            HorizontalAlignment = HorizontalAlignment.Left,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            MinWidth = 0,
        };
        AutomationProperties.SetName(button, text);
        if (Named("T.SubtleButton") is Style style) button.Style = style;
        else button.Padding = new Thickness(8, 2, 8, 2);
        return button;
    }

    /// <summary>Vector glyph drawn on the 12px grid. A vector source keeps the mark sharp on a high-DPI display. The same paths serve both themes, since each caller brings the stroke color.</summary>
    public static System.Windows.Shapes.Path Glyph(string data, Brush brush, double size = 12) => new()
    {
        Data = Geometry.Parse(data),
        Stroke = brush,
        StrokeThickness = 1.3,
        StrokeStartLineCap = PenLineCap.Round,
        StrokeEndLineCap = PenLineCap.Round,
        StrokeLineJoin = PenLineJoin.Round,
        Width = 12,
        Height = 12,
        Stretch = Stretch.None,
        LayoutTransform = size == 12 ? Transform.Identity : new ScaleTransform(size / 12, size / 12),
        VerticalAlignment = VerticalAlignment.Center,
        SnapsToDevicePixels = true,
    };

    /// <summary>Round header control showing a glyph, named by its tooltip.</summary>
    public static Button RoundButton(string glyph, string name, double size = 28)
    {
        // Starts empty because the content is a glyph; the tooltip and automation name carry the
        // text.
        var button = Button(string.Empty);
        button.MinWidth = 0;
        button.MinHeight = 0;
        button.Width = size;
        button.Height = size;
        button.Padding = new Thickness(0);
        button.Margin = new Thickness(0);
        // Drawn at 13 px, scaled from the 12 px grid by 13/12.
        button.Content = Glyph(glyph, Text, 13);
        button.ToolTip = name;
        AutomationProperties.SetName(button, name);
        return button;
    }

    /// <summary>Action with an optional icon and a trailing chevron — a menu opener whose click still does something.</summary>
    public static Button MenuButton(string text, string? glyph = null, bool menu = true)
    {
        // Icon and chevron in the accent color.
        var button = SmallButton(text);
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        if (glyph != null)
            panel.Children.Add(new Border { Child = Glyph(glyph, Accent), Margin = new Thickness(0, 0, 6, 0) });
        panel.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        if (menu)
            panel.Children.Add(new Border
            {
                Child = Glyph("M3,4.5 L6,7.5 L9,4.5", Accent),
                Margin = new Thickness(6, 0, 0, 0),
            });
        button.Content = panel;
        AutomationProperties.SetName(button, text);
        return button;
    }

    /// <summary>Row-adding ghost button in the dashed style.</summary>
    public static Button DashedButton(string text, string? glyph = null)
    {
        // Built without the chevron; the dashed style replaces the subtle one when loaded.
        var button = MenuButton(text, glyph, menu: false);
        if (Named("T.DashedButton") is Style style) button.Style = style;
        button.Margin = new Thickness(0);
        return button;
    }

    /// <summary>Whole-row picker control whose face is rebuilt by the caller.</summary>
    public static Button RowButton(UIElement content)
    {
        var button = Button(string.Empty);
        button.MinWidth = 0;
        button.Margin = new Thickness(0);
        button.Content = content;
        button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        if (Named("T.RailButton") is Style style) button.Style = style;
        return button;
    }

    /// <summary>Section or page heading that acts as a button.</summary>
    public static Button HeadingButton(string text)
    {
        var button = Button(text);
        button.MinWidth = 0;
        button.MinHeight = 28;
        button.Margin = new Thickness(0);
        button.HorizontalAlignment = HorizontalAlignment.Left;
        if (Named("T.ActionButton") is Style style) button.Style = style;
        // Padding and weight follow the style, so they hold whether or not the style loaded.
        button.Padding = new Thickness(8, 2, 8, 2);
        button.FontWeight = FontWeights.SemiBold;
        return button;
    }

    /// <summary>Status chip with a colored dot. Outside contrast mode it fills with the status color at 16%.</summary>
    public static Border Chip(string text, Brush color, bool dot = true)
    {
        // Example: a status color blended at 16% over the background gives a pale tint of that
        // status; in contrast mode the plain background is used and a 1 px border in the status
        // color is drawn instead.
        var fill = color is SolidColorBrush solid && !HighContrast && Background is SolidColorBrush surface
            ? Frozen(Mix(solid.Color, surface.Color, 0.16))
            : Background;
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        if (dot)
            panel.Children.Add(new Ellipse
            {
                Width = 6, Height = 6, Fill = color, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center,
            });
        panel.Children.Add(new TextBlock
        {
            Text = text,
            Foreground = color,
            FontWeight = FontWeights.SemiBold,
            FontSize = 11.5,
        });
        return new Border
        {
            Background = fill,
            BorderBrush = color,
            BorderThickness = new Thickness(HighContrast ? 1 : 0),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(8, 2, 9, 3),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Child = panel,
        };
    }

    /// <summary>Surface card; hairline border when outlined or in contrast mode.</summary>
    public static Border Card(UIElement content, bool outline = false) => new()
    {
        Background = outline ? Background : Surface,
        BorderBrush = Divider,
        BorderThickness = new Thickness(HighContrast || outline ? 1 : 0),
        CornerRadius = new CornerRadius(10),
        Padding = new Thickness(20, 16, 20, 18),
        Margin = new Thickness(0, 0, 0, 16),
        Child = content,
    };

    /// <summary>Header band: 44 px mark on a tinted tile seats the title.</summary>
    public static Border Header(string title, string description, ImageSource? icon)
    {
        var panel = new DockPanel { Margin = new Thickness(24, 16, 24, 16) };
        if (icon != null)
        {
            var mark = new Border
            {
                Width = 44,
                Height = 44,
                CornerRadius = new CornerRadius(10),
                Background = HighContrast ? Background : Tint,
                Margin = new Thickness(0, 0, 16, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new Image { Source = icon, Width = 28, Height = 28 },
            };
            DockPanel.SetDock(mark, Dock.Left);
            panel.Children.Add(mark);
        }
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 20,
            FontWeight = FontWeights.SemiBold,
            Foreground = Text,
        });
        text.Children.Add(new TextBlock
        {
            Text = description,
            Foreground = Muted,
            Margin = new Thickness(0, 2, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        });
        panel.Children.Add(text);
        // Docking is set for the caller's DockPanel, where the header takes the top edge.
        var header = new Border { Background = Background, Child = panel };
        DockPanel.SetDock(header, Dock.Top);
        return header;
    }

    /// <summary>Page action bar: primary right-most; optional status text at the left.</summary>
    public static Border ButtonBar(UIElement buttons, UIElement? status = null)
    {
        // The buttons are docked right and added first; the status, added last, fills the
        // remaining width on the left.
        var panel = new DockPanel { Margin = new Thickness(24, 14, 24, 14) };
        DockPanel.SetDock(buttons, Dock.Right);
        panel.Children.Add(buttons);
        if (status != null) panel.Children.Add(status);
        var bar = new Border
        {
            Background = Surface,
            BorderBrush = Divider,
            BorderThickness = new Thickness(0, HighContrast ? 1 : 0, 0, 0),
            Child = panel,
        };
        DockPanel.SetDock(bar, Dock.Bottom);
        return bar;
    }

    /// <summary>Switch control; existing CheckBox state and Click handling are unchanged.</summary>
    public static CheckBox Toggle(CheckBox box)
    {
        if (Named("T.Toggle") is Style style) box.Style = style;
        return box;
    }

    /// <summary>Segmented control: rounded plate holding the option segments.</summary>
    public static Border Segmented(params RadioButton[] options)
    {
        var panel = new WrapPanel { Orientation = Orientation.Horizontal };
        var style = Named("T.Segment");
        foreach (var option in options)
        {
            if (style != null) option.Style = style;
            option.Margin = new Thickness(0);
            panel.Children.Add(option);
        }
        return new Border
        {
            Background = style != null ? Surface2 : Brushes.Transparent,
            CornerRadius = new CornerRadius(18),
            Padding = new Thickness(4),
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = panel,
        };
    }

    /// <summary>Label/value row for the detail and report panels.</summary>
    public static void DetailRow(Grid grid, string label, string value, bool mono = false)
    {
        // The new row index equals the row count before adding, so rows stack in call order.
        var row = grid.RowDefinitions.Count;
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var caption = new TextBlock { Text = label, Foreground = Muted, Margin = new Thickness(0, 3, 16, 3) };
        // Values are read-only text boxes, so they can be selected and copied.
        var field = new TextBox
        {
            Text = value,
            IsReadOnly = true,
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            Padding = new Thickness(0),
            MinHeight = 0,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 3, 0, 3),
        };
        // Only the value takes the mono font; the label keeps the inherited one.
        if (mono) field.FontFamily = MonoFont;
        Grid.SetRow(caption, row);
        Grid.SetRow(field, row);
        // The value goes in column 1, so the grid must define at least two columns; otherwise it
        // lands in the last one.
        Grid.SetColumn(field, 1);
        grid.Children.Add(caption);
        grid.Children.Add(field);
    }

    /// <summary>
    /// Linear blend per channel; alpha is always opaque. Example at 0.16 with a=(200,0,0) and
    /// b=(255,255,255): R=32+214.2=246, G=B=214.
    /// </summary>
    internal static Color Mix(Color a, Color b, double amountOfA) => Color.FromRgb(
        (byte)Math.Round(a.R * amountOfA + b.R * (1 - amountOfA)),
        (byte)Math.Round(a.G * amountOfA + b.G * (1 - amountOfA)),
        (byte)Math.Round(a.B * amountOfA + b.B * (1 - amountOfA)));

    /// <summary>Frozen brush, so derived colors are shareable and never paint wrong off the UI thread.</summary>
    internal static Brush Frozen(Color color)
    {
        // Freezing makes the brush immutable, so one instance can be shared across controls and
        // threads.
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

}
