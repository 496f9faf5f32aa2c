using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ElbeRel.Model
{
    /// <summary>
    /// A doctor's profile as the server sends it, with the qualification fields of
    /// QualificationInfo, and the doctor's patient list and filter kept by the app.
    /// </summary>
    public class Doctor : QualificationInfo
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "sname")]
        public string Surname { get; set; }
        [JsonProperty(PropertyName = "mname")]
        public string Patronymic { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
        [JsonIgnore]
        public string Password { get; set; }
        [JsonProperty(PropertyName = "phone")]
        public string PhoneNumber { get; set; }
        [JsonProperty(PropertyName = "workplace")]
        public string WorkPlace { get; set; }
        /// <summary>
        /// Picker indexes of Enums.Position, Category and Degree; -1 when none is chosen.
        /// </summary>
        [JsonProperty(PropertyName = "position")]
        public int DoctorPosition { get; set; } = -1;
        [JsonProperty(PropertyName = "category")]
        public int DoctorCategory { get; set; } = -1;
        [JsonProperty(PropertyName = "adegree")]
        public int DoctorDegree { get; set; } = -1;
        /// <summary>
        /// The photo as Base64 text.
        /// </summary>
        [JsonProperty(PropertyName = "userpic")]
        public string img { get; set; }

        [JsonIgnore]
        public Image xamarinImage = new Image();
        [JsonIgnore]
        public ObservableCollection<Patient> patients = new ObservableCollection<Patient>();
        [JsonIgnore]
        public DoctorFilter doctorFilter = new DoctorFilter();

        public Doctor()
        {
        }

        public Doctor(string name, string surname, string patronymic, string email, string password, string phoneNumber,
            string workPlace, int position, int category, int degree)
        {
            Name = name;
            Surname = surname;
            Patronymic = patronymic;
            Email = email;
            Password = password;
            PhoneNumber = phoneNumber;
            WorkPlace = workPlace;
            DoctorPosition = position;
            DoctorCategory = category;
            DoctorDegree = degree;
        }

        public string FullName => Surname + " " + Name + " " + Patronymic;
        public ImageSource PhotoPathProfile => xamarinImage.Source;
        public ImageSource PhotoPathIcon => xamarinImage.Source;
        public string DoctorPositionString => GetPosition();
        /// <summary>
        /// Links for an HTML label: tapping them writes to or calls the doctor.
        /// </summary>
        public string EmailTapping => $"<a href=\"mailto:{Email}\">{Email}</a>";
        public string DialingPhoneNumber => $"<a href=\"tel:{new string((PhoneNumber ?? "").Where(c => char.IsDigit(c) || c == '+').ToArray())}\">{PhoneNumber}</a>";

        /// <summary>
        /// The qualification fields hold "series-number"; these split them at the first '-'.
        /// </summary>
        public string DiplomaHESerial => Part(DiplomaHESerialNumber, 0);
        public string DiplomaHENumber => Part(DiplomaHESerialNumber, 1);
        public string SpecialistCertificateSerial => Part(SpecialistCertificateSerialNumber, 0);
        public string SpecialistCertificateNumber => Part(SpecialistCertificateSerialNumber, 1);
        public string AccreditationCertificateSerial => Part(AccreditationCertificateSerialNumber, 0);
        public string AccreditationCertificateNumber => Part(AccreditationCertificateSerialNumber, 1);

        static string Part(string serialNumber, int index)
        {
            if (serialNumber == null)
                return null;
            var parts = serialNumber.Split(new[] { '-' }, 2);
            return index < parts.Length ? parts[index] : "";
        }

        public string GetPosition()
        {
            return Pick(new[] { Resource.dermatologist, Resource.cosmetologist, Resource.resident, Resource.researcher }, DoctorPosition);
        }

        public string GetCategory()
        {
            return Pick(new[] { Resource.first, Resource.second, Resource.highest }, DoctorCategory);
        }

        public string GetDegree()
        {
            return Pick(new[] { Resource.candidate, Resource.doctor }, DoctorDegree);
        }

        static string Pick(string[] strings, int index)
        {
            return index >= 0 && index < strings.Length ? strings[index] : "";
        }

        /// <summary>
        /// A newly created patient goes first, as the list is ordered from the newest.
        /// </summary>
        public void AddPatient(Patient patient, bool toBegin = false)
        {
            if (toBegin)
                patients.Insert(0, patient);
            else
                patients.Add(patient);
        }

        public void RemovePatient(Patient patient)
        {
            patients.Remove(patient);
        }

        /// <summary>
        /// Puts the edited patient in the place of the one with its Id, so the list shows it anew.
        /// </summary>
        public void UpdatePatient(Patient patient)
        {
            var old = patients.FirstOrDefault(p => p.Id == patient.Id);
            if (old != null)
                patients[patients.IndexOf(old)] = patient;
        }
    }
}
