namespace Nameplate.Ui.Logic;

public readonly struct BodyPlan
{
    public BodyPlan(double rail, double detail, double centerMin)
    {
        Rail = rail;
        Detail = detail;
        CenterMin = centerMin;
    }

    public double Rail { get; }
    public double Detail { get; }
    public double CenterMin { get; }
}

public static class BodyFit
{
    public static BodyPlan Choose(double width, bool showDetail, double preferredDetail)
    {
        // Below 1180 the rail narrows from 260 to 200.
        double rail = width < LayoutMetrics.RailNarrowBelow ? LayoutMetrics.RailNarrowWidth : LayoutMetrics.RailWidth;
        if (!showDetail)
        {
            // Without a detail pane the centre's minimum is what the rail leaves, capped at 360.
            return new BodyPlan(
                rail,
                0,
                Math.Max(0, Math.Min(LayoutMetrics.CenterComfortWidth, width - rail)));
        }

        // A zero or negative saved width is treated as the 440 default.
        double preferred = preferredDetail > 0 ? preferredDetail : LayoutMetrics.DetailWidth;

        // The default width follows the workspace: 32% of what the rail leaves, never below 300.
        // A saved width other than the default is used as given.
        if (Math.Abs(preferred - LayoutMetrics.DetailWidth) < 0.5)
            preferred = Math.Min(
                preferred,
                Math.Max(LayoutMetrics.DetailMinWidth, Math.Round((width - rail) * LayoutMetrics.DetailDefaultShare)));

        double centerMin = width - rail - LayoutMetrics.CenterMinWidth;
        // The detail pane stays between 300 and the space that leaves 320 for the centre. At width
        // 1400: rail 260; default 440 → min(440, round(1140 × .32) = 365) = 365; detail 365;
        // centre min(360, 775) = 360.
        double detail = Math.Max(LayoutMetrics.DetailMinWidth, Math.Min(preferred, centerMin));
        double center = Math.Max(0, Math.Min(LayoutMetrics.CenterComfortWidth, width - rail - detail));
        return new BodyPlan(rail, detail, center);
    }
}
