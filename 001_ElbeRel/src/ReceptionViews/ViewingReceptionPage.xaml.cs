/*
 * Fills a page of pickers, entries and multi-pickers from the reception held in the shared
 * DataStorage.CurrentReception, covering additional research, diagnosis, times, clinical picture
 * and treatment plan. The constructor reads that reception at once, so it must be set in
 * DataStorage before the page is created. Fields that hold several values are stored as one string
 * joined with ", " and are split back into selection lists here. Two time handlers keep the end
 * time from falling before the start time, and tapping a photo opens PhotoPage with that photo and
 * the reception's photo list.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElbeRel;
using System.Collections.ObjectModel;
using ElbeRel.ViewModels;
using ElbeRel.Model;
using static ElbeRel.Singletones.CurrentDataStorage;

namespace ElbeRel.ReceptionViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewingReceptionPage : ContentPage
    {
        public ViewingReceptionPage ()
		{
			InitializeComponent();
			BindingContext = new AddingReceptionPageViewModel();
            // InitFields must run after InitializeComponent, because the named controls it writes
            // to are created there.
            InitFields();
		}
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears the selection left by the last tap, so no photo is still highlighted when the
            // user comes back from PhotoPage.
            ReceptionPhotosList.SelectedItem = null;
        }

        /// <summary>
        /// Copies each stored value into its control once. Later edits on the page do not flow back
        /// through this method.
        /// </summary>
        private void InitFields()
        {

            GeneralBloodanalysisEntry.Text = DataStorage.CurrentReception.AdditionalResearch.GeneralBloodanalysis;
            BloodChemistryEntry.Text = DataStorage.CurrentReception.AdditionalResearch.BloodChemistry;
            GeneralUrineAnalysisEntry.Text = DataStorage.CurrentReception.AdditionalResearch.GeneralUrineAnalysis;

            DiagnosisAutoSuggestBox.Text = DataStorage.CurrentReception.Diagnosis.ICD_10Diagnosis;
            FormAutoSuggestBox.Text = DataStorage.CurrentReception.Diagnosis.ICD_10Form;
            ClassSubClassEntry.Text = DataStorage.CurrentReception.Diagnosis.ICD_10Class;
            ClinicalDiagnosisEntry.Text = DataStorage.CurrentReception.Diagnosis.ClinicalDiagnosis;

            StartTimePicker.Time = DataStorage.CurrentReception.ReceptionTimeBegin;
            EndTimePicker.Time = DataStorage.CurrentReception.ReceptionTimeEnd;
            DataPicker.Date = DataStorage.CurrentReception.ReceptionBegin;

            // These groups take an index, so the stored values pick a position in each group's
            // list of options.
            DamageTypeGroup.SelectedIndex = DataStorage.CurrentReception.ClinicalPicture.DamageType;
            RashNatureGroup.SelectedIndex = DataStorage.CurrentReception.ClinicalPicture.RashNature;
            // Prevalence is assigned only when it is set, so a null value leaves the picker's
            // current selection as it is.
            if (DataStorage.CurrentReception.ClinicalPicture.Prevalence != null)
            {
                PrevalencePicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Prevalence;
            }
            if (DataStorage.CurrentReception.ClinicalPicture.Localization != null)
            {
                // Each multi-value field is split on ", " to rebuild the selection list. For
                // example, "Face, Neck" becomes the two items "Face" and "Neck". An empty string,
                // unlike null, passes the guard and gives one empty item.
                localizationMultiPicker.SelectedItems = new ObservableCollection<string>(DataStorage.CurrentReception.ClinicalPicture.Localization.Split(new string[] { ", " }, StringSplitOptions.None));
            }
            if (DataStorage.CurrentReception.ClinicalPicture.PrimaryME != null)
            {
                primary_m_eMultiPicker.SelectedItems = new ObservableCollection<string>(DataStorage.CurrentReception.ClinicalPicture.PrimaryME.Split(new string[] { ", " }, StringSplitOptions.None));
            }
            if (DataStorage.CurrentReception.ClinicalPicture.SecondME != null)
            {
                second_m_eMultiPicker.SelectedItems = new ObservableCollection<string>(DataStorage.CurrentReception.ClinicalPicture.SecondME.Split(new string[] { ", " }, StringSplitOptions.None));
            }


            MagnitudeEntry.Text = DataStorage.CurrentReception.ClinicalPicture.Magnitude;
            if (DataStorage.CurrentReception.ClinicalPicture.Color != null)
            {
                colorMultiPicker.SelectedItems = new ObservableCollection<string>(DataStorage.CurrentReception.ClinicalPicture.Color.Split(new string[] { ", " }, StringSplitOptions.None));
            }
            BoundaryGroup.SelectedIndex = DataStorage.CurrentReception.ClinicalPicture.Boundary;
            // These pickers are assigned without a null check, unlike Prevalence, so a null value
            // is passed straight to SelectedItem.
            ShapePicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Shape;
            ConfigurationPicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Configuration;
            SurfacePicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Surface;
            ConsistencyPicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Consistency;
            GroupingPicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Grouping;
            AdditionalInformationEntryClinic.Text = DataStorage.CurrentReception.ClinicalPicture.AdditionalInformation;

            DynamicObservationPicker.SelectedItem = DataStorage.CurrentReception.TreatmentPlan.DynamicObservation;
            ModePicker.SelectedItem = DataStorage.CurrentReception.TreatmentPlan.Mode;
            DietEntry.Text = DataStorage.CurrentReception.TreatmentPlan.Diet;
            DrugEntry.Text = DataStorage.CurrentReception.TreatmentPlan.Drug;
            ExternalTherapyEntry.Text = DataStorage.CurrentReception.TreatmentPlan.ExternalTherapy;
            PhysiotherapyEntry.Text = DataStorage.CurrentReception.TreatmentPlan.Physiotherapy;
            if (DataStorage.CurrentReception.TreatmentPlan.SurgicalExcision != null)
            {
                surgical_excisionMultiPicker.SelectedItems = new ObservableCollection<string>(DataStorage.CurrentReception.TreatmentPlan.SurgicalExcision.Split(new string[] { ", " }, StringSplitOptions.None));
            }
            if (DataStorage.CurrentReception.TreatmentPlan.DestructiveTherapy != null)
            {
                destructive_therapyMultiPicker.SelectedItems = new ObservableCollection<string>(DataStorage.CurrentReception.TreatmentPlan.DestructiveTherapy.Split(new string[] { ", " }, StringSplitOptions.None));
            }

        }


        /// <summary>
        /// Runs on any property change of the start picker, not only Time. If the start moves past
        /// the end, the end is moved up to match. For example, start 11:00 with end 10:30 gives an
        /// end of 11:00.
        /// </summary>
        private void StartTimePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (StartTimePicker.Time > EndTimePicker.Time)
            {
                EndTimePicker.Time = StartTimePicker.Time;
            }
        }

         /// <summary>
         /// Uses the same rule from the end side. If the end is set before the start, it snaps back
         /// to the start, so the pair always keeps end ≥ start.
         /// </summary>
         private void EndTimePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (StartTimePicker.Time > EndTimePicker.Time)
            {
                EndTimePicker.Time = StartTimePicker.Time;
            }
        }

        void OnPhotoSelected(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is cast to ReceptionPhoto. The whole photo list is passed along with
            // it, so PhotoPage gets the full set as well as the chosen photo.
            Navigation.PushAsync(new PhotoPage((ReceptionPhoto)e.Item, DataStorage.CurrentReception.receptionPhotos));
        }
    }
}
