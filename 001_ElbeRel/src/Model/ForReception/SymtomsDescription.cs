namespace ElbeRel.Model.ForReception
{
    /// <summary>
    /// What disturbs the patient, told in a request.
    /// </summary>
    public class SymtomsDescription
    {
        public string Disturbs { get; set; }
        public string AdditionalInformation { get; set; }
    }
}
