/*
 * Edits the patient filter held in DataStorage.CurrentDoctor.doctorFilter and keeps it in step
 * with the page's controls. The constructor loads a diagnosis list from an embedded resource and
 * fills both age pickers. It then has InitFiels copy the stored filter into the controls. Each
 * checkbox and picker handler writes straight back into the filter. An unchecked date or age bound
 * is stored as the type's MinValue or MaxValue, meaning "no bound". Leaving the page raises
 * DataStorage.reloadData.
 */
using ElbeRel.Model;
using ElbeRel.ReceptionViews;
using static ElbeRel.Singletones.CurrentDataStorage;
using dotMorten.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.PacientViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PatientsFilterPage : ContentPage
	{
		public List<string> AgesStrings;
		private List<string> diagnosis;
		private bool init = true;
		public PatientsFilterPage()
		{
			InitializeComponent();
			var assem = typeof(DiagnosisView).GetTypeInfo().Assembly;
			// Splitting on '\n' and trimming also strips a '\r' from each line. A trailing newline
			// in the resource leaves an empty string at the end of the list.
			diagnosis = new StreamReader(assem.GetManifestResourceStream("ElbeRel.ICD10.Diagnosis.txt")).ReadToEnd().Split(new char[] { '\n' }).Select(t => t.Trim()).ToList();
			AgesStrings = new List<string>();
			// Item i is the text of i, so a picker's SelectedIndex is the age itself (index 45 is
			// "45"). The handlers rely on this when they store SelectedIndex as the age.
			for (int i = 0; i < 110; i++)
			{
				AgesStrings.Add(i.ToString());
			}
			AgePickerBegin.ItemsSource = AgesStrings;
			AgePickerEnd.ItemsSource = AgesStrings;
			// This must run after ItemsSource is set, so the SelectedIndex values it assigns point
			// at real items.
			InitFiels();
		}
		private void InitFiels()
		{
			// Each picker value is set before its checkbox is ticked. Ticking fires the
			// CheckedChanged handler, which reads the picker and writes the filter, so it writes
			// back the same stored value instead of the picker's default.
			if (DataStorage.CurrentDoctor.doctorFilter.end != DateTime.MaxValue)
			{
				DataPickerDateEnd.Date = DataStorage.CurrentDoctor.doctorFilter.end;
				DataEnd.IsChecked = true;
			}
			if (DataStorage.CurrentDoctor.doctorFilter.begin != DateTime.MinValue)
			{
				DataPickerDateBegin.Date = DataStorage.CurrentDoctor.doctorFilter.begin;
				DataBegin.IsChecked = true;
			}
			if (DataStorage.CurrentDoctor.doctorFilter.ageEnd != Int32.MaxValue)
			{
				AgePickerEnd.SelectedIndex = DataStorage.CurrentDoctor.doctorFilter.ageEnd;
				AgeEnd.IsChecked = true;
			}
			if (DataStorage.CurrentDoctor.doctorFilter.ageBegin != Int32.MinValue)
			{
				AgePickerBegin.SelectedIndex = DataStorage.CurrentDoctor.doctorFilter.ageBegin;
				AgeBegin.IsChecked = true;
			}
			if (DataStorage.CurrentDoctor.doctorFilter.sex != 0)
			{
				switch (DataStorage.CurrentDoctor.doctorFilter.sex)
				{
					// For the value 3, both boxes get ticked. The male handler first stores Male,
					// because the female box is still unticked. The female handler then sees male
					// ticked and stores 3, so the filter ends as it began.
					case (int)Enums.SexFilter.Male:
						MaleCheckBox.IsChecked = true;
						break;
					case (int)Enums.SexFilter.Female:
						FemaleCheckBox.IsChecked = true;
						break;
					case 3:
						MaleCheckBox.IsChecked = true;
						FemaleCheckBox.IsChecked = true;
						break;
				}
			}
			DiagnosisAutoSuggestBox.Text = DataStorage.CurrentDoctor.doctorFilter.Diagnosis;
		}
		private void DiagnosisAutoSuggestBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
		{
			// Suggestions are re-filtered only for typed input, as a case-insensitive prefix
			// match. Text set in code, as in InitFiels or reset, leaves them unchanged.
			if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
			{
				if (string.IsNullOrWhiteSpace(sender.Text))
					sender.ItemsSource = diagnosis;
				else
					sender.ItemsSource = diagnosis.Where(s => s.StartsWith(sender.Text, StringComparison.InvariantCultureIgnoreCase)).ToList();
			}
			// This check runs whatever the reason, so clearing the text in ResetButton_Clicked
			// also clears the stored diagnosis.
			if (string.IsNullOrWhiteSpace(sender.Text))
				DataStorage.CurrentDoctor.doctorFilter.Diagnosis = null;
		}

		private void DiagnosisAutoSuggestBox_QuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
		{
			// Typed text is stored only when a suggestion was chosen.
			if (args.ChosenSuggestion != null)
			{
				DataStorage.CurrentDoctor.doctorFilter.Diagnosis = DiagnosisAutoSuggestBox.Text;
			}
		}

		private void ResetButton_Clicked(object sender, EventArgs e)
		{
			// Controls are changed before their checkboxes are cleared. Handlers may first write
			// the current date, or -1 from a picker with no selection. The unticking below then
			// overwrites these with the "no bound" sentinels.
			DataPickerDateBegin.Date = DataPickerDateEnd.Date = DateTime.Now;
			AgePickerBegin.SelectedItem = AgePickerEnd.SelectedItem = null;
			DataBegin.IsChecked = DataEnd.IsChecked = false;
			AgeBegin.IsChecked = AgeEnd.IsChecked = false;
			MaleCheckBox.IsChecked = FemaleCheckBox.IsChecked = false;
			DiagnosisAutoSuggestBox.Text = null;
		}

		private void DataBegin_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			if (e.Value)
				DataStorage.CurrentDoctor.doctorFilter.begin = DataPickerDateBegin.Date;
			else
				DataStorage.CurrentDoctor.doctorFilter.begin = DateTime.MinValue;
		}

		private void DataEnd_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			if (e.Value)
				DataStorage.CurrentDoctor.doctorFilter.end = DataPickerDateEnd.Date;
			else
				DataStorage.CurrentDoctor.doctorFilter.end = DateTime.MaxValue;
		}

		/// <summary>
		/// Fires for every property change, not just Date. It only re-copies the date while the
		/// bound is enabled.
		/// </summary>
		private void DataPickerDateBegin_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (DataBegin.IsChecked)
				DataStorage.CurrentDoctor.doctorFilter.begin = DataPickerDateBegin.Date;
		}
		private void DataPickerDateEnd_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (DataEnd.IsChecked)
				DataStorage.CurrentDoctor.doctorFilter.end = DataPickerDateEnd.Date;
		}

		private void AgeBegin_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			// If no age is selected, SelectedIndex is -1 and that value is stored.
			if (e.Value)
				DataStorage.CurrentDoctor.doctorFilter.ageBegin = AgePickerBegin.SelectedIndex;
			else
				DataStorage.CurrentDoctor.doctorFilter.ageBegin = Int32.MinValue;
		}
		private void AgeEnd_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			if (e.Value)
				DataStorage.CurrentDoctor.doctorFilter.ageEnd = AgePickerEnd.SelectedIndex;
			else
				DataStorage.CurrentDoctor.doctorFilter.ageEnd = Int32.MaxValue;
		}

		private void AgePickerEnd_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (AgeEnd.IsChecked)
				DataStorage.CurrentDoctor.doctorFilter.ageEnd = AgePickerEnd.SelectedIndex;
		}

		private void AgePickerBegin_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (AgeBegin.IsChecked)
				DataStorage.CurrentDoctor.doctorFilter.ageBegin = AgePickerBegin.SelectedIndex;
		}

		private void MaleCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			// The sex filter is 0 for none, Male or Female for one box, and 3 when both boxes are
			// ticked. It is worked out from this box's new state and the other box's current
			// state.
			if (e.Value)
			{
				if (FemaleCheckBox.IsChecked)
					DataStorage.CurrentDoctor.doctorFilter.sex = 3;
				else
					DataStorage.CurrentDoctor.doctorFilter.sex = (int)Enums.SexFilter.Male;
			}
			else
			{
				if (FemaleCheckBox.IsChecked)
					DataStorage.CurrentDoctor.doctorFilter.sex = (int)Enums.SexFilter.Female;
				else
					DataStorage.CurrentDoctor.doctorFilter.sex = 0;
			}
		}

		private void FemaleCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			if (e.Value)
			{
				if (MaleCheckBox.IsChecked)
					DataStorage.CurrentDoctor.doctorFilter.sex = 3;
				else
					DataStorage.CurrentDoctor.doctorFilter.sex = (int)Enums.SexFilter.Female;
			}
			else
			{
				if (MaleCheckBox.IsChecked)
					DataStorage.CurrentDoctor.doctorFilter.sex = (int)Enums.SexFilter.Male;
				else
					DataStorage.CurrentDoctor.doctorFilter.sex = 0;
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Raises the shared flag so that other code reading DataStorage can act on the changed
			// filter.
			DataStorage.reloadData = true;
		}
	}
}
