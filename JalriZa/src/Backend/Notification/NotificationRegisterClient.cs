/*
 * Registers, updates and removes this device's push-notification subscription with the backend for
 * the current user. The user is identified by a SHA-256 hash of the MPI stored encrypted under
 * AppState.CurrentCF. The constructor resolves the platform IDeviceToken and sets the shared
 * AppState.JwtToken from that MPI, and every request sends it as a bearer token. Register POSTs
 * the device record and raises a total_subscription counter kept under "allusers". Unregister
 * DELETEs by hashed MPI and saved token, lowers that counter, and disables the push token at zero.
 * Update PUTs the record. Successful calls keep notification_enable and device_token in the user's
 * store in step.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalriZa.Backend.AppVersion.Model;
using JalriZa.Backend.Notification.Model;
using JalriZa.Backend.Notification.NotificationException;
using JalriZa.PCL;
using JalriZa.PCL.CustomControl;
using JalriZa.State;
using JalriZa.Utility;
using Xamarin.Forms;

namespace JalriZa.Backend.Notification
{
    public class NotificationRegisterClient
    {
        /// <summary>
        /// Platform service that supplies the push token and can disable it. It is resolved once,
        /// in the constructor.
        /// </summary>
        private IDeviceToken deviceToken;

        public NotificationRegisterClient()
        {
            deviceToken = DependencyService.Get<IDeviceToken>();
            // The JWT is built from the MPI of whichever user is current when the client is
            // created. It replaces the token that other clients set.
            AppState.JwtToken = Authentication.GenerateJWT(Store.GetEncrypted("patientMPI", AppState.CurrentCF));
        }

        /// <summary>
        /// Returns the backend's parsed reply on 200 or 201. Returns null on 409, or when the
        /// platform has no push token. Throws CreateNotificationException for failures inside the
        /// HTTP block.
        /// </summary>
        public async Task<RegisterDevice> RegisterDeviceAsync()
        {
            var mpi = Store.GetEncrypted("patientMPI", AppState.CurrentCF);

            RegisterDevice registerDevice = new RegisterDevice();
            // Only the hash goes into the body. The raw MPI is what
            // BackendManager.RegisterNotifications receives below.
            registerDevice.Mpi = NotificationUtility.ComputeSha256(mpi);
            registerDevice.Token = deviceToken.GetToken();
            // Application.Current must be the app's own App type, or the cast throws.
            registerDevice.DeviceType = ((App)Xamarin.Forms.Application.Current).deviceType;
            registerDevice.AppVersion = StaticVariables.VERSIONE;

            // With no push token, nothing is registered and no store key changes.
            if (registerDevice.Token != null)
            {
                // Runs only when AppState.Servito is set. This call sits outside the try below, so
                // a failure here propagates unwrapped and stops the registration.
                if (AppState.Servito)
                {
                    await BackendManager.RegisterNotifications(AppState.CurrentCF, mpi, ((App)Application.Current).deviceType);
                }

                // Each tutelato is registered on its own, and any failure is swallowed, so one
                // failing entry does not stop the rest.
                foreach (var item in AppState.Tutelati)
                {
                    try
                    {
                        var mpiTutelato = Store.GetEncrypted("patientMPI", item);
                        await BackendManager.RegisterNotifications(AppState.CurrentCF, mpiTutelato, ((App)Application.Current).deviceType);
                    }
                    catch
                    {

                    }
                }

                // A second pass adds each tutelato's hashed MPI to the body. Only
                // CreateNotificationException is caught, so any other error from the store or the
                // hashing propagates.
                foreach (var item in AppState.Tutelati)
                {
                    try
                    {
                        var mpiTutelato = Store.GetEncrypted("patientMPI", item);
                        registerDevice.AddTutelato(NotificationUtility.ComputeSha256(mpiTutelato));
                    }
                    catch (CreateNotificationException e)
                    {

                    }
                }

                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("X-API-Key", StaticVariables.AWS_API_KEY);
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AppState.JwtToken);
                        client.DefaultRequestHeaders.Add("User-Agent", "Sanitakmzero/" + StaticVariables.VERSIONE);
                        var json = JsonConvert.SerializeObject(registerDevice);
                        // When the 30 seconds pass, HttpClient raises TaskCanceledException, which
                        // the catch below converts.
                        var timeout = TimeSpan.FromSeconds(30);
                        client.Timeout = timeout;

                        var Data = new StringContent(json, Encoding.UTF8, "application/json");
                        HttpResponseMessage response = await client.PostAsync(StaticVariables.REGISTER_DEVICE, Data);

                        RegisterDevice registerDeviceResponse = null;

                        // 200 and 201 both mark notifications as enabled and save the token that
                        // was sent. UnregisterDeviceAsync later uses that token to build its URL.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Created)
                        {
                            Store.Set<bool>("notification_enable", true, AppState.CurrentCF);
                            Store.Set<string>("device_token", registerDevice.Token, AppState.CurrentCF);
                            registerDeviceResponse = JsonConvert.DeserializeObject<RegisterDevice>(await response.Content.ReadAsStringAsync());
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                        {
                            // 409 saves the same flags as success but parses no body, so the
                            // method returns null.
                            Store.Set<bool>("notification_enable", true, AppState.CurrentCF);
                            Store.Set<string>("device_token", registerDevice.Token, AppState.CurrentCF);
                        }
                        else
                        {
                            throw new CreateNotificationException("Cannot create notification");
                        }

                        // Counts registrations on this device across users. It rises on 409 as
                        // well, for example from 2 to 3, and UnregisterDeviceAsync lowers it.
                        if (Store.ContainsKey("total_subscription", "allusers"))
                        {
                            Store.Set<int>("total_subscription", Store.Get<int>("total_subscription", "allusers") + 1, "allusers");
                        }
                        else
                        {
                            Store.Set<int>("total_subscription", 1, "allusers");
                        }

                        return registerDeviceResponse;
                    }
                }
                catch (Exception ex)
                {
                    // Wraps everything inside the request, including its own
                    // CreateNotificationException, so callers get one type without the cause.
                    throw new CreateNotificationException("Cannot create notification");
                }

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the registration addressed by hashed MPI and saved token. Returns the parsed
        /// reply on 200, and null on 404 or when no token is saved. Throws
        /// DeleteNotificationException otherwise.
        /// </summary>
        public async Task<RegisterDevice> UnregisterDeviceAsync()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("X-API-Key", StaticVariables.AWS_API_KEY);
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AppState.JwtToken);
                    client.DefaultRequestHeaders.Add("User-Agent", "Sanitakmzero/" + StaticVariables.VERSIONE);
                    var timeout = TimeSpan.FromSeconds(30);
                    client.Timeout = timeout;

                    var mpi = Store.GetEncrypted("patientMPI", AppState.CurrentCF);

                    // With no saved token there is nothing to address on the backend. Only the
                    // local flags are cleared, and the counter is left unchanged.
                    if (Store.ContainsKey("device_token", AppState.CurrentCF))
                    {
                        // Gives REGISTER_DEVICE/<sha256 of MPI>/<saved token>, built from the same
                        // values that registration stored.
                        var url = StaticVariables.REGISTER_DEVICE + "/" + NotificationUtility.ComputeSha256(mpi) + "/" + Store.Get<string>("device_token", AppState.CurrentCF);

                        HttpResponseMessage response = await client.DeleteAsync(url);
                        RegisterDevice registerDeviceResponse = null;

                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {

                            Store.Set<bool>("notification_enable", false, AppState.CurrentCF);
                            Store.Delete("device_token", AppState.CurrentCF);
                            registerDeviceResponse = JsonConvert.DeserializeObject<RegisterDevice>(await response.Content.ReadAsStringAsync());
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            // On 404 the local state is cleared just as on success, but no body is
                            // parsed.
                            Store.Set<bool>("notification_enable", false, AppState.CurrentCF);
                            Store.Delete("device_token", AppState.CurrentCF);
                        }
                        else
                        {
                            throw new DeleteNotificationException("Cannot create notification");
                        }

                        // For example, a count of 1 becomes 0 and the push token is disabled,
                        // while a count of 2 becomes 1 and it stays active. A missing key is set
                        // to 0 without disabling anything.
                        if (Store.ContainsKey("total_subscription", "allusers"))
                        {
                            var total_subscription = Store.Get<int>("total_subscription", "allusers") - 1;
                            Store.Set<int>("total_subscription", total_subscription, "allusers");
                            if (total_subscription == 0)
                            {
                                await deviceToken.Disable();
                            }
                        }
                        else
                        {
                            Store.Set<int>("total_subscription", 0, "allusers");
                        }

                        return registerDeviceResponse;
                    }
                    else
                    {
                        Store.Set<bool>("notification_enable", false, AppState.CurrentCF);
                        Store.Delete("device_token", AppState.CurrentCF);
                        return null;
                    }

                }
            }
            catch (Exception ex)
            {
                // Also catches a failure from deviceToken.Disable and the explicit throw above,
                // and reports them all as one exception type.
                throw new DeleteNotificationException("Cannot create notification");
            }

        }

        /// <summary>
        /// PUTs the current device record. Unlike registration, it changes no counter and adds
        /// tutelati only when AppState.Tutore is set. Returns the reply on 200 or 201, and null on
        /// 409 or when there is no push token.
        /// </summary>
        public async Task<RegisterDevice> UpdateRegisterDeviceAsync()
        {
            var mpi = Store.GetEncrypted("patientMPI", AppState.CurrentCF);
            RegisterDevice registerDevice = new RegisterDevice();
            registerDevice.Mpi = NotificationUtility.ComputeSha256(mpi);
            registerDevice.Token = deviceToken.GetToken();
            registerDevice.DeviceType = ((App)Xamarin.Forms.Application.Current).deviceType;
            registerDevice.AppVersion = StaticVariables.VERSIONE;

            if (registerDevice.Token != null)
            {
                if (AppState.Tutore)
                {
                    foreach (var item in AppState.Tutelati)
                    {
                        try
                        {
                            var mpiTutelato = Store.GetEncrypted("patientMPI", item);
                            // Only CreateNotificationException is caught, so other errors from the
                            // store or the hashing leave the method before any request is sent.
                            registerDevice.AddTutelato(NotificationUtility.ComputeSha256(mpiTutelato));
                        }
                        catch (CreateNotificationException e)
                        {

                        }
                    }
                }

                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("X-API-Key", StaticVariables.AWS_API_KEY);
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AppState.JwtToken);
                        client.DefaultRequestHeaders.Add("User-Agent", "Sanitakmzero/" + StaticVariables.VERSIONE);
                        var json = JsonConvert.SerializeObject(registerDevice);
                        var timeout = TimeSpan.FromSeconds(30);
                        client.Timeout = timeout;

                        var Data = new StringContent(json, Encoding.UTF8, "application/json");
                        HttpResponseMessage response = await client.PutAsync(StaticVariables.REGISTER_DEVICE, Data);

                        RegisterDevice registerDeviceResponse = null;

                        if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Created)
                        {
                            Store.Set<bool>("notification_enable", true, AppState.CurrentCF);
                            // Saving the token sent here means a later unregister builds its URL
                            // from the current token.
                            Store.Set<string>("device_token", registerDevice.Token, AppState.CurrentCF);
                            registerDeviceResponse = JsonConvert.DeserializeObject<RegisterDevice>(await response.Content.ReadAsStringAsync());
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                        {
                            Store.Set<bool>("notification_enable", true, AppState.CurrentCF);
                            Store.Set<string>("device_token", registerDevice.Token, AppState.CurrentCF);
                        }
                        else
                        {
                            // This throw is also caught below and rethrown as a new
                            // UpdateNotificationException with the same message.
                            throw new UpdateNotificationException("Cannot update notification");
                        }

                        return registerDeviceResponse;
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, including the 30-second timeout, becomes
                    // UpdateNotificationException without the original cause.
                    throw new UpdateNotificationException("Cannot update notification");
                }

            }
            else
            {
                return null;
            }
        }
    }
}
