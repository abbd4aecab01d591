/*
 * Drives the app through scripted session commands such as tap, type, link, wait, back, intent and
 * screen, then checks the rendered screen text and the static state left in AppState, Store and
 * LoginSingleton. Most tests start from the login screen through AppSession.AtLogin(), and the
 * session is disposed at the end of each test. Tests that change process-wide values (the app
 * version, the Android SDK level) put them back in finally blocks, so a failed assertion does not
 * carry the change into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalriZa;
using JalriZa.BusinessObjects;
using JalriZa.State;
using JalriZa.Utility;
using Xunit;

namespace JalriZa.Tests
{
    /// <summary>The ways in before the home screen: update check, notices, FAQ, password pages, SPID, CIE.</summary>
    public class WaysInTests
    {
        [Fact]
        public void AnOptionalUpdateIsOfferedThreeTimesThenItIsMandatoryAndOpensTheStore()
        {
            // A version lower than the restored value makes the start-up check report an available
            // update.
            StaticVariables.VERSIONE = "0.9.0";
            try
            {
                using (var session = new AppSession())
                {
                    // Stored before the first start, so each of the four starts already finds the
                    // terms accepted for all users.
                    Store.Set<bool>("AccettazioneTermini_08", true, "allusers");
                    // Starts one to three must show the update as optional, with a close button.
                    // The fourth start must show it as mandatory, with no close button.
                    for (int start = 1; start <= 4; start++)
                    {
                        session.Start().Do("wait 300");
                        Assert.Contains("Aggiornamento disponibile", session.Screen);
                        Assert.Equal(start == 4, LoginSingleton.getAggiornamento().obbligatorio);
                        Assert.Equal(start == 4, AndroidHost.Screen.Find("popUpClose") == null);
                    }
                    // Printed returns what the tap produced, which must be the store's details
                    // address for the app.
                    Assert.Contains("market://details?id=", session.Printed("tap Aggiorna ora"));
                }
            }
            finally
            {
                StaticVariables.VERSIONE = "1.0.0";
            }
        }

        [Fact]
        public void NoticesAreListedAndTheirLinkOpensTheServersPageInTheApp()
        {
            using (var session = AppSession.AtLogin())
            {
                // The counter on the login screen leads to the notice list. That list must leave
                // out the notice that is meant to stay hidden.
                session.Do("tap Hai 2 nuove segnalazioni", "screen");
                Assert.Contains("== ListaSegnalazioniPage ==", session.Screen);
                Assert.Contains("Manutenzione programmata", session.Screen);
                Assert.DoesNotContain("Avviso nascosto", session.Screen);

                // The link must open in the in-app web view. The absence of the loading text shows
                // the server's page has finished loading, and back must return to the list rather
                // than to the login screen.
                session.Do("link Scopri come", "screen");
                Assert.Contains("== WebViewDinamica ==", session.Screen);
                Assert.Contains("Inserisci il codice fiscale e l'indirizzo e-mail", session.Screen);
                Assert.DoesNotContain("Caricamento", session.Screen);
                session.Do("back");
                Assert.Contains("== ListaSegnalazioniPage ==", session.Screen);
            }
        }

        [Fact]
        public void FaqAreListedFromTheService()
        {
            using (var session = AppSession.AtLogin())
            {
                // The wait gives the FAQ service call time to fill the page.
                session.Do("tap Domande frequenti", "wait 500");
                Assert.Contains("== FaqPage ==", session.Screen);
                Assert.Contains("Perché non vedo le mie ricette?", session.Screen);
            }
        }

        [Fact]
        public void ForgottenPasswordShowsTheResetPageAndBackLeadsToTheLogin()
        {
            using (var session = AppSession.AtLogin())
            {
                // The reset page is reached from the credential login, so back is expected to land
                // on that login page.
                session.Do("tap Accedi con le credenziali", "tap accedi con Sanit", "tap Hai dimenticato la password?", "screen");
                Assert.Contains("== RecuperaPasswordPage ==", session.Screen);
                Assert.Contains("riceverai una password temporanea", session.Screen);
                session.Do("back");
                Assert.Contains("== SanitaLogin ==", session.Screen);
            }
        }

        [Fact]
        public void ExpiredPasswordOpensTheRenewalPageOfItsOneTimeLink()
        {
            using (var session = AppSession.AtLogin())
            {
                // These credentials belong to an account whose password has expired. The longer
                // wait covers the sign-in round trip before the renewal page opens.
                session.Do("tap Accedi con le credenziali", "tap accedi con Sanit",
                    "type Codice fiscale GLLGPP60B02L736K", "type Password Vecchia1!", "wait 1500", "screen");
                Assert.Contains("== PasswordScadutaPage ==", session.Screen);
                Assert.Contains("Utente GLLGPP60B02L736K: la password è scaduta", session.Screen);
            }
        }

        [Theory]
        [InlineData("RSSMRA80A01")]
        public void SanitaLoginRefusesAFiscalCodeThatIsNot16Long(string cf)
        {
            using (var session = AppSession.AtLogin())
            {
                // The token is cleared first, so the null check at the end proves that this
                // attempt produced no sign-in.
                AppState.Token = null;
                session.Do("tap Accedi con le credenziali", "tap accedi con Sanit", "type Codice fiscale " + cf, "type Password Password1!", "wait 500");
                Assert.Contains("controlla il codice fiscale", session.Screen);
                Assert.Contains("== SanitaLogin ==", session.Screen);
                Assert.Null(AppState.Token);
            }
        }

        [Fact]
        public void SpidSignInReachesTheHomeWithTheFiscalCodeOfTheProfile()
        {
            using (var session = AppSession.AtLogin())
            {
                // Picking the profile's link completes the SPID flow. The profile's e-mail is then
                // expected in encrypted storage, keyed by its fiscal code.
                session.Do("tap Entra con SPID", "link Laura Bianchi", "wait 3000");
                Assert.Contains("== Benvenuto ==", session.Screen);
                Assert.True(AppState.FromSpid);
                Assert.Equal("BNCLRA75M41F205X", AppState.CurrentCF);
                Assert.Equal("laura.bianchi@example.org", Store.GetEncrypted("mailuser", "BNCLRA75M41F205X"));
            }
        }

        [Fact]
        public void CieSignInEndsWithTheDeepLinkTheCieAppSendsBack()
        {
            using (var session = AppSession.AtLogin())
            {
                // SDK level 22 makes the device count as unable to use CIE. The finally block
                // restores level 29 even if the tap throws.
                Android.OS.Build.VERSION.SdkInt = (Android.OS.BuildVersionCodes)22;
                try { session.Do("tap Entra con CIE"); }
                finally { Android.OS.Build.VERSION.SdkInt = (Android.OS.BuildVersionCodes)29; }
                Assert.Contains("== CieNonCompatibile ==", session.Screen);

                session.Do("tap INDIETRO", "tap Entra con CIE", "screen");
                Assert.True(AppState.FromCie);
                // Takes the page of the first visible FormsWebView and picks the single link that
                // carries the expected fiscal code.
                var page = AndroidHost.Screen.WebPages[AndroidHost.Screen.Visible().First(i => i.Element.GetType().Name == "FormsWebView").Element];
                var link = AndroidHost.Screen.Links(page).Single(l => l.Text.Contains("RSSMRA80A01H501U")).Href;
                // Sending that link as an intent stands for the CIE app handing its deep link back
                // to this app.
                session.Do("intent " + link, "wait 3000");
                Assert.Contains("== Benvenuto ==", session.Screen);
                Assert.Equal("RSSMRA80A01H501U", AppState.CurrentCF);
            }
        }

        [Theory]
        [InlineData(null, 3)]
        [InlineData("2025-01-20", 2)]
        [InlineData("2025-03-01", 1)]
        public void NewNoticesAreTheOnesAfterTheLastReadingAndTheUndatedOnes(string lastRead, int count)
        {
            using (new AppSession())
            {
                // The last-reading date is stored as a string through DateTime.ToString, using the
                // current culture.
                if (lastRead != null) Store.Set<string>("DateLastNoticeRead", DateTime.Parse(lastRead).ToString(), "allusers");
                LoginSingleton.setSegnalazioni(new List<Segnalazione>
                {
                    new Segnalazione { Data = new DateTime(2025, 1, 10) },
                    new Segnalazione { Data = new DateTime(2025, 2, 1) },
                    new Segnalazione(),
                });
                // Of the three notices, two are dated and one is not. With no reading stored, all
                // 3 count. A reading between the two dates leaves the later one plus the undated
                // one, so 2. A reading after both leaves only the undated one, so 1.
                Assert.Equal(count, new SegnalaManager(null).GetNumPratiche().Result);
            }
        }
    }
}
