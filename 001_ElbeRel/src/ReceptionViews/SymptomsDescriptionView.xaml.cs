/*
 * Shows the current reception's symptom description: InitFields fills the picker and entry from
 * the shared data storage, and the two properties read the user's choices back.
 */
using static ElbeRel.Singletones.CurrentDataStorage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.ReceptionViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SymptomsDescriptionView : ContentView
    {

        public string AdditionalInformation
        {
            get
            {
                return this.AdditionalInformationEntry.Text;
            }
        }

        public string Disturbs
        {
            get
            {
                // The cast yields null when nothing is selected.
                return (string)this.DisturbsPicker.SelectedItem;
            }
        }

        public SymptomsDescriptionView()
        {
            InitializeComponent();
        }

        public void InitFields()
        {
            // A null value is skipped, so the picker keeps whatever selection it already has.
            if (DataStorage.CurrentReception.SymtomsDescription.Disturbs != null)
            {
                this.DisturbsPicker.SelectedItem = DataStorage.CurrentReception.SymtomsDescription.Disturbs;
            }
            this.AdditionalInformationEntry.Text = DataStorage.CurrentReception.SymtomsDescription.AdditionalInformation;
        }
    }
}
