using System;
using System.Collections.Generic;
using System.Linq;
using ElbeRel.ViewModels;

namespace ElbeRel.Validation
{
    /// <summary>
    /// A form field's value checked by its rules each time it is set. ValidationDescriptions
    /// holds the messages of the failing rules, one a line.
    /// </summary>
    public class ValidatableObject<T> : BaseViewModel
    {
        readonly List<IValidationRule<T>> validations;
        T _value;
        bool _isValid = true;
        string _validationDescriptions;

        /// <summary>
        /// The first value is not checked until Value is set.
        /// </summary>
        public ValidatableObject(T value, IEnumerable<IValidationRule<T>> validations)
        {
            _value = value;
            this.validations = validations.ToList();
        }

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged();
                Validate();
            }
        }

        public bool IsValid
        {
            get => _isValid;
            private set
            {
                _isValid = value;
                OnPropertyChanged();
            }
        }

        public string ValidationDescriptions
        {
            get => _validationDescriptions;
            private set
            {
                _validationDescriptions = value;
                OnPropertyChanged();
            }
        }

        public bool Validate()
        {
            var errors = validations.Where(v => !v.Check(Value)).Select(v => v.ValidationMessage).ToList();
            ValidationDescriptions = string.Join(Environment.NewLine, errors);
            IsValid = errors.Count == 0;
            return IsValid;
        }
    }
}
