/*
 * End-to-end tests drive a logged-in app session with scripted steps such as tap, wait, type,
 * back, sleep and resume, then check the text screen, the output a step printed and values held in
 * Store. Home logs in and closes the first pop-up. Available counts expected prescriptions from
 * the JSON test-data file, so the asserted counts follow that file. One fiscal code has a doctor
 * with no e-mail or mobile; the other has a doctor with full contacts. Waits give asynchronous
 * loads time to finish before the screen is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using JalriZa;
using JalriZa.AllView;
using JalriZa.State;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalriZa.Tests
{
    /// <summary>The home, the side menu, drug prescriptions, renewal requests, rating, the family doctor.</summary>
    public class PrescriptionTests
    {
        // Giulia Verdi (test data only): one prescription to spend, one dispensed; her doctor has no e-mail or mobile.
        const string Giulia = "VRDGLI85C50A757P", Mario = "RSSMRA80A01H501U";

        /// <summary>
        /// Every test starts here; the closePopUp tap expects a pop-up to be open right after
        /// login.
        /// </summary>
        static AppSession Home(string cf, string password)
        {
            return AppSession.LoggedIn(cf, password).Do("tap closePopUp");
        }

        /// <summary>
        /// Counts entries in the named array with a matching cf whose last history item has state
        /// DISPONIBILE or IN_CARICO; for example, three entries ending in DISPONIBILE, IN_CARICO
        /// and some other state give 2. It throws on an entry with no history item.
        /// </summary>
        static int Available(string list, string cf)
        {
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "test-data.json")));
            return data[list].Count(p => (string)p["cf"] == cf && new[] { "DISPONIBILE", "IN_CARICO" }.Contains((string)p["history"].Last["state"]));
        }

        [Fact]
        public void HomeCountsThePrescriptionsOfTheDataFileAndAPullRefreshesThem()
        {
            using (var session = Home(Mario, "Password1!"))
            {
                // "ricett" without its ending matches both "ricetta" and "ricette", so the drug
                // text passes for one or many; the visit text keeps the plural form.
                string drugs = "Hai " + Available("prescriptions", Mario) + " ricett", visits = "Hai " + Available("visitPrescriptions", Mario) + " ricette";
                Assert.Contains(drugs, session.Screen);
                Assert.Contains(visits, session.Screen);

                // This cast fails unless the home page is the body currently shown.
                var home = (Ricette)((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content;
                // The cached prescriptions and the ITI67_Date entry are deleted before the
                // refresh, so the later assertion checks the count shown after the refresh.
                Store.Delete("prescrizioni", Mario);
                Store.Delete("ITI67_Date", Mario);
                home.RefreshCommand.Execute(null);
                session.Do("wait 2000");
                Assert.Contains(drugs, session.Screen);
            }
        }

        [Fact]
        public void MenuEntriesOpenTheirPagesAndBackReturnsThroughTheHistory()
        {
            using (var session = Home(Mario, "Password1!"))
            {
                // Opens the list and then a detail; the two backs below must step back through the
                // list to the home.
                session.Do("tap Vedi ricette", "wait 1000", "tap Vedi dettagli", "wait 1000");
                Assert.Contains("DETTAGLI RICETTA", session.Screen);
                session.Do("back", "wait 1000");
                // The singular wording means the data file must give this code exactly one
                // available prescription.
                Assert.Contains("Hai 1 ricetta da spendere in farmacia", session.Screen);
                session.Do("back", "wait 1000");
                Assert.Contains("[Richiedi ricetta]", session.Screen);

                // Each entry is a path of menu taps split on '/', paired with its expected header;
                // for example, "Profilo/DatiContatto" taps Profilo and then DatiContatto.
                foreach (var (entry, header) in new[] { ("Medico", "IL MIO MEDICO"), ("Termini", "TERMINI DEL SERVIZIO"), ("Privacy", "INFORMATIVA SULLA PRIVACY"),
                    ("Crediti", "CREDITS"), ("Ricette/ArchivioRicette", "ARCHIVIO"), ("Ricette/RiepilogoRicette", "LE MIE RICETTE"),
                    ("Profilo/DatiContatto", "IL MIO PROFILO"), ("Profilo/GestioneConsensi", "GESTIONE CONSENSI"), ("Profilo/ImpostazioneCup", "IMPOSTAZIONE CUP") })
                {
                    session.Do("tap SideMenuButton");
                    foreach (var step in entry.Split('/')) session.Do("tap " + step);
                    session.Do("wait 500", "tap closePopUp");
                    // The header must sit alone on its line with seven spaces of indent, so the
                    // same words elsewhere on the screen do not match.
                    Assert.Contains("\n       " + header + "\n", session.Screen);
                }
            }
        }

        [Fact]
        public void PrescriptionDetailShowsDrugsExemptionDaysLeftAndBarcodes()
        {
            using (var session = Home(Giulia, "Password5!"))
            {
                session.Do("tap Vedi ricette", "wait 1000");
                // The same days-left text must appear both on the list and on the detail screen.
                Assert.Contains("21 giorni", session.Screen);
                session.Do("tap Vedi dettagli", "wait 1000");
                var screen = session.Screen;
                Assert.Contains("valida ancora per", screen);
                Assert.Contains("21 giorni", screen);
                Assert.Contains("ESENTE - 048", screen);
                Assert.Contains("ipercolesterolemia", screen);
                Assert.Contains("In questa ricetta hai 2 farmaci", screen);
                Assert.Contains("ATORVASTATINA 20MG 30 UNITA' USO ORALE", screen);
                Assert.Contains("SALBUTAMOLO 100MCG SPRAY", screen);

                session.Do("tap barcodeDetail", "wait 500");
                screen = session.Screen;
                Assert.Contains("CODICI RICETTA", screen);
                // Barcode values appear between asterisks; "050A0" and "0000000006" together make
                // the nre value 050A00000000006 checked in the export test.
                Assert.Contains("*" + Giulia + "*", screen);
                Assert.Contains("*050A0*", screen);
                Assert.Contains("*0000000006*", screen);
            }
        }

        [Fact]
        public void ExportOpensTheRve21PdfOfThePrescription()
        {
            using (var session = Home(Giulia, "Password5!"))
            {
                session.Do("tap Vedi ricette", "wait 1000", "tap Vedi dettagli", "wait 1000", "tap ESPORTA", "wait 1000");
                // Printed returns the output of the tap that closes the pop-up; the regex takes
                // the text after "open uri:" up to the first space, and gives an empty string when
                // nothing matches.
                string url = Regex.Match(session.Printed("tap Ok"), @"\[device\] open uri: (\S+)").Groups[1].Value;
                Assert.Contains("nre=050A00000000006", url);
                using (var http = new HttpClient())
                {
                    // .Result blocks on a real HTTP request, so the service behind the URI must be
                    // reachable.
                    var answer = http.GetAsync(url).Result;
                    Assert.True(answer.IsSuccessStatusCode);
                    Assert.Equal("application/pdf", answer.Content.Headers.ContentType.MediaType);
                }
            }
        }

        [Fact]
        public void RenewalRequestSendsTheChosenDrugByTheChosenChannel()
        {
            using (var session = Home(Mario, "Password1!"))
            {
                // After SMS is chosen, the output of the Ok tap must show the message to the
                // doctor's mobile with the chosen drug and without the other.
                session.Do("tap Richiedi ricetta", "wait 1000", "tap t", "tap Continua", "tap Sms", "wait 300");
                string sent = session.Printed("tap Ok");
                Assert.Contains("[sms] to 3400000001", sent);
                Assert.Contains("000000022 - AMOXICILLINA ESEMPIO 1 G 12 COMPRESSE", sent);
                Assert.DoesNotContain("PARACETAMOLO", sent);
                // Fisso offers the doctor's three numbers as a choice; picking one and confirming
                // dials that number.
                Assert.Contains("== choice: Scegli il numero ==\n  [0437000001] [0439000001] [3400000001]", session.Printed("tap Fisso", "wait 300", "screen"));
                Assert.Contains("[dialer] call 0439000001", session.Printed("tap 0439000001", "wait 300", "tap Ok"));
            }
        }

        [Fact]
        public void RenewalRequestAsksForAMissingEmailAndStoresIt()
        {
            using (var session = Home(Giulia, "Password5!"))
            {
                // With no doctor mobile stored, Cellulare shows the add-number prompt; deferring
                // it and choosing e-mail then shows the add-address prompt.
                session.Do("tap Richiedi ricetta", "wait 1000", "tap t", "tap Continua", "tap Cellulare", "wait 300");
                Assert.Contains("Aggiungi numero di cellulare", session.Screen);
                session.Do("tap Inserisci più tardi", "tap e-mail", "wait 300");
                Assert.Contains("Aggiungi indirizzo e-mail", session.Screen);
                session.Do("type digita qui l'indirizzo mail medico.bianco@example.org", "tap Salva", "wait 300");
                string sent = session.Printed("tap Ok");
                Assert.Contains("[email] to medico.bianco@example.org", sent);
                Assert.Contains("IBUPROFENE ESEMPIO 100 MG/5 ML SOSPENSIONE", sent);
                // The saved address is kept encrypted under medicoContatti, keyed by the fiscal
                // code followed by 100004.
                Assert.Contains("medico.bianco@example.org", Store.GetEncrypted("medicoContatti", Giulia + "100004"));
            }
        }

        /// <summary>
        /// Four stars must lead to the store button and two to the comment button; only the store
        /// case checks printed output.
        /// </summary>
        [Theory]
        [InlineData("4", "[device] start activity", "vai allo store")]
        [InlineData("2", null, "invia il tuo commento")]
        public void RatingAfterARequestLeadsToTheStoreOrToAComment(string stars, string printed, string button)
        {
            using (var session = Home(Mario, "Password1!"))
            {
                // Sleeping and resuming after a sent request must bring up the rating prompt.
                session.Do("tap Richiedi ricetta", "wait 1000", "tap t", "tap Continua", "tap e-mail", "wait 300", "tap Ok",
                    "sleep", "resume", "wait 1500");
                Assert.Contains("Valuta l'app", session.Screen);
                session.Do("type rating " + stars, "tap Conferma valutazione", "wait 300");
                // The expected label is the button parameter with its first letter raised, in
                // brackets; for example, "vai allo store" becomes "[Vai allo store]".
                Assert.Contains("[" + char.ToUpper(button[0]) + button.Substring(1) + "]", session.Screen);
                if (printed != null) Assert.Contains(printed, session.Printed("tap " + button));
                // In both cases the flag recording that the rating prompt was shown must be stored
                // for all users.
                Assert.True(Store.Get<bool>("ratingShowed", "allusers"));
            }
        }

        [Fact]
        public void DoctorPageListsThePracticesAndDialsTheTappedPhone()
        {
            using (var session = Home(Mario, "Password1!"))
            {
                session.Do("tap SideMenuButton", "tap Medico", "wait 1000", "tap Ok");
                var screen = session.Screen;
                Assert.Contains("Paolo Verdi", screen);
                Assert.Contains("Via dell'ambulatorio 10, Belluno (BL)", screen);
                Assert.Contains("Via della salute 3, Feltre (BL)", screen);
                // Tapping a listed phone number must dial it directly.
                Assert.Contains("[dialer] call 0439000001", session.Printed("tap 0439000001"));
            }
        }

        [Fact]
        public void DoctorEmailEditRefusesAMalformedAddressAndStoresAValidOne()
        {
            using (var session = Home(Mario, "Password1!"))
            {
                // The malformed "medico@" must show the error and leave the stored address at its
                // earlier value.
                session.Do("tap SideMenuButton", "tap Medico", "wait 1000", "tap Ok", "tap editEmail", "type entryEmail medico@", "wait 300");
                Assert.Contains("L'indirizzo email inserito non è corretto.", session.Screen);
                session.Do("tap Ok");
                Assert.Contains("paolo.verdi@example.org", Store.GetEncrypted("medicoContatti", Mario + "100001"));

                // A valid address replaces the stored one only once Salva is tapped.
                session.Do("type entryEmail studio.verdi@example.org", "wait 300", "tap Salva");
                Assert.Contains("studio.verdi@example.org", Store.GetEncrypted("medicoContatti", Mario + "100001"));
            }
        }
    }
}
