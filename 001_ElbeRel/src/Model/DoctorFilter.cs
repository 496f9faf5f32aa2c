using System;

namespace ElbeRel.Model
{
    /// <summary>
    /// The doctor's patients filter: the period and diagnosis of PatientFilter, sent to the
    /// server, and the age bounds and sex flags applied to the list that comes back. The
    /// extreme values and 0 mean "not set".
    /// </summary>
    public class DoctorFilter : PatientFilter
    {
        public int ageBegin = Int32.MinValue, ageEnd = Int32.MaxValue;
        public int sex = 0;
    }
}
