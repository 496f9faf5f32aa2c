namespace ElbeRel.Model.ForReception
{
    /// <summary>
    /// The treatment plan of a visit; the two multi-picker fields hold items joined by ", ".
    /// </summary>
    public class TreatmentPlan
    {
        public string DynamicObservation { get; set; }
        public string Mode { get; set; }
        public string Diet { get; set; }
        public string Drug { get; set; }
        public string ExternalTherapy { get; set; }
        public string Physiotherapy { get; set; }
        public string SurgicalExcision { get; set; }
        public string DestructiveTherapy { get; set; }
    }
}
