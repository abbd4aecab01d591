/*
 * JSON shape of one update entry from the version-check endpoint. AppVersionClient parses a list
 * of these and selects one by platform.
 */
using Newtonsoft.Json;

namespace JalriZa.Backend.AppVersion.Model
{
    class Aggiornamento
    {
        [JsonProperty("versione")]
        public string Versione { get; set; }
        [JsonProperty("data")]
        public string Data { get; set; }
        [JsonProperty("tipo_aggiornamento")]
        public string TipoAggiornamento { get; set; }
        /// <summary>
        /// Compared by AppVersionClient with "AND" or "IOS".
        /// </summary>
        [JsonProperty("so")]
        public string So { get; set; }
        [JsonProperty("testi")]
        public Testi[] Testi { get; set; }
    }
}
