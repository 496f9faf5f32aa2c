/*
 * Drives three linked ICD-10 inputs: a diagnosis box, a form box and a class entry. The
 * constructor loads two embedded text resources. One is a list of diagnoses; the other holds
 * '|'-separated lines read as class|diagnosis|form. Submitting a diagnosis fills disease_form with
 * the forms on its lines and enables the form box, and submitting a form then looks up the class
 * on the matching line. Typing into a box clears whatever depends on it, while InitFields restores
 * saved values from the current reception.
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
    /// <summary>
    /// file contains implementation of DiagnosisView
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DiagnosisView : ContentView
    {
        //list of Diagnoses
        private List<string> diagnosis;

        //list of Forms
        private List<string> disease_form = new List<string>();

        //list of Classes with their Forms
        private List<string> classForm;

        /// <summary>
        /// constructor
        /// </summary>
        public DiagnosisView()
        {
            InitializeComponent();
            var assembly = typeof(DiagnosisView).GetTypeInfo().Assembly;

            //load Diagnoses
            var stream = assembly.GetManifestResourceStream("ElbeRel.ICD10.Diagnosis.txt");
            var text = new StreamReader(stream).ReadToEnd();
            // Splitting on '\n' and then trimming strips the '\r' from CRLF files, and a trailing
            // newline leaves one empty entry in the list.
            diagnosis = text.Split('\n').Select(t => t.Trim()).ToList();

            //load Forms
            stream = assembly.GetManifestResourceStream("ElbeRel.ICD10.ClassForm.txt");
            text = new StreamReader(stream).ReadToEnd();
            classForm = text.Split('\n').Select(t => t.Trim()).ToList();
        }

        /// <summary>
        /// inits all fields in DiagnosisView
        /// </summary>
        public void InitFields()
        {
            DiagnosisAutoSuggestBox.Text = DataStorage.CurrentReception.Diagnosis.ICD_10Diagnosis;
            FormAutoSuggestBox.Text = DataStorage.CurrentReception.Diagnosis.ICD_10Form;
            ClassSubClassEntry.Text = DataStorage.CurrentReception.Diagnosis.ICD_10Class;

            // A saved diagnosis counts as already chosen, so its forms are rebuilt here the same
            // way QuerySubmitted does it.
            if (!string.IsNullOrEmpty(DiagnosisAutoSuggestBox.Text))
            {
                // Only lines whose diagnosis field is the whole text match.
                var lines = classForm.Where(x => x.Contains("|" + DiagnosisAutoSuggestBox.Text + "|")).ToList();
                disease_form.Clear();
                foreach (var item in lines)
                {
                    // Inserting at index 0 reverses file order, so lines with forms A, B, C
                    // produce [C, B, A]. Field 2 is the form.
                    disease_form.Insert(0, item.Split('|')[2]);
                }

                // ItemsSource is not set here; the focus handler fills it through GetSuggestions.
                FormAutoSuggestBox.IsEnabled = true;
            }
        }

        /// <summary>
        /// returns suggestion
        /// got from <paramref name="text"/>
        /// </summary>
        private List<string> GetSuggestions(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                // Returns the field itself rather than a copy, so a later Clear and refill of
                // disease_form changes this list in place.
                return disease_form;
            }
            else
            {
                var suggestions = new List<string>(disease_form);
                var words = text.Split(' ');

                foreach (var word in words)
                {
                    // Every word must appear, ignoring case. With "b a", "a b c" is kept but "a c"
                    // is dropped. Double spaces produce empty words, and these match every entry.
                    suggestions = suggestions.Where(s => s.ToLower().Contains(word.ToLower())).ToList();
                }

                return suggestions;
            }
        }
        #region DiagnosisAutoSuggestBox_event

        /// <summary>
        /// handle event if ICD_10diagnosis text is changed
        /// set diagnosis suggestions and reset form and class
        /// </summary>
        private void DiagnosisAutoSuggestBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            // Only typing passes this check, so the programmatic sets in InitFields leave the form
            // and class intact.
            if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
            {
                // Prefix match: "j1" keeps entries beginning "J1..." in any case.
                sender.ItemsSource = string.IsNullOrWhiteSpace(sender.Text) ? diagnosis : diagnosis.Where(s => s.StartsWith(sender.Text, StringComparison.InvariantCultureIgnoreCase)).ToList();

                FormAutoSuggestBox.ItemsSource = null;
                // The form and class belonged to the previous diagnosis. The form box stays
                // disabled until a new diagnosis is submitted.
                FormAutoSuggestBox.Text = ClassSubClassEntry.Text = "";
                FormAutoSuggestBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// handle event if suggestion is chosen from DiagnosisAutoSuggestBox
        /// </summary>
        private void DiagnosisAutoSuggestBox_QuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
        {
            // A null ChosenSuggestion means free text was submitted, which does not unlock the
            // form box.
            if (args.ChosenSuggestion != null)
            {
                var lines = classForm.Where(x => x.Contains("|" + sender.Text + "|")).ToList();
                disease_form.Clear();
                foreach (var item in lines)
                {
                    disease_form.Insert(0, item.Split('|')[2]);
                }

                // Typing in the diagnosis box cleared the form text, so this normally lists every
                // form of the diagnosis.
                FormAutoSuggestBox.ItemsSource = GetSuggestions(FormAutoSuggestBox.Text);
                FormAutoSuggestBox.IsEnabled = true;
            }
        }
        #endregion


        #region FormAutoSuggestBox_event
        /// <summary>
        /// handle event if ICD_10Form text is changed
        /// set form suggestions and reset class
        /// </summary>
        private void FormAutoSuggestBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
            {
                sender.ItemsSource = GetSuggestions(sender.Text);
                // Any edit invalidates the class that came from the previous form.
                ClassSubClassEntry.Text = "";
            }
        }

        /// <summary>
        /// handle event if suggestion is chosen from FormAutoSuggestBox
        /// </summary>
        private void FormAutoSuggestBox_QuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
        {
            if (args.ChosenSuggestion != null)
            {
                // Takes the line of the chosen diagnosis and form. When nothing matches, the class
                // stays empty because typing already cleared it.
                var line = classForm.Find(x => x.EndsWith("|" + DiagnosisAutoSuggestBox.Text + "|" + FormAutoSuggestBox.Text));

                if (line != null)
                {
                    // Field 0 is the class, so the line "X|D|F" sets "X".
                    ClassSubClassEntry.Text = line.Split('|')[0];
                }
            }
        }
        #endregion

        #region focus_event
        private void DiagnosisAutoSuggestBox_Focused(object sender, FocusEventArgs e)
        {
            // Resets to the full list so that a filter left over from earlier typing does not
            // linger.
            DiagnosisAutoSuggestBox.ItemsSource = diagnosis;
            if (string.IsNullOrEmpty(DiagnosisAutoSuggestBox.Text))
            {
                DiagnosisAutoSuggestBox.IsSuggestionListOpen = true;
            }
        }

        private void FormAutoSuggestBox_Focused(object sender, FocusEventArgs e)
        {
            FormAutoSuggestBox.ItemsSource = GetSuggestions(FormAutoSuggestBox.Text);
            // The list opens by itself only when the box is empty; otherwise it opens when the
            // user types.
            if (string.IsNullOrEmpty(FormAutoSuggestBox.Text))
            {
                FormAutoSuggestBox.IsSuggestionListOpen = true;
            }
        }

        private void DiagnosisAutoSuggestBox_Unfocused(object sender, FocusEventArgs e)
        {
            DiagnosisAutoSuggestBox.IsSuggestionListOpen = false;
        }

        private void FormAutoSuggestBox_Unfocused(object sender, FocusEventArgs e)
        {
            FormAutoSuggestBox.IsSuggestionListOpen = false;
        }
        #endregion 

        /// <summary>
        /// get ICD_10Diagnosis
        /// </summary>
        public string ICD_10Diagnosis
        {
            // Like the getters below, this reads the live control text, not the stored reception,
            // so it returns unsaved edits.
            get { return DiagnosisAutoSuggestBox.Text; }
        }

        /// <summary>
        /// get ICD_10Form
        /// </summary>
        public string ICD_10Form
        {
            get { return FormAutoSuggestBox.Text; }
        }

        /// <summary>
        /// get ICD_10Class
        /// </summary>
        public string ICD_10Class
        {
            get { return ClassSubClassEntry.Text; }
        }

        /// <summary>
        /// get ClinicalDiagnosis
        /// </summary>
        public string ClinicalDiagnosis
        {
            // Free text that no handler in this view changes.
            get { return ClinicalDiagnosisEntry.Text; }
        }
    }
}
