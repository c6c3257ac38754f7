using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxviVelStudio2.Converters;

/// <summary>
/// Visible when the value is not null, collapsed when it is.
/// </summary>
public class NullToBoolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value == null ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
