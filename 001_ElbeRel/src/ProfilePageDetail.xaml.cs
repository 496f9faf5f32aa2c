/*
 * Shows a doctor's profile page. The constructor taking a bool hides the category and degree
 * labels from the current doctor's values, each appearance builds a fresh view model, and two
 * click handlers push the qualification or profile editing page.
 */
using static ElbeRel.Singletones.CurrentDataStorage;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePageDetail : ContentPage
    {
        public ProfilePageDetail(bool b)
        {
            InitializeComponent();

            // A negative category or degree hides its label, while zero still counts as set.
            lCategory.IsVisible = DataStorage.CurrentDoctor.DoctorCategory >= 0;
            lDegree.IsVisible = DataStorage.CurrentDoctor.DoctorDegree >= 0;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = new ViewModels.ProfilePageDetailViewModel();
        }

        public ProfilePageDetail()
        {
            InitializeComponent();
        }

        private void EditQualification_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new QualificationConfirmation());
        }

        private void EditProfile_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ProfilePageEdit(true));
        }
    }
}
