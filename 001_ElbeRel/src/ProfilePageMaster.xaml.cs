/*
 * Shows a doctor's menu page. The constructor stores the given doctor in shared storage, and each
 * appearance binds a fresh view model and scrolls back to the top. Most buttons push another page
 * onto the navigation stack, guarded by a shared CanNavigate flag so that repeated taps during an
 * awaited push are ignored. Exit replaces the app's main page instead.
 */
using ElbeRel.Model;
using ElbeRel.PacientViews;
using static ElbeRel.Singletones.CurrentDataStorage;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePageMaster : ContentPage
    {
        /// <summary>
        /// Set false before an awaited push and true once it completes, so a second tap during the
        /// push skips the handler.
        /// </summary>
        bool CanNavigate = true;

        public ProfilePageMaster(Doctor doc)
        {
            InitializeComponent();
            // Stored before OnAppearing creates the view model.
            DataStorage.CurrentDoctor = doc;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A new view model on every appearance, so returning from a pushed page rebinds it.
            this.BindingContext = new ProfilePageMasterViewModel();
            // Not awaited; jumps to the top without animation.
            Scroll.ScrollToAsync(0,0, false);
        }

       async void MyPatient_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new MyPatientsPage());
                CanNavigate = true;
            }
        }

        async void AddPacient_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new AddingPacientPanel(null));
                CanNavigate = true;
            }          
        }

        private void ExitButton_Clicked(object sender, EventArgs e)
        {
            // Replacing MainPage discards this navigation stack, so Back cannot return here.
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }

        async void Profile_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new ProfilePageDetail(true));
                CanNavigate = true;
            }
        }

        void Feedback_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                // OpenUri is synchronous here, so the flag is released as soon as it returns.
                Device.OpenUri(new Uri(Resource.feedBackURL));
                CanNavigate = true;
            }
        }

        async void InDevelopment_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new inDevelopmentPage());
                CanNavigate = true;
            }
        }

        async void RequestsButton_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new RequestsPage(true));
                CanNavigate = true;
            }
        }
    }
}
