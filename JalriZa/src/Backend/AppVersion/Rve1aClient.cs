/*
 * Requests a token from the endpoint in StaticVariables.RVE1A with a GET, putting every
 * Rve1aRequest field into the query string as a percent-encoded parameter. It returns the parsed
 * Rve1aResponse. The constructor puts a new JWT into the shared AppState.JwtToken. The request
 * carries that token as a bearer token, with the API key and a User-Agent holding the app version.
 * A timeout, a non-200 reply or a parse error all come back as Rve1aException.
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
    class Rve1aClient
    {
        public Rve1aClient()
        {
            // Runs on every construction and replaces the process-wide token that the other
            // clients also read.
            AppState.JwtToken = Authentication.GenerateJWT("sanitakmzero");
        }

        public async Task<Rve1aResponse> GetRve1aToken(Rve1aRequest rve1ARequest)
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
                        var uriBuilder = new UriBuilder(StaticVariables.RVE1A);
                        // Builds seven key=value pairs in a fixed order. For example, a Username
                        // of "a b" is sent as username=a%20b, and a null CFutente as CFutente=. A
                        // null request throws here, and the catch below wraps it.
                        uriBuilder.Query = "grant_type=" + EncodeQueryValue(rve1ARequest.GrantType) + "&username=" + EncodeQueryValue(rve1ARequest.Username) +
                                           "&password=" + EncodeQueryValue(rve1ARequest.Password) + "&CFresponsabile=" + EncodeQueryValue(rve1ARequest.CFresponsabile) +
                                           "&CFutente=" + EncodeQueryValue(rve1ARequest.CFutente) + "&applicationId=" + EncodeQueryValue(rve1ARequest.ApplicationId) +
                                           "&contesto=" + EncodeQueryValue(rve1ARequest.Contesto);
                        var cts = new CancellationTokenSource();
                        var messageTask = client.SendAsync(new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri), cts.Token);
                        // Blocks the pool thread for at most SOCKET_TIMEOUT milliseconds. A result
                        // of -1 means time ran out, so the send is cancelled and an exception is
                        // raised for the outer catch to convert.
                        if (Task.WaitAny(new Task[] { messageTask }, StaticVariables.SOCKET_TIMEOUT) < 0)
                        {
                            cts.Cancel();
                            throw new Exception("The network request timed out. Please check your network connection.");
                        }

                        return messageTask.GetAwaiter().GetResult();
                    }).ConfigureAwait(false);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Only a 200 reaches this line. An empty body deserializes to null, which
                        // is returned as is.
                        Rve1aResponse rve1AResponse = JsonConvert.DeserializeObject<Rve1aResponse>(await response.Content.ReadAsStringAsync());
                        return rve1AResponse;
                    }
                    else
                    {
                        throw new Rve1aException("Cannot get Rve1aToken");
                    }

                }
            }
            catch (Exception ex)
            {
                // Wraps every failure, including the Rve1aException just thrown for a non-OK
                // status, so callers cannot see the HTTP status.
                throw new Rve1aException("Cannot get Rve1aToken");
            }
        }

        /// <summary>
        /// Null becomes an empty string, so each of the seven keys is always present in the query.
        /// </summary>
        private static string EncodeQueryValue(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
