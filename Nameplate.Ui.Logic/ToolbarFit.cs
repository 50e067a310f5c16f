namespace Nameplate.Ui.Logic;

/// <summary>
/// What fits along the shell toolbar’s single row.
///
/// <para>As the window narrows the labels drop first, then the offline tools; the search field takes
/// what is left within its bounds.</para>
///
/// <para>Widths are measured by the renderer and passed in, so glyph metrics stay in one place and the
/// decision stays testable with exact numbers.</para>
/// </summary>
public readonly struct ToolbarPlan
{
    public ToolbarPlan(bool showOffline, bool showLabels, double searchWidth)
    {
        ShowOffline = showOffline;
        ShowLabels = showLabels;
        SearchWidth = searchWidth;
    }

    public bool ShowOffline { get; }
    public bool ShowLabels { get; }
    public double SearchWidth { get; }
}

public static class ToolbarFit
{
    public const double Gap = 8;

    /// <param name="width">The strip inside its padding.</param>
    /// <param name="leftWithLabels">Icon and label per control.</param>
    /// <param name="leftIconsOnly">Same icons, labels hidden.</param>
    /// <param name="offline">The segmented pair, measured at its own rendered size.</param>
    /// <param name="primary">The fixed action.</param>
    /// <param name="hasSearch">Capture mode has no bench to search; its tools still have to fit.</param>
    public static ToolbarPlan Choose(double width, double leftWithLabels, double leftIconsOnly, double offline, double primary, bool hasSearch)
    {
        // Search takes 180–340 when there is one; without it nothing is reserved.
        // Labels drop first, then the offline tools.
        double searchMin = hasSearch ? LayoutMetrics.SearchMinWidth : 0, searchMax = hasSearch ? LayoutMetrics.SearchWidth : 0;
        // The search field gets whatever the other controls leave, bounded to 180–340. With a
        // width of 1000, left controls of 300, offline tools of 150 and a primary action of 120:
        // 1000 − 300 − 150 − 120 − 8 = 422, which is capped at 340.
        double Search(double left, double off) =>
            !hasSearch ? 0 : Math.Max(searchMin, Math.Min(searchMax, width - left - off - primary - Gap));

        // The four tiers are tried in order: labels with offline tools, labels alone, icons with
        // offline tools, then icons alone.
        if (leftWithLabels + offline + searchMin + primary + Gap <= width)
            return new ToolbarPlan(true, true, Search(leftWithLabels, offline));
        if (leftWithLabels + searchMin + primary + Gap <= width)
            return new ToolbarPlan(false, true, Search(leftWithLabels, 0));
        if (leftIconsOnly + offline + searchMin + primary + Gap <= width)
            return new ToolbarPlan(true, false, Search(leftIconsOnly, offline));
        // The last tier is returned whether or not it fits; the search field still keeps its 180
        // minimum.
        return new ToolbarPlan(false, false, Search(leftIconsOnly, 0));
    }
}
