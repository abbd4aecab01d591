/*
 * Platform and version that DemoVersionClient percent-encodes into the query string of its
 * request.
 */
using Newtonsoft.Json;

namespace JalriZa.Backend.AppVersion.Model
{
    class DemoVersionRequest
    {
        [JsonProperty("os")]
        public string Os { get; set; }

        [JsonProperty("versione")]
        public string Versione { get; set; }
    }
}
