/*
 * Checks Reception.saveData, which parses the JSON in data into the reception's properties.
 * Sections present under their keys are read, and absent ones keep their defaults. Malformed JSON
 * leaves the object unchanged, while an unreadable ReceptionBegin date throws FormatException.
 */
using ElbeRel.Model;
using Xunit;

/// <summary>
/// Reception.saveData, which every visit and request is read back through.
/// </summary>
public class ReceptionDataTests
{
    [Fact]
    public void SaveDataReadsTheSectionsUnderTheirKeys()
    {
        // ReceptionStatus comes from DoctorRecommendations.Recommendations. Time joins the begin
        // and end times cut to hours and minutes, so "09:15:00" and "09:45:00" give "09:15-09:45".
        var reception = new Reception
        {
            data = "{\"request\":true,\"Diagnosis\":{\"ICD_10Diagnosis\":\"Псориаз\"},\"DoctorRecommendations\":{\"Recommendations\":\"Требуется визит\"}," +
                   "\"ReceptionBegin\":\"2026-02-03T09:15:00\",\"ReceptionTimeBegin\":\"09:15:00\",\"ReceptionTimeEnd\":\"09:45:00\"}"
        };

        reception.saveData();

        Assert.True(reception.request);
        Assert.Equal("Псориаз", reception.DiagnosisName);
        Assert.Equal("Требуется визит", reception.ReceptionStatus);
        Assert.Equal(new DateTime(2026, 2, 3, 9, 15, 0), reception.ReceptionBegin);
        Assert.Equal("09:15-09:45", reception.Time);
    }

    [Fact]
    public void AMissingSectionKeepsItsDefaultAndAClinicalDiagnosisNamesAVisitWithoutICD10()
    {
        // With no ICD_10Diagnosis, DiagnosisName falls back to ClinicalDiagnosis. Missing sections
        // leave request false, ReceptionStatus empty and TreatmentPlan non-null.
        var reception = new Reception { data = "{\"Diagnosis\":{\"ClinicalDiagnosis\":\"Дерматит\"}}" };

        reception.saveData();

        Assert.False(reception.request);
        Assert.Equal("Дерматит", reception.DiagnosisName);
        Assert.Equal("", reception.ReceptionStatus);
        Assert.NotNull(reception.TreatmentPlan);
    }

    [Fact]
    public void MalformedDataLeavesTheReceptionAsItWasAndAnUnreadableDateThrows()
    {
        // The constructor argument true sets request. Truncated JSON does not throw, and request
        // stays true with Diagnosis still unset.
        var reception = new Reception(true) { data = "{\"request\": fals" };
        reception.saveData();
        Assert.True(reception.request);
        Assert.Null(reception.Diagnosis.ICD_10Diagnosis);

        // Well-formed JSON with a bad date is not swallowed the way the malformed text was.
        reception.data = "{\"ReceptionBegin\":\"не дата\"}";
        Assert.Throws<FormatException>(() => reception.saveData());
    }
}
