/*
 * Turns a progress value and its ProgressBar, passed as the two values of a multi-binding, into an
 * angle that reaches 179.999 for a full bar. The value is divided by the bar's range (Maximum
 * minus Minimum) without subtracting Minimum. With a range of 0 to 100, a value of 50 gives about
 * 89.9995.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace IxviVelStudio2.Converters
{
    public class ProgressToAngleConverter : IMultiValueConverter
    {
        private const double ConversionFactor = 179.999;

        #region IMultiValueConverter implementation

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double progressBarValue;

            if (values[0] is Double)
            {
                progressBarValue = (Double)values[0];

                var progressBar = values[1] as ProgressBar;

                if (progressBar != null)
                {
                    var maxValue = progressBar.Maximum -
                                   progressBar.Minimum;

                    //Can't devide by zero
                    if (maxValue != 0)
                        return ConversionFactor * (progressBarValue / maxValue);
                }
            }

            // Returned when the first value isn't a double, the second isn't a ProgressBar, or the
            // range is zero. This is a boxed int, not a double.
            return 0;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
