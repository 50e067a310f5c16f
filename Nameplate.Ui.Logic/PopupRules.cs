using Nameplate.Core;

namespace Nameplate.Ui.Logic;

public sealed class PopupButton
{
    public PopupButton(string label, PopupRole role = PopupRole.Normal)
    { Label = label ?? throw new ArgumentNullException(nameof(label)); Role = role; }

    public string Label { get; }
    public PopupRole Role { get; }
}

/// <summary>
/// One alternative to the buttons, written as a sentence with an optional greyed note.
///
/// <para><see cref="Recommended"/> marks the choice that becomes the plan's default link.</para>
/// </summary>
public sealed class PopupChoice
{
    public PopupChoice(string label, string? note = null, bool recommended = false)
    { Label = label ?? throw new ArgumentNullException(nameof(label)); Note = note; Recommended = recommended; }

    public bool Recommended { get; }
    public string Label { get; }
    public string? Note { get; }
}

/// <summary>
/// What the popup looks like for a given button set, decided without a window.
///
/// <para><b>Four defaults have to agree:</b> which button opens pressed, which one Esc activates,
/// which one is accented, and which choice link is the default. A destructive answer is never the
/// pressed one — the keyboard default answers with the safe path.</para>
/// </summary>
public sealed class PopupPlan
{
    internal PopupPlan(int width, int defaultIndex, int cancelIndex, int coralIndex, bool showsCopy, string dotKey, int defaultLink = -1)
    {
        DefaultLink = defaultLink;
        Width = width; DefaultIndex = defaultIndex; CancelIndex = cancelIndex;
        CoralIndex = coralIndex; ShowsCopy = showsCopy; DotKey = dotKey;
    }

    public int Width { get; }
    public int DefaultIndex { get; }

    /// <summary>
    /// Which <see cref="PopupChoice"/> opens as the default, or -1 when none does.
    /// </summary>
    public int DefaultLink { get; }
    public int CancelIndex { get; }
    public int CoralIndex { get; }
    public bool ShowsCopy { get; }

    /// <summary>The <see cref="ThemePalette"/> key tinting the status dot.</summary>
    public string DotKey { get; }
}

/// <summary>
/// The shell’s modal dialog, decided without a window system — as <see cref="ThemePalette"/> does for
/// colours — so the width rule and the button behaviour it depends on are pinned by the pure tests.
/// </summary>
public static class PopupRules
{
    /// <summary>Single-line prompts.</summary>
    public const int Width = 460;

    /// <summary>Three-or-more buttons, or any <see cref="PopupChoice"/> links.</summary>
    public const int WideWidth = 540;

    /// <summary>The widest a notice may be.</summary>
    public const int NoticeMaxWidth = 475;

    /// <summary>The product name shown in dialog titles.</summary>
    public static string Product => Nameplate.Core.Product.Current.Name;

    /// <summary>Height of the caption strip.</summary>
    public const int CaptionHeight = 32;

    /// <summary>Standard Windows caption-button width.</summary>
    public const int CaptionButtonWidth = 46;

    /// <summary>The button minimum width in logical px, used to decide whether the dialog must widen.</summary>
    public const int ButtonMinWidth = 80;

    /// <summary>
    /// Two buttons and no links give 460; three buttons, or any link at all, give 540.
    /// </summary>
    public static int WidthFor(int buttons, int choiceLinks) => buttons < 3 && choiceLinks <= 0 ? Width : WideWidth;

    public static bool ShowsCopy(PopupKind kind) => kind is PopupKind.Warning or PopupKind.Error;

    /// <summary>
    /// Which <see cref="ThemePalette"/> key tints the status dot: success green, warning yellow,
    /// error red, and the primary colour otherwise.
    /// </summary>
    public static string DotKey(PopupKind kind) => kind switch
    {
        PopupKind.Success => "Good",
        PopupKind.Warning => "Warning",
        PopupKind.Error => "Bad",
        _ => "Primary"
    };

    /// <summary>How every dialog in the product is laid out, as the renderer consumes it.</summary>
    public static PopupPlan Plan(PopupKind kind, IReadOnlyList<PopupButton> buttons, int choiceLinks = 0)
    {
        // A popup with only choice links and no buttons passes this check; a popup with neither is
        // rejected.
        if (buttons == null) throw new ArgumentNullException(nameof(buttons));
        if (buttons.Count == 0 && choiceLinks == 0)
            throw new ArgumentException("A popup needs a button or a choice link.", nameof(buttons));
        // Duplicate Recommended or Cancel roles would make the accent and the Esc answer
        // ambiguous, so both are rejected outright.
        if (buttons.Count(b => b.Role == PopupRole.Recommended) > 1) throw new ArgumentException("At most one recommended answer.", nameof(buttons));
        if (buttons.Count(b => b.Role == PopupRole.Cancel) > 1) throw new ArgumentException("At most one cancel answer.", nameof(buttons));
        bool throwsAway = buttons.Any(b => b.Role == PopupRole.Destructive);
        // One button is itself the answer — an informational notice's OK closes it, and that is its
        // cancel path, unless that button is destructive.
        int cancel = IndexOf(buttons, PopupRole.Cancel);
        // A lone non-destructive button doubles as the cancel answer, so Esc and the X can close a
        // plain notice.
        if (cancel < 0 && buttons.Count == 1 && buttons[0].Role != PopupRole.Destructive) cancel = 0;
        // A lone destructive button cannot be its own cancel answer, so it always fails here.
        if (throwsAway && cancel < 0)
            throw new ArgumentException("A question that throws work away needs a safe (cancel) answer.", nameof(buttons));
        // Every multi-button question must name a Cancel. This runs after the lone-button rule, so
        // only single-button popups get an implied one.
        if (buttons.Count > 1 && cancel < 0)
            throw new ArgumentException("A question needs a cancel answer for Esc and the X.", nameof(buttons));

        int defaultIndex;
        // When any answer is destructive, the safe answer is the default instead of the
        // Recommended one.
        if (throwsAway)
        {
            defaultIndex = cancel;
        }
        else
        {
            int recommended = IndexOf(buttons, PopupRole.Recommended);
            // Without a Recommended button, the default falls to Cancel, then to the first button.
            // It is -1 only when there are no buttons, which is a links-only popup.
            defaultIndex = recommended >= 0 ? recommended : buttons.Count == 0 ? -1 : (cancel >= 0 ? cancel : 0);
        }
        // Accented only when the button is the Recommended one or the lone button; never when the
        // question throws work away.
        int coralIndex = !throwsAway && defaultIndex >= 0 && (buttons[defaultIndex].Role == PopupRole.Recommended || buttons.Count == 1) ? defaultIndex : -1;
        string dot = throwsAway && kind is PopupKind.Question or PopupKind.Information ? DotKey(PopupKind.Warning) : DotKey(kind);
        return new PopupPlan(WidthFor(buttons.Count, choiceLinks), defaultIndex, cancel, coralIndex, ShowsCopy(kind), dot);
    }

    /// <summary>How a dialog with choice links is laid out.</summary>
    public static PopupPlan Plan(PopupKind kind, IReadOnlyList<PopupButton> buttons, IReadOnlyList<PopupChoice> choices)
    {
        if (choices == null) throw new ArgumentNullException(nameof(choices));
        // The links overload is stricter than the first overload: it also needs at least one
        // button, the way out that is not a link.
        if (buttons == null || buttons.Count == 0) throw new ArgumentException("A popup with choice links still needs a button (Close or Cancel).", nameof(buttons));
        if (choices.Count(c => c.Recommended) > 1) throw new ArgumentException("At most one recommended choice.", nameof(choices));
        var plan = Plan(kind, buttons, choices.Count);
        // At most one choice can be Recommended (checked above), so i ends as that choice's index
        // or stays -1.
        int i = -1;
        for (int k = 0; k < choices.Count; k++)
            if (choices[k].Recommended) i = k;
        // A recommended link takes the default: the button default and the accent are cleared to
        // -1, and the link's index becomes the default link.
        return i < 0 ? plan : new PopupPlan(plan.Width, -1, plan.CancelIndex, -1, plan.ShowsCopy, plan.DotKey, i);
    }

    /// <summary>
    /// Returns the first match, or -1 when no button has the role.
    /// </summary>
    private static int IndexOf(IReadOnlyList<PopupButton> buttons, PopupRole role)
    {
        for (int i = 0; i < buttons.Count; i++) if (buttons[i].Role == role) return i;
        return -1;
    }

    /// <summary>The text a dialog puts on the clipboard — the shell copies its detail as one block.</summary>
    public static string CopyText(string? heading, string? body, string? details) =>
        string.Join(Environment.NewLine + Environment.NewLine,
            new[] { heading, body, details }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!.Trim()));

    /// <summary>
    /// How long before an auto-dismissing notice closes itself; warnings and errors stay until dismissed.
    /// </summary>
    public static TimeSpan? NoticeTimeout(PopupKind kind, bool hasNotes) =>
        kind is PopupKind.Warning or PopupKind.Error ? null : TimeSpan.FromSeconds(hasNotes ? 12 : 4);

    /// <summary>Copy is offered on notices that stay until dismissed.</summary>
    public static bool NoticeShowsCopy(PopupKind kind) => NoticeTimeout(kind, false) == null;

    /// <summary>Whether the palette's red is dark enough to carry white on the close button's hover.</summary>
    public static bool CloseHoverUsesBad(IReadOnlyDictionary<string, string> palette) =>
        palette.TryGetValue("Bad", out var bad) && ThemePalette.Contrast(bad, "#FFFFFF") >= 4.5;

    /// <summary>The shorthand title: <c>Nameplate: &lt;window&gt;</c> — current window only.</summary>
    public static string Title(string? window) => string.IsNullOrWhiteSpace(window) ? Product : Product + ": " + window.Trim();

    /// <summary>Minimise and maximise both follow whether the window can be resized.</summary>
    public static (bool Minimize, bool Maximize) CaptionButtons(bool resizable) => (resizable, resizable);

    /// <summary>A dialog never minimises; maximise follows whether it can be resized.</summary>
    public static (bool Minimize, bool Maximize) CaptionButtons(bool resizable, bool dialog) => (resizable && !dialog, resizable);
}

/// <summary>
/// The license links every questionnaire offers, as sentences rather than buttons.
/// </summary>
public static class LicenseChoices
{
    /// <summary>
    /// OpenReadOnly and EnterKey are both marked recommended, so they must not appear in the same
    /// choice list; the Plan overload for links rejects that.
    /// </summary>
    public static PopupChoice OpenReadOnly { get; } = new(
        "Open read-only",
        "Search, print and export work. Editing and importing wait for a license.",
        recommended: true);

    public static PopupChoice EnterKey { get; } = new(
        "Enter license key",
        "Opens the License window, where you paste the key or choose the license file.",
        recommended: true);

    /// <summary>
    /// This is the same link as EnterKey but not recommended, for a list where another choice is
    /// the default.
    /// </summary>
    public static PopupChoice EnterKeyOption { get; } = new(
        "Enter license key",
        "Opens the License window, where you paste the key or choose the license file.",
        recommended: false);

    public static PopupChoice Buy { get; } = new(
        "Buy a license",
        "Opens velvifen.com/pricing in your browser.");
}

/// <summary>
/// The shell’s colours, per mode.
///
/// <para>Every status has its own colour: good green, warning yellow, QC purple, bad red, info blue.</para>
/// </summary>
public static class ThemePalette
{
    /// <summary>
    /// Both palettes carry the same keys, so a key looked up in one is also found in the other.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Light { get; } = new Dictionary<string, string>
    {
        ["Bg"] = "#FFFFFF",
        ["Surface"] = "#F2F8F5",
        ["Surface2"] = "#E3EFEA",
        ["Field"] = "#FFFFFF",
        ["Border"] = "#D5E1DB",
        ["BorderStrong"] = "#6F8985",
        ["Text"] = "#0F2A2E",
        ["Muted"] = "#4F6466",
        ["Disabled"] = "#728683",
        ["Primary"] = "#1F7A6C",
        ["OnPrimary"] = "#FFFFFF",
        ["Tint"] = "#E4F5EE",
        ["TintBorder"] = "#B3DCCB",
        ["Hover"] = "#ECF4F0",
        ["Pressed"] = "#DCEAE4",
        ["Accent"] = "#FF6B4A",
        ["AccentHover"] = "#F0532F",
        ["AccentPressed"] = "#E64E2B",
        ["OnAccent"] = "#2A0E06",
        ["Focus"] = "#C23A1E",
        ["Thumb"] = "#B9CBC5",
        ["ThumbHover"] = "#6F8985",
        ["TipBg"] = "#0F2A2E",
        ["TipText"] = "#E6F4EE",
        ["Good"] = "#2E6B34",
        ["Warning"] = "#8A5A00",
        ["Bad"] = "#B3261E",
        ["Qc"] = "#6B3FA0",
        ["Info"] = "#2B5C9E",
        ["BarReady"] = "#1F7A6C",
        ["BarQc"] = "#5FD3B3",
        ["BarDrafted"] = "#E3B341",
        ["BarNotStarted"] = "#D5E1DB"
    };

    public static IReadOnlyDictionary<string, string> Dark { get; } = new Dictionary<string, string>
    {
        ["Bg"] = "#0F2A2E",
        ["Surface"] = "#16383D",
        ["Surface2"] = "#1D444A",
        ["Field"] = "#0B2225",
        ["Border"] = "#28545B",
        ["BorderStrong"] = "#6E9399",
        ["Text"] = "#E6F4EE",
        ["Muted"] = "#9DB8B2",
        ["Disabled"] = "#86A09B",
        ["Primary"] = "#5FD3B3",
        ["OnPrimary"] = "#0F2A2E",
        ["Tint"] = "#143F3F",
        ["TintBorder"] = "#2A6B66",
        ["Hover"] = "#1A4146",
        ["Pressed"] = "#22505A",
        ["Accent"] = "#FF6B4A",
        ["AccentHover"] = "#FF8A6F",
        ["AccentPressed"] = "#F0532F",
        ["OnAccent"] = "#2A0E06",
        ["Focus"] = "#FF6B4A",
        ["Thumb"] = "#3A6A70",
        ["ThumbHover"] = "#6E9399",
        ["TipBg"] = "#0B2225",
        ["TipText"] = "#E6F4EE",
        ["Good"] = "#8FDB9A",
        ["Warning"] = "#E3B341",
        ["Bad"] = "#F9A8A0",
        ["Qc"] = "#C9A8F0",
        ["Info"] = "#9CC3F5",
        ["BarReady"] = "#5FD3B3",
        ["BarQc"] = "#2A8F80",
        ["BarDrafted"] = "#E3B341",
        ["BarNotStarted"] = "#28545B"
    };

    /// <summary>
    /// Any mode other than Dark gets the light palette.
    /// </summary>
    public static IReadOnlyDictionary<string, string> For(ThemeMode mode) => mode == ThemeMode.Dark ? Dark : Light;

    /// <summary>The mode a seat actually gets; when the choice follows the system, an unreadable setting means light.</summary>
    public static ThemeMode Resolve(ThemeChoice choice, int? appsUseLightTheme) => choice switch
    {
        ThemeChoice.Light => ThemeMode.Light,
        ThemeChoice.Dark => ThemeMode.Dark,
        _ => appsUseLightTheme == 0 ? ThemeMode.Dark : ThemeMode.Light
    };

    /// <summary>
    /// A tone with no mapping here is coloured Good.
    /// </summary>
    public static string KeyOf(StatusTone tone) => tone switch
    {
        StatusTone.Good => "Good",
        StatusTone.Neutral => "Muted",
        StatusTone.Info => "Info",
        StatusTone.Warning => "Warning",
        StatusTone.Qc => "Qc",
        StatusTone.Bad => "Bad",
        _ => "Good"
    };

    /// <summary>Mix <paramref name="amountOfColor"/> of one colour into another, e.g. a status tint over the surface.</summary>
    public static string Mix(string color, string background, double amountOfColor = .16)
    {
        // Each channel is blended linearly and rounded. Mixing #FF0000 into #FFFFFF at .16 gives
        // red 255 and green/blue round(255 × .84) = 214, so the result is #FFD6D6.
        static int m(int x, int y, double a) => (int)Math.Round(x * a + y * (1 - a));
        var c = Parse(color);
        var bg = Parse(background);
        return "#" + m(c.r, bg.r, amountOfColor).ToString("X2") + m(c.g, bg.g, amountOfColor).ToString("X2") + m(c.b, bg.b, amountOfColor).ToString("X2");
    }

    /// <summary>The WCAG contrast ratio between two colours (1:1 … 21:1), sRGB relative luminance.</summary>
    public static double Contrast(string? a, string? b)
    {
        static double L(string hex)
        {
            var (r, g, bl) = Parse(hex);
            // This is the sRGB linearisation: small channel values scale linearly and the rest
            // follow the 2.4 power curve.
            static double Ch(int v) { double c = v / 255.0; return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4); }
            return 0.2126 * Ch(r) + 0.7152 * Ch(g) + 0.0722 * Ch(bl);
        }
        var l1 = L(a!); var l2 = L(b!);
        // The lighter colour always goes on top, so the order of the arguments does not matter.
        // White against black gives (1 + .05) / (0 + .05) = 21.
        return (Math.Max(l1, l2) + 0.05) / (Math.Min(l1, l2) + 0.05);
    }

    private static (int r, int g, int b) Parse(string hex)
    {
        var h = hex.TrimStart('#');
        // Expects six hex digits after an optional #. A shorter string throws from Substring, and
        // an unreadable digit throws from Convert.
        return (Convert.ToInt32(h.Substring(0, 2), 16), Convert.ToInt32(h.Substring(2, 2), 16), Convert.ToInt32(h.Substring(4, 2), 16));
    }
}
