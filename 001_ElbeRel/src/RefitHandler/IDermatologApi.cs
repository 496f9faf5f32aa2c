/*
 * Refit builds the implementation. Each method posts its dictionary to the route named in its
 * attribute, relative to the client's base address, and reads the reply into the method's return
 * type. Writes and logins answer with MetaData, whose Status and Message the callers check, while
 * reads answer with models or lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElbeRel.Model;
using Refit;

namespace ElbeRel.RefitHandler
{
    /// <summary>
    /// The clinic's REST API. Every call posts its dictionary as a JSON body, the authToken of the
    /// signed-in doctor or patient among its keys.
    /// </summary>
    public interface IDermatologApi
    {
        /// <summary>
        /// Both logins take string-only dictionaries, as do the list and info reads below, so only
        /// text values fit there.
        /// </summary>
        [Post("/login")]
        Task<MetaData> Login([Body] Dictionary<string, string> rawData);

        [Post("/loginPatient")]
        Task<MetaData> LoginPatient([Body] Dictionary<string, string> rawData);

        [Post("/registration")]
        Task<MetaData> Registration([Body] Dictionary<string, object> data);

        [Post("/analyzePhoto")]
        Task<MetaData> AnalyzePhoto([Body] Dictionary<string, object> data);

        [Post("/addPatient")]
        Task<MetaData> AddPatient([Body] Dictionary<string, object> data);

        [Post("/updatePatient")]
        Task<MetaData> UpdatePatient([Body] Dictionary<string, object> data);

        [Post("/deletePatient")]
        Task<MetaData> DeletePatient([Body] Dictionary<string, object> data);

        /// <summary>
        /// ReceptionForm.Save adds a visit or request here and takes the answer's id as the
        /// reception's id.
        /// </summary>
        [Post("/addReception")]
        Task<MetaData> AddReception([Body] Dictionary<string, object> data);

        /// <summary>
        /// One image per call, keyed by reception_id, img and authToken.
        /// </summary>
        [Post("/addReceptionPhoto")]
        Task<MetaData> AddReceptionPhoto([Body] Dictionary<string, object> data);

        /// <summary>
        /// Takes id, the serialized data and the dataPhotos collection of an edited reception.
        /// </summary>
        [Post("/updateReception")]
        Task<MetaData> UpdateReception([Body] Dictionary<string, object> data);

        [Post("/deleteReception")]
        Task<MetaData> DeleteReception([Body] Dictionary<string, object> data);

        [Post("/getPatientList")]
        Task<List<Patient>> GetPatientList([Body] Dictionary<string, string> rawData);

        [Post("/getPatientsRequests")]
        Task<List<Patient>> GetPatientsRequests([Body] Dictionary<string, string> rawData);

        [Post("/getRequests")]
        Task<List<MedicalRecord>> GetRequests([Body] Dictionary<string, object> rawData);

        [Post("/getPatient")]
        Task<Patient> GetPatient([Body] Dictionary<string, object> rawData);

        [Post("/getPatientP")]
        Task<Patient> GetPatientP([Body] Dictionary<string, object> rawData);

        /// <summary>
        /// On a non-success status a read fails with Refit's ApiException rather than returning an
        /// empty model.
        /// </summary>
        [Post("/getReception")]
        Task<Reception> GetReception([Body] Dictionary<string, object> rawData);

        [Post("/getReceptionPhoto")]
        Task<ReceptionPhoto> GetReceptionPhoto([Body] Dictionary<string, object> rawData);

        [Post("/getDoctorInfo")]
        Task<Doctor> GetDoctorInfo([Body] Dictionary<string, string> rawData);

        [Post("/getPatientInfo")]
        Task<Patient> GetPatientInfo([Body] Dictionary<string, string> rawData);

        [Post("/getDoctor")]
        Task<Doctor> GetDoctor([Body] Dictionary<string, object> rawData);

        [Post("/updateDoctor")]
        Task<MetaData> UpdateDoctor([Body] Dictionary<string, object> rawData);

        [Post("/getDoctorQualification")]
        Task<QualificationInfo> GetDoctorQualification([Body] Dictionary<string, string> rawData);
    }
}
