/*
 * Presents the current patient's header details and receptions, filtering the receptions by the
 * patient's filter whenever the list is assigned. The filter keeps receptions whose start lies in
 * the inclusive begin–end range. When a diagnosis is set, it also requires the diagnosis name to
 * equal it. Photos and the text properties read straight from DataStorage.CurrentPatient.
 */
using ElbeRel.Model;
using static ElbeRel.Singletones.CurrentDataStorage;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace ElbeRel.ViewModels
{
    public class PatientPageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<Reception> receptions;
        public ObservableCollection<Reception> Receptions
        {
            get { return receptions; }
            set
            {
                // The comparison is against the stored filtered copy, so assigning the same source
                // list again normally reruns the filter rather than returning early.
                if (Equals(receptions, value))
                    return;

                receptions = value;
                // Null or empty input is stored as given, without filtering.
                if (receptions != null && receptions.Count > 0)
                {
                    // A null or empty Diagnosis means the filter uses dates only. Both bounds are
                    // inclusive, so a reception starting exactly at begin or at end is kept.
                    if (string.IsNullOrEmpty(DataStorage.CurrentPatient.patientFilter.Diagnosis))
                    {
                        var filteredReceptions = receptions.Where(reception =>
                            reception.ReceptionBegin >= DataStorage.CurrentPatient.patientFilter.begin &&
                            reception.ReceptionBegin <= DataStorage.CurrentPatient.patientFilter.end);
                        ObservableCollection<Reception> newCollection = new ObservableCollection<Reception>();
                        foreach (var item in filteredReceptions)
                        {
                            newCollection.Add(item);
                        }
                        receptions = newCollection;
                    }
                    else
                    {
                        // Equals is called on the filter's Diagnosis string, so the match against
                        // DiagnosisName is exact and case-sensitive.
                        var filteredReceptions = receptions.Where(reception =>
                                            reception.ReceptionBegin >= DataStorage.CurrentPatient.patientFilter.begin &&
                                            reception.ReceptionBegin <= DataStorage.CurrentPatient.patientFilter.end &&
                                            DataStorage.CurrentPatient.patientFilter.Diagnosis.Equals(reception.DiagnosisName));
                        ObservableCollection<Reception> newCollection = new ObservableCollection<Reception>();
                        foreach (var item in filteredReceptions)
                        {
                            newCollection.Add(item);
                        }
                        receptions = newCollection;
                    }
                }
                // The notification comes after filtering and uses a literal name, so renaming the
                // property also requires changing this string.
                PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs("Receptions"));
            }
        }

        ObservableCollection<ReceptionPhoto> receptionPhotos;
        public ObservableCollection<ReceptionPhoto> ReceptionPhotos
        {
            get => receptionPhotos;
            set
            {
                if (Equals(receptionPhotos, value))
                    return;

                receptionPhotos = value;
                PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs("ReceptionPhotos"));
            }
        }

        public PatientPageViewModel()
        {
            // This requires DataStorage.CurrentPatient to be set. The filter runs here because the
            // assignment goes through the Receptions setter.
            Receptions = DataStorage.CurrentPatient.receptions;
            ReceptionPhotos = DataStorage.CurrentPatient.receptionPhotos;
        }

        public string Id
        {
            get
            {
                // Header strings are rebuilt from CurrentPatient on each read and raise no
                // notifications. For example, Id 42 gives the code label followed by " 42".
                return Resource.code_label + " " + DataStorage.CurrentPatient.Id.ToString();
            }
        }

        public string FullName
        {
            get
            {
                // The order is surname, name, patronymic, separated by single spaces.
                return DataStorage.CurrentPatient.Surname + " " + DataStorage.CurrentPatient.Name + " " + DataStorage.CurrentPatient.Patronymic;
            }
        }

        public string Info
        {
            get
            {
                return DataStorage.CurrentPatient.YearsSex;
            }
        }
        public string Years
        {
            get
            {
                return DataStorage.CurrentPatient.Years;
            }
        }
        public string Sex
        {
            get
            {
                return DataStorage.CurrentPatient.Sex;
            }
        }
    }
}
