using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Nameplate.App.Windows;

/// <summary>The command pictograms, drawn in code on a 32 unit grid from
/// the parts in IconArt. The small sizes get their own artwork rather than
/// a shrunken copy of the full one.</summary>
public static class Icons
{
    // Both palettes: light-tone and dark-tone rendering.
    private static readonly Brush InkLight = Theme.Frozen(Color.FromRgb(0x0F, 0x2A, 0x2E));
    private static readonly Brush AccentLight = Theme.Frozen(Color.FromRgb(0x1F, 0x7A, 0x6C));
    /// <summary>
    /// The tint is the accent at alpha 0x2E, about 18% opacity. The dark tone uses 0x42, about 26%.
    /// </summary>
    private static readonly Brush TintLight = Theme.Frozen(Color.FromArgb(0x2E, 0x1F, 0x7A, 0x6C));
    private static readonly Brush InkDark = Theme.Frozen(Color.FromRgb(0xE6, 0xF4, 0xEE));
    private static readonly Brush AccentDark = Theme.Frozen(Color.FromRgb(0x5F, 0xD3, 0xB3));
    private static readonly Brush TintDark = Theme.Frozen(Color.FromArgb(0x42, 0x5F, 0xD3, 0xB3));
    private static readonly Brush KnockLight = Theme.Frozen(Colors.White);
    /// <summary>
    /// Knockouts are painted opaque, so the gap shows this colour, not whatever lies behind the
    /// image. In the dark tone it is the light tone's ink colour.
    /// </summary>
    private static readonly Brush KnockDark = Theme.Frozen(Color.FromRgb(0x0F, 0x2A, 0x2E));
    private static readonly Brush PaperLight = Theme.Frozen(Colors.White);
    private static readonly Brush PaperDark = Theme.Frozen(Color.FromRgb(0x16, 0x38, 0x3D));
    private static readonly Brush BandLight = Theme.Frozen(Color.FromRgb(0xB3, 0xDC, 0xCB));
    private static readonly Brush BandDark = Theme.Frozen(Color.FromRgb(0x2A, 0x6B, 0x66));

    /// <summary>The part codes used in IconArt.Parts(kind, small).</summary>
    private static class Part
    {
        /// <summary>
        /// These must match the first field of the IconArt parts. An unrecognised code is painted
        /// as ink, and Mono keeps it.
        /// </summary>
        public const string Ink = "i", Accent = "a", Tint = "t", OnBG = "b", OnPaper = "p";
        public const string Cut = "k";
    }

    /// <summary>The command's image as a vector: a frozen DrawingImage that
    /// keeps its size in device-independent pixels at any DPI, in the
    /// current theme's icon tone.</summary>
    public static ImageSource Vector(IconKind kind) => Vector(kind, Theme.IconTone);

    public static ImageSource Vector(IconKind kind, IconTone tone)
    {
        // Vector always draws the full artwork.
        var image = new DrawingImage(Draw(kind, tone, small: false, mono: null));
        image.Freeze();
        return image;
    }

    /// <summary>A single-colour render of the small artwork: knockout, paper,
    /// band and tint parts are left out, the rest is drawn in the given
    /// brush.</summary>
    public static ImageSource Mono(IconKind kind, Brush brush)
    {
        var image = new DrawingImage(Draw(kind, IconTone.OnLight, small: true, mono: brush));
        image.Freeze();
        return image;
    }

    /// <summary>The app's tile image.</summary>
    public static ImageSource App() => ProductIcon.Tile();

    /// <summary>The window's own icon: the first frame of the embedded icon
    /// file, or the product glyph when it cannot be loaded.</summary>
    public static ImageSource WindowIcon()
    {
        try
        {
            using var stream = typeof(Icons).Assembly
                .GetManifestResourceStream("Nameplate.App.Nameplate.ico");
            if (stream != null)
            {
                // OnLoad decodes the frames now, so the first frame stays usable after the stream
                // is disposed.
                var bitmaps = new IconBitmapDecoder(stream,
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.OnLoad);
                // An icon file with no frames also falls through to the glyph.
                if (bitmaps.Frames.Count > 0) return bitmaps.Frames[0];
            }
        }
        catch (Exception)
        {
            // Fall back to the glyph below.
        }
        return ProductIcon.Glyph();
    }

    /// <summary>Paints the parts of a pictogram onto a 32 by 32 drawing. The
    /// license icon is the product's own art, scaled.</summary>
    private static Drawing Draw(IconKind kind, IconTone tone, bool small, Brush? mono)
    {
        var onDarkBand = tone == IconTone.OnDark;
        // License never reads the part table, and any mono brush is ignored for it.
        if (kind == IconKind.License)
        {
            return ProductIcon.Scaled(small, onDarkBand, 32);
        }
        var group = new DrawingGroup();
        using (var dc = group.Open())
        {
            // The transparent square pins the drawing's bounds to the full grid. Without it the
            // image would shrink to the parts' extent, and each icon would be scaled and shifted
            // differently.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 32, 32));
            foreach (var part in IconArt.Parts(kind, small))
            {
                // The limit of 3 keeps everything after the second '|' as the path.
                var pieces = part.Split('|', 3);
                var code = pieces[0];
                Brush brush;
                if (mono != null)
                {
                    // These parts only separate colours. Painted in one colour, a knockout or fill
                    // would cover the ink.
                    if (code == Part.Cut || code == Part.OnPaper || code == Part.OnBG
                        || code == Part.Tint)
                    {
                        continue;
                    }
                    brush = mono;
                }
                else
                {
                    brush = code switch
                    {
                        Part.Accent => onDarkBand ? AccentDark : AccentLight,
                        Part.Tint => onDarkBand ? TintDark : TintLight,
                        Part.Cut => onDarkBand ? KnockDark : KnockLight,
                        Part.OnPaper => onDarkBand ? PaperDark : PaperLight,
                        Part.OnBG => onDarkBand ? BandDark : BandLight,
                        _ => onDarkBand ? InkDark : InkLight
                    };
                }

                // The invariant culture reads "1.5" the same under a comma-decimal locale. A
                // malformed width or path throws out of Draw.
                var width = double.Parse(pieces[1], CultureInfo.InvariantCulture);
                var geometry = Geometry.Parse(pieces[2]);
                if (width <= 0)
                {
                    dc.DrawGeometry(brush, null, geometry);
                }
                else
                {
                    dc.DrawGeometry(null, Pen(brush, width), geometry);
                }
            }
        }
        // A frozen drawing can be shared across threads and needs no change tracking.
        group.Freeze();
        return group;
    }

    private static Pen Pen(Brush brush, double width)
    {
        var pen = new Pen(brush, width)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };
        pen.Freeze();
        return pen;
    }
}
