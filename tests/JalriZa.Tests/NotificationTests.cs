using System.Net;
using System.Net.Http;
using Firebase.Iid;
using JalriZa;
using JalriZa.State;
using JalriZa.Utility;
using Xunit;

namespace JalriZa.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// Fiscal code of the test patient, also passed as the user argument to every per-user
        /// Store call below.
        /// </summary>
        const string Cf = "RSSMRA80A01H501U";

        /// <summary>Logs in and goes through the onboarding, with the notifications switch on or left off.</summary>
        internal static AppSession AtHome(bool notifications)
        {
            var session = AppSession.AtLogin().Do("tap Accedi con le credenziali", "tap accedi con Sanit",
                "type Codice fiscale " + Cf, "type Password Password1!", "wait 2000", "tap Procedi", "wait 300");
            // The switch is tapped by its current label. Tapping "(off)" turns it on; without this
            // tap, notifications stay disabled.
            if (notifications) session.Do("tap (off)");
            return session.Do("tap Conferma", "wait 2000", "tap closePopUp");
        }

        /// <summary>Removes this device's registration from the server; the status says whether it was there.</summary>
        static HttpStatusCode Unregister()
        {
            // The server path is the SHA-256 of the patient's MPI, read from the encrypted store,
            // followed by the device's Firebase token. This must be the same pair the app
            // registered under.
            var sha = NotificationUtility.ComputeSha256(Store.GetEncrypted("patientMPI", Cf));
            using (var http = new HttpClient())
                return http.DeleteAsync(TestServer.Url + "/register_device/" + sha + "/" + FirebaseInstanceId.Instance.Token).Result.StatusCode;
        }

        [Fact]
        public void OnboardingWithNotificationsOnRegistersTheDevice()
        {
            using (var session = AtHome(true))
            {
                Assert.Contains("== MasterPage ==", session.Screen);
                Assert.True(Store.Get<bool>("notification_enable", Cf));
                Assert.True(Store.Get<bool>("Onboarding", Cf));
                // OK here proves the onboarding registered the device, and the call also removes
                // that registration.
                Assert.Equal(HttpStatusCode.OK, Unregister());
            }
        }

        [Fact]
        public void SettingsSwitchUnregistersAndRegistersTheDevice()
        {
            using (var session = AtHome(true))
            {
                session.Do("tap ☰", "tap IL MIO PROFILO", "tap IMPOSTAZIONI", "wait 300");
                Assert.Contains("Consenti notifiche", session.Screen);

                // Turning the switch off must also remove the registration on the server. The
                // NotFound shows there was nothing left to delete.
                session.Do("tap (on)", "wait 1000");
                Assert.False(Store.Get<bool>("notification_enable", Cf));
                Assert.Equal(HttpStatusCode.NotFound, Unregister());

                // Turning it back on registers again, and the OK from the following Unregister
                // both checks this and cleans it up.
                session.Do("tap (off)", "wait 1000");
                Assert.True(Store.Get<bool>("notification_enable", Cf));
                Assert.Equal(HttpStatusCode.OK, Unregister());
            }
        }

        [Fact]
        public void PushInFrontSyncsAndShowsItAsleepPostsANotification()
        {
            using (var session = AtHome(false))
            {
                // A completed sync of the prescriptions clears the badge.
                Store.Set<int>("badge", 3, "");
                // A push with the app in front shows its alert and starts a sync. The badge
                // falling from 3 to 0 shows the sync completed.
                session.Do("push Avviso Nuova ricetta disponibile", "wait 1500");
                Assert.Contains("Nuova ricetta disponibile", session.Screen);
                Assert.Equal(0, Store.Get<int>("badge", ""));

                // After "sleep", a push adds one to the badge (just reset to 0, so 1 means this
                // push counted) and marks the app as opened from a notification. It shows no alert
                // on screen.
                session.Do("tap OK", "sleep", "push Avviso Ricetta erogata", "wait 500");
                Assert.Equal(1, Store.Get<int>("badge", ""));
                Assert.True(Singleton.GetIsFromNotification());
                Assert.DoesNotContain("Ricetta erogata", session.Screen);

                // Opening the app again refreshes the data.
                session.Do("resume", "wait 1500");
                // Resuming clears the from-notification flag and syncs again, which brings the
                // badge back to 0.
                Assert.False(Singleton.GetIsFromNotification());
                Assert.Equal(0, Store.Get<int>("badge", ""));

                // A new push token is registered on the server.
                session.Do("token", "wait 1000");
                // "token" stands for a refreshed Firebase token. The OK shows the app registered
                // the new token on the server.
                Assert.Equal(HttpStatusCode.OK, Unregister());
            }
        }
    }
}
