namespace Nameplate.Ui.Logic;

/// <summary>
/// Where a badge's letters sit inside its ring.
///
/// <para>One centring rule, shared by every caller, so text sits in the middle of the ring's inner height.</para>
/// </summary>
public static class RingTextLayout
{
    /// <summary>The ring height left once its border is allowed for, never negative.</summary>
    public static double Inner(double ring, double border) => Math.Max(0, ring - 2 * Math.Max(0, border));

    /// <summary>
    /// Where the text’s top edge goes so it sits vertically centred in the ring.
    /// </summary>
    public static double TopPadding(double inner, double fontSize) => Math.Max(0, Math.Round((inner - fontSize) / 2, MidpointRounding.AwayFromZero));
}
