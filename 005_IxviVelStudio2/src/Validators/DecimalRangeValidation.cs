/*
 * Accepts a WPF binding value only if it is a string that parses, with the supplied culture, as a
 * decimal inside the inclusive range Min to Max. Non-string values, parse failures and
 * out-of-range values each return a failed result and write a log entry.
 */
using BelsaBex.Logging;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Resources.Strings;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace IxviVelStudio2.Validators
{
    public class DecimalRangeValidation : ValidationRule
    {
        public decimal Min { get; set; }
        public decimal Max { get; set; }

        private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(DecimalRangeValidation));

        public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
        {
            // Any non-string value ends here, not just null.
            if (value is not string strValue)
            {
                Log.LogError("Value is null");
                return new ValidationResult(false, "Value cannot be null");
            }

            decimal decimalValue = 0;
            try
            {
                // An empty string is not parsed and stays zero, so it passes only when Min <= 0 <=
                // Max; with Min 1 an empty field fails the range check.
                if (!string.IsNullOrEmpty(strValue))
                {
                    decimalValue = decimal.Parse(strValue, cultureInfo);
                }
            }
            catch (FormatException ex)
            {
                Log.LogError("Cannot convert {value} to decimal value", value.ToString());
                return new ValidationResult(false, "Illegal characters or " + ex.Message);
            }
            catch (OverflowException)
            {
                Log.LogError("{value} is out of range for a decimal", value.ToString());
                return new ValidationResult(false, "Value is too large or too small for a decimal");
            }
            catch (Exception ex)
            {
                Log.LogError("Cannot convert {value} to decimal value", value.ToString());
                return new ValidationResult(false, "Illegal characters or " + ex.Message);
            }

            // Both bounds are inclusive: with Min 0 and Max 10, "10" passes and "10.01" fails with
            // the range message.
            if ((decimalValue >= Min) && (decimalValue <= Max))
            {
                return ValidationResult.ValidResult;
            }
            Log.LogWarning("{value} is out of range: {min} .. {max}", decimalValue, Min, Max);
            return new ValidationResult(false, $"Please enter a value in the range: {Min} .. {Max}.");
        }
    }
}
