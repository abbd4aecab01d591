/*
 * Request and response body for device notification registration. NotificationRegisterClient fills
 * it with the push token, SHA-256 hashes of MPIs, the device type and the app version, and sends
 * it as JSON. It also parses the backend reply back into the same shape.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalriZa.Backend.Notification.Model
{
    public class RegisterDevice
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("mpi")]
        public string Mpi { get; set; }

        [JsonProperty("tutelati")]
        public List<string> Tutelati { get; set; }

        [JsonProperty("applicationEndpoint")]
        public string ApplicationEndpoint { get; set; }

        [JsonProperty("deviceType")]
        public string DeviceType{ get; set; }

        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }

        public RegisterDevice()
        {
            // The list starts non-null, so AddTutelato can append without a check on a freshly
            // built instance.
            Tutelati = new List<string>();
        }

        public void AddTutelato(string tutelato)
        {
            Tutelati.Add(tutelato);
        }
    }
}
