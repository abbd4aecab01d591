/*
 * Queries the demo-version endpoint with the platform and version taken from a DemoVersionRequest,
 * and returns the parsed DemoVersionResponse. As in the other version clients, the constructor
 * stores a new JWT in the shared AppState.JwtToken, and the request sends it with the API key. The
 * send is bounded by SOCKET_TIMEOUT. Every failure, including a null request, comes back as
 * DemoVersionException.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalriZa.Backend.AppVersion.AppVersionExceptions;
using JalriZa.Backend.AppVersion.Model;
using JalriZa.State;

namespace JalriZa.Backend.AppVersion
{
    class DemoVersionClient
    {
        public string DeviceType { get; private set; }

        public DemoVersionClient()
        {
            AppState.JwtToken = Authentication.GenerateJWT("sanitakmzero");
        }

        public async Task<DemoVersionResponse> GetDemoVersion(DemoVersionRequest demoVersionRequest)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("X-API-Key", StaticVariables.AWS_API_KEY);
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AppState.JwtToken);
                    client.DefaultRequestHeaders.Add("User-Agent", "Sanitakmzero/" + StaticVariables.VERSIONE);

                    var response = await Task.Run(() =>
                    {
                        var uriBuilder = new UriBuilder(StaticVariables.DEMO_VERSION);
                        // Both values are percent-encoded. For example, Os "IOS" and Versione "2.0
                        // beta" give os=IOS&versione=2.0%20beta, while null fields give
                        // os=&versione=.
                        uriBuilder.Query = "os=" + EncodeQueryValue(demoVersionRequest.Os) + "&versione=" + EncodeQueryValue(demoVersionRequest.Versione);
                        var cts = new CancellationTokenSource();
                        var messageTask = client.SendAsync(new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri), cts.Token);
                        // WaitAny returns -1 when the timeout elapses first. The pending send is
                        // then cancelled before the timeout exception is thrown.
                        if (Task.WaitAny(new Task[] { messageTask }, StaticVariables.SOCKET_TIMEOUT) < 0)
                        {
                            cts.Cancel();
                            throw new Exception("The network request timed out. Please check your network connection.");
                        }

                        return messageTask.GetAwaiter().GetResult();
                    }).ConfigureAwait(false);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        DemoVersionResponse demoVersionResponse = JsonConvert.DeserializeObject<DemoVersionResponse>(await response.Content.ReadAsStringAsync());
                        return demoVersionResponse;
                    }
                    else
                    {
                        throw new DemoVersionException("Cannot get demoversion");
                    }

                }
            }
            catch (Exception ex)
            {
                // A timeout, a null request and a non-OK status all end here. Callers see one
                // exception type, and the cause is lost.
                throw new DemoVersionException("Cannot get demoversion");
            }
        }

        /// <summary>
        /// Null becomes an empty string, so each key still appears in the query with an empty
        /// value.
        /// </summary>
        private static string EncodeQueryValue(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
