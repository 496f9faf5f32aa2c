/*
 * Edits the current patient's reception filter, which holds a date range and a diagnosis chosen
 * from an embedded list. The constructor loads the list and then copies the stored filter into the
 * controls. After that, each event handler writes its change straight back into
 * DataStorage.CurrentPatient.patientFilter, and the page has no separate save step. An unset begin
 * is stored as DateTime.MinValue and an unset end as DateTime.MaxValue, and a checkbox beside each
 * picker decides whether its date counts.
 */
using static ElbeRel.Singletones.CurrentDataStorage;
using dotMorten.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.ReceptionViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceptionFilterPage : ContentPage
    {
        /// <summary>
        /// Trimmed lines of the embedded diagnosis list; blank lines stay as empty strings, and the
        /// whole list is offered when the box is empty.
        /// </summary>
        List<string> diagnosis;
        public ReceptionFilterPage()
        {
            InitializeComponent();

            var assembly = typeof(DiagnosisView).GetTypeInfo().Assembly;
            // The resource is looked up in the assembly that holds DiagnosisView; splitting on
            // '\n' leaves a trailing '\r' on CRLF lines, which the Trim below removes.
            var lines = new StreamReader(assembly.GetManifestResourceStream("ElbeRel.ICD10.Diagnosis.txt")).ReadToEnd().Split('\n');
            diagnosis = lines.Select(t => t.Trim()).ToList();

            // Runs after InitializeComponent because it sets the named controls.
            InitFiels();
        }

        void InitFiels()
        {
            if (DataStorage.CurrentPatient.patientFilter.begin != DateTime.MinValue)
            {
                // The date is set before the box is checked, so the CheckedChanged handler that
                // checking fires copies the restored date, not the picker's default.
                DataPickerDateBegin.Date = DataStorage.CurrentPatient.patientFilter.begin;
                DataBegin.IsChecked = true;
            }
            if (DataStorage.CurrentPatient.patientFilter.end != DateTime.MaxValue)
            {
                DataPickerDateEnd.Date = DataStorage.CurrentPatient.patientFilter.end;
                DataEnd.IsChecked = true;
            }
            DiagnosisAutoSuggestBox.Text = DataStorage.CurrentPatient.patientFilter.Diagnosis;
        }

        void DiagnosisAutoSuggestBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            // Only typing refilters, by case-insensitive prefix; text set by code, as in InitFiels
            // or the reset, leaves the suggestions alone.
            if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
            {
                if (string.IsNullOrWhiteSpace(sender.Text))
                    sender.ItemsSource = diagnosis;
                else
                    sender.ItemsSource = diagnosis.Where(s => s.StartsWith(sender.Text, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }

            // Runs for every reason, so clearing the box by hand or through ResetButton_Clicked
            // drops the diagnosis from the filter.
            if (string.IsNullOrWhiteSpace(sender.Text))
                DataStorage.CurrentPatient.patientFilter.Diagnosis = null;
        }

        void DiagnosisAutoSuggestBox_QuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
        {
            // Text submitted without picking a suggestion is not stored.
            if (args.ChosenSuggestion != null)
                DataStorage.CurrentPatient.patientFilter.Diagnosis = DiagnosisAutoSuggestBox.Text;
        }

        void ResetButton_Clicked(object sender, EventArgs e)
        {
            // While a box is still checked its picker handler copies DateTime.Now; unchecking a
            // checked box next fires the CheckedChanged handler that restores the unset value.
            DataPickerDateBegin.Date = DataPickerDateEnd.Date = DateTime.Now;
            DataBegin.IsChecked = DataEnd.IsChecked = false;
            DiagnosisAutoSuggestBox.Text = null;
        }

        void DataBegin_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
                DataStorage.CurrentPatient.patientFilter.begin = DataPickerDateBegin.Date;
            else
                DataStorage.CurrentPatient.patientFilter.begin = DateTime.MinValue;
        }

        void DataEnd_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
                DataStorage.CurrentPatient.patientFilter.end = DataPickerDateEnd.Date;
            else
                DataStorage.CurrentPatient.patientFilter.end = DateTime.MaxValue;
        }

        /// <summary>
        /// Fires for any picker property, not only Date, and rewrites begin only while the box is
        /// checked.
        /// </summary>
        void DataPickerDateBegin_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (DataBegin.IsChecked)
                DataStorage.CurrentPatient.patientFilter.begin = DataPickerDateBegin.Date;
        }

        void DataPickerDateEnd_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (DataEnd.IsChecked)
                DataStorage.CurrentPatient.patientFilter.end = DataPickerDateEnd.Date;
        }
    }
}
