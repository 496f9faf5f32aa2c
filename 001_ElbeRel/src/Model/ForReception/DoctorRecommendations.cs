namespace ElbeRel.Model.ForReception
{
    /// <summary>
    /// The doctor's answer to a request; Recommendations doubles as the request's status.
    /// </summary>
    public class DoctorRecommendations
    {
        public string Recommendations { get; set; }
        public string AdditionalInformation { get; set; }
    }
}
