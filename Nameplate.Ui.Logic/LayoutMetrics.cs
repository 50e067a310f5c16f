namespace Nameplate.Ui.Logic;

/// <summary>
/// Pixel sizes the shells size their columns and bars to, kept together so they cannot drift apart.
/// </summary>
/// <remarks>
/// These are starting points and floors, not targets.
/// </remarks>
public static class LayoutMetrics
{
    /// <summary>The left rail's fixed width.</summary>
    public const double RailWidth = 260d;

    /// <summary>
    /// Below this window width the rail narrows to <see cref="RailNarrowWidth"/>.
    /// </summary>
    public const double RailNarrowBelow = 1180d;

    /// <summary>The rail's width in a narrow window.</summary>
    public const double RailNarrowWidth = 200d;

    /// <summary>
    /// The width of the search box in the toolbar.
    /// </summary>
    public const double SearchWidth = 340d;

    /// <summary>How small the search box is allowed to get when something else claims the toolbar's width.</summary>
    public const double SearchMinWidth = 180d;

    /// <summary>The width of the detail panel.</summary>
    public const double DetailWidth = 440d;

    /// <summary>
    /// The detail panel's share of the work area when it first appears.
    /// </summary>
    public const double DetailDefaultShare = 0.32;

    /// <summary>Below this the detail panel cannot hold its column headers and two paths.</summary>
    public const double DetailMinWidth = 300d;

    /// <summary>
    /// The narrowest the middle column is allowed to get.
    /// </summary>
    public const double CenterMinWidth = 320d;

    /// <summary>
    /// The middle column's preferred width, 40 above CenterMinWidth; it is a starting point, not a
    /// floor.
    /// </summary>
    public const double CenterComfortWidth = 360d;

    /// <summary>Row height shared by the result list and the history grid.</summary>
    public const double RowHeight = 52d;

    /// <summary>The section-header row of the result list.</summary>
    public const double GroupRowHeight = 34d;

    /// <summary>Height of the title / search / theme bar; the window's drag region.</summary>
    public const double ToolbarHeight = 56d;

    /// <summary>The results window's status bar.</summary>
    public const double StatusBarHeight = 30d;

    /// <summary>The body font size shared by both shells.</summary>
    public const double FontSize = 12.5d;

    /// <summary>The font used for reports.</summary>
    public const string ReportFont = "Arial";
}
