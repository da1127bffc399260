/*
 * Checks a value as a WPF validation rule: text longer than 140 characters fails with a message,
 * and text of exactly 140 passes.
 */
using System.Windows.Controls;
using System.Globalization;

namespace ScomberWPF {

public class TweetsLengthValidationRule : ValidationRule {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
        var text = value as string;
        if(140 < text.Length) {
            return new ValidationResult(false, "your tweets is over 140 characters");
        }
        return new ValidationResult(true, null);
    }
}

}
