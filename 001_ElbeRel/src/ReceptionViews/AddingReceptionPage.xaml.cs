/*
 * The constructor settles which Reception the form edits and publishes it as CurrentReception,
 * which ReceptionDateView.InitFields reads from. The date view is always loaded; the other section
 * views are loaded only in an edit. Photos stay in the view model's collection, filled through
 * ReceptionForm and pruned per row. OnSave copies every section view into the reception, has the
 * clinical picture view save its fields, and passes ReceptionForm an anonymous object of the
 * sections, the photos and the current patient's id.
 */
using System;
using ElbeRel.Model;
using ElbeRel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ElbeRel.Singletones.CurrentDataStorage;

namespace ElbeRel.ReceptionViews
{
    /// <summary>
    /// The doctor's visit form: a new visit of the current patient, or the current reception
    /// when editing.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddingReceptionPage : ContentPage
    {
        /// <summary>
        /// In an edit this becomes the shared CurrentReception, so every change made in OnSave
        /// lands in that object directly.
        /// </summary>
        private Reception reception = new Reception();
        private bool update;
        private AddingReceptionPageViewModel addingReceptionPageViewModel;

        public AddingReceptionPage(bool aUpdate)
        {
            update = aUpdate;
            // Must come first, since it creates the named section views used below.
            InitializeComponent();
            // A new visit is the current reception from the start: no photos, dated now.
            if (update)
                reception = DataStorage.CurrentReception;
            else
                DataStorage.CurrentReception = reception;
            addingReceptionPageViewModel = new AddingReceptionPageViewModel();
            BindingContext = addingReceptionPageViewModel;
            // Runs for a new visit too, so the pickers start from the new reception's values
            // rather than their own defaults.
            receptionDateView.InitFields();
            if (update)
            {
                Title = Resource.edit_visit;
                clinicalPictureView.InitFields();
                additionalResearchView.InitFields();
                diagnosisView.InitFields();
                treatmentPlanView.InitFields();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears the highlight of the last tapped photo each time the page shows, for example
            // after PhotoPage.
            ReceptionPhotosList.SelectedItem = null;
        }

        void OnTakePhoto(object sender, EventArgs e)
        {
            ReceptionForm.TakePhoto(this, addingReceptionPageViewModel.ReceptionPhotos);
        }

        void OnGallery(object sender, EventArgs e)
        {
            ReceptionForm.PickPhoto(this, addingReceptionPageViewModel.ReceptionPhotos);
        }

        void OnPhotoSelected(object sender, ItemTappedEventArgs e)
        {
            Navigation.PushAsync(new PhotoPage((ReceptionPhoto)e.Item, addingReceptionPageViewModel.ReceptionPhotos));
        }

        void OnDeletePhoto(object sender, EventArgs e)
        {
            // The button's BindingContext is its row's photo; any other context becomes null, and
            // removing null leaves the list unchanged.
            addingReceptionPageViewModel.ReceptionPhotos.Remove(((ImageButton)sender).BindingContext as ReceptionPhoto);
        }

        void OnSave(object sender, EventArgs a)
        {
            // Values are copied in before Save because Save serializes the sections from this
            // object; in an edit they stay changed even when the server refuses.
            reception.ReceptionBegin = receptionDateView.ReceptionBegin;
            reception.ReceptionTimeBegin = receptionDateView.ReceptionTimeBegin;
            reception.ReceptionTimeEnd = receptionDateView.ReceptionTimeEnd;
            clinicalPictureView.SaveFields();

            reception.AdditionalResearch.GeneralBloodanalysis = additionalResearchView.GeneralBloodanalysis;
            reception.AdditionalResearch.BloodChemistry = additionalResearchView.BloodChemistry;
            reception.AdditionalResearch.GeneralUrineAnalysis = additionalResearchView.GeneralUrineAnalysis;

            reception.Diagnosis.ICD_10Diagnosis = diagnosisView.ICD_10Diagnosis;
            reception.Diagnosis.ICD_10Form = diagnosisView.ICD_10Form;
            reception.Diagnosis.ICD_10Class = diagnosisView.ICD_10Class;
            reception.Diagnosis.ClinicalDiagnosis = diagnosisView.ClinicalDiagnosis;

            var plan = reception.TreatmentPlan;
            plan.DynamicObservation = treatmentPlanView.DynamicObservation;
            plan.Mode = treatmentPlanView.Mode;
            plan.Diet = treatmentPlanView.Diet;
            plan.Drug = treatmentPlanView.Drug;
            plan.ExternalTherapy = treatmentPlanView.ExternalTherapy;
            plan.Physiotherapy = treatmentPlanView.Physiotherapy;
            plan.SurgicalExcision = treatmentPlanView.SurgicalExcision;
            plan.DestructiveTherapy = treatmentPlanView.DestructiveTherapy;

            // Json.NET writes each member under its own name, such as ClinicalPicture or request;
            // Save uses the patient id only for a new visit.
            ReceptionForm.Save(this, reception, update, new
            {
                reception.ClinicalPicture,
                reception.AdditionalResearch,
                reception.Diagnosis,
                reception.TreatmentPlan,
                reception.ReceptionBegin,
                reception.ReceptionTimeBegin,
                reception.ReceptionTimeEnd,
                reception.request
            }, addingReceptionPageViewModel.ReceptionPhotos, DataStorage.CurrentPatient.Id);
        }
    }
}
