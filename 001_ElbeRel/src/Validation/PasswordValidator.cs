using System.Linq;

namespace ElbeRel.Validation
{
    /// <summary>
    /// At least six characters, with a letter and a digit among them.
    /// </summary>
    public class PasswordValidator : IValidationRule<string>
    {
        public string ValidationMessage => "Пароль: не менее 6 символов, буквы и цифры";

        public bool Check(string value)
        {
            return value != null && value.Trim().Length >= 6 && value.Any(char.IsLetter) && value.Any(char.IsDigit);
        }
    }
}
