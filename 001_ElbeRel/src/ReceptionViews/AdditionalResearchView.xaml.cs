/*
 * A Xamarin.Forms view with three text entries for extra test results: InitFields fills them from
 * the current reception's AdditionalResearch record, and the three read-only properties return
 * whatever text the entries hold.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.ReceptionViews {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AdditionalResearchView : ContentView {
        /// <summary>
        /// Returns the entry's live text, including unsaved edits.
        /// </summary>
        public string GeneralBloodanalysis
        {
            get
            {
                return GeneralBloodanalysisEntry.Text;
            }
        }

	    public string BloodChemistry
	    {
	        get
	        {
	            return BloodChemistryEntry.Text;
	        }
	    }

	    public string GeneralUrineAnalysis
	    {
	        get
	        {
	            return GeneralUrineAnalysisEntry.Text;
	        }
	    }

        public AdditionalResearchView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overwrites any typed text, so call it before editing, not after.
        /// </summary>
        public void InitFields()
        {
            GeneralBloodanalysisEntry.Text = Singletones.CurrentDataStorage.DataStorage.CurrentReception.AdditionalResearch.GeneralBloodanalysis;
            BloodChemistryEntry.Text = Singletones.CurrentDataStorage.DataStorage.CurrentReception.AdditionalResearch.BloodChemistry;
            GeneralUrineAnalysisEntry.Text = Singletones.CurrentDataStorage.DataStorage.CurrentReception.AdditionalResearch.GeneralUrineAnalysis;
        }
	}
}
