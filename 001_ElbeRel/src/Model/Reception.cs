/*
 * Models one reception record exchanged as JSON and exposes display strings for binding. The
 * constructor fills all six sections with empty objects and a 30-minute slot starting now.
 * saveFile and saveData then unpack the raw img and data strings into a photo and section objects,
 * and they act only once those strings are set. The display properties read those sections, the
 * request flag and the photo list, and expect the sections to be non-null. ReceptionPhoto wraps a
 * Xamarin.Forms Image whose Source is the picture shown.
 */
using ElbeRel.Model.ForReception;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace ElbeRel.Model
{
    public class Reception
    {
        /// <summary>
        /// Public backing field of CompareMode; writing either one has the same effect.
        /// </summary>
        public bool compareMode = false;

        [JsonProperty(PropertyName = "id")]
        public int id;

        [JsonProperty(PropertyName = "img")]
        public string img { get; set; }
        [JsonProperty(PropertyName = "imgpath")]
        public string imgId { get; set; }
        [JsonProperty(PropertyName = "date")]
        public string recordDate { get; set; }
        [JsonProperty(PropertyName = "data")]
        public string data { get; set; }

        /// <summary>
        /// Set from the constructor argument and overwritten by saveData when the JSON has a
        /// "request" key; it selects the texts of ReceptionType and ReceptionStatus.
        /// </summary>
        public bool request = false;
        /// <summary>
        /// Each call appends one more photo built from img, so two calls show the same picture
        /// twice; a null or empty img adds nothing.
        /// </summary>
        public void saveFile()
        {
            if (!string.IsNullOrEmpty(img))
            {
                ReceptionPhoto photo = new ReceptionPhoto();
                // The base64 text is decoded inside the stream factory, so bad input fails only
                // when the image loads, not during this call.
                photo.xamarinImage.Source = ImageSource.FromStream(() => new MemoryStream(System.Convert.FromBase64String(img)));
                receptionPhotos.Add(photo);
            }
        }
        /// <summary>
        /// Parses the nested JSON in data and copies only the keys it contains, e.g.
        /// {"request":true,"ReceptionTimeBegin":"09:00:00"} sets request and the start time while
        /// every section keeps its constructor default.
        /// </summary>
        public void saveData()
        {
            if (data != null)
            {
                JObject dataReal = null;
                try
                {
                    dataReal = JObject.Parse(data);
                }
                catch (JsonReaderException)
                {
                    // Malformed JSON leaves the record untouched; only JsonReaderException is
                    // caught, so the cast and the date and time parses below still throw on bad
                    // values.
                    return;
                }

                if (dataReal["request"] != null)
                {
                    request = (bool)dataReal["request"];
                }

                // A section is replaced only when it is already non-null and its key is present;
                // the constructor makes all six non-null, so unless a setter cleared one, the key
                // decides.
                if (ClinicalPicture != null && dataReal["ClinicalPicture"] != null) { ClinicalPicture = JsonConvert.DeserializeObject<ClinicalPicture>(dataReal["ClinicalPicture"].ToString()); }
                if (AdditionalResearch != null && dataReal["AdditionalResearch"] != null) { AdditionalResearch = JsonConvert.DeserializeObject<AdditionalResearch>(dataReal["AdditionalResearch"].ToString()); }
                if (SymtomsDescription != null && dataReal["SymtomsDescription"] != null) { SymtomsDescription = JsonConvert.DeserializeObject<SymtomsDescription>(dataReal["SymtomsDescription"].ToString()); }
                if (DoctorRecommendations != null && dataReal["DoctorRecommendations"] != null) { DoctorRecommendations = JsonConvert.DeserializeObject<DoctorRecommendations>(dataReal["DoctorRecommendations"].ToString()); }
                if (Diagnosis != null && dataReal["Diagnosis"] != null) { Diagnosis = JsonConvert.DeserializeObject<Diagnosis>(dataReal["Diagnosis"].ToString()); }
                if (TreatmentPlan != null && dataReal["TreatmentPlan"] != null) { TreatmentPlan = JsonConvert.DeserializeObject<TreatmentPlan>(dataReal["TreatmentPlan"].ToString()); }
                if (dataReal["ReceptionBegin"] != null) { ReceptionBegin = DateTime.Parse(dataReal["ReceptionBegin"].ToString()); }
                if (dataReal["ReceptionTimeBegin"] != null) { ReceptionTimeBegin = TimeSpan.Parse(dataReal["ReceptionTimeBegin"].ToString()); }
                if (dataReal["ReceptionTimeEnd"] != null) { ReceptionTimeEnd = TimeSpan.Parse(dataReal["ReceptionTimeEnd"].ToString()); }
            }
        }

        public ClinicalPicture ClinicalPicture { get; set; }
        public AdditionalResearch AdditionalResearch { get; set; }
        public Diagnosis Diagnosis { get; set; }
        public SymtomsDescription SymtomsDescription { get; set; }
        public DoctorRecommendations DoctorRecommendations { get; set; }
        public TreatmentPlan TreatmentPlan { get; set; }

        public DateTime ReceptionBegin { get; set; }
        public TimeSpan ReceptionTimeBegin { get; set; }
        public TimeSpan ReceptionTimeEnd { get; set; }
        /// <summary>
        /// Read in the constructor; field initializers run before the constructor body, so it is
        /// already 30 there.
        /// </summary>
        int defaultReceptionTime = 30;
        public ObservableCollection<ReceptionPhoto> receptionPhotos = new ObservableCollection<ReceptionPhoto>();
        public Reception(bool aRequest = false)
        {
            request = aRequest;
            SymtomsDescription = new SymtomsDescription();
            DoctorRecommendations = new DoctorRecommendations();
            ClinicalPicture = new ClinicalPicture();
            AdditionalResearch = new AdditionalResearch();
            TreatmentPlan = new TreatmentPlan();
            ReceptionBegin = DateTime.Now;
            // Keeps only the hours, minutes and seconds of the current time, e.g. 10:40:12.5
            // becomes 10:40:12 and the end becomes 11:10:12.
            ReceptionTimeBegin = new TimeSpan(ReceptionBegin.Hour, ReceptionBegin.Minute, ReceptionBegin.Second);
            ReceptionTimeEnd = new TimeSpan(ReceptionBegin.Hour, ReceptionBegin.Minute, ReceptionBegin.Second);
            // A time picker holds less than 24 hours, so the slot ends at 23:59:59 at the latest: a
            // 23:45 start ends at 23:59:59, not at 1.00:15.
            ReceptionTimeEnd += TimeSpan.FromMinutes(defaultReceptionTime);
            if (ReceptionTimeEnd.Days > 0)
                ReceptionTimeEnd = new TimeSpan(23, 59, 59);
            Diagnosis = new Diagnosis();
        }
        /// <summary>
        /// Prefers the ICD-10 text when non-empty, else falls back to the clinical diagnosis, which
        /// may itself be empty; Diagnosis must not be null here.
        /// </summary>
        public string DiagnosisName
        {
            get
            {
                if(!string.IsNullOrEmpty(Diagnosis.ICD_10Diagnosis))
                {
                    return Diagnosis.ICD_10Diagnosis;
                }
                return Diagnosis.ClinicalDiagnosis;
            }
        }
        public string ReceptionType
        {
            get
            {
                if (request)
                {
                    return Resource.request;
                }
                return Resource.visit;
            }
        }
        /// <summary>
        /// A request shows the doctor's recommendations, or the processing-required text until they
        /// are filled in; a visit always shows an empty string.
        /// </summary>
        public string ReceptionStatus
        {
            get
            {
                if (request)
                {
                    if (string.IsNullOrEmpty(DoctorRecommendations.Recommendations))
                    {
                        return Resource.processing_required;
                    }
                    return DoctorRecommendations.Recommendations;
                }
                return "";
            }
        }
        public string Localization
        {
            get
            {
                return ClinicalPicture.Localization;
            }
        }
        public string DynamicObservation
        {
            get
            {
                return TreatmentPlan.DynamicObservation;
            }
            }
        public bool CompareMode
        {
            get
            {
                return compareMode;
            }
            set
            {
                compareMode = value;
            }
        }
        public string DatePlusTime
        {
            get
            {
                return Date + "/" + Time;
            }
        }
        public string Date
        {
            get
            {
                // The month is written out in full, in the current culture.
                return ReceptionBegin.ToString("dd MMMM, yyyy");
            }
        }
        public string Time
        {
            get
            {
                // Hours and minutes are zero-padded to two digits and seconds are dropped, so
                // 9:05:30 to 9:35:30 shows as "09:05-09:35".
                return String.Format("{0:D2}:{1:D2}-{2:D2}:{3:D2}", ReceptionTimeBegin.Hours, ReceptionTimeBegin.Minutes, ReceptionTimeEnd.Hours, ReceptionTimeEnd.Minutes);
            }
        }
        public ImageSource PhotoPath
        {
            get
            {
                // Shows the first photo added, or null while the collection is empty.
                if (receptionPhotos.Count > 0)
                {
                    return receptionPhotos.First().xamarinImage.Source;
                }
                else return null;
            }
        }
    }
    /// <summary>
    /// The serialized form carries only id and img_path; the picture shown comes from
    /// xamarinImage.Source, which this class never fills from img.
    /// </summary>
    public class ReceptionPhoto
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "img_path")]
        public string img { get; set; }
        [JsonIgnore]
        public ImageSource PhotoPathReception
        {
            get
            {
                return xamarinImage.Source;
        }
        }
        [JsonIgnore]
        public string Date { get; set; }
        [JsonIgnore]
        public Image xamarinImage = new Image();
    }
}
