/*
 * GetPatientSex turns the chosen string back into Enums.Sex by its index in SexStrings; with
 * nothing chosen or a string not in the list, IndexOf gives -1 and the cast yields (Enums.Sex)-1.
 */
using System.Collections.Generic;
using ElbeRel.Model;

namespace ElbeRel.ViewModels
{
    public class AddingPatientViewModel : BaseViewModel
    {
        /// <summary>
        /// In the order of Enums.Sex, so the picker's index is the patient's sex.
        /// </summary>
        public List<string> SexStrings { get; } = new List<string> { Resource.male, Resource.female };

        string _selectedSexString;
        public string SelectedSexString
        {
            get => _selectedSexString;
            set
            {
                if (string.Equals(_selectedSexString, value))
                    return;
                _selectedSexString = value;
                OnPropertyChanged();
            }
        }

        public Enums.Sex GetPatientSex()
        {
            return (Enums.Sex)SexStrings.IndexOf(SelectedSexString);
        }
    }
}
