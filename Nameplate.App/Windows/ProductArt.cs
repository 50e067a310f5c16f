/*
 * Holds the product mark as vector artwork: text records that ProductIcon.Parts splits and draws
 * in array order, so a later record paints over an earlier one. Tile and TileOnDark are the same
 * except for one stroked outline that TileOnDark inserts second, just after the background. The
 * split keeps at most five fields, so any further '|' stays inside the path data. Only a first
 * caps-and-join letter of 'r' gives round caps, and only a second letter of 'r' gives a round
 * join; any other letter gives flat caps or a mitre. The width is parsed with the invariant
 * culture and is read only when a stroke colour is present.
 */
namespace Nameplate.App.Windows
{
    // The product artwork. Each part is "fill|stroke|width|caps and join|d"; r means
    // rounded, b butt ends and m a mitred join; an empty fill or stroke means none.
    // The canvas is 256 for the tile and 16 for the glyph.
    internal static class ProductArt
    {
        internal const string Name = "Nameplate";

        /// <summary>
        /// Drawn on the 256 canvas, with widths in canvas units that scale with the box. At a 32
        /// box, ProductIcon.Scaled uses a factor of 32/256 = 0.125, so the 16-wide outline draws 2
        /// units wide.
        /// </summary>
        internal static readonly string[] Tile = new[]
        {
            "#0F2A2E||0|bm|M56 0 H200 A56 56 0 0 1 256 56 V200 A56 56 0 0 1 200 256 H56 A56 56 0 0 1 0 200 V56 A56 56 0 0 1 56 0 Z",
            "|#E6F4EE|16|rr|M58 64 H198 A18 18 0 0 1 216 82 V174 A18 18 0 0 1 198 192 H58 A18 18 0 0 1 40 174 V82 A18 18 0 0 1 58 64 Z",
            "#E6F4EE||0|bm|M59 90 A7 7 0 1 0 73 90 A7 7 0 1 0 59 90 Z",
            "#E6F4EE||0|bm|M183 90 A7 7 0 1 0 197 90 A7 7 0 1 0 183 90 Z",
            "#E6F4EE||0|bm|M59 166 A7 7 0 1 0 73 166 A7 7 0 1 0 59 166 Z",
            "#E6F4EE||0|bm|M183 166 A7 7 0 1 0 197 166 A7 7 0 1 0 183 166 Z",
            "#B8A4F4||0|bm|M90 106 H138 A10 10 0 0 1 148 116 V140 A10 10 0 0 1 138 150 H90 A10 10 0 0 1 80 140 V116 A10 10 0 0 1 90 106 Z",
            "|#0F2A2E|10|rr|M94 128 H134",
            "|#E6F4EE|10|rr|M162 128 H176",
        };

        // For a dark wallpaper: the same mark with a halo behind it.
        internal static readonly string[] TileOnDark = new[]
        {
            "#0F2A2E||0|bm|M56 0 H200 A56 56 0 0 1 256 56 V200 A56 56 0 0 1 200 256 H56 A56 56 0 0 1 0 200 V56 A56 56 0 0 1 56 0 Z",
            "|#28545B|8|bm|M56 4 H200 A52 52 0 0 1 252 56 V200 A52 52 0 0 1 200 252 H56 A52 52 0 0 1 4 200 V56 A52 52 0 0 1 56 4 Z",
            "|#E6F4EE|16|rr|M58 64 H198 A18 18 0 0 1 216 82 V174 A18 18 0 0 1 198 192 H58 A18 18 0 0 1 40 174 V82 A18 18 0 0 1 58 64 Z",
            "#E6F4EE||0|bm|M59 90 A7 7 0 1 0 73 90 A7 7 0 1 0 59 90 Z",
            "#E6F4EE||0|bm|M183 90 A7 7 0 1 0 197 90 A7 7 0 1 0 183 90 Z",
            "#E6F4EE||0|bm|M59 166 A7 7 0 1 0 73 166 A7 7 0 1 0 59 166 Z",
            "#E6F4EE||0|bm|M183 166 A7 7 0 1 0 197 166 A7 7 0 1 0 183 166 Z",
            "#B8A4F4||0|bm|M90 106 H138 A10 10 0 0 1 148 116 V140 A10 10 0 0 1 138 150 H90 A10 10 0 0 1 80 140 V116 A10 10 0 0 1 90 106 Z",
            "|#0F2A2E|10|rr|M94 128 H134",
            "|#E6F4EE|10|rr|M162 128 H176",
        };

        /// <summary>
        /// Separate, simpler art for the 16 canvas, used when Scaled is called with small set. At a
        /// 16 box the factor is 1, so the 1-wide outline stays exactly one unit; at a 24 box it
        /// becomes 1.5.
        /// </summary>
        internal static readonly string[] Glyph = new[]
        {
            "#0F2A2E||0|bm|M3.5 0 H12.5 A3.5 3.5 0 0 1 16 3.5 V12.5 A3.5 3.5 0 0 1 12.5 16 H3.5 A3.5 3.5 0 0 1 0 12.5 V3.5 A3.5 3.5 0 0 1 3.5 0 Z",
            "|#E6F4EE|1|bm|M4 4.5 H12 A1.5 1.5 0 0 1 13.5 6 V10 A1.5 1.5 0 0 1 12 11.5 H4 A1.5 1.5 0 0 1 2.5 10 V6 A1.5 1.5 0 0 1 4 4.5 Z",
            "#B8A4F4||0|bm|M4 6 H9 V10 H4 Z",
            "#E6F4EE||0|bm|M10 7 H12 V9 H10 Z",
        };
    }
}
