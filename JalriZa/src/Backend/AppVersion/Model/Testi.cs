/*
 * One element of the testi array inside an Aggiornamento entry, read from JSON by field name.
 */
using Newtonsoft.Json;

namespace JalriZa.Backend.AppVersion.Model
{
    class Testi
    {
        [JsonProperty("tipo")]
        public string Tipo { get; set; }
        [JsonProperty("titolo")]
        public string Titolo { get; set; }
        [JsonProperty("testo")]
        public string Testo { get; set; }
    }
}
