/*
 * Tests consent handling against the test server. Helpers get a service token directly from rve1a,
 * set an account's three consent flags through /cud/set_consents and read the stored consent event
 * codes through iti67. The app's pages, store and AppState are then compared with what the server
 * holds. Each test that changes flags resets them in finally, because later tests log in to the
 * same accounts and expect those starting flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JalriZa.AllView;
using JalriZa.State;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalriZa.Tests
{
    public class ConsensiTests
    {
        /// <summary>
        /// In the tests, Luca appears as Laura's linked profile, and Francesca's login meets the
        /// inactive-service warning; the finally blocks reset Laura and Luca to the first two
        /// consents and Francesca to none.
        /// </summary>
        const string Laura = "BNCLRA75M41F205X", Luca = "BNCLCU15C10F205W", Francesca = "NREFNC90D45H501Q";
        static readonly HttpClient http = new HttpClient();

        /// <summary>A service token of the account, as the services give it at login.</summary>
        static string Token(string cf, string password)
        {
            TestServer.WaitReady();
            // Asks for a password grant and reads the token field; Result blocks until the answer
            // arrives.
            return (string)JObject.Parse(http.GetStringAsync($"{TestServer.Url}/rve1a?grant_type=password&username={cf}&password={password}").Result)["token"];
        }

        static HttpRequestMessage Saml(string token, string path)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, TestServer.Url + path);
            // TryAddWithoutValidation adds the IHE-SAML scheme and the token as a raw header,
            // without the format checks of the typed Authorization header.
            request.Headers.TryAddWithoutValidation("Authorization", "IHE-SAML " + token);
            return request;
        }

        /// <summary>
        /// EnsureSuccessStatusCode throws on an answer outside 2xx, so a failed set or reset fails
        /// the test.
        /// </summary>
        static void SetOnServer(string token, string cf, bool c1, bool c2, bool c3) =>
            http.Send(Saml(token, $"/cud/set_consents?cf={cf}&c1={c1}&c2={c2}&c3={c3}")).EnsureSuccessStatusCode();

        /// <summary>The consent event codes the services answer for the patient's MPI.</summary>
        static List<string> OnServer(string token, string mpi)
        {
            // The three consent document types go in one query, each as system|code, joined by
            // commas.
            var types = "regioneveneto typeCodes list v1|Consenso FSEr,regioneveneto typeCodes list v1|Consenso Consultazione,regioneveneto typeCodes list v1|Consenso Alimentazione Pregresso FSEr";
            var bundle = JObject.Parse(http.Send(Saml(token, $"/iti67?patient.identifier=x|{mpi}&type={types}")).Content.ReadAsStringAsync().Result);
            // Keeps the text after the last dot of each event code, so a code ending in .2 gives
            // "2"; a code without a dot gives -1 + 1 = 0 and is kept whole.
            return bundle["entry"].Select(e => (string)e["resource"]["context"]["event"]["coding"][0]["code"]).Select(c => c.Substring(c.LastIndexOf('.') + 1)).ToList();
        }

        [Fact]
        public void StatusPageShowsTheConsentsTheServerHolds()
        {
            var token = Token(Laura, "Password2!");
            try
            {
                using (var session = AppSession.LoggedIn(Laura, "Password2!"))
                {
                    session.Do("tap closePopUp", "tap ☰", "tap IL MIO PROFILO", "tap GESTIONE CONSENSI", "wait 500");
                    Assert.Contains("Laura Bianchi: stato dei consensi", session.Screen);
                    Assert.DoesNotContain("Non rilasciato", session.Screen);

                    // The second consent is withdrawn on the server behind the app, and only the
                    // pull makes the page read it again and show it as not given.
                    SetOnServer(token, Laura, true, false, false);
                    session.Do("pull", "wait 1000");
                    Assert.Contains("Non rilasciato", session.Screen);
                }
            }
            finally { SetOnServer(token, Laura, true, true, false); }
        }

        [Fact]
        public void PatientWithoutConsentGivesItThroughTheStepsAndTheServerKeepsIt()
        {
            var token = Token(Francesca, "Password4!");
            try
            {
                using (var session = AppSession.LoggedIn(Francesca, "Password4!"))
                {
                    Assert.Contains("Attenzione: il servizio non è attivo", session.Screen);
                    session.Do("tap OK", "tap Gestisci i consensi", "tap continua", "wait 500", "link Ho letto tutta",
                        "tap Ho preso visione", "wait 500", "tap Continua", "wait 300", "tap Rilascia il consenso", "wait 300",
                        "tap Continua", "wait 300", "tap Conferma", "wait 3000");
                    Assert.Contains("Francesca Neri: stato dei consensi", session.Screen);
                    Assert.Contains("Rilasciato", session.Screen);
                    // After the steps, the server holds event codes 1 and 2 for her MPI.
                    Assert.Equal(new[] { "1", "2" }, OnServer(token, "MPI0000000005"));

                    session.Do("tap ☰", "tap LE MIE RICETTE", "tap HOME", "wait 1000");
                    Assert.Contains("Francesca / Neri", session.Screen);
                    Assert.Contains("Farmaci", session.Screen);
                }
            }
            finally { SetOnServer(token, Francesca, false, false, false); }
        }

        [Fact]
        public void RevokingADependantsConsentClearsHisSavedDataAndProfile()
        {
            var token = Token(Laura, "Password2!");
            try
            {
                using (var session = AppSession.LoggedIn(Laura, "Password2!"))
                {
                    // Opening Luca's profile saves his prescriptions in the store, which the
                    // denial below is expected to remove.
                    session.Do("tap closePopUp", "tap ☰", "tap PROFILI COLLEGATI", "wait 500", "tap Luca Bianchi", "wait 2000");
                    Assert.True(Store.ContainsKey("prescrizioni", Luca));

                    session.Do("tap ☰", "tap GESTIONE CONSENSI", "wait 500", "tap Gestisci i consensi", "tap continua", "wait 500",
                        "link Ho letto tutta", "tap Ho preso visione", "wait 500", "tap Nega il consenso", "tap Nego il consenso",
                        "wait 300", "tap Procedo a negare", "wait 3000");
                    // After the denial, the server holds no consent for Luca's MPI, his saved
                    // prescriptions are gone, he is no longer listed as a dependant and the home
                    // shows Laura again.
                    Assert.Empty(OnServer(token, "MPI0000000003"));
                    Assert.False(Store.ContainsKey("prescrizioni", Luca + Laura));
                    Assert.DoesNotContain(Luca, AppState.Tutelati);
                    Assert.Contains("Laura / Bianchi", session.Screen);
                }
            }
            finally { SetOnServer(token, Luca, true, true, false); }
        }

        [Theory]
        [InlineData(true, true, true)]
        [InlineData(true, true, false)]
        [InlineData(true, false, false)]
        [InlineData(false, true, false)]
        [InlineData(false, false, false)]
        public async Task ConsentEventCodesSetC1C2C3(bool c1, bool c2, bool c3)
        {
            var token = Token(Francesca, "Password4!");
            // The session is never started: it only points the storage at a new folder, deleted on
            // dispose.
            using (new AppSession())
            {
                try
                {
                    SetOnServer(token, Francesca, c1, c2, c3);
                    // No login runs here, so the token is set directly for the backend call.
                    AppState.Token = token;
                    // GetMethod with no binding flags finds only public methods, and the null
                    // target requires a static one. The awaited result must equal the first flag,
                    // AppState.Consensi must hold all three, and the store must keep c2 under her
                    // code.
                    Assert.Equal(c1, await (Task<bool>)typeof(App).Assembly.GetType("JalriZa.BackendManager").GetMethod("ITI67_GetConsensi").Invoke(null, new object[] { "MPI0000000005", Francesca }));
                    Assert.Equal(new[] { c1, c2, c3 }, new[] { AppState.Consensi.C1, AppState.Consensi.C2, AppState.Consensi.C3 });
                    Assert.Equal(c2, AppState.Consensi.ValueInStore(Francesca)["c2"].Value<bool>());
                }
                finally { SetOnServer(token, Francesca, false, false, false); }
            }
        }

        [Fact]
        public async Task ADependantNoLongerRelatedLosesTheDataKeptUnderHisGuardian()
        {
            using (new AppSession())
            {
                // Laura is set up as Luca's guardian with his list and prescriptions stored, then
                // the in-memory list is emptied before ManageRelations runs for her.
                AppState.LoginCF = Laura;
                AppState.Tutelati = new List<string> { Luca };
                AppState.Tutore = false;
                Store.Set<List<string>>("ListaTutelati", AppState.Tutelati, Laura);
                Store.SetEncrypted("prescrizioni", "[]", Luca);
                AppState.Tutelati = new List<string>();

                await SanitaLogin.ManageRelations(Laura);
                Assert.False(Store.ContainsKey("prescrizioni", Luca + Laura));
            }
        }
    }
}
