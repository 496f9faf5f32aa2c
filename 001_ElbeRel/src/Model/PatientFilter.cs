/*
 * Holds a diagnosis string and a date range, unbounded by default.
 */
using System;

namespace ElbeRel.Model
{
    public class PatientFilter
    {
        public string Diagnosis;
        public DateTime begin = DateTime.MinValue, end = DateTime.MaxValue;
    }
}
