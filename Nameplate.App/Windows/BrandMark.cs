/*
 * Builds the brand mark and the mark-plus-wordmark as vector DrawingImages from path data in
 * design units, picking one of two colour sets from the onDark flag. MarkImage and WordmarkImage
 * each stack a transparent backing rectangle and filled geometries in a DrawingGroup, freeze the
 * group, and wrap it in a frozen DrawingImage. Mark and Wordmark put those images in Image
 * controls whose width follows the requested height by the design aspect ratio. The brushes are
 * static and shared by every call, while geometry is parsed afresh each time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Nameplate.App.Windows;

/// <summary>
/// The Nameplate brand mark: two interlocking shapes in two colours, deep teal and pine
/// on light surfaces, mint and jade on dark.
/// </summary>
public static class BrandMark
{
    // Geometry in design units: the mark is 23.85 x 40, the wordmark 196.3 x 40.
    private static readonly Brush DeepTeal = Theme.Frozen(Color.FromRgb(15, 42, 46));
    /// <summary>
    /// Light-surface fills: Pine takes the lower plate, while DeepTeal above takes the upper plate
    /// and the main wordmark glyphs.
    /// </summary>
    private static readonly Brush Pine = Theme.Frozen(Color.FromRgb(31, 122, 108));
    /// <summary>
    /// Light-surface fill for the second glyph run of the wordmark.
    /// </summary>
    private static readonly Brush Slate = Theme.Frozen(Color.FromRgb(79, 100, 102));
    /// <summary>
    /// Dark-surface fills: Mint replaces DeepTeal on the upper plate, and Jade below replaces Pine
    /// on the lower one.
    /// </summary>
    private static readonly Brush Mint = Theme.Frozen(Color.FromRgb(184, 242, 216));
    private static readonly Brush Jade = Theme.Frozen(Color.FromRgb(95, 211, 179));
    /// <summary>
    /// Dark-surface fill for the main wordmark glyphs in place of DeepTeal.
    /// </summary>
    private static readonly Brush MintWhite = Theme.Frozen(Color.FromRgb(230, 244, 238));
    /// <summary>
    /// Dark-surface fill for the second glyph run in place of Slate.
    /// </summary>
    private static readonly Brush SoftOnDark = Theme.Frozen(Color.FromRgb(170, 187, 184));

    /// <summary>The mark alone, 23.85 x 40.</summary>
    public static DrawingImage MarkImage(bool onDark)
    {
        // Children paint in the order they are added, so later geometry is drawn over earlier
        // geometry where they overlap.
        var group = new DrawingGroup();
        // Transparent backing keeps the drawing's 40-unit height so callers can size by height.
        group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 23.853, 40))));
        // Each call parses the plate path strings again, so every returned image owns its own
        // geometry.
        group.Children.Add(new GeometryDrawing(onDark ? Mint : DeepTeal, null, Geometry.Parse(UpperPlate)));
        group.Children.Add(new GeometryDrawing(onDark ? Jade : Pine, null, Geometry.Parse(LowerPlate)));
        // The group is frozen before wrapping, and after this no child can be added or changed.
        group.Freeze();
        var image = new DrawingImage(group);
        // The image is a separate Freezable, so it needs its own Freeze to become read-only and
        // usable from threads other than the one that built it.
        image.Freeze();
        return image;
    }

    /// <summary>Mark plus wordmark as one drawing, 196.3 x 40.</summary>
    public static DrawingImage WordmarkImage(bool onDark)
    {
        var group = new DrawingGroup();
        // Transparent backing keeps the full 196.3 x 40 design rect.
        group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 196.3, 40))));
        // These are the same plates at the same coordinates with the same colour rules as
        // MarkImage, so the mark part of the wordmark matches the standalone mark.
        group.Children.Add(new GeometryDrawing(onDark ? Mint : DeepTeal, null, Geometry.Parse(UpperPlate)));
        group.Children.Add(new GeometryDrawing(onDark ? Jade : Pine, null, Geometry.Parse(LowerPlate)));
        // Outlines of the main wordmark glyphs, in the same design units as the plates.
        const string glyphs = "M41.74 28.87C45.91 28.87 48.35 26.77 48.35 23.7C48.35 20.65 45.8 19.31 43.21 18.69L41.58 18.26C40.17 17.91 38.61 17.33 38.61 15.86C38.61 14.54 39.8 13.56 41.77 13.56C43.66 13.56 44.92 14.43 45.08 15.92H48.11C48.03 13 45.55 10.9 41.82 10.9C38.16 10.9 35.44 12.97 35.44 16.05C35.44 18.51 37.17 19.99 40.08 20.74L42.06 21.25C43.95 21.74 45.22 22.32 45.22 23.68C45.22 25.18 43.78 26.2 41.71 26.2C39.74 26.2 38.19 25.31 38.05 23.47H34.96C35.1 26.91 37.67 28.87 41.74 28.87ZM56.39 28.87C59.3 28.87 61.34 27.48 61.98 25.35L59.17 24.78C58.76 25.89 57.76 26.48 56.42 26.48C54.46 26.48 53.14 25.24 53.06 22.9H62.17V21.94C62.17 17.35 59.39 15.33 56.19 15.33C52.44 15.33 50.02 18.1 50.02 22.13C50.02 26.23 52.44 28.87 56.39 28.87ZM53.07 20.83C53.21 19.08 54.33 17.73 56.2 17.73C58.01 17.73 59.03 18.96 59.21 20.83ZM67.35 11.14H64.31V28.6H67.35ZM77 15.5H74.16V14.48C74.16 13.45 74.61 12.86 75.76 12.86C76.26 12.86 76.66 12.97 76.92 13.05L77.54 10.68C77.14 10.54 76.27 10.32 75.2 10.32C72.95 10.32 71.13 11.63 71.13 14.24V15.5H68.73V17.89H71.13V28.6H74.16V17.89H77ZM83.45 28.87C86.75 28.87 89.07 27.16 89.07 24.67C89.07 22.83 87.89 21.66 85.4 21.14L83.18 20.67C81.84 20.37 81.31 19.89 81.31 19.13C81.31 18.24 82.3 17.61 83.59 17.61C84.99 17.61 85.74 18.33 86.05 19.25L88.77 18.71C88.24 16.68 86.52 15.33 83.55 15.33C80.41 15.33 78.27 16.89 78.27 19.32C78.27 21.24 79.47 22.45 81.95 22.99L84.18 23.47C85.38 23.73 85.95 24.21 85.95 24.97C85.95 25.86 85 26.54 83.5 26.54C82.02 26.54 81.1 25.92 80.75 24.62L77.9 25.15C78.36 27.53 80.43 28.87 83.45 28.87ZM94.85 28.87C96.89 28.87 98.13 27.92 98.7 26.8H98.82V28.6H101.74V19.85C101.74 16.35 98.86 15.33 96.4 15.33C93.77 15.33 91.61 16.45 90.84 18.76L93.66 19.33C93.98 18.46 94.88 17.68 96.41 17.68C97.9 17.68 98.69 18.43 98.69 19.71V19.76C98.69 20.67 97.73 20.7 95.46 20.95C92.93 21.22 90.47 21.97 90.47 24.92C90.47 27.5 92.35 28.87 94.85 28.87ZM95.63 26.61C94.34 26.61 93.42 26.02 93.42 24.89C93.42 23.69 94.45 23.19 95.82 23C96.61 22.89 98.31 22.68 98.72 22.35V23.9C98.72 25.35 97.51 26.61 95.63 26.61ZM104.49 28.6H107.54V20.57C107.54 18.83 108.64 17.89 109.98 17.89C111.27 17.89 112.19 18.76 112.19 20.09V28.6H115.17V20.37C115.17 18.91 116.07 17.89 117.55 17.89C118.8 17.89 119.81 18.62 119.81 20.23V28.6H122.87V19.76C122.87 16.86 121.06 15.29 118.71 15.29C116.87 15.29 115.23 16.25 114.52 18.14C113.96 16.27 112.85 15.29 111.16 15.29C109.6 15.29 108.13 16.13 107.45 17.99L107.35 15.5H104.49ZM131.41 28.87C134.33 28.87 136.37 27.48 137 25.35L134.2 24.78C133.79 25.89 132.78 26.48 131.45 26.48C129.49 26.48 128.17 25.24 128.08 22.9H137.2V21.94C137.2 17.35 134.41 15.33 131.21 15.33C127.46 15.33 125.05 18.1 125.05 22.13C125.05 26.23 127.46 28.87 131.41 28.87ZM128.1 20.83C128.24 19.08 129.36 17.73 131.22 17.73C133.04 17.73 134.06 18.96 134.24 20.83Z";
        // The second glyph run, drawn in a softer colour than the main glyphs.
        const string subtitle = "M145.59 28.6H155.9V26.63H147.81V11.14H145.59ZM162.09 28.9C164.3 28.9 165.53 27.74 165.98 26.82H166.12V28.6H168.19V19.96C168.19 15.87 165.04 15.33 163.28 15.33C161.25 15.33 159 16.06 158 18.44L160.02 19.11C160.43 18.19 161.45 17.19 163.34 17.19C165.16 17.19 166.08 18.12 166.08 19.75V19.82C166.08 20.8 165.05 20.73 162.72 21.02C160.29 21.32 157.62 21.87 157.62 24.87C157.62 27.45 159.6 28.9 162.09 28.9ZM162.45 27.04C160.88 27.04 159.74 26.34 159.74 24.98C159.74 23.49 161.09 23 162.63 22.8C163.43 22.69 165.73 22.46 166.08 22.05V23.87C166.08 25.47 164.78 27.04 162.45 27.04ZM177.5 28.88C180.77 28.88 183.04 26.26 183.04 22.08C183.04 17.94 180.76 15.33 177.49 15.33C174.93 15.33 174.12 16.9 173.69 17.6H173.52V11.14H171.42V28.6H173.45V26.57H173.69C174.12 27.3 175 28.88 177.5 28.88ZM177.18 26.99C174.8 26.99 173.5 24.98 173.5 22.06C173.5 19.17 174.77 17.22 177.18 17.22C179.67 17.22 180.9 19.34 180.9 22.06C180.9 24.81 179.63 26.99 177.18 26.99ZM190.08 28.88C193.15 28.88 195.25 27.21 195.25 24.91C195.25 23.12 194.14 21.93 191.76 21.37L189.78 20.9C188.24 20.54 187.58 20 187.58 19.03C187.58 17.94 188.75 17.13 190.31 17.13C191.99 17.13 192.73 18.04 193.1 18.98L195.01 18.49C194.41 16.65 192.99 15.33 190.29 15.33C187.51 15.33 185.44 16.9 185.44 19.15C185.44 20.99 186.58 22.17 188.96 22.73L191.14 23.24C192.43 23.55 193.06 24.15 193.06 25.05C193.06 26.13 191.89 27.03 190.06 27.03C188.49 27.03 187.42 26.39 187.05 24.94L185.04 25.42C185.51 27.69 187.39 28.88 190.08 28.88Z";
        // On dark surfaces the two glyph runs take MintWhite and SoftOnDark, and on light surfaces
        // they take DeepTeal and Slate.
        group.Children.Add(new GeometryDrawing(onDark ? MintWhite : DeepTeal, null, Geometry.Parse(glyphs)));
        group.Children.Add(new GeometryDrawing(onDark ? SoftOnDark : Slate, null, Geometry.Parse(subtitle)));
        group.Freeze();
        var image = new DrawingImage(group);
        image.Freeze();
        return image;
    }

    /// <summary>
    /// Plate path data in design units, shared by both image builders, so an edit here changes the
    /// mark and the wordmark alike.
    /// </summary>
    private const string UpperPlate = "M23.853 11.927 A11.927 11.927 0 1 0 5.257 21.814 A3.853 3.853 0 0 0 9.567 15.425 A4.22 4.22 0 1 1 16.147 11.927 A3.853 3.853 0 0 0 23.853 11.927 Z";
    private const string LowerPlate = "M0 28.073 A11.927 11.927 0 1 0 18.596 18.186 A3.853 3.853 0 0 0 14.286 24.575 A4.22 4.22 0 1 1 7.706 28.073 A3.853 3.853 0 0 0 0 28.073 Z";

    /// <summary>
    /// Width keeps the 23.853 x 40 design ratio: a height of 40 gives 23.853, and a height of 20
    /// gives about 11.93. Uniform stretch keeps the drawing undistorted inside that box.
    /// </summary>
    public static Image Mark(double height, bool onDark) =>
        new() { Source = MarkImage(onDark), Height = height, Width = height * 23.853 / 40, Stretch = Stretch.Uniform };

    /// <summary>
    /// Width keeps the 196.3 x 40 design ratio: a height of 24 gives 196.3 x 24 / 40 = 117.78.
    /// </summary>
    public static Image Wordmark(double height, bool onDark) =>
        new() { Source = WordmarkImage(onDark), Height = height, Width = height * 196.3 / 40, Stretch = Stretch.Uniform };
}
