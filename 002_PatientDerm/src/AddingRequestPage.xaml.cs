/*
 * The constructor chooses the reception, either a new one or the current one in an edit, and
 * publishes it as CurrentReception. In an edit it also loads the clinical picture and symptoms
 * views. Photos live in the view model's collection and are added or removed through
 * ReceptionForm. OnSave calls ReceptionForm.Save without a patient id, so a new request is sent
 * without patient_id.
 */
using System;
using ElbeRel.Model;
using ElbeRel.ReceptionViews;
using PatientDerm.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ElbeRel.Singletones.CurrentDataStorage;

namespace PatientDerm
{
    /// <summary>
    /// The patient's request to the doctor: photos, the clinical picture and what disturbs. With
    /// aUpdate the current request is clarified.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddingRequestPage : ContentPage
    {
        /// <summary>
        /// Built with the argument true, which the visit form's reception does not get.
        /// </summary>
        private Reception reception = new Reception(true);
        private bool update;
        private AddingRequestPageViewModel addingRequestPageViewModel;

        public AddingRequestPage(bool aUpdate)
        {
            update = aUpdate;
            // Creates the named views, so it must run before they are used.
            InitializeComponent();
            // A new request is the current reception from the start, without photos.
            if (update)
                reception = DataStorage.CurrentReception;
            else
                DataStorage.CurrentReception = reception;
            addingRequestPageViewModel = new AddingRequestPageViewModel();
            BindingContext = addingRequestPageViewModel;
            // This form has no date view, so the date and times sent are whatever the reception
            // already holds.
            if (update)
            {
                clinicalPictureView.InitFields();
                symptomsDescriptionView.InitFields();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Drops the highlight of the last tapped photo each time the page shows.
            ReceptionPhotosList.SelectedItem = null;
        }

        void OnTakePhoto(object sender, EventArgs e)
        {
            ReceptionForm.TakePhoto(this, addingRequestPageViewModel.ReceptionPhotos);
        }

        void OnGallery(object sender, EventArgs e)
        {
            ReceptionForm.PickPhoto(this, addingRequestPageViewModel.ReceptionPhotos);
        }

        void OnPhotoSelected(object sender, ItemTappedEventArgs e)
        {
            Navigation.PushAsync(new PhotoPage((ReceptionPhoto)e.Item, addingRequestPageViewModel.ReceptionPhotos));
        }

        void OnDeletePhoto(object sender, EventArgs e)
        {
            // A row whose context is not a ReceptionPhoto removes null, which changes nothing.
            addingRequestPageViewModel.ReceptionPhotos.Remove(((ImageButton)sender).BindingContext as ReceptionPhoto);
        }

        /// <summary>
        /// Sends the request as the doctor's RequestPage reads it back, with request true.
        /// </summary>
        void OnSave(object sender, EventArgs a)
        {
            clinicalPictureView.SaveFields();
            reception.SymtomsDescription.Disturbs = symptomsDescriptionView.Disturbs;
            reception.SymtomsDescription.AdditionalInformation = symptomsDescriptionView.AdditionalInformation;

            // Save sends the photos along with an edit, or posts them one by one once a new
            // request has its id.
            ReceptionForm.Save(this, reception, update, new
            {
                reception.ClinicalPicture,
                reception.SymtomsDescription,
                reception.ReceptionBegin,
                reception.ReceptionTimeBegin,
                reception.ReceptionTimeEnd,
                reception.request
            }, addingRequestPageViewModel.ReceptionPhotos);
        }
    }
}
