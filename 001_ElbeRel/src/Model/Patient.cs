/*
 * Holds a patient as Json.NET reads it from the server, plus collections the JSON skips: the
 * receptions, the photo strip and a history filter. Read-only properties build the labels and
 * image sources that views bind to, and the reception methods edit the ObservableCollections in
 * place, which raise change events for bound lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ElbeRel.Model
{
    /// <summary>
    /// A patient as the server sends it; the visits and requests, the comparison strip's photos
    /// and the history filter are kept by the app. A patient not yet on the server has a negative
    /// Id.
    /// </summary>
    public class Patient
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; } = -1;
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "sname")]
        public string Surname { get; set; }
        [JsonProperty(PropertyName = "mname")]
        public string Patronymic { get; set; }
        [JsonProperty(PropertyName = "age")]
        public string Age { get; set; }
        [JsonProperty(PropertyName = "sex")]
        public Enums.Sex PatientSex { get; set; }
        [JsonProperty(PropertyName = "snils")]
        public string SNILS { get; set; }
        /// <summary>
        /// Unlike Doctor.Password, this one is serialized, so it goes both ways with the patient's
        /// JSON.
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
        [JsonProperty(PropertyName = "addinfo")]
        public string addInfo { get; set; }
        /// <summary>
        /// The photo as Base64 text.
        /// </summary>
        [JsonProperty(PropertyName = "userpic")]
        public string img { get; set; }
        /// <summary>
        /// The server sends only reception Ids here; nothing in this class turns them into the
        /// Reception objects of receptions.
        /// </summary>
        [JsonProperty(PropertyName = "receptions")]
        public List<int> ReceptionsIds { get; set; } = new List<int>();

        [JsonIgnore]
        public Image xamarinImage = new Image();
        [JsonIgnore]
        public ObservableCollection<Reception> receptions = new ObservableCollection<Reception>();
        [JsonIgnore]
        public ObservableCollection<ReceptionPhoto> receptionPhotos = new ObservableCollection<ReceptionPhoto>();
        [JsonIgnore]
        public PatientFilter patientFilter = new PatientFilter();

        /// <summary>
        /// Null parts concatenate as empty text, so a patient without a patronymic gets a trailing
        /// space.
        /// </summary>
        public string FullName => Surname + " " + Name + " " + Patronymic;
        public string Years => Age + " " + Resource.years_label;
        public string Sex => PatientSex == Enums.Sex.Male ? Resource.male : Resource.female;
        public string YearsSex => Years + ", " + Sex;
        public string PositionInListLabel => Id.ToString();
        /// <summary>
        /// All three photo properties return the same xamarinImage.Source, so they change together
        /// when it is set.
        /// </summary>
        public ImageSource PhotoPath => xamarinImage.Source;
        public ImageSource PhotoPathIcon => xamarinImage.Source;
        public ImageSource PhotoPathProfile => xamarinImage.Source;

        public void AddReception(Reception reception)
        {
            receptions.Add(reception);
        }

        public void AddToBeginReception(Reception reception)
        {
            receptions.Insert(0, reception);
        }

        /// <summary>
        /// Gives the saved reception the photos it was saved with.
        /// </summary>
        public void UpdateReception(Reception reception, ObservableCollection<ReceptionPhoto> photos)
        {
            // Only the reception's photos change: they become a new collection copied from photos,
            // so later edits to the caller's collection do not reach it, and the receptions list
            // is left as it is.
            reception.receptionPhotos = new ObservableCollection<ReceptionPhoto>(photos);
        }

        public void DeleteReception(Reception reception)
        {
            receptions.Remove(reception);
        }
    }
}
