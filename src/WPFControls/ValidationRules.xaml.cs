/*
 * Accepts a bound value only when every character is an ASCII digit; null and the empty string
 * pass because the loop finds nothing to reject.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using MelroLor.Properties;

namespace MelroLor.WPFControls
{
    internal class DigitsValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string result = "";
            try
            {
                if (value != null)
                {
                    result = (string)value;
                }
            }
            catch (Exception e)
            {
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            foreach (char c in result)
            {
                // The comparison uses character codes, so signs, decimal points and non-ASCII
                // digits fail; e.g. "12a" is rejected at 'a'.
                if (c < '0' || c > '9')
                {
                    return new ValidationResult(false, Resources.digitsValidationError);
                }
            }

            return ValidationResult.ValidResult;
        }
    }
}
