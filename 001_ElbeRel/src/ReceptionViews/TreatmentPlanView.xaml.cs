/*
 * Shows a treatment plan in pickers, text entries and two multi-pickers, and reads the user's
 * current values back through read-only string properties. InitFields copies the plan of
 * DataStorage.CurrentReception into those controls. The properties are not cached, so each read
 * returns whatever the control holds at that moment.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ElbeRel.Singletones.CurrentDataStorage;
using System.Collections.ObjectModel;

namespace ElbeRel.ReceptionViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TreatmentPlanView : ContentView
    {
        /// <summary>
        /// The "as" cast yields null when nothing is selected or the item is not a string, so
        /// callers must accept null here.
        /// </summary>
        public string DynamicObservation { get { return DynamicObservationPicker.SelectedItem as string; } }
        public string Mode { get { return ModePicker.SelectedItem as string; } }
        public string Diet { get { return DietEntry.Text; } }
        public string Drug { get { return DrugEntry.Text; } }
        public string ExternalTherapy { get { return ExternalTherapyEntry.Text; } }
        public string Physiotherapy { get { return PhysiotherapyEntry.Text; } }
        public string SurgicalExcision { get { return surgical_excisionMultiPicker.Text; } }
        public string DestructiveTherapy { get { return destructive_therapyMultiPicker.Text; } }

        public TreatmentPlanView()
        {
            // Builds the named controls from XAML; any property or InitFields call before this
            // would hit null fields.
            InitializeComponent();
        }

        public void InitFields()
        {
            // Requires DataStorage.CurrentReception and its TreatmentPlan to be non-null, or this
            // throws NullReferenceException. Text fields are overwritten even with null values,
            // unlike the multi-pickers below.
            DynamicObservationPicker.SelectedItem = DataStorage.CurrentReception.TreatmentPlan.DynamicObservation;
            ModePicker.SelectedItem               = DataStorage.CurrentReception.TreatmentPlan.Mode;
            DietEntry.Text                        = DataStorage.CurrentReception.TreatmentPlan.Diet;
            DrugEntry.Text                        = DataStorage.CurrentReception.TreatmentPlan.Drug;
            ExternalTherapyEntry.Text             = DataStorage.CurrentReception.TreatmentPlan.ExternalTherapy;
            PhysiotherapyEntry.Text               = DataStorage.CurrentReception.TreatmentPlan.Physiotherapy;

            // A null value leaves the existing selection untouched. "a, b" gives ["a", "b"]; an
            // empty string gives no item.
            if (DataStorage.CurrentReception.TreatmentPlan.SurgicalExcision != null)
                surgical_excisionMultiPicker.SelectedItems = new ObservableCollection<string>( DataStorage.CurrentReception.TreatmentPlan.SurgicalExcision.Split(new string[] {", "}, StringSplitOptions.RemoveEmptyEntries) );
            if (DataStorage.CurrentReception.TreatmentPlan.DestructiveTherapy != null)
                destructive_therapyMultiPicker.SelectedItems = new ObservableCollection<string>( DataStorage.CurrentReception.TreatmentPlan.DestructiveTherapy.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries) );
        }
    }
}
