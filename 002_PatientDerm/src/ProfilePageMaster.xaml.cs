/*
 * Patient profile menu page: the constructor stores the given patient in shared DataStorage, each
 * appearance builds a fresh view model and scrolls to the top, and the button handlers either push
 * pages or replace the app's root page. The three push handlers share one CanNavigate flag, so
 * further taps are ignored while a push is in progress.
 */
using System;
using ElbeRel;
using ElbeRel.Model;
using static ElbeRel.Singletones.CurrentDataStorage;
using PatientDerm.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PatientDerm
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePageMaster : ContentPage
    {
        /// <summary>
        /// Cleared before awaiting PushAsync and set again afterwards, so rapid taps cannot push
        /// duplicate pages.
        /// </summary>
        private bool CanNavigate = true;
        public ProfilePageMaster(Patient patient)
        {
            InitializeComponent();
            // DiseaseHistory_Clicked later reads this patient back from DataStorage.
            DataStorage.CurrentPatient = patient;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rebuilt each time the page appears, including on return from a pushed page.
            BindingContext = new ViewModels.ProfilePageMasterViewModel();
            Scroll.ScrollToAsync(0, 0, false);
        }


        async void AddRequest_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new AddingRequestPage(false));
                CanNavigate = true;
            }
        }

        void ExitButton_Clicked(object sender, EventArgs e)
        {
            // Replaces the whole navigation stack, so Back cannot return to this profile.
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }

        [Obsolete] void Feedback_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri(Resource.feedBackURL));
        }

        async void MyDoctors_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new DoctorsPage());
                CanNavigate = true;
            }
        }

        async void DiseaseHistory_Clicked(object sender, EventArgs e)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                await Navigation.PushAsync(new PatientPage(DataStorage.CurrentPatient));
                CanNavigate = true;
            }
        }
    }
}
