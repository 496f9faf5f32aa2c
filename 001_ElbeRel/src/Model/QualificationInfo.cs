/*
 * Carries four serial-number strings for JSON exchange; JsonProperty maps each one to a short
 * lowercase key, so renaming a property leaves the JSON format unchanged.
 */
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace ElbeRel.Model
{
    public class QualificationInfo
    {
        [JsonProperty(PropertyName = "diplomahe")]
        public string DiplomaHESerialNumber { get; set; }
        [JsonProperty(PropertyName = "specialistcertificate")]
        public string SpecialistCertificateSerialNumber { get; set; }
        [JsonProperty(PropertyName = "accreditationcertificate")]
        public string AccreditationCertificateSerialNumber { get; set; }
        [JsonProperty(PropertyName = "rodv")]
        public string RODVNumber { get; set; }
    }
}
