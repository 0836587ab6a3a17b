using System;
using System.Globalization;
using System.Windows.Controls;
using MelroLor.Properties;

namespace MelroLor.WPFControls
{
    internal class ServerAddressValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string validationString = "";
            string validationBaseString = "https://";

            try
            {
                if (value != null)
                {
                    validationString = ((string)value);

                    validationString = validationString.Trim();
                }

                validationBaseString += validationString;

            }
            catch (Exception e)
            {
                // A value that is not a string makes the cast throw and is reported as invalid.
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            if (!Uri.TryCreate(validationBaseString, UriKind.Absolute, out Uri u))
            {
                return new ValidationResult(false, Resources.serverAddressValidationError );
            }
            else
            {
                return ValidationResult.ValidResult;
            }
        }
    }


}
