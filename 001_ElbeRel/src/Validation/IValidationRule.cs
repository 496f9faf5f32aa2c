namespace ElbeRel.Validation
{
    public interface IValidationRule<T>
    {
        /// <summary>
        /// Shown under the field while the rule fails.
        /// </summary>
        string ValidationMessage { get; }

        bool Check(T value);
    }
}
