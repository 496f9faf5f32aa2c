namespace ElbeRel.Model
{
    /// <summary>
    /// Each enum's order follows its picker's items, since the pickers' indexes are cast to them.
    /// </summary>
    public static class Enums
    {
        public enum Position { Dermatologist, Cosmetologist, Resident, Researcher }
        public enum Category { First, Second, Highest, Absent }
        public enum Degree { Candidate, Doctor, Absent }
        public enum Sex { Male, Female }
        /// <summary>
        /// Bit flags of the patients filter: 0 is no filter and 3 is both.
        /// </summary>
        public enum SexFilter { Male = 1, Female = 2 }
    }
}
