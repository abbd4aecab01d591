/*
 * Fields that Rve1aClient copies, each percent-encoded, into the query string of its token
 * request. The JsonProperty names match the query keys it writes. Null properties are sent as
 * empty values.
 */
using Newtonsoft.Json;

namespace JalriZa.Backend.AppVersion.Model
{
    public class Rve1aRequest
    {
        [JsonProperty("grant_type")]
        public string GrantType { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("CFresponsabile")]
        public string CFresponsabile { get; set; }

        [JsonProperty("CFutente")]
        public string CFutente { get; set; }

        [JsonProperty("applicationId")]
        public string ApplicationId { get; set; }

        [JsonProperty("contesto")]
        public string Contesto { get; set; }
    }
}
