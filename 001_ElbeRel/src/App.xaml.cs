/*
 * Builds the app's first page at startup. It sets a platform-specific bold font resource and
 * applies the device culture on iOS and Android. It then either shows MainPage or, when the
 * saved-login flag is on, signs in synchronously with the stored credentials. Authorization logs
 * in, stores the returned token in DermatologService.token, then calls getCurrentDoctor, which
 * sends that token as a header, so the token must be set first. Both network calls block the
 * constructor until they finish, and every failed sign-in path ends on MainPage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElbeRel.RefitHandler;
using ElbeRel.Utils;
using ElbeRel;
using ElbeRel.Model;
using Newtonsoft.Json;
using Refit;
using ElbeRel.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using Plugin.Connectivity;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace ElbeRel
{
    public partial class App : Application
	{
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }

        public App ()
		{
            InitializeComponent();

            #region Добавление переменной шрифт соответствующий платформе

            // Only iOS and Android get a BoldFont value; on other platforms the resource key stays
            // unset.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Resources["BoldFont"] = "OpenSans-Bold";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                Resources["BoldFont"] = "Verdana.ttf#Verdana";
            }

            #endregion

            #region Установка перевода

            // Other platforms keep the default culture for Resource strings.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                var localize = DependencyService.Get<ILocalize>();
                var cultureInfo = localize.GetCurrentCultureInfo();
                Resource.Culture = cultureInfo; // set the RESX for resource localization
                localize.SetLocale(cultureInfo); // set the Thread for locale-aware methods
            }

            #endregion

            // With the saved-login flag on, Authorization picks the first page; otherwise MainPage
            // is shown at once.
            if (Settings.LastUsedSaveLoginPassword)
            {
                Authorization();
            }
            else
            {
                MainPage = new NavigationPage(new MainPage()){ BarBackgroundColor = Color.FromHex("#B2B2B2"), BarTextColor = Color.White};
            }
        }

        protected override void OnStart ()
		{
		}

		protected override void OnSleep ()
		{
        }

		protected override void OnResume ()
		{
		}
    

        /// <summary>
        /// Fetches the signed-in doctor with the current token and blocks until it arrives. Every
        /// exception is swallowed: a failed request returns null, while an error while attaching
        /// the image still returns the doctor already fetched.
        /// </summary>
        private Doctor getCurrentDoctor()
        {
            Doctor doc = null;
            try
            {
                var headers = new Dictionary<string, string>{
                    { "authToken", DermatologService.token }};

                Task<Doctor> task = DermatologService.DermatologRestService.GetDoctorInfo(headers);
                task.Wait();
                doc = task.Result;
                if (!string.IsNullOrEmpty(doc.img))
                {
                    // The factory builds a new MemoryStream from the base64 text each time the
                    // image source asks for a stream, so the image can be read more than once.
                    doc.xamarinImage.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(doc.img)));
                }
            }
            catch (Exception)
            {
            }

            return doc;
        }

        /// <summary>
        /// Signs in with the saved email and password and blocks until the response arrives.
        /// Missing credentials or a non-200 status clear the save-login flag, so the next start
        /// opens the login screen. A failed request, or a doctor that can't be fetched, opens the
        /// login screen too and keeps the flag, as an offline start does.
        /// </summary>
        private void Authorization()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    if (!string.IsNullOrEmpty(Settings.LastUsedEmail) && !string.IsNullOrEmpty(Settings.LastUsedPassword))
                    {
                        var user = new Dictionary<string, string>{
                                    { "email", Settings.LastUsedEmail},
                                    { "password", Settings.LastUsedPassword}
                                };

                        Task<MetaData> task = DermatologService.DermatologRestService.Login(user);
                        // GetResult throws the request's own exception, which the catches below match.
                        MetaData respRoot = task.GetAwaiter().GetResult();

                        if (respRoot.Status == 200)
                        {
                            // The token is stored before getCurrentDoctor runs, because that call
                            // reads it for its authToken header.
                            DermatologService.token = respRoot.AuthToken;

                            var doc = getCurrentDoctor();

                            // A null doctor sets no page here, and the save-login flag stays on;
                            // the check at the end then falls back to MainPage.
                            if (doc != null)
                            {
                                Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new ProfilePageMaster(doc));
                            }
                        }
                        else
                        {
                            Settings.LastUsedSaveLoginPassword = false;
                            MainPage = new NavigationPage(new MainPage())
                            { BarBackgroundColor = Color.FromHex("#B2B2B2"), BarTextColor = Color.White };
                        }
                    }
                    else
                    {
                        Settings.LastUsedSaveLoginPassword = false;
                        MainPage = new NavigationPage(new MainPage())
                        { BarBackgroundColor = Color.FromHex("#B2B2B2"), BarTextColor = Color.White };
                    }
                }
                catch (ValidationApiException ex)
                {

                }
                catch (ApiException ex)
                {

                }
                catch (HttpRequestException ex)
                {

                }

            }
            else
            {
                MainPage = new NavigationPage(new MainPage())
                { BarBackgroundColor = Color.FromHex("#B2B2B2"), BarTextColor = Color.White };
            }
            // Reached after a caught request error or a null doctor, neither of which sets a page,
            // so startup still ends on MainPage.
            if (MainPage == null)
                MainPage = new NavigationPage(new MainPage())
                { BarBackgroundColor = Color.FromHex("#B2B2B2"), BarTextColor = Color.White };
        }
    }
}
