namespace ElbeRel.Model.ForReception
{
    /// <summary>
    /// The clinical picture of a visit or request, as ClinicalPictureView shows it. The ints are
    /// radio button positions, -1 when none is chosen; multi-picker fields hold the chosen items
    /// joined by ", ".
    /// </summary>
    public class ClinicalPicture
    {
        public int DamageType { get; set; } = -1;
        public string Prevalence { get; set; }
        public string Localization { get; set; }
        public string PrimaryME { get; set; }
        public string SecondME { get; set; }
        public int RashNature { get; set; } = -1;
        public string Magnitude { get; set; }
        public string Color { get; set; }
        public int Boundary { get; set; } = -1;
        public string Shape { get; set; }
        public string Configuration { get; set; }
        public string Surface { get; set; }
        public string Consistency { get; set; }
        public string Grouping { get; set; }
        public string AdditionalInformation { get; set; }
    }
}
