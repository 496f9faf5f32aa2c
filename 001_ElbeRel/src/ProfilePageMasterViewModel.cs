/*
 * Exposes the current doctor's name, photo, position and code as read-only values for data
 * binding.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using ElbeRel.Model;
using static ElbeRel.Singletones.CurrentDataStorage;

namespace ElbeRel
{
    public class ProfilePageMasterViewModel :INotifyPropertyChanged
    {
        private Doctor doctor;

        public ProfilePageMasterViewModel()
        {
            // The doctor is read once here, so later changes to DataStorage.CurrentDoctor don't
            // reach an existing view model.
            doctor = DataStorage.CurrentDoctor;
        }

        public string FullName
        {
            get => doctor.FullName;
        }

        public ImageSource PhotoPath
        {
            get => doctor.PhotoPathProfile;
        }

        public string Position
        {
            get => doctor.GetPosition();
        }

        public string Id
        {
            // The localized code label, a space and the numeric id; id 42 gives the label followed
            // by " 42".
            get => Resource.code_label + " " + doctor.Id.ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Without subscribers, nothing is raised.
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
