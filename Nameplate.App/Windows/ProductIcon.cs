using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Nameplate.App.Windows
{
    // The mark, drawn as vectors so it stays crisp at any size.
    public static class ProductIcon
    {
        // The tile. On a dark wallpaper the same mark wears a soft halo.
        public static ImageSource Tile(bool onDark) => Image(Parts(
            onDark ? ProductArt.TileOnDark : ProductArt.Tile, 256));

        /// <summary>
        /// A dark theme gets the haloed tile, but not in high contrast.
        /// </summary>
        public static ImageSource Tile() => Tile(
            Theme.Mode == global::Nameplate.Ui.Logic.ThemeMode.Dark && !Theme.HighContrast);

        public static ImageSource Glyph() => Image(Parts(ProductArt.Glyph, 16));

        // The glyph, or the tile, scaled to fit a box. The tile is drawn at 256, so it is
        // scaled down rather than drawn at the size it is shown.
        public static Drawing Scaled(bool small, bool onDark, double box)
        {
            var size = small ? 16.0 : 256.0;
            // For example, a 32 box scales the tile by 32 / 256 = 0.125 and the glyph by 32 / 16 =
            // 2.
            var group = new DrawingGroup { Transform = new ScaleTransform(box / size, box / size) };
            group.Children.Add(Parts(small ? ProductArt.Glyph :
                onDark ? ProductArt.TileOnDark : ProductArt.Tile, size));
            group.Freeze();
            return group;
        }

        private static ImageSource Image(Drawing drawing)
        {
            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }

        // Fixed colours rather than theme brushes, so the mark looks the same everywhere.
        private static DrawingGroup Parts(string[] parts, double size)
        {
            var group = new DrawingGroup();
            using (var dc = group.Open())
            {
                // A transparent square the size of the canvas fixes the drawing's bounds at 0 to
                // size, so scaling by box / size lands every part where the artwork puts it even
                // when no part reaches an edge.
                dc.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new Rect(0, 0, size, size));
                foreach (var part in parts)
                {
                    // Split into at most five fields so the path data in the last one is kept
                    // whole.
                    var fields = part.Split('|', 5);
                    var fill = fields[0].Length > 0 ? Theme.Frozen((Color)ColorConverter.ConvertFromString(fields[0])) : null;
                    Pen? pen = null;
                    if (fields[1].Length > 0)
                    {
                        // Only the first letter of the caps-and-join field is read for caps and
                        // only the second for the join; anything but r gives flat ends or a mitred
                        // join.
                        var caps = fields[3][0] == 'r' ? PenLineCap.Round : PenLineCap.Flat;
                        pen = new Pen(Theme.Frozen((Color)ColorConverter.ConvertFromString(fields[1])),
                            double.Parse(fields[2], CultureInfo.InvariantCulture))
                        { StartLineCap = caps, EndLineCap = caps,
                          LineJoin = fields[3][1] == 'r' ? PenLineJoin.Round : PenLineJoin.Miter, MiterLimit = 4 };
                        pen.Freeze();
                    }
                    dc.DrawGeometry(fill, pen, Geometry.Parse(fields[4]));
                }
            }

            // Frozen so the drawing can be shared and reused without copies.
            group.Freeze();
            return group;
        }
    }
}
