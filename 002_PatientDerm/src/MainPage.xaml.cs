/*
 * Login screen that restores saved credentials, checks connectivity and one-time consent, signs
 * the patient in, then loads their profile and replaces the app's root page. OnAuthorization
 * stores the returned token in DermatologService.token before getCurrentPatient reads it, so that
 * order must hold. The Settings values for email, password and the save flag are kept in step by
 * the change handlers below.
 */
using ElbeRel;
using ElbeRel.Masks;
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using ElbeRel.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace PatientDerm
{
	[DesignTimeVisible(true)]
	public partial class MainPage : ContentPage
	{
		public MainPage()
		{
			InitializeComponent();
			// Saved credentials are restored only when the save flag is set, so clearing that flag
			// also stops prefilling.
			if (Settings.LastUsedSaveLoginPassword)
			{
				Login.Text = Settings.LastUsedEmail;
				Password.Text = Settings.LastUsedPassword;
				SaveLoginPassword.IsToggled = Settings.LastUsedSaveLoginPassword;
			}
			// A prefilled password hides the eye toggle; Password_TextChanged shows it again once
			// the field is emptied.
			if (!string.IsNullOrEmpty(Password.Text))
			{
				Eye.IsVisible = false;
            }
		}

		public void ShowPass(object sender, EventArgs a)
		{
			Password.IsPassword = !Password.IsPassword;
			// The icon follows the masking state: masked shows eye_open, unmasked shows eye_close.
			Eye.Source = Password.IsPassword ? ImageSource.FromResource("ElbeRel.Drawable.eye_open.png", typeof(App).GetTypeInfo().Assembly)
			   : ImageSource.FromResource("ElbeRel.Drawable.eye_close.png", typeof(App).GetTypeInfo().Assembly);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Scrolls to the top and stops the spinner each time the page reappears, so a spinner
			// left running by an earlier login attempt does not persist.
			Scroll.ScrollToAsync(0, 0, false);
			loading.IsRunning = false;
		}

		private Patient getCurrentPatient()
		{
			Patient patient = null;

			try
			{
				// Blocks on .Result, so failures arrive wrapped in an AggregateException, which
				// the catch unwraps.
				patient = DermatologService.DermatologRestService.GetPatientInfo(new Dictionary<string, string>
				{
					{ "authToken", DermatologService.token }
				}).Result;

				if (!string.IsNullOrEmpty(patient.img))
				{
					
					// The factory builds a new MemoryStream from the base64 data each time the
					// image source is read.
					patient.xamarinImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(patient.img)));
				}
			}
			catch (Exception e)
			{
				// Only connection-type errors get an alert; any failure, including others that are
				// swallowed, leaves patient null, which the caller treats as a failed login.
				Exception inner = e is AggregateException && e.InnerException != null ? e.InnerException : e;
				if (inner is Refit.ValidationApiException || inner is Refit.ApiException || inner is HttpRequestException)
				{
					DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
					loading.IsRunning = false;
				}
			}

			return patient;
		}

		async public void OnAuthorization(object sender, EventArgs a)
		{
			if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
			{
                if (!string.IsNullOrEmpty(Login.Text) && !string.IsNullOrEmpty(Password.Text))
                {
                    try
                    {
                        bool check = true;
                        // The consent prompt appears only until it is accepted once; declining
                        // ends the attempt without any further message.
                        if (!Settings.LastUsedTermsOfUse)
                        {
                           check =  await DisplayAlert("Пользовательское соглашение", "Даю согласие на обработу персональных данных", Resource.yes, Resource.no);
                        }
                        if (check)
                        {
                            Settings.LastUsedTermsOfUse = true;
                            // The button stays disabled until a failure path re-enables it,
                            // preventing repeated submissions.
                            loading.IsRunning = true;
                            Autorization.IsEnabled = false;
                            var user = new Dictionary<string, string>
                                {
                                    { "snils", Login.Text },
                                    { "password", Password.Text }
                                };

                            // The Login field is sent under the "snils" key.
                            MetaData res = await DermatologService.DermatologRestService.LoginPatient(user);

                            if (res.Status == 200)
                            {
                                // The token must be set before getCurrentPatient, which sends it
                                // as authToken.
                                DermatologService.token = res.AuthToken;
                                var patient = getCurrentPatient();
                                if (patient != null)
                                {
                                    // Replacing MainPage rather than pushing a page leaves the
                                    // login screen out of the back stack.
                                    Application.Current.MainPage = new NavigationPage(new ProfilePageMaster(patient));
                                }
                                else
                                {
                                    loading.IsRunning = false;
                                    Autorization.IsEnabled = true;
                                }


                            }
                            else
                            {
                                await DisplayAlert("Ошибка авторизации", res.Message, Resource.ok);
                                loading.IsRunning = false;
                                Autorization.IsEnabled = true;
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // Other exception types are swallowed here without re-enabling the button.
                        if (exp is Refit.ValidationApiException || exp is Refit.ApiException || exp is HttpRequestException)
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
            }else
            {
                await DisplayAlert(Resource.connectionError, Resource.noConnectionWithServer, Resource.ok);
            }

        }

		public void OnLoginChanged(object sender, EventArgs a)
		{
			// Changes are persisted only while saving is switched on.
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
            // Shows the eye toggle again once the password is emptied.
            if (string.IsNullOrEmpty(Password.Text))
            {
                Eye.IsVisible = true;
            }
        }

		private void Switch_Toggled(object sender, ToggledEventArgs e)
		{
			var sw = sender as Switch;
			Settings.LastUsedSaveLoginPassword = sw.IsToggled;
			// Turning saving on snapshots both fields, because the change handlers only save while
			// the switch is on; turning it off clears both stored values.
			if (sw.IsToggled)
			{
				Settings.LastUsedEmail = Login.Text;
				Settings.LastUsedPassword = Password.Text;
			}
			else
			{
				Settings.LastUsedPassword = Settings.LastUsedEmail = "";
			}
		}
	}
}
