/*
 * Trimmed text passes with exactly one @, no whitespace, and a dot after the @ with text on both
 * sides; null fails.
 */
using System.Text.RegularExpressions;

namespace ElbeRel.Validation
{
    public class EmailValidator : IValidationRule<string>
    {
        public string ValidationMessage => "Некорректный адрес электронной почты";

        public bool Check(string value)
        {
            return value != null && Regex.IsMatch(value.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
