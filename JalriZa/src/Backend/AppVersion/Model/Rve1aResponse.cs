/*
 * Body of a successful token reply as Rve1aClient deserializes it. Fields that are absent from the
 * JSON are left null by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace JalriZa.Backend.AppVersion.Model
{
    public class Rve1aResponse
    {
        [JsonProperty("esito")]
        public string Esito { get; set; }

        [JsonProperty("codiceEsito")]
        public string CodiceEsito { get; set; }

        [JsonProperty("descrizioneEsito")]
        public string DescrizioneEsito { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("otl")]
        public string Otl { get; set; }
    }
}
