using System.Windows;

namespace IxviVelStudio2;

/// <summary>
/// A printed page's layout in device-independent units (1/96 inch): page size and margins, with
/// one column across the page between the margins.
/// </summary>
public sealed record PrintLayout(Size Size, Thickness Margin)
{
    private const double UnitsPerMillimetre = 96 / 25.4;

    /// <summary>
    /// A4 portrait (210 x 297 mm) with narrow margins of half an inch.
    /// </summary>
    public static PrintLayout A4Narrow { get; } = new(new Size(210 * UnitsPerMillimetre, 297 * UnitsPerMillimetre), new Thickness(48));

    public double ColumnWidth => Size.Width - Margin.Left - Margin.Right;
}
