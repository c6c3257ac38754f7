using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace IxviVelStudio2.Converters
{
    /// <summary>
    /// Applies a fixed offset per FontScaling kind and clamps the result to at least 5.
    /// </summary>
    public class ScalingConverter : IValueConverter
    {
        private const double SmallestFontSizeAllowed = 5.0;

        #region Overhead of the Interface

        /// <summary>
        /// Convert Method for converter
        /// </summary>
        /// <param name="value">The incoming object from XAML. Expects a type of double.</param>
        /// <param name="targetType">Not used in current implementation</param>
        /// <param name="parameter">The parameter use to specify the font type. Valid values are defined in the FontScaling enumeration</param>
        /// <param name="culture">Not used in current implementation</param>
        /// <returns>If the parameter is a FontScaling value then the scaled double value is returned otherwise, the incoming value is returned.</returns>
        /// <exception cref="ArgumentException">Thrown when the value is not a <code>double</code> value</exception>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double originalFontSize;

            if (value is double)
            {
                originalFontSize = (double)value;
            }
            else
            {
                throw new ArgumentException("Invalid value. Must be of type = Double", "value");
            }

            FontScaling fontType;
            
            // A missing or foreign parameter returns the value unchanged without clamping, so a
            // size below 5 can pass through.
            if (parameter is not FontScaling)
            {
                return value;
            }
            else
            {
                fontType = (FontScaling)parameter;
            }

            var scalingFactor = GetFontScalingAdjustment(fontType);
            // The adjustment is added, not multiplied. For example, 12 with Title gives 30, and 12
            // with Tiny gives 2, which is clamped to 5.
            originalFontSize = originalFontSize + scalingFactor;

            return EnsureMinimumFontSize(originalFontSize);
        }

        /// <summary>
        /// Reverses the font size adjustment applied by Convert.
        /// </summary>
        /// <param name="value">The incoming object from XAML. Expects a type of double.</param>
        /// <param name="targetType">Not used in current implementation</param>
        /// <param name="parameter">The parameter use to specify the font type. Valid values are defined in the FontScaling enumeration</param>
        /// <param name="culture">Not used in current implementation</param>
        /// <returns>If the parameter is a FontScaling value then the unscaled double value is returned otherwise, the incoming value is returned.</returns>
        /// <exception cref="ArgumentException">Thrown when the value is not a <code>double</code> value</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double originalFontSize;

            if (value is double)
            {
                originalFontSize = (double)value;
            }
            else
            {
                throw new ArgumentException("Invalid value. Must be of type = Double", "value");
            }

            FontScaling fontType;

            if (parameter is not FontScaling)
            {
                return value;
            }
            else
            {
                fontType = (FontScaling)parameter;
            }

            var scalingFactor = GetFontScalingAdjustment(fontType);
            // Because of the clamp, ConvertBack does not always undo Convert. For example, Tiny
            // turns 12 into 5, and converting back gives 15, not 12.
            originalFontSize -= scalingFactor;

            return EnsureMinimumFontSize(originalFontSize);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This method uses a switch statement to calculate how much to adjust
        /// the font size being passed in.
        /// </summary>
        /// <param name="parameter">Expects a valid value from the FontScaling enumeration</param>
        /// <returns>The amount to add to the font size</returns>
        private static double GetFontScalingAdjustment(FontScaling parameter)
        {
            // Normal, SubTitle, Title, Small and Tiny have offsets. Any other enum value, such as
            // a cast integer, throws ArgumentOutOfRangeException out of the binding.
            double adjustment = parameter switch
            {
                FontScaling.Normal => 0.0,
                FontScaling.SubTitle => 10.0,
                FontScaling.Title => 18.0,
                FontScaling.Small => -5.0,
                FontScaling.Tiny => -10.0,
                _ => throw new ArgumentOutOfRangeException("parameter", "Invalid FontScaling value")
            };
            return adjustment;
        }
        /// <summary>
        /// This method enforces an absolute minimum font size to prevent
        /// errors being thrown from XAML.
        /// </summary>
        /// <param name="fontSize">The font size</param>
        /// <returns>To ensure that the font size is not too small, we ensure
        /// we are always returning value greater than or equal to 5</returns>
        private static double EnsureMinimumFontSize(double fontSize)
        {
            // NaN is not less than 5, so NaN is returned unchanged.
            return (fontSize < SmallestFontSizeAllowed) ? SmallestFontSizeAllowed : fontSize;
        }
        #endregion
    }
}
