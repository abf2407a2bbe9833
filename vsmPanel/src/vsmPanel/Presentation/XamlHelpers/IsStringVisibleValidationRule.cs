/*
 * Rejects null input, values that are not strings and strings whose trimmed text fails IsVisible,
 * always with the same fixed message.
 */
using System.Globalization;
using System.Windows.Controls;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class IsStringVisibleValidationRule : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
            string text = value as string;

            // Trimming first means whitespace-only input is judged by its trimmed form.
            if (text != null && text.Trim().IsVisible())
            {
                return ValidationResult.ValidResult;
            }

			return new ValidationResult(false, "String must not be empty");
		}
	}
}
