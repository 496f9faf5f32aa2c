/*
 * Three settable strings that the visit form fills from its additional research view.
 */
namespace ElbeRel.Model.ForReception
{
    public class AdditionalResearch
    {
        public string GeneralBloodanalysis { get; set; }
        public string BloodChemistry { get; set; }
        public string GeneralUrineAnalysis { get; set; }
    }
}
