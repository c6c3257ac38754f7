using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxviVelStudio2.Converters;

/// <summary>
/// Visible when the text is neither null nor empty, collapsed otherwise.
/// </summary>
public class StringNullToBoolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return string.IsNullOrEmpty(value?.ToString()) ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
