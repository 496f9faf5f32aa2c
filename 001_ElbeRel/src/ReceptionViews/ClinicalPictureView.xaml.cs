/*
 * Links a form of clinical-picture controls (radio groups, pickers, multi-pickers and text
 * entries) to the ClinicalPicture of the current reception in the shared DataStorage. Read-only
 * properties give each control's current value. InitFields copies stored values into the controls,
 * and SaveFields copies the properties back. Both methods read DataStorage.CurrentReception when
 * they are called, so a reception with a ClinicalPicture must be set first. Multi-picker values
 * are kept as one string and split back into items on load.
 */
using static ElbeRel.Singletones.CurrentDataStorage;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.ReceptionViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClinicalPictureView : ContentView
    {
        /// <summary>
        /// Integer fields hold the group's selected index, so reordering a group's options in XAML
        /// changes what already stored values mean.
        /// </summary>
        public int DamageType => DamageTypeGroup.SelectedIndex;
        /// <summary>
        /// The "as string" cast gives null when nothing is selected or the item is not a string,
        /// rather than throwing.
        /// </summary>
        public string Prevalence => PrevalencePicker.SelectedItem as string;
        /// <summary>
        /// A multi-picker's Text is the single string that is saved; InitFields later splits it
        /// back into SelectedItems.
        /// </summary>
        public string Localization => localizationMultiPicker.Text;
        public string PrimaryME => primary_m_eMultiPicker.Text;
        public string SecondME => second_m_eMultiPicker.Text;
        public int RashNature => RashNatureGroup.SelectedIndex;
        public string Magnitude => MagnitudeEntry.Text;
        public string Color => colorMultiPicker.Text;
        public int Boundary => BoundaryGroup.SelectedIndex;
        public string Shape => ShapePicker.SelectedItem as string;
        public string Configuration => ConfigurationPicker.SelectedItem as string;
        public string Surface => SurfacePicker.SelectedItem as string;
        public string Consistency => ConsistencyPicker.SelectedItem as string;
        public string Grouping => GroupingPicker.SelectedItem as string;
        public string AdditionalInformation => AdditionalInformationEntryClinic.Text;
        public ClinicalPictureView()
        {
            // This creates the named controls that the properties and both methods use, so nothing
            // may touch them before this call.
            InitializeComponent();
        }
        public void InitFields()
        {
            // Index fields are copied without any check; an int has no null case to skip.
            DamageTypeGroup.SelectedIndex = DataStorage.CurrentReception.ClinicalPicture.DamageType;
            RashNatureGroup.SelectedIndex = DataStorage.CurrentReception.ClinicalPicture.RashNature;
            // When the stored value is null this step is skipped, so the picker keeps whatever
            // selection it already has.
            if (DataStorage.CurrentReception.ClinicalPicture.Prevalence != null)
            {
                PrevalencePicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Prevalence;
            }
            if (DataStorage.CurrentReception.ClinicalPicture.Localization != null)
            {
                // Stored text is split on ", ", so it must be saved with that separator. An item
                // containing ", " comes back as two items, and an empty string gives no item.
                localizationMultiPicker.SelectedItems = new System.Collections.ObjectModel.ObservableCollection<string>(DataStorage.CurrentReception.ClinicalPicture.Localization.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries));
            }
            // Primary, secondary and colour values are rebuilt with the same split as
            // Localization.
            if (DataStorage.CurrentReception.ClinicalPicture.PrimaryME != null)
            {
                primary_m_eMultiPicker.SelectedItems = new System.Collections.ObjectModel.ObservableCollection<string>(DataStorage.CurrentReception.ClinicalPicture.PrimaryME.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries));
            }
            if (DataStorage.CurrentReception.ClinicalPicture.SecondME != null)
            {
                second_m_eMultiPicker.SelectedItems = new System.Collections.ObjectModel.ObservableCollection<string>(DataStorage.CurrentReception.ClinicalPicture.SecondME.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries));
            }
            // Text entries take the stored value directly, even when it is null.
            MagnitudeEntry.Text = DataStorage.CurrentReception.ClinicalPicture.Magnitude;
            if (DataStorage.CurrentReception.ClinicalPicture.Color != null)
            {
                colorMultiPicker.SelectedItems = new System.Collections.ObjectModel.ObservableCollection<string>(DataStorage.CurrentReception.ClinicalPicture.Color.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries));
            }
            BoundaryGroup.SelectedIndex = DataStorage.CurrentReception.ClinicalPicture.Boundary;
            // Unlike Prevalence, these pickers have no null check, so a null stored value is
            // passed straight to SelectedItem.
            ShapePicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Shape;
            ConfigurationPicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Configuration;
            SurfacePicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Surface;
            ConsistencyPicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Consistency;
            GroupingPicker.SelectedItem = DataStorage.CurrentReception.ClinicalPicture.Grouping;
            AdditionalInformationEntryClinic.Text = DataStorage.CurrentReception.ClinicalPicture.AdditionalInformation;
        }

        /// <summary>
        /// The reverse of InitFields: writes the fields into the current reception's picture.
        /// </summary>
        public void SaveFields()
        {
            // Every field is overwritten from the controls, so a picker with no selection writes
            // null over any earlier value.
            var picture = DataStorage.CurrentReception.ClinicalPicture;
            picture.DamageType = DamageType;
            picture.Prevalence = Prevalence;
            // Round-trip example: selected items A and B must appear in Text as "A, B" to come
            // back as the same two items.
            picture.Localization = Localization;
            picture.PrimaryME = PrimaryME;
            picture.SecondME = SecondME;
            picture.RashNature = RashNature;
            picture.Magnitude = Magnitude;
            picture.Color = Color;
            picture.Boundary = Boundary;
            picture.Shape = Shape;
            picture.Configuration = Configuration;
            picture.Surface = Surface;
            picture.Consistency = Consistency;
            picture.Grouping = Grouping;
            picture.AdditionalInformation = AdditionalInformation;
        }
    }
}
