/*
 * Body of a successful demo-version reply, which DemoVersionClient deserializes from JSON.
 */
using Newtonsoft.Json;

namespace JalriZa.Backend.AppVersion.Model
{
    public class DemoVersionResponse
    {
        [JsonProperty("os")]
        public string Os { get; set; }

        [JsonProperty("versione")]
        public string Versione { get; set; }
    }
}
