using System.Text.RegularExpressions;

namespace ElbeRel.Validation
{
    /// <summary>
    /// A phone number after the +7 prefix, as the mask shows it: "(912) 345-67-89".
    /// </summary>
    public class PhoneValidator : IValidationRule<string>
    {
        public string ValidationMessage => "Номер телефона в формате (XXX) XXX-XX-XX";

        public bool Check(string value)
        {
            return value != null && Regex.IsMatch(value, @"^\(\d{3}\) \d{3}-\d{2}-\d{2}$");
        }
    }
}
