/*
 * Fetches the list of app update entries from the version-check endpoint and returns the one for
 * the running platform. The constructor writes a new JWT into the shared AppState.JwtToken.
 * GetAppVersion sends that token as a bearer token, along with the API key and a User-Agent
 * carrying the app version. The request runs on a pool thread and is bounded by SOCKET_TIMEOUT. A
 * timeout, a non-200 status or a parse error all reach the caller as AppVersionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalriZa.Backend.AppVersion.AppVersionExceptions;
using JalriZa.Backend.AppVersion.Model;
using JalriZa.State;
using Xamarin.Forms;

namespace JalriZa.Backend.AppVersion
{
    class AppVersionClient
    {
        /// <summary>
        /// Set only after a 200 reply, and only on Android or iOS. On any other platform it stays
        /// null.
        /// </summary>
        public string DeviceType { get; private set; }

        public AppVersionClient()
        {
            // This replaces the process-wide token, so building this client overwrites whatever
            // token another client set last.
            AppState.JwtToken = Authentication.GenerateJWT("sanitakmzero");
        }

        public async Task<Model.Aggiornamento> GetAppVersion()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("X-API-Key", StaticVariables.AWS_API_KEY);
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AppState.JwtToken);
                    client.DefaultRequestHeaders.Add("User-Agent", "Sanitakmzero/" + StaticVariables.VERSIONE);

                    // Task.WaitAny with a millisecond bound blocks the pool thread. A result below
                    // zero means the send had not finished in time, so the token source is
                    // cancelled and an exception is thrown.
                    var response = await Task.Run(() =>
                    {
                        var cts = new CancellationTokenSource();
                        var messageTask = client.SendAsync(new HttpRequestMessage(HttpMethod.Get, StaticVariables.CHECK_VERSION), cts.Token);
                        if (Task.WaitAny(new Task[] { messageTask }, StaticVariables.SOCKET_TIMEOUT) < 0)
                        {
                            cts.Cancel();
                            throw new Exception("The network request timed out. Please check your network connection.");
                        }

                        return messageTask.GetAwaiter().GetResult();
                    }).ConfigureAwait(false);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // The body is parsed as a JSON array of Aggiornamento. An empty array
                        // gives a null result from FirstOrDefault below.
                        var appVersionModel = JsonConvert.DeserializeObject<List<AppVersion.Model.Aggiornamento>>(await response.Content.ReadAsStringAsync());
                        switch (Device.RuntimePlatform)
                        {
                            case Device.Android:
                                DeviceType = "AND";
                                break;
                            case Device.iOS:
                                DeviceType = "IOS";
                                break;
                        }
                        // Picks the first entry whose So equals the platform code. For example, on
                        // iOS the first entry with so "IOS" is returned, or null if none has it.
                        // On other platforms DeviceType is null, the Equals call throws, and the
                        // catch turns that into AppVersionException.
                        return appVersionModel.FirstOrDefault(x => DeviceType.Equals(x.So));
                    }
                    else
                    {
                        throw new AppVersionException("Cannot get appversion");
                    }

                }
            }
            catch (Exception ex)
            {
                // Every exception, including the timeout and the AppVersionException from the
                // non-OK branch, is replaced by a new AppVersionException with the same message,
                // without the original attached.
                throw new AppVersionException("Cannot get appversion");
            }
        }
    }
}
