namespace ElbeRel.Model.ForReception
{
    /// <summary>
    /// The ICD-10 diagnosis with its form and class, and the doctor's own clinical diagnosis.
    /// </summary>
    public class Diagnosis
    {
        public string ICD_10Diagnosis { get; set; }
        public string ICD_10Form { get; set; }
        public string ICD_10Class { get; set; }
        public string ClinicalDiagnosis { get; set; }
    }
}
