/*
 * Backs a profile edit form by offering three fixed lists of resource strings, keeping the string
 * picked from each, and turning each pick into an enum by its position in its list. A phone value
 * is wrapped with a phone validation rule. Each selected-string setter raises change notifications
 * for both the string and the enum derived from it, so bindings to either refresh.
 */
using System;
using System.Collections.Generic;

using static ElbeRel.Model.Enums;
using ElbeRel.Validation;

namespace ElbeRel.ViewModels
{
    public class ProfilePageEditViewModel : BaseViewModel
    {
        /// <summary>
        /// Order is significant: GetPosition casts the index of the chosen string to Position, so
        /// entry i becomes enum value i, and reordering these entries changes the mapping.
        /// </summary>
        private List<string> _positionStrings = new List<string>
        {
            Resource.dermatologist,
            Resource.cosmetologist,
            Resource.resident,
            Resource.researcher
        };

        private List<string> _categoryStrings = new List<string>
        {
            Resource.first,
            Resource.second,
            Resource.highest,
            Resource.beAbsent
        };

        private List<string> _degreeStrings = new List<string>
        {
            Resource.candidate,
            Resource.doctor,
            Resource.beAbsent
        };

        #region Input fields

        public ValidatableObject<string> Phone { get; }

        public List<string> PositionStrings => _positionStrings;

        public List<string> CategoryStrings => _categoryStrings;

        public List<string> DegreeStrings => _degreeStrings;

        private string _selectedPositionString;
        public string SelectedPositionString
        {
            get { return _selectedPositionString; }
            set
            {
                // Skips notification when nothing changed; two nulls also count as equal here.
                if (string.Equals(_selectedPositionString, value))
                    return;

                _selectedPositionString = value;

                // SelectedPosition has no backing field and is computed from this string, so it
                // must be announced here as well.
                OnPropertyChanged(nameof(SelectedPosition));
                OnPropertyChanged(nameof(SelectedPositionString));
            }
        }

        public Position SelectedPosition => GetPosition();

        private string _selectedCategoryString;
        public string SelectedCategoryString
        {
            get { return _selectedCategoryString; }
            set
            {
                if (string.Equals(_selectedCategoryString, value))
                    return;

                _selectedCategoryString = value;

                OnPropertyChanged(nameof(SelectedCategory));
                OnPropertyChanged(nameof(SelectedCategoryString));
            }
        }

        public Category SelectedCategory => GetCategory();

        private string _selectedDegreeString;
        public string SelectedDegreeString
        {
            get { return _selectedDegreeString; }
            set
            {
                if (string.Equals(_selectedDegreeString, value))
                    return;

                _selectedDegreeString = value;

                OnPropertyChanged(nameof(SelectedDegree));
                OnPropertyChanged(nameof(SelectedDegreeString));
            }
        }

        public Degree SelectedDegree => GetDegree();

        #endregion

        public ProfilePageEditViewModel()
        {
            Phone = new ValidatableObject<string>(null, new IValidationRule<string>[]
            {
                new PhoneValidator()
            });
            // Phone starts as an empty string rather than null.
            Phone.Value = "";
        }

        private Position GetPosition()
        {
            // IndexOf gives -1 while nothing is selected or for a string not in the list, so the
            // cast then yields -1; picking resident gives index 2, so (Position)2.
            return (Position)_positionStrings.IndexOf(SelectedPositionString);
        }

        private Category GetCategory()
        {
            return (Category)CategoryStrings.IndexOf(SelectedCategoryString);
        }

        private Degree GetDegree()
        {
            // Same index mapping; beAbsent is index 2 here but index 3 in the category list, so
            // the same text yields different numbers.
            return (Degree)DegreeStrings.IndexOf(SelectedDegreeString);
        }
    }
}
