/*
 * These UI tests cover the signed-in session: the static pages in the menu, the web pages for
 * contact data and password change, what resuming does depending on the stored TokenTime and
 * LastUpdate, and logging out. The last theory calls the private App.VerifyToken by reflection on
 * an App created without running its constructor. It sees only the Store values and AppState the
 * test seeds.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using JalriZa;
using JalriZa.State;
using Xunit;

namespace JalriZa.Tests
{
    public class SessionTests
    {
        const string Cf = "RSSMRA80A01H501U";

        [Fact]
        public void TermsPrivacyAndCreditsShowTheirText()
        {
            using (var session = NotificationTests.AtHome(false))
            {
                session.Do("tap ☰", "tap TERMINI DEL SERVIZIO", "wait 300");
                Assert.Contains("Termini e condizioni d'uso", session.Screen);
                session.Do("tap ☰", "tap PRIVACY", "wait 300");
                Assert.Contains("Informativa sulla privacy Testo dell'informativa", session.Screen);
                session.Do("tap ☰", "tap CREDITI", "wait 300");
                Assert.Contains("applicazione che permette l'accesso al Fascicolo Sanitario", session.Screen);
            }
        }

        [Fact]
        public void ContactDataAndPasswordPagesOpenSignedInAsTheUser()
        {
            using (var session = NotificationTests.AtHome(false))
            {
                session.Do("tap ☰", "tap Profilo", "tap DatiContatto", "wait 300", "screen");
                // The contact-data page is a web page. Its HTML is taken from the host's last
                // loaded page, and the prefilled email shows the user's data reached it.
                Assert.Contains("value=\"mario.rossi@example.org\"", AndroidHost.Screen.WebPages.Values.Last());
                session.Do("tap ☰", "tap Profilo", "tap CambioPassword", "wait 300", "screen");
                Assert.Contains("Utente " + Cf, session.Screen);
                Assert.Contains("Nuova password", session.Screen);
            }
        }

        [Fact]
        public void ResumeKeepsTheSessionUntilItsTimeoutThenLeadsToLogin()
        {
            using (var session = NotificationTests.AtHome(false))
            {
                // Within the timeout, with data older than the refresh limit: the session stays and the data is refreshed.
                session.Do("sleep");
                // LastUpdate is 20 minutes old, past the refresh limit, so resuming must refresh.
                // The check below passes only if LastUpdate was rewritten within the last minute.
                Store.Set<string>("LastUpdate", DateTime.Now.AddMinutes(-20).ToString(), Cf);
                session.Do("resume", "wait 1500");
                Assert.Contains("== MasterPage ==", session.Screen);
                Assert.DoesNotContain("La tua sessione è scaduta", session.Screen);
                Assert.True(DateTime.Now - DateTime.Parse(Store.Get<string>("LastUpdate", Cf)) < TimeSpan.FromMinutes(1));

                session.Do("sleep");
                // A TokenTime 31 minutes old is past the session timeout, so resuming shows the
                // expiry alert instead of the home page.
                Store.Set<string>("TokenTime", DateTime.Now.AddMinutes(-31).ToString(), Cf);
                session.Do("resume", "wait 300");
                Assert.Contains("La tua sessione è scaduta", session.Screen);

                session.Do("tap OK", "wait 1000");
                Assert.Contains("== Login ==", session.Screen);
                Assert.Null(AppState.Token);
            }
        }

        [Fact]
        public void ExitReturnsToLoginAndClearsTheToken()
        {
            using (var session = NotificationTests.AtHome(false))
            {
                Assert.NotNull(AppState.Token);
                // Confirming the exit with "Si" clears both the token and the current fiscal code.
                session.Do("tap ☰", "tap ESCI", "wait 300", "tap Si", "wait 1000");
                Assert.Contains("== Login ==", session.Screen);
                Assert.Null(AppState.Token);
                Assert.Null(AppState.CurrentCF);
            }
        }

        /// <summary>VerifyToken: 0 no valid session, 1 refresh everything, 2 nothing to refresh.</summary>
        [Theory]
        [InlineData(5, 1, 2)]
        [InlineData(5, null, 2)]
        [InlineData(null, 1, 0)]
        public void ResumeDecisionFollowsTokenTimeAndLastUpdate(int? sleptMinutesAgo, int? updatedMinutesAgo, byte expected)
        {
            // The session is only used for its own store; AppState is set by hand instead of
            // through a login.
            using (new AppSession())
            {
                AppState.CurrentCF = Cf;
                AppState.Token = "token";
                // Case traces: slept 5 minutes ago and updated 1 minute ago gives 2. Slept 5
                // minutes ago with no LastUpdate stored also gives 2. No TokenTime stored gives 0.
                if (sleptMinutesAgo != null) Store.Set<string>("TokenTime", DateTime.Now.AddMinutes(-sleptMinutesAgo.Value).ToString(), Cf);
                if (updatedMinutesAgo != null) Store.Set<string>("LastUpdate", DateTime.Now.AddMinutes(-updatedMinutesAgo.Value).ToString(), Cf);

                var verify = typeof(App).GetMethod("VerifyToken", BindingFlags.Instance | BindingFlags.NonPublic);
                // GetUninitializedObject skips App's constructor, so no pages are built just to
                // run this check.
                var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
                Assert.Equal(expected, (byte)verify.Invoke(app, null));
                // AppState is static, so the token is reset to keep later tests from starting
                // signed in.
                AppState.Token = null;
            }
        }
    }
}
