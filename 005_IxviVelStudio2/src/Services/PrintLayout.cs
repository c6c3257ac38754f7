using System.Windows;

namespace IxviVelStudio2.Services;

/// <summary>
/// A printed page: its size and margins in device-independent units (1/96 inch), and the one
/// column that fills the space between the margins.
/// </summary>
public class PrintLayout(Size size, Thickness margin)
{
    private const double UnitsPerCm = 96 / 2.54;

    /// <summary>
    /// Portrait A4 (21 x 29.7 cm) with narrow 1.27 cm margins.
    /// </summary>
    public static PrintLayout A4Narrow { get; } = new(new Size(21 * UnitsPerCm, 29.7 * UnitsPerCm), new Thickness(1.27 * UnitsPerCm));

    public Size Size { get; } = size;

    public Thickness Margin { get; } = margin;

    public double ColumnWidth => Size.Width - Margin.Left - Margin.Right;
}
