/*
 * Holds the vector artwork for each command pictogram as a list of parts, one list for the full
 * render and one for the small render. Each part is a string of the form code|width|path data on a
 * 32 unit grid, which Icons.Draw splits into at most three pieces, colours by code and paints in
 * array order. Later parts therefore paint over earlier ones: a wide knockout stroke placed before
 * an accent on the same shape leaves a rim in the knockout colour around it. A width of 0 fills
 * the path, while any positive width strokes it with round caps and joins.
 */
namespace Nameplate.App.Windows;

/// <summary>The pictograms as one table of parts. Each part is its own
/// hand-drawn path. Part codes: i(ink) a(accent) t(tint) k(knockout)
/// p(paper) b(band). The full and the small render both use this table,
/// so a fix to a pictogram is made here once and shows up in both.</summary>
internal static class IconArt
{
    /// <summary>
    /// Picks the part list for a kind and size. The guarded `when !small` arms must stay above the
    /// unguarded arm of the same kind, because switch arms are tried in order and an unguarded arm
    /// placed first would also catch the full render. Kinds with only one arm, such as Search or
    /// Settings, use the same art at both sizes. Any kind without an arm falls to the empty array
    /// and draws nothing. Widths are parsed with the invariant culture, so they must use a dot for
    /// decimals, as in 1.5 or 7.5.
    /// </summary>
    internal static string[] Parts(IconKind kind, bool small) => kind switch
    {
        IconKind.Import when !small => [
            "p|0|M3 3 L14 3 L19 8 L19 27 L3 27 Z",
            "b|0|M14 3 L19 8 L14 8 Z",
            "i|2|M3 3 L14 3 L19 8 L19 27 L3 27 Z", "i|2|M14 3 L14 8 L19 8",
            "i|1.5|M6 11 L15 11", "i|1.5|M6 16 L15 16", "i|1.5|M6 21 L15 21",
            "k|6|M24 16 L24 25", "a|3|M24 16 L24 24",
            "k|3|M18 22 L30 22 L24 29 Z", "a|0|M18 22 L30 22 L24 29 Z"],
        IconKind.Import => [
            "p|0|M3 3 L14 3 L19 8 L19 27 L3 27 Z",   // paper
            "b|0|M14 3 L19 8 L14 8 Z",               // corner fold
            "i|2|M3 3 L14 3 L19 8 L19 27 L3 27 Z", "i|2|M14 3 L14 8 L19 8",
            "i|2|M6 12 L15 12", "i|2|M6 18 L15 18",
            "k|6|M24 16 L24 25", "a|3|M24 16 L24 24",
            "k|3|M18 22 L30 22 L24 29 Z", "a|0|M18 22 L30 22 L24 29 Z"],
        IconKind.NewComment when !small => [
            // bubble with tail, + on a knockout
            "p|0|M5 3 H23 A2 2 0 0 1 25 5 V17 A2 2 0 0 1 23 19 H11 L6 24 V19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "i|2|M5 3 H23 A2 2 0 0 1 25 5 V17 A2 2 0 0 1 23 19 H11 L6 24 V19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "i|1.5|M8 9 L20 9", "i|1.5|M8 13 L16 13",
            "k|7.5|M24 18.5 L24 29.5", "k|7.5|M18.5 24 L29.5 24",
            "a|3|M24 18.5 L24 29.5", "a|3|M18.5 24 L29.5 24"],
        IconKind.NewComment => [
            "p|0|M5 3 H23 A2 2 0 0 1 25 5 V17 A2 2 0 0 1 23 19 H11 L6 24 V19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "i|2|M5 3 H23 A2 2 0 0 1 25 5 V17 A2 2 0 0 1 23 19 H11 L6 24 V19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "k|7.5|M24 18.5 L24 29.5", "k|7.5|M18.5 24 L29.5 24",
            "a|3|M24 18.5 L24 29.5", "a|3|M18.5 24 L29.5 24"],
        IconKind.Assign => [
            "p|0|M3 27 V24 A7 7 0 0 1 10 17 H12 A7 7 0 0 1 19 24 V27 Z", // person
            "b|0|M6 8 A5 5 0 1 1 16 8 A5 5 0 1 1 6 8 Z",                 // head
            "i|2|M6 8 A5 5 0 1 1 16 8 A5 5 0 1 1 6 8 Z",
            "i|2|M3 27 V24 A7 7 0 0 1 10 17 H12 A7 7 0 0 1 19 24 V27 Z",
            "k|7.5|M17 23 L27 23", "a|3|M17 23 L27 23",
            "k|3|M24 18 L30 23 L24 28 Z", "a|0|M24 18 L30 23 L24 28 Z"],
        IconKind.GroupBy when !small => [
            // two group bars, each with a line beneath
            "b|0|M4 3 H24 A1 1 0 0 1 25 4 V6 A1 1 0 0 1 24 7 H4 A1 1 0 0 1 3 6 V4 A1 1 0 0 1 4 3 Z",
            "i|1.5|M4 3 H24 A1 1 0 0 1 25 4 V6 A1 1 0 0 1 24 7 H4 A1 1 0 0 1 3 6 V4 A1 1 0 0 1 4 3 Z", "i|1.5|M7 11 L25 11",
            "b|0|M4 17 H24 A1 1 0 0 1 25 18 V20 A1 1 0 0 1 24 21 H4 A1 1 0 0 1 3 20 V18 A1 1 0 0 1 4 17 Z",
            "i|1.5|M4 17 H24 A1 1 0 0 1 25 18 V20 A1 1 0 0 1 24 21 H4 A1 1 0 0 1 3 20 V18 A1 1 0 0 1 4 17 Z", "i|1.5|M7 25 L25 25"],
        IconKind.GroupBy => [
            "b|0|M4 3 H24 A1 1 0 0 1 25 4 V6 A1 1 0 0 1 24 7 H4 A1 1 0 0 1 3 6 V4 A1 1 0 0 1 4 3 Z",
            "i|1.5|M4 3 H24 A1 1 0 0 1 25 4 V6 A1 1 0 0 1 24 7 H4 A1 1 0 0 1 3 6 V4 A1 1 0 0 1 4 3 Z", "i|2|M7 11 L25 11",
            "b|0|M4 17 H24 A1 1 0 0 1 25 18 V20 A1 1 0 0 1 24 21 H4 A1 1 0 0 1 3 20 V18 A1 1 0 0 1 4 17 Z",
            "i|1.5|M4 17 H24 A1 1 0 0 1 25 18 V20 A1 1 0 0 1 24 21 H4 A1 1 0 0 1 3 20 V18 A1 1 0 0 1 4 17 Z", "i|2|M7 25 L25 25"],
        IconKind.Print when !small => [
            // printer: paper out. Small version is drawn from the same parts
            "p|0|M10 3 H22 A1 1 0 0 1 23 4 V10 A1 1 0 0 1 22 11 H10 A1 1 0 0 1 9 10 V4 A1 1 0 0 1 10 3 Z",
            "i|2|M10 3 H22 A1 1 0 0 1 23 4 V10 A1 1 0 0 1 22 11 H10 A1 1 0 0 1 9 10 V4 A1 1 0 0 1 10 3 Z",
            "p|0|M5 11 H27 A2 2 0 0 1 29 13 V21 A2 2 0 0 1 27 23 H5 A2 2 0 0 1 3 21 V13 A2 2 0 0 1 5 11 Z",
            "b|0|M3 11 H29 V15 H3 Z", // top
            "i|2|M5 11 H27 A2 2 0 0 1 29 13 V21 A2 2 0 0 1 27 23 H5 A2 2 0 0 1 3 21 V13 A2 2 0 0 1 5 11 Z",
            "p|0|M10 19 H22 A1 1 0 0 1 23 20 V28 A1 1 0 0 1 22 29 H10 A1 1 0 0 1 9 28 V20 A1 1 0 0 1 10 19 Z",
            "i|2|M10 19 H22 A1 1 0 0 1 23 20 V28 A1 1 0 0 1 22 29 H10 A1 1 0 0 1 9 28 V20 A1 1 0 0 1 10 19 Z",
            "i|1.5|M12 23 L20 23", "i|1.5|M12 26 L18 26",
            "a|0|M23.5 15 A1.5 1.5 0 1 1 26.5 15 A1.5 1.5 0 1 1 23.5 15 Z"],
        IconKind.Print => [
            "p|0|M10 3 H22 A1 1 0 0 1 23 4 V10 A1 1 0 0 1 22 11 H10 A1 1 0 0 1 9 10 V4 A1 1 0 0 1 10 3 Z",
            "i|2|M10 3 H22 A1 1 0 0 1 23 4 V10 A1 1 0 0 1 22 11 H10 A1 1 0 0 1 9 10 V4 A1 1 0 0 1 10 3 Z",
            "p|0|M5 11 H27 A2 2 0 0 1 29 13 V21 A2 2 0 0 1 27 23 H5 A2 2 0 0 1 3 21 V13 A2 2 0 0 1 5 11 Z",
            "b|0|M3 11 H29 V15 H3 Z",
            "i|2|M5 11 H27 A2 2 0 0 1 29 13 V21 A2 2 0 0 1 27 23 H5 A2 2 0 0 1 3 21 V13 A2 2 0 0 1 5 11 Z",
            "p|0|M10 19 H22 A1 1 0 0 1 23 20 V28 A1 1 0 0 1 22 29 H10 A1 1 0 0 1 9 28 V20 A1 1 0 0 1 10 19 Z",
            "i|2|M10 19 H22 A1 1 0 0 1 23 20 V28 A1 1 0 0 1 22 29 H10 A1 1 0 0 1 9 28 V20 A1 1 0 0 1 10 19 Z"],
        IconKind.Export when !small => [   // table + arrow
            "p|0|M5 3 H19 A2 2 0 0 1 21 5 V17 A2 2 0 0 1 19 19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "b|0|M3 3 H21 V8 H3 Z",
            "i|2|M5 3 H19 A2 2 0 0 1 21 5 V17 A2 2 0 0 1 19 19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "i|2|M3 8 L21 8", "i|1.5|M12 8 L12 19", "i|1.5|M3 13 L21 13",
            "k|7.5|M18 24 L28 24", "a|3|M18 24 L28 24",
            "k|3|M25 19 L31 24 L25 29 Z", "a|0|M25 19 L31 24 L25 29 Z"],
        IconKind.Export => [
            "p|0|M5 3 H19 A2 2 0 0 1 21 5 V17 A2 2 0 0 1 19 19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "b|0|M3 3 H21 V8 H3 Z",
            "i|2|M5 3 H19 A2 2 0 0 1 21 5 V17 A2 2 0 0 1 19 19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "i|2|M3 8 L21 8",
            "k|7.5|M18 24 L28 24", "a|3|M18 24 L28 24",
            "k|3|M25 19 L31 24 L25 29 Z", "a|0|M25 19 L31 24 L25 29 Z"],
        IconKind.Overview =>   // an "overview": axes with three rising bars
        [
            "i|2|M3 3 L3 29 L29 29",
            "a|0|M9 17 H12 A1 1 0 0 1 13 18 V26 A1 1 0 0 1 12 27 H9 A1 1 0 0 1 8 26 V18 A1 1 0 0 1 9 17 Z",
            "a|0|M16 9 H19 A1 1 0 0 1 20 10 V26 A1 1 0 0 1 19 27 H16 A1 1 0 0 1 15 26 V10 A1 1 0 0 1 16 9 Z",
            "a|0|M23 13 H26 A1 1 0 0 1 27 14 V26 A1 1 0 0 1 26 27 H23 A1 1 0 0 1 22 26 V14 A1 1 0 0 1 23 13 Z"],
        IconKind.Entry when !small => [
            // an entry page with two text lines
            "p|0|M5 5 H19 A2 2 0 0 1 21 7 V27 A2 2 0 0 1 19 29 H5 A2 2 0 0 1 3 27 V7 A2 2 0 0 1 5 5 Z",
            "i|2|M5 5 H19 A2 2 0 0 1 21 7 V27 A2 2 0 0 1 19 29 H5 A2 2 0 0 1 3 27 V7 A2 2 0 0 1 5 5 Z",
            "b|0|M9 3 H15 A1 1 0 0 1 16 4 V7 A1 1 0 0 1 15 8 H9 A1 1 0 0 1 8 7 V4 A1 1 0 0 1 9 3 Z",
            "i|1.5|M9 3 H15 A1 1 0 0 1 16 4 V7 A1 1 0 0 1 15 8 H9 A1 1 0 0 1 8 7 V4 A1 1 0 0 1 9 3 Z",
            "i|1.5|M7 14 L17 14", "i|1.5|M7 19 L14 19",
            "k|7.5|M18 24 L28 24", "a|3|M18 24 L28 24",
            "k|3|M25 19 L31 24 L25 29 Z", "a|0|M25 19 L31 24 L25 29 Z"],
        IconKind.Entry => [
            "p|0|M5 5 H19 A2 2 0 0 1 21 7 V27 A2 2 0 0 1 19 29 H5 A2 2 0 0 1 3 27 V7 A2 2 0 0 1 5 5 Z",
            "i|2|M5 5 H19 A2 2 0 0 1 21 7 V27 A2 2 0 0 1 19 29 H5 A2 2 0 0 1 3 27 V7 A2 2 0 0 1 5 5 Z",
            "b|0|M9 3 H15 A1 1 0 0 1 16 4 V7 A1 1 0 0 1 15 8 H9 A1 1 0 0 1 8 7 V4 A1 1 0 0 1 9 3 Z",
            "i|1.5|M9 3 H15 A1 1 0 0 1 16 4 V7 A1 1 0 0 1 15 8 H9 A1 1 0 0 1 8 7 V4 A1 1 0 0 1 9 3 Z",
            "k|7.5|M18 24 L28 24", "a|3|M18 24 L28 24",
            "k|3|M25 19 L31 24 L25 29 Z", "a|0|M25 19 L31 24 L25 29 Z"],
        IconKind.MarkReady => [// check, heavier
            "a|3.5|M5 16 L13 24 L27 9"],
        IconKind.Search => [
            "p|0|M5 13 A8 8 0 1 1 21 13 A8 8 0 1 1 5 13 Z",
            "i|2.5|M5 13 A8 8 0 1 1 21 13 A8 8 0 1 1 5 13 Z",
            "a|3.5|M19 19 L28 28"],
        IconKind.Filter => [
            "p|0|M3 4 L29 4 L19 16 L19 27 L13 29 L13 16 Z",
            "b|0|M4 4 H28 V7 H4 Z", "i|2|M3 4 L29 4 L19 16 L19 27 L13 29 L13 16 Z"],
        IconKind.Columns => [
            "p|0|M5 3 H27 A2 2 0 0 1 29 5 V25 A2 2 0 0 1 27 27 H5 A2 2 0 0 1 3 25 V5 A2 2 0 0 1 5 3 Z",
            "b|0|M3 3 H29 V8 H3 Z", "a|0|M13 8 H19 V27 H13 Z",
            "i|2|M5 3 H27 A2 2 0 0 1 29 5 V25 A2 2 0 0 1 27 27 H5 A2 2 0 0 1 3 25 V5 A2 2 0 0 1 5 3 Z",
            "i|2|M3 8 L29 8", "i|1.5|M13 3 L13 27", "i|1.5|M19 3 L19 27"],
        IconKind.Refresh when !small => [ // table + circular arrow
            "p|0|M5 3 H19 A2 2 0 0 1 21 5 V17 A2 2 0 0 1 19 19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "b|0|M3 3 H21 V8 H3 Z",
            "i|2|M5 3 H19 A2 2 0 0 1 21 5 V17 A2 2 0 0 1 19 19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z", "i|2|M3 8 L21 8",
            "i|1.5|M12 8 L12 19", "i|1.5|M3 13 L21 13",
            "k|7.5|M22.545 18.084 A5.5 5.5 0 1 1 18.084 22.545",
            "a|3|M22.545 18.084 A5.5 5.5 0 1 1 18.084 22.545",
            "k|3|M14.084 21.745 L19.884 18.145 L19.884 25.345 Z", "a|0|M14.084 21.745 L19.884 18.145 L19.884 25.345 Z"],
        IconKind.Refresh => [
            "p|0|M5 3 H19 A2 2 0 0 1 21 5 V17 A2 2 0 0 1 19 19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "b|0|M3 3 H21 V8 H3 Z",
            "i|2|M5 3 H19 A2 2 0 0 1 21 5 V17 A2 2 0 0 1 19 19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z", "i|2|M3 8 L21 8",
            "k|7.5|M22.545 18.084 A5.5 5.5 0 1 1 18.084 22.545",
            "a|3|M22.545 18.084 A5.5 5.5 0 1 1 18.084 22.545",
            "k|3|M14.084 21.745 L19.884 18.145 L19.884 25.345 Z", "a|0|M14.084 21.745 L19.884 18.145 L19.884 25.345 Z"],
        IconKind.OpenProject => [
            "b|0|M3 7 A2 2 0 0 1 5 5 H11 L14 8 H27 A2 2 0 0 1 29 10 V25 A2 2 0 0 1 27 27 H5 A2 2 0 0 1 3 25 Z",
            "i|2|M3 7 A2 2 0 0 1 5 5 H11 L14 8 H27 A2 2 0 0 1 29 10 V25 A2 2 0 0 1 27 27 H5 A2 2 0 0 1 3 25 Z",
            "p|0|M5 12 H27 A2 2 0 0 1 29 14 V25 A2 2 0 0 1 27 27 H5 A2 2 0 0 1 3 25 V14 A2 2 0 0 1 5 12 Z",
            "i|2|M5 12 H27 A2 2 0 0 1 29 14 V25 A2 2 0 0 1 27 27 H5 A2 2 0 0 1 3 25 V14 A2 2 0 0 1 5 12 Z"],
        IconKind.Edit when !small => [
            // note with pen
            "p|0|M5 3 H23 A2 2 0 0 1 25 5 V17 A2 2 0 0 1 23 19 H11 L6 24 V19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "i|2|M5 3 H23 A2 2 0 0 1 25 5 V17 A2 2 0 0 1 23 19 H11 L6 24 V19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "i|1.5|M8 9 L20 9", "i|1.5|M8 13 L16 13",
            // pen: its own outline as a knockout
            "k|4|M17 30 L23.152 28.374 L31.263 20.263 L26.737 15.737 L18.626 23.848 Z",
            "a|0|M23.152 28.374 L31.263 20.263 L26.737 15.737 L18.626 23.848 Z",
            "p|0|M17 30 L23.152 28.374 L18.626 23.848 Z", "i|1.5|M17 30 L23.152 28.374 L18.626 23.848 Z"],
        IconKind.Edit => [
            "p|0|M5 3 H23 A2 2 0 0 1 25 5 V17 A2 2 0 0 1 23 19 H11 L6 24 V19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            "i|2|M5 3 H23 A2 2 0 0 1 25 5 V17 A2 2 0 0 1 23 19 H11 L6 24 V19 H5 A2 2 0 0 1 3 17 V5 A2 2 0 0 1 5 3 Z",
            // pen: its own outline as a knockout
            "k|4|M17 30 L23.152 28.374 L31.263 20.263 L26.737 15.737 L18.626 23.848 Z",
            "a|0|M23.152 28.374 L31.263 20.263 L26.737 15.737 L18.626 23.848 Z",
            "p|0|M17 30 L23.152 28.374 L18.626 23.848 Z", "i|1.5|M17 30 L23.152 28.374 L18.626 23.848 Z"],
        IconKind.Settings => [
            "i|2|M3 7 L29 7", "k|2.5|M7.8 7 A3.2 3.2 0 1 1 14.2 7 A3.2 3.2 0 1 1 7.8 7 Z", "a|0|M7.4 7 A3.6 3.6 0 1 1 14.6 7 A3.6 3.6 0 1 1 7.4 7 Z",
            "i|2|M3 17 L29 17", "k|2.5|M17.8 17 A3.2 3.2 0 1 1 24.2 17 A3.2 3.2 0 1 1 17.8 17 Z", "a|0|M17.4 17 A3.6 3.6 0 1 1 24.6 17 A3.6 3.6 0 1 1 17.4 17 Z",
            "i|2|M3 27 L29 27", "k|2.5|M10.8 27 A3.2 3.2 0 1 1 17.2 27 A3.2 3.2 0 1 1 10.8 27 Z", "a|0|M10.4 27 A3.6 3.6 0 1 1 17.6 27 A3.6 3.6 0 1 1 10.4 27 Z"],
        _ => []
    };
}
