/*
 * Runs the login screen. It fills the fields from Settings when saving was switched on and sends
 * the email and password to the DermatologService Login call. On status 200 it stores the returned
 * token in the shared DermatologService.token, then fetches the doctor profile with that token.
 * Only when a doctor comes back does it replace the application's main page with
 * ProfilePageMaster. The text and toggle handlers keep Settings matched to the fields while the
 * switch is on, and connection failures show an alert and turn the login button back on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Plugin.Connectivity;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using ElbeRel.Utils;
using Refit;
using Xamarin.Forms;

namespace ElbeRel
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Stops the registration page being pushed twice if the handler fires again before the
        /// first push finishes.
        /// </summary>
        private bool CanNavigate = true;

        public MainPage()
        {
            InitializeComponent();

            if (Settings.LastUsedSaveLoginPassword)
            {
                Login.Text = Settings.LastUsedEmail;
                Password.Text = Settings.LastUsedPassword;
                SaveLoginPassword.IsToggled = Settings.LastUsedSaveLoginPassword;
            }

            // Hides the eye icon when a password was filled in from Settings; Password_TextChanged
            // shows it again once the field becomes empty.
            if (!string.IsNullOrEmpty(Password.Text))
                Eye.IsVisible = false;
        }

        public async void OnRegistration(object sender, EventArgs a)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new RegistrationPage(true));
                // The flag is only reset after PushAsync has finished.
                CanNavigate = true;
            }
        }

        public void ShowPass(object sender, EventArgs a)
        {
            Password.IsPassword = !Password.IsPassword;
            // The icon follows the current mode: eye_open while the text is masked, eye_close
            // while it is shown.
            Eye.Source = Password.IsPassword ? ImageSource.FromResource("ElbeRel.Drawable.eye_open.png") : ImageSource.FromResource("ElbeRel.Drawable.eye_close.png");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page appears, it scrolls back to the top without animation and stops
            // the loading indicator, for example after returning from registration.
            Scroll.ScrollToAsync(0.0, 0.0, false);
            loading.IsRunning = false;
        }

        /// <summary>
        /// Blocks on GetDoctorInfo using DermatologService.token, so the token must be set before
        /// this is called. It returns null if any exception occurs, but shows an alert only for the
        /// three API or HTTP exception types.
        /// </summary>
        private Doctor getCurrentDoctor()
        {
            Doctor doc = null;
            try
            {
                doc = DermatologService.DermatologRestService.GetDoctorInfo(new Dictionary<string, string>
                {
                    { "authToken", DermatologService.token }
                }).Result;

                // img holds base64 data, which is decoded into a new stream whenever the image
                // source is read.
                if (!string.IsNullOrEmpty(doc.img))
                {
                    doc.xamarinImage.Source =
                    ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(doc.img)));
                }
            }
            catch (Exception e)
            {
                // Waiting with .Result wraps failures in AggregateException, so the inner
                // exception is taken out before checking its type.
                Exception error = e is AggregateException && e.InnerException != null ? e.InnerException : e;
                if (error is ValidationApiException || error is ApiException || error is HttpRequestException)
                {
                    DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                    loading.IsRunning = false;
                }
            }

            return doc;
        }

        public async void OnAuthorization(object sender, EventArgs a)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (!string.IsNullOrEmpty(Login.Text) && !string.IsNullOrEmpty(Password.Text))
                {
                    try
                    {
                        loading.IsRunning = true;
                        Autorization.IsEnabled = false;
                        var user = new Dictionary<string, string>
                        {
                            { "email", Login.Text },
                            { "password", Password.Text }
                        };
                        MetaData meta = await DermatologService.DermatologRestService.Login(user);
                        // Any status other than 200 is reported with the server's meta.Message.
                        if (meta.Status == 200)
                        {
                            DermatologService.token = meta.AuthToken;
                            Doctor doc = getCurrentDoctor();
                            if (doc != null)
                            {
                                // Replacing the main page, rather than pushing onto it, leaves the
                                // login page off the back stack.
                                Application.Current.MainPage = new NavigationPage(new ProfilePageMaster(doc));
                            }
                            else
                            {
                                // A null doctor turns the button back on so the user can try
                                // again; for connection errors getCurrentDoctor has already shown
                                // an alert.
                                loading.IsRunning = false;
                                Autorization.IsEnabled = true;
                            }
                        }
                        else
                        {                            
                            await DisplayAlert("Ошибка авторизации", meta.Message, Resource.ok);
                            loading.IsRunning = false;
                            Autorization.IsEnabled = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // Only these exception types reset the indicator and the button.
                        if (e is ValidationApiException || e is ApiException || e is HttpRequestException)
                        {
                            await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
                            loading.IsRunning = false;
                            Autorization.IsEnabled = true;
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Ошибка авторизации", "Поле логин\\пароль не может быть пустым", Resource.ok);
                }
            }
            else
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }
        }

        public void OnLoginChanged(object sender, EventArgs a)
        {
            // The email is stored only while the save switch is on.
            if (SaveLoginPassword.IsToggled)
            {
                Settings.LastUsedEmail = Login.Text;
            }
        }

        private void Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SaveLoginPassword.IsToggled)
            {
                Settings.LastUsedPassword = Password.Text;
            }

            if (string.IsNullOrEmpty(Password.Text))
            {
                Eye.IsVisible = true;
            }
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            var sw = sender as Switch;
            Settings.LastUsedSaveLoginPassword = sw.IsToggled;
            if (sw.IsToggled)
            {
                Settings.LastUsedEmail = Login.Text;
                Settings.LastUsedPassword = Password.Text;
            }
            else
            {
                // Turning the switch off saves false for the flag and clears both stored values,
                // so the constructor will not fill the fields next time.
                Settings.LastUsedPassword = Settings.LastUsedEmail = "";
            }
        }
    }
}
