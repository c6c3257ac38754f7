/*
 * Scales a number by Percentage percent for display and undoes it on the way back. With Percentage
 * 25, 200 becomes 50, and 50 converts back to 200. At Percentage 0, ConvertBack divides by zero
 * and yields Infinity or NaN rather than throwing.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace IxviVelStudio2.Converters;

public class PercentageOfValueConverter : IValueConverter
{

    public double Percentage { get; set; }


    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is IConvertible convertibleValue)
        {
            try
            {
                // Strings are parsed with the invariant culture, so a decimal point is expected
                // whatever the UI culture. Non-numeric text throws a FormatException, which is
                // rewrapped here as ArgumentException.
                return convertibleValue.ToDouble(CultureInfo.InvariantCulture) * (Percentage / 100);
            }
            catch (FormatException)
            {
                throw new ArgumentException("Expected a numeric value.");
            }
        }
        throw new ArgumentException("Expected a numeric value.");
    }


    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is IConvertible convertibleValue)
        {
            try
            {
                return convertibleValue.ToDouble(CultureInfo.InvariantCulture) / (Percentage / 100);
            }
            catch (FormatException)
            {
                throw new ArgumentException("Expected a numeric value.");
            }
        }
        throw new ArgumentException("Expected a numeric value.");
    }
}
