using Newtonsoft.Json;

namespace ElbeRel.Model
{
    /// <summary>
    /// The server's answer to a call: Status 200 on success, otherwise Message says what went
    /// wrong. AuthToken comes with a sign-in or registration, id with a created record.
    /// </summary>
    public class MetaData
    {
        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
        [JsonProperty(PropertyName = "authToken")]
        public string AuthToken { get; set; }
        [JsonProperty(PropertyName = "id")]
        public int id { get; set; }
    }
}
