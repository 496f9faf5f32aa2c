/*
 * Exposes the current patient's name, profile photo and labelled id for a profile header. All
 * three values come from the Patient captured from DataStorage.CurrentPatient when the view model
 * is built.
 */
using ElbeRel.Model;
using static ElbeRel.Singletones.CurrentDataStorage;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PatientDerm.ViewModels
{
    public class ProfilePageMasterViewModel : INotifyPropertyChanged
    {
        //защитное поле, которое хранит объект сессии, в котором есть данные по конкретному пациенту
        private Patient patient;
        /// <summary>
        /// The patient is read only once, so this instance does not see a later change to
        /// CurrentPatient. Every getter dereferences patient, so a null current patient makes them
        /// throw.
        /// </summary>
        public ProfilePageMasterViewModel()
        {
            //получаем данные по конкретному пользователю
            patient = DataStorage.CurrentPatient;
        }
        public string FullName { get => patient.FullName; }
        public ImageSource PhotoPath { get => patient.PhotoPathProfile; }
        /// <summary>
        /// Joins Resource.code_label, a space and the numeric id; for id 42 the result is the label
        /// followed by " 42".
        /// </summary>
        public string Id { get => ElbeRel.Resource.code_label + " " + patient.Id.ToString(); }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null) { return; }
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
