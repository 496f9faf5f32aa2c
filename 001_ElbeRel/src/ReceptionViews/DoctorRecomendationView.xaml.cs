/*
 * Exposes a doctor's chosen recommendation and free-text notes from a picker and an entry, and
 * fills both from the current reception in the shared data storage; call InitFields after
 * construction to load stored values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static ElbeRel.Singletones.CurrentDataStorage;

namespace ElbeRel.ReceptionViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoctorRecomendationView : ContentView
    {
        public string AdditionalInformation
        {
            get { return AdditionalInformationEntry.Text; }
        }

        public string Recommendations
        {
            // Returns null when nothing is selected.
            get { return (string)WhatToDoPicker.SelectedItem; }
        }

        public DoctorRecomendationView()
        {
            InitializeComponent();

        }

        public void InitFields()
        {
            // A null stored recommendation leaves the picker's current selection unchanged.
            if (DataStorage.CurrentReception.DoctorRecommendations.Recommendations != null)
            {
                WhatToDoPicker.SelectedItem = DataStorage.CurrentReception.DoctorRecommendations.Recommendations;
            }
            // Assigned even when null.
            AdditionalInformationEntry.Text = DataStorage.CurrentReception.DoctorRecommendations.AdditionalInformation;
        }
    }
}
