using ElbeRel.Model;
using Xunit;

public class ReceptionDataTests
{
    [Fact]
    public void SaveDataReadsTheSectionsUnderTheirKeys()
    {
        var reception = new Reception
        {
            data = "{\"request\":true,\"Diagnosis\":{\"ICD_10Diagnosis\":\"Псориаз\"},\"DoctorRecommendations\":{\"Recommendations\":\"Требуется визит\"}," +
                   "\"ReceptionTimeBegin\":\"10:30:00\",\"ReceptionTimeEnd\":\"11:00:00\"}"
        };

        reception.saveData();

        Assert.True(reception.request);
        Assert.Equal("Псориаз", reception.DiagnosisName);
        Assert.Equal("Требуется визит", reception.DoctorRecommendations.Recommendations);
        Assert.EndsWith("10:30-11:00", reception.DatePlusTime);
    }

    [Fact]
    public void MalformedDataLeavesTheReceptionAsItWas()
    {
        var reception = new Reception(true) { data = "{\"request\": fals" };

        reception.saveData();

        Assert.True(reception.request);
        Assert.Null(reception.Diagnosis.ICD_10Diagnosis);
    }
}
