using ElbeRel.Validation;

namespace ElbeRel.ViewModels
{
    /// <summary>
    /// The profile form of ProfilePageEditViewModel with the e-mail and password of a new account.
    /// </summary>
    public class RegistrationViewModel : ProfilePageEditViewModel
    {
        public ValidatableObject<string> Email { get; }
        public ValidatableObject<string> Password { get; }

        public RegistrationViewModel()
        {
            Email = new ValidatableObject<string>(null, new IValidationRule<string>[] { new EmailValidator() });
            Password = new ValidatableObject<string>(null, new IValidationRule<string>[] { new PasswordValidator() });
            Email.Value = "";
            Password.Value = "";
        }
    }
}
