using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxviVelStudio2.Converters;

/// <summary>
/// Visible when the value is null, collapsed when it is not.
/// </summary>
public class NullToInverseBoolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value == null ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
