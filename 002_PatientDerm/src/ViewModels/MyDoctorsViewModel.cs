/*
 * Presents a list of doctors for binding that, at construction, holds one entry:
 * DataStorage.CurrentDoctor. Replacing MyDoctors raises PropertyChanged for MyDoctors and for a
 * second name, while additions to the existing collection are announced by the collection's own
 * events.
 */
using ElbeRel.Model;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using static ElbeRel.Singletones.CurrentDataStorage;

namespace PatientDerm.ViewModels
{
    class MyDoctorsViewModel:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private ObservableCollection<Doctor> myDoctors = new ObservableCollection<Doctor>();
        public ObservableCollection<Doctor> MyDoctors { get => myDoctors; set { if (object.Equals(myDoctors, value)) return; myDoctors = value;  OnPropertyChanged(); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MyPatientsObservable")); } }

        public MyDoctorsViewModel()
        {
            // CurrentDoctor is added as it is, so a null current doctor becomes a null item in the
            // list.
            MyDoctors.Add(DataStorage.CurrentDoctor);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
