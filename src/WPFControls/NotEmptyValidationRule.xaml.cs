/*
 * Rejects a bound value that is null or an empty string, using ErrorMessage when it is set and the
 * resource message otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using MelroLor.Properties;

namespace MelroLor.WPFControls
{
    public class NotEmptyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int len = 0;
            try
            {
                // Null leaves len at 0 and fails the check below; whitespace counts as content, so
                // " " passes.
                if (value != null)
                {
                    len = ((string)value).Length;
                }
            }
            catch (Exception e)
            {
                // A non-string value makes the cast throw and is reported as invalid.
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            if (len < 1)
            {
                return new ValidationResult(false,
                    (string.IsNullOrEmpty(ErrorMessage) ? Resources.emptyFieldErrorMessage : ErrorMessage));
            }
            else
            {
                return ValidationResult.ValidResult;
            }
        }

        /// <summary>
        /// Left null or empty, the resource text is used instead.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
