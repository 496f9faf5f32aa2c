/*
 * Formats the profile of the doctor who is current when the view model is built, as read-only
 * strings for display. The doctor reference is captured once in the constructor and every getter
 * reads through it. Each getter computes its text on each read without raising PropertyChanged.
 */
using ElbeRel.Model;
using static ElbeRel.Singletones.CurrentDataStorage;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ElbeRel.ViewModels
{
    class ProfilePageDetailViewModel : INotifyPropertyChanged
    {
        private Doctor doctor;
        public ProfilePageDetailViewModel()
        {
            // Changes to this doctor object's fields show on the next read, but replacing
            // DataStorage.CurrentDoctor later does not affect an existing instance.
            doctor = DataStorage.CurrentDoctor;
        }

        public string IdWorkPlace
        {
            get
            {
                // For example, Id 7 and work place W produce the code label followed by " 7, W".
                return Resource.code_label + " " + doctor.Id.ToString() + ", " + doctor.WorkPlace;
            }
        }
        public string FullName
        {
            get
            {
                return doctor.FullName;
            }
        }
        public string Position
        {
            get
            {
                // Position, category and degree come from methods on Doctor rather than fields, so
                // their wording is decided there.
                return doctor.GetPosition();
            }
        }
        public string Category
        {
            get
            {
                return doctor.GetCategory();
            }
        }
        public string Degree
        {
            get
            {
                return doctor.GetDegree();
            }
        }
        public string Email
        {
            get
            {
                // Only the email gets a label, a colon and a space. The phone number and the
                // document serials and numbers below are returned exactly as stored.
                return Resource.email_label + ": " + doctor.Email;
            }
        }
        public string PhoneNumber
        {
            get
            {
                return doctor.PhoneNumber;
            }
        }
        public string DiplomaHESerial
        {
            get
            {
                return doctor.DiplomaHESerial;
            }
        }
        public string DiplomaHENumber
        {
            get
            {
                return doctor.DiplomaHENumber;
            }
        }
        public string SpecialistCertificateSerial
        {
            get
            {
                return doctor.SpecialistCertificateSerial;
            }
        }
        public string SpecialistCertificateNumber
        {
            get
            {
                return doctor.SpecialistCertificateNumber;
            }
        }
        public string AccreditationCertificateSerial
        {
            get
            {
                return doctor.AccreditationCertificateSerial;
            }
        }
        public string AccreditationCertificateNumber
        {
            get
            {
                return doctor.AccreditationCertificateNumber;
            }
        }
        public string RODVNumber
        {
            get
            {
                return doctor.RODVNumber;
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name, and the early return skips raising
        /// when there are no subscribers.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
