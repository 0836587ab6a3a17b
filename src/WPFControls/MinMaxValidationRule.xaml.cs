/*
 * Checks that a bound string's length lies between Min and Max and otherwise returns a resource
 * message filled with both bounds; a Max of zero or less means no upper limit.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using MelroLor.Properties;

namespace MelroLor.WPFControls
{
    public class MinMaxValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int len = 0;
            try
            {
                // A null or empty value leaves len at 0, so it fails whenever Min is above zero.
                if (value != null && ((string)value).Length > 0)
                {
                    len = ((string)value).Length;
                }
            }
            catch (Exception e)
            {
                // A value that is not a string makes the cast throw and is reported as invalid.
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            // Example: Min 3 and Max 0 reject "ab" but accept "abcdef"; Min 3 and Max 5 reject
            // "abcdef".
            if (len < Min || (Max > 0 && len > Max))
            {
                return new ValidationResult(false, string.Format(Resources.lengthValueValidationError, Min, Max));
            }
            else
            {
                return ValidationResult.ValidResult;
            }
        }

        public int Min { get; set; }

        public int Max { get; set; }
    }
}
