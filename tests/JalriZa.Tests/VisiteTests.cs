/*
 * Drives the app's "Visite ed esami" screens end to end through a scripted AppSession and checks
 * both what the screen shows and what the test server stores. AtVisite seeds Store, logs in and
 * opens the visits page. Each test then sends tap, type, wait and back commands through Do and
 * reads Screen or Printed. Appointments queries the server directly with the token in AppState,
 * and CancelAll uses it to find and cancel every appointment of a prescription. The tests that
 * book or send call-backs wrap their checks in try/finally so that this cleanup runs even when an
 * assertion fails.
 */
using System;
using System.IO;
using System.Net.Http;
using JalriZa.State;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalriZa.Tests
{
    /// <summary>
    /// Visit prescriptions and booking with the CUP, driven through the device as
    /// RSSMRA80A01H501U. Prescription 050A00000000101 (oculistica) can be booked at CUP Belluno
    /// (050101), whose free slots are at 09:00 and 09:30 three days on; 050A00000000102 (TC) asks
    /// for a call-back. Each test leaves the server as it found it.
    /// </summary>
    public class VisiteTests
    {
        /// <summary>
        /// The same code is both the Store key for per-user values and the patient identifier in
        /// server queries.
        /// </summary>
        const string CF = "RSSMRA80A01H501U";

        /// <summary>Logs in with Belluno already chosen as CUP and opens "Visite ed esami".</summary>
        internal static AppSession AtVisite(bool cupChosen = true)
        {
            var session = new AppSession();
            // Terms acceptance goes under the shared "allusers" key, not under the fiscal code.
            Store.Set<bool>("AccettazioneTermini_08", true, "allusers");
            // With cupChosen false neither CUP key is written, so the session stops at the CUP
            // choice step, as ChoosingACupStoresItAndOpensTheVisits expects before it taps
            // Procedi.
            if (cupChosen)
            {
                Store.SetEncrypted("CUP", "050101", CF);
                Store.Set<bool>("NewVisiteEsami", true, CF);
            }
            // The result of the login script is what the tests use as their session, and the final
            // wait leaves the visit list loaded before the first check.
            return session.Start().Do("wait 500", "tap Accedi con le credenziali", "tap accedi con Sanit",
                "type Codice fiscale " + CF, "type Password Password1!", "wait 2000",
                "tap Procedi", "wait 300", "tap Conferma", "wait 2000", "tap visiteDisponibiliBtn", "wait 2000");
        }

        /// <summary>The patient's appointments for the prescription, as the services hold them.</summary>
        internal static JArray Appointments(string nre)
        {
            using (var http = new HttpClient())
            {
                // TryAddWithoutValidation adds the "IHE-SAML" scheme and the token as raw header
                // text. AppState.Token is read at call time, so this query works only after a
                // login.
                http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "IHE-SAML " + AppState.Token);
                // The call blocks on .Result. It filters by patient and prescription, each with an
                // "x|" prefix; for example, Appointments("050A00000000101") asks for
                // basedOn.identifier=x|050A00000000101.
                var body = http.GetStringAsync(TestServer.Url + "/rve137?patient.identifier=x|" + CF + "&basedOn.identifier=x|" + nre).Result;
                // A bundle with no "entry" gives a null token, which casts to null, so callers get
                // an empty array and can iterate or assert Empty without a null check.
                return (JArray)JObject.Parse(body)["entry"] ?? new JArray();
            }
        }

        /// <summary>Cancels what a test left booked or waiting for the prescription (RVE29).</summary>
        internal static void CancelAll(string nre)
        {
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "IHE-SAML " + AppState.Token);
                // Each appointment found is cancelled with a one-entry Appointment bundle that
                // carries only its id. Wait blocks until each post completes before the method
                // returns.
                foreach (var a in Appointments(nre))
                    http.PostAsync(TestServer.Url + "/rve29", new StringContent("{\"entry\":[{\"resource\":{\"resourceType\":\"Appointment\",\"id\":\"" + a["resource"]["id"] + "\"}}]}")).Wait();
            }
        }

        [Fact]
        public void VisitListAndDetailShowTheOpenPrescriptions()
        {
            using (var session = AtVisite())
            {
                var list = session.Screen;
                // The fixture has three open prescriptions, and the neurology one must not be
                // among them.
                Assert.Contains("hai 3 ricette disponibili", list);
                Assert.Contains("- prima visita oculistica", list);
                Assert.Contains("- tc del capo senza mezzo di contrasto", list);
                Assert.DoesNotContain("neurologica", list);

                session.Do("tap Vedi dettagli #3", "wait 1000");
                var detail = session.Screen;
                Assert.Contains("DETTAGLI RICETTA", detail);
                Assert.Contains("prima visita oculistica", detail);
                Assert.Contains("medico prescrittore: Paolo Verdi", detail);
                Assert.Contains("visione offuscata", detail);
                // The detail shows the prescription number split into its five-character head and
                // ten-digit tail.
                Assert.Contains("*050A0* / *0000000101*", detail);
                Assert.Contains("CONTATTA CUP", detail);
            }
        }

        [Fact]
        public void ChoosingACupStoresItAndOpensTheVisits()
        {
            using (var session = AtVisite(cupChosen: false))
            {
                session.Do("tap Procedi", "wait 500", "tap Venezia/Mestre", "tap Salva", "wait 300");
                Assert.Contains("Operazione avvenuta con successo!", session.Screen);
                // Choosing Venezia/Mestre must store code 050112, encrypted under the fiscal code.
                Assert.Equal("050112", Store.GetEncrypted("CUP", CF));

                session.Do("tap OK", "wait 1500");
                Assert.Contains("hai 3 ricette disponibili", session.Screen);
            }
        }

        [Fact]
        public void BookingTakesASlotAndTheDetailShowsIt()
        {
            using (var session = AtVisite())
            {
                session.Do("tap Contatta il CUP #2", "wait 1500");
                var slots = session.Screen;
                Assert.Contains("Belluno", slots);
                Assert.Contains("09:30", slots);
                // Splitting on "[Prenota]" yields one more piece than there are buttons, so three
                // bookable slots give four pieces, and 4 - 1 = 3.
                Assert.Equal(3, slots.Split("[Prenota]").Length - 1);

                session.Do("tap Prenota #2", "wait 500", "tap Conferma", "tap Conferma #2", "wait 3000");
                // The server is read straight after the confirmation, before the success dialog is
                // dismissed.
                var booked = Appointments("050A00000000101");
                try
                {
                    Assert.Single(booked);
                    Assert.Equal("booked", (string)booked[0]["resource"]["status"]);

                    session.Do("tap OK", "wait 2000");
                    var detail = session.Screen;
                    Assert.Contains("DETTAGLI PRENOTAZIONE", detail);
                    // The slot is expected three days after today in the same dd/MM/yyyy form the
                    // app shows.
                    Assert.Contains(DateTime.Today.AddDays(3).ToString("dd/MM/yyyy"), detail);
                    Assert.Contains("09:30", detail);
                    Assert.Contains("Ospedale di Belluno - Ambulatorio oculistico 1", detail);
                }
                finally
                {
                    // Cleanup runs whether or not the assertions passed, so the 09:30 slot is free
                    // again for the other tests.
                    CancelAll("050A00000000101");
                }
            }
        }

        [Fact]
        public void BookingDetailCancelsTheBookingAndFreesTheSlot()
        {
            using (var session = AtVisite())
            {
                try
                {
                    // This books the first "Prenota" slot, which the later check expects to be
                    // 09:00 once it is free again.
                    session.Do("tap Contatta il CUP #2", "wait 1500", "tap Prenota", "wait 500", "tap Conferma", "tap Conferma #2",
                        "wait 3000", "tap OK", "wait 2000");
                    Assert.Contains("puoi cancellare questa prenotazione", session.Screen);

                    session.Do("tap Altre azioni", "tap Cancella", "wait 300", "tap Conferma", "wait 2000");
                    Assert.Contains("Operazione avvenuta con successo!", session.Screen);
                    // Cancelling from the detail must delete the appointment on the server, not
                    // only hide it in the app.
                    Assert.Empty(Appointments("050A00000000101"));

                    session.Do("tap OK", "wait 2000", "tap Contatta il CUP #2", "wait 1500");
                    var slots = session.Screen;
                    // Three slots again, with 09:00 among them, shows that the cancelled slot went
                    // back into the free list.
                    Assert.Equal(3, slots.Split("[Prenota]").Length - 1);
                    Assert.Contains("09:00", slots);
                }
                finally
                {
                    CancelAll("050A00000000101");
                }
            }
        }

        [Fact]
        public void CallbackRequestIsSentWithTheChosenContact()
        {
            using (var session = AtVisite())
            {
                session.Do("tap Contatta il CUP", "wait 1500");
                Assert.Contains("puoi inviare una richiesta al CUP per essere ricontattato", session.Screen);
                // The note has embedded quotes, to check that they reach the summary unchanged.
                session.Do("type Note Chiamare di mattina, citofono \"Rossi\"", "tap cellulare", "tap Continua", "wait 500");
                var summary = session.Screen;
                Assert.Contains("cellulare: 3330000001", summary);
                Assert.Contains("Chiamare di mattina, citofono \"Rossi\"", summary);

                session.Do("tap Conferma", "wait 1500");
                var waitlist = Appointments("050A00000000102");
                try
                {
                    Assert.Single(waitlist);
                    // A call-back request is stored as an appointment with status "waitlist"
                    // rather than "booked".
                    Assert.Equal("waitlist", (string)waitlist[0]["resource"]["status"]);
                    session.Do("tap OK", "wait 2000");
                    Assert.Contains("richiesta di contatto CUP inviata", session.Screen);
                }
                finally
                {
                    CancelAll("050A00000000102");
                }
            }
        }

        [Fact]
        public void CallbackRequestCanBeCancelled()
        {
            using (var session = AtVisite())
            {
                try
                {
                    session.Do("tap Contatta il CUP", "wait 1500", "tap e-mail", "tap Continua", "wait 500", "tap Conferma", "wait 1500",
                        "tap OK", "wait 2000", "tap Richiesta contatto", "wait 1500");
                    // The request screen names the CUP stored by AtVisite, Belluno.
                    Assert.Contains("richiesta di contatto al CUP di Belluno", session.Screen);

                    session.Do("tap Annulla richiesta", "wait 300", "tap Sì", "wait 1500");
                    Assert.Contains("Operazione avvenuta con successo!", session.Screen);
                    // Cancelling must remove the waitlist entry from the server as well.
                    Assert.Empty(Appointments("050A00000000102"));
                    session.Do("tap OK", "wait 2000");
                    Assert.DoesNotContain("richiesta di contatto CUP inviata", session.Screen);
                }
                finally
                {
                    CancelAll("050A00000000102");
                }
            }
        }

        [Fact]
        public void CallingTheCupDialsTheOfficeNumber()
        {
            using (var session = AtVisite())
            {
                // The stored CUP is changed after login. The first call picks Belluno in the
                // popup, and the second, made without a choice, must dial a different number.
                Store.SetEncrypted("CUP", "050102", CF);
                session.Do("tap Vedi dettagli #3", "wait 1000", "tap ALTRE AZIONI", "tap CHIAMA CUP", "wait 1500", "tap Belluno");
                Assert.Contains("[dialer] call 0437000100", session.Printed("tap Chiama"));
                session.Do("tap closePopUp", "back", "wait 1000", "tap ALTRE AZIONI", "tap CHIAMA CUP", "wait 1500");
                Assert.Contains("[dialer] call 0439000100", session.Printed("tap Chiama"));
            }
        }

        [Fact]
        public void LeavingAnotherCupOfAnotherUlssWarnsThatTheChoiceIsNotSaved()
        {
            using (var session = AtVisite(cupChosen: false))
            {
                // The chosen CUP is saved first. Only after that does the test browse another
                // ULSS's CUP and leave without saving.
                session.Do("tap Procedi", "wait 1000", "tap Belluno", "tap Salva", "wait 2000", "tap OK", "wait 2000",
                    "tap Contatta il CUP #2", "wait 1500", "tap Non trovi un'opzione adatta?", "tap Cerca in un altro CUP", "wait 1000",
                    "tap Rovigo/Adria", "back", "wait 300");
                Assert.Contains("Tornando indietro la tua scelta non verrà salvata.", session.Screen);
            }
        }

        [Fact]
        public void ArchivedPrescriptionIsRestoredFromTheArchive()
        {
            using (var session = AtVisite())
            {
                // Archiving the first prescription moves it out of the open list, so the archive
                // grows to two and the open list drops to two.
                session.Do("tap Vedi dettagli", "wait 1000", "tap ARCHIVIA", "wait 500", "tap OK", "wait 1500", "back", "wait 1000");
                session.Do("tap ☰", "wait 300", "tap Ricette", "wait 300", "tap ArchivioRicette", "wait 1500");
                var archive = session.Screen;
                Assert.Contains("hai 2 ricette archiviate", archive);
                Assert.Contains("- emocromo", archive);

                // The barcodes and back first, so the detail is the one the history rebuilds.
                session.Do("tap Vedi dettagli", "wait 1000", "tap barcodeDetail", "wait 1000", "back", "wait 1000",
                    "tap RIPRISTINA", "wait 500", "tap OK", "wait 1500");
                Assert.Contains("ARCHIVIA", session.Screen);
                session.Do("back", "wait 1500");
                var list = session.Screen;
                // Restoring brings the count back to three, with emocromo in the open list again.
                Assert.Contains("hai 3 ricette disponibili", list);
                Assert.Contains("- emocromo", list);
            }
        }
    }
}
