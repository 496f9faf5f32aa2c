namespace ElbeRel.Model
{
    /// <summary>
    /// An item of the GetRequests answer, which no page asks for yet.
    /// </summary>
    public class MedicalRecord
    {
    }
}
