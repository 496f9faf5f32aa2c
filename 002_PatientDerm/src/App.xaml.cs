/*
 * Picks the app's first page at startup. When the saved remember-login flag is on, it logs in
 * again with the stored credentials, fetches the patient with the returned token and opens
 * ProfilePageMaster. Otherwise, or when a step fails, it shows MainPage with a grey bar and white
 * text. The network calls are awaited synchronously inside the constructor, so startup waits for
 * them.
 */
using ElbeRel.Model;
using ElbeRel.RefitHandler;
using ElbeRel.Utils;
using Plugin.Connectivity;
using Refit;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PatientDerm
{
    public partial class App : Application
    {
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }
        public App()
        {
            InitializeComponent();
            if (Settings.LastUsedSaveLoginPassword)
                Authorization();
            else
                MainPage = new NavigationPage(new MainPage())
                {
                    BarBackgroundColor = Color.FromHex("#B2B2B2"),
                    BarTextColor = Color.White
                };
        }
        /// <summary>
        /// Returns null when one of the three caught request exceptions is thrown; other exceptions
        /// propagate to the caller. A non-empty img is read as Base64, and a new MemoryStream is
        /// built each time the image source is read.
        /// </summary>
        private Patient getCurrentPatient()
        {
            Patient patient = null;
            try
            {
                var requestData = new Dictionary<string, string>
                {
                    { "authToken", DermatologService.token }
                };
                patient = DermatologService.DermatologRestService.GetPatientInfo(requestData).GetAwaiter().GetResult();
                if (!string.IsNullOrEmpty(patient.img))
                    patient.xamarinImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream
                        (Convert.FromBase64String(patient.img)));
            }
            catch (ValidationApiException e) { }
            catch (ApiException ae) { }
            catch (HttpRequestException he) { }
            return patient;
        }
        private void Authorization()
        {
            // When offline, no login is tried and the remember flag stays set, so the next start
            // tries again; the fallback at the end supplies the page.
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    if (!string.IsNullOrEmpty(Settings.LastUsedEmail) && !string.IsNullOrEmpty(Settings.LastUsedPassword))
                    {
                        var requestData = new Dictionary<string, string>
                        {
                             { "snils", Settings.LastUsedEmail },
                             { "password", Settings.LastUsedPassword }
                        };
                        // A status other than 200 counts as a rejected login, even if the call
                        // itself succeeded.
                        var response = DermatologService.DermatologRestService.LoginPatient(requestData).GetAwaiter().GetResult();
                        if (response.Status == 200)
                        {
                            // The token must be stored before getCurrentPatient runs, because that
                            // method sends it as authToken.
                            DermatologService.token = response.AuthToken;
                            var patient = getCurrentPatient();
                            if (patient != null)
                                Current.MainPage = new NavigationPage(new ProfilePageMaster(patient));
                        }
                        else
                        {
                            // Clearing the flag stops later starts from retrying credentials that
                            // were refused.
                            Settings.LastUsedSaveLoginPassword = false;
                            MainPage = new NavigationPage(new MainPage())
                            {
                                BarBackgroundColor = Color.FromHex("#B2B2B2"),
                                BarTextColor = Color.White
                            };
                        }
                    }
                    else
                    {
                        Settings.LastUsedSaveLoginPassword = false;
                        MainPage = new NavigationPage(new MainPage())
                        {
                            BarBackgroundColor = Color.FromHex("#B2B2B2"),
                            BarTextColor = Color.White
                        };
                    }
                }
                catch (ValidationApiException e) { }
                catch (ApiException ae) { }
                catch (HttpRequestException he) { }
            }
            // Catches the paths that set no page: offline, a caught request exception, or a null
            // patient. Each of them ends on MainPage.
            if (MainPage == null)
                MainPage = new NavigationPage(new MainPage())
                {
                    BarBackgroundColor = Color.FromHex("#B2B2B2"),
                    BarTextColor = Color.White
                };
        }
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
