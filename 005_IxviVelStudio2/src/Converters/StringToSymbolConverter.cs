/*
 * Maps a symbol name to a Wpf.Ui SymbolRegular value, ignoring case, and back to its name. Empty,
 * non-string or unknown names give SymbolRegular.Empty, and anything that isn't a SymbolRegular
 * converts back to an empty string.
 */
using System.Globalization;
using System.Windows.Data;
using Wpf.Ui.Controls;

namespace IxviVelStudio2.Converters;

public class StringToSymbolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!string.IsNullOrEmpty(value as string)
             && Enum.TryParse(typeof(SymbolRegular), value as string, true, out var symbol)) return symbol;

        return SymbolRegular.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is SymbolRegular) return ((SymbolRegular)value).ToString();

        return string.Empty;
    }
}
