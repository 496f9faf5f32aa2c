/*
 * Holds the current doctor's patient list for display and filters it as search text changes.
 * Setting SearchedText raises its own notification and then reruns the search. The search first
 * restores the full list from the current doctor, then replaces Patients with a new collection of
 * matches.
 */
using ElbeRel.Model;
using ElbeRel.Singletones;
using static ElbeRel.Singletones.CurrentDataStorage;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ElbeRel.ViewModels
{
    class MyPatientViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        ObservableCollection<Patient> patients;
        public ObservableCollection<Patient> Patients
        {
            get => patients;
            set
            {
                if (patients != value)
                {
                    patients = value;
                    OnPropertyChanged(nameof(Patients));
                }
            }
        }

        string _searchedText;
        public string SearchedText
        {
            get => _searchedText;
            set
            {
                // Ordinal comparison means any change of characters, including case, triggers a
                // new search, while an identical value does nothing.
                if (string.Equals(_searchedText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchedText = value;
                OnPropertyChanged(nameof(SearchedText));
                SearchCommandExecute();
            }
        }

        void SearchCommandExecute()
        {
            // Resetting to the full list first makes each search start from all patients, so both
            // narrowing and widening the text work. With an empty list, the full (empty) list
            // stays.
            Patients = DataStorage.CurrentDoctor.patients;
            if (patients != null && patients.Count > 0)
            {
                // This is a case-insensitive substring match on name, surname or patronymic, and
                // an empty search string matches every patient. For example, "iv" matches the
                // surname "Ivanov".
                var filteredPatients = patients.Where(patient => patient.Name.ToLower().Contains(SearchedText.ToLower()) || patient.Surname.ToLower().Contains(SearchedText.ToLower())
                || patient.Patronymic.ToLower().Contains(SearchedText.ToLower()));
                ObservableCollection<Patient> newCollection = new ObservableCollection<Patient>();
                foreach (var item in filteredPatients)
                {
                    newCollection.Add(item);
                }
                Patients = newCollection;
            }
        }

        public MyPatientViewModel()
        {
            Patients = DataStorage.CurrentDoctor.patients;
        }
    }
}
