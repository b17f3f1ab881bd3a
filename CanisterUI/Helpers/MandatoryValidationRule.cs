/*
 * WPF validation rule that fails with a required-field message when the bound value is null, not a
 * string, empty or only whitespace.
 */
using System.Globalization;
using System.Windows.Controls;

namespace CanisterUI.Helpers
{
    public class MandatoryValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = value as string;

            if (!string.IsNullOrWhiteSpace(text))
                return ValidationResult.ValidResult;
            else
                return new ValidationResult(false, "This field is required.");
        }
    }
}
