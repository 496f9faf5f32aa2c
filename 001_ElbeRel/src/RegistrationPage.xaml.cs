/*
 * Drives a doctor registration form in which every field's change handler re-checks the form and
 * enables the register button only when all fields are filled or valid. Text comes straight from
 * the page's controls, while email, password and phone validity and the position, category and
 * degree choices come from the RegistrationViewModel that the bool constructor binds.
 * OnRegistration packs the values into a dictionary and sends them through DermatologService. A
 * 200 status stores the token and replaces the app's main page with the new doctor's profile; a
 * server message or a connection failure is shown in an alert and the form is re-enabled.
 */
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using ElbeRel.ViewModels;
using Plugin.InputKit.Shared.Controls;
using Refit;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        /// <summary>
        /// Only the bool constructor creates this; CheckEnabledButton and OnRegistration read it,
        /// so both depend on that constructor having run.
        /// </summary>
        private RegistrationViewModel registrationViewModel;

        /// <summary>
        /// The bool argument is never read; it only selects the overload that creates and binds the
        /// view model.
        /// </summary>
        public RegistrationPage(bool b)
        {
            InitializeComponent();
            registrationViewModel = new RegistrationViewModel();
            this.BindingContext = registrationViewModel;
        }

        /// <summary>
        /// Loads the XAML controls only; no view model is created or bound here.
        /// </summary>
        public RegistrationPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Stops the indicator every time the page is shown, so it spins only while
            // OnRegistration is waiting on the server.
            loading.IsRunning = false;
        }

        /// <summary>
        /// Called from every field's change handler, so the button state is recomputed from all
        /// fields after each edit.
        /// </summary>
        private void CheckEnabledButton()
        {
            bool Name = !String.IsNullOrEmpty(this.Name.Text);
            bool Surname = !String.IsNullOrEmpty(this.Surname.Text);
            bool Patronymic = !String.IsNullOrEmpty(this.Patronymic.Text);
            bool EmailAdr = registrationViewModel.Email.IsValid;
            bool Position = this.Position.SelectedItem != null;
            bool Password = registrationViewModel.Password.IsValid;
            // checkPassword returns true on a mismatch and also shows or hides the mismatch label,
            // which is why the result is negated below; "abc" against "abd" gives true and keeps
            // the button off.
            bool PasswordConfirm = checkPassword();
            bool Phone = registrationViewModel.Phone.IsValid;
            bool WorkPlace = !String.IsNullOrEmpty(this.WorkPlace.Text);

            // The button turns on only when every check holds at once; one empty field or invalid
            // value turns it back off.
            this.RegistrationButton.IsEnabled = Name && Surname && Patronymic & EmailAdr && Position && Password && !PasswordConfirm && Phone && WorkPlace;
        }

        public async void OnRegistration(Object sender, EventArgs a)
        {
            // The indicator goes on and the button off before the await, so the form cannot be
            // sent a second time while the request is pending.
            loading.IsRunning = true;
            RegistrationButton.IsEnabled = false;
            int position = (int)registrationViewModel.SelectedPosition;
            int category = (int)registrationViewModel.SelectedCategory;
            int degree = (int)registrationViewModel.SelectedDegree;

            // Text values are trimmed, but the phone is the prefix field joined to the number as
            // typed, so "+7" and "9001234567" give "+79001234567".
            Dictionary<string, Object> registrationInfo = new Dictionary<string, object>
            {
                {"name", Name.Text.Trim() },
                {"sname", Surname.Text.Trim() },
                {"mname", Patronymic.Text.Trim() },
                {"email", EmailAdr.Text.Trim() },
                {"password", Password.Text.Trim() },
                {"confirm_password", PasswordConfirmation.Text.Trim() },
                {"phone", PhoneNumberAdd.Text + PhoneNumber.Text },
                {"workplace", WorkPlace.Text.Trim() },

                {"position", position},
                {"category", category},
                {"adegree", degree}
            };

            try
            {
                var result = await DermatologService.DermatologRestService.Registration(registrationInfo);
                // Any status other than 200 counts as a failure, and the server's Message is shown
                // as the reason.
                if (result.Status == 200)
                {
                    // The token is kept in the static DermatologService.token field.
                    DermatologService.token = result.AuthToken;

                    // Replacing MainPage drops this page. The Doctor gets the untrimmed fields, the
                    // phone as it was sent, with its "+7" prefix, and the id the server answered with.
                    Application.Current.MainPage = new NavigationPage(new ProfilePageMaster(new Doctor(Name.Text, Surname.Text, Patronymic.Text, EmailAdr.Text, Password.Text, PhoneNumberAdd.Text + PhoneNumber.Text, WorkPlace.Text, position, category, degree) { Id = result.id }));
                }
                else
                {
                    await DisplayAlert("Ошибка авторизации", result.Message, "Ok");
                    loading.IsRunning = false;
                    RegistrationButton.IsEnabled = true;
                }            
            }
            catch (Exception e)
            {
                // Refit API exceptions and a failed connection restore the button and indicator and
                // show the connection alert.
                if (e is ValidationApiException || e is ApiException || e is HttpRequestException)
                {
                    loading.IsRunning = false;
                    RegistrationButton.IsEnabled = true;
                    await DisplayAlert(ElbeRel.Resource.connectionError, ElbeRel.Resource.noConnectionWithServer, ElbeRel.Resource.ok);
                }
            }
        }

        void SurnameChanged(Object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        void NameChanged(Object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        void PatronymicChanged(Object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        void EmailChanged(Object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        void PasswordChanged(Object sender, EventArgs e)
        {
            CheckEnabledButton();
            checkPassword();
        }

        void PhoneNumberChanged(Object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        void WorkPlaceChanged(Object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        void PositionChanged(Object sender, EventArgs e)
        {
            CheckEnabledButton();
        }

        void PhoneNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PhoneNumber.Text.Length > 0)
            {
                // The prefix is copied from its own placeholder once a number is typed and cleared
                // again when the number field is emptied.
                PhoneNumberAdd.Text = PhoneNumberAdd.Placeholder;
            } else
            {
                PhoneNumberAdd.Text = null;
            }
        }

        bool checkPassword()
        {
            // A mismatch is reported only when both fields have text, so the label stays hidden
            // while either one is still empty.
            if (!String.IsNullOrEmpty(PasswordConfirmation.Text) && !String.IsNullOrEmpty(Password.Text))
            {
                if (!PasswordConfirmation.Text.Equals(Password.Text))
                {
                    PasswordConfirmationValidation.IsVisible = true;
                }
                else
                {
                    PasswordConfirmationValidation.IsVisible = false;
                }
            }
            else
            {
                PasswordConfirmationValidation.IsVisible = false;
            }

            return PasswordConfirmationValidation.IsVisible;
        }

        private void MedicalCategory_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            // The selected index is compared with the enum's integer value, so the picker's item
            // order must match Enums.Category.
            if (picker.SelectedIndex == (int)Enums.Category.Absent)
            {
                // Picking "absent" resets the picker to -1, leaving no item selected.
                picker.SelectedIndex = -1;
            }
        }

        private void AcademicDegree_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            if (picker.SelectedIndex == (int)Enums.Degree.Absent)
            {
                // Picking "absent" resets the picker to -1, leaving no item selected.
                picker.SelectedIndex = -1;
            }
        }
    }
}
