namespace Nameplate.Ui.Logic;

/// <summary>An axis-aligned rectangle in physical pixels.</summary>
public readonly struct PixelRect
{
    public PixelRect(double left, double top, double width, double height)
    {
        Left = left;
        Top = top;
        Width = width;
        Height = height;
    }

    public double Left { get; }
    public double Top { get; }
    public double Width { get; }
    public double Height { get; }
}

/// <summary>
/// Where a popup sits, computed from plain numbers instead of a window so every fit can be tested directly.
/// </summary>
public static class PopupPlacement
{
    /// <summary>Clear of the titlebar/tab strip — a spawned panel must not cover the tab it was opened from.</summary>
    public const double TopOffset = 72;

    /// <summary>Gap kept between the top of the work area and the popup.</summary>
    public const double ScreenTopGap = 8;

    /// <summary>Top-centred on <paramref name="owner"/>, clamped into the work area and rounded to whole pixels.</summary>
    public static (double Left, double Top) TopCentre(PixelRect owner, PixelRect workArea, double dpiScale, double popupWidth, double popupHeight)
    {
        // The position is device-independent; the monitor rect and the owner's bounds are not, so both are
        // converted before they are compared.
        double s = dpiScale > 0 && !double.IsNaN(dpiScale) ? dpiScale : 1;
        // The owner and work-area rects arrive in physical pixels and are divided by the scale
        // here; the popup size is already device-independent. A scale of 2 turns an owner at 1000
        // into 500.
        double ol = owner.Left / s, ot = owner.Top / s, ow = owner.Width / s;
        double wl = workArea.Left / s, wt = workArea.Top / s, wr = wl + workArea.Width / s, wb = wt + workArea.Height / s;

        double left = ol + (ow - popupWidth) / 2;
        double top = ot + TopOffset;
        // Clamping keeps the popup inside the work area on both sides. Left can fall below zero
        // when a narrow owner centres a wider popup.
        double l = Clamp(left, wl, wr - popupWidth);
        // The top is pushed up when the popup would run past the bottom edge, even if that lands
        // it over the tab strip.
        double t = Clamp(top, wt, wb - popupHeight);
        // Round to whole pixels before the position leaves here.
        return (Math.Round(l), Math.Round(t));
    }

    /// <summary>
    /// Pulled to the <em>top</em> edge of the work area — not just “not off it” — and centred
    /// horizontally on <paramref name="owner"/>.
    /// </summary>
    public static (double Left, double Top) TopOfScreen(PixelRect owner, PixelRect workArea, double dpiScale, double width, double height)
    {
        double s = dpiScale > 0 && !double.IsNaN(dpiScale) ? dpiScale : 1;
        double wl = workArea.Left / s, wt = workArea.Top / s, wr = wl + workArea.Width / s, wb = wt + workArea.Height / s;
        // Only the horizontal position follows the owner; the vertical position ignores it
        // entirely.
        double left = Clamp(owner.Left / s + (owner.Width / s - width) / 2, wl, wr - width);
        double top = Clamp(wt + ScreenTopGap, wt, wb - height);
        return (Math.Round(left), Math.Round(top));
    }

    /// <summary>
    /// When the popup is larger than the area, max falls below min and the area's start edge wins.
    /// A 600-wide popup in a 500-wide area starting at 0 gets 0, not -100.
    /// </summary>
    private static double Clamp(double v, double min, double max) => max < min ? min : Math.Min(Math.Max(v, min), max);
}
