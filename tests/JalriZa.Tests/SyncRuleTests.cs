using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalriZa.BusinessObjects;
using JalriZa.State;
using Newtonsoft.Json.Linq;
using PerpetualEngine.Storage;
using Xunit;

namespace JalriZa.Tests
{
    /// <summary>
    /// A signed-in patient on a data folder of the test's own, for rule tests that call
    /// BackendManager against the services stand-in.
    /// </summary>
    public abstract class ServicesUser : IDisposable
    {
        protected const string CF = "RSSMRA80A01H501U";
        /// <summary>
        /// Static, so only the first instance in the process logs in and later ones copy the token.
        /// </summary>
        static string token;
        readonly string folder = Path.Combine(Path.GetTempPath(), "jalriza-rules-" + Guid.NewGuid().ToString("N"));

        protected ServicesUser()
        {
            SimpleStorage.Folder = folder;
            AppState.Tutelati = new List<string>();
            // The login and current codes are both the test patient, so every read and write goes
            // to that patient's data.
            AppState.LoginCF = AppState.CurrentCF = CF;
            if (token == null)
            {
                TestServer.WaitReady();
                BackendManager.RVE1_PhysicianAuthentication(CF, "Password1!", CF, CF).Wait();
                token = AppState.Token;
            }
            AppState.Token = token;
        }

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        /// <summary>
        /// Files are read from the Data folder of the build output.
        /// </summary>
        protected static string DataFile(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name));

        /// <summary>An ITI-67 answer from Data/, its documents on the stand-in, its workflow in the given state.</summary>
        protected static JObject Answer(string name, string stato) =>
            JObject.Parse(DataFile(name).Replace("{server}", TestServer.Url).Replace("{stato}", stato));
    }

    public class SyncRuleTests : ServicesUser
    {
        [Theory]
        [InlineData("DISPONIBILE", false, "050A00000000002 DISPONIBILE 048: 000000022x1 000000011x1", "")]
        [InlineData("ANNULLATA", false, "", "")]
        [InlineData("EROGATA", false, "", "000000022 03 05 2025, 000000011 03 05 2025")]
        [InlineData("EROGATA", true, "", "000000022 {erogata}, 000000011 {erogata}")]
        public async Task UnpackRicetteFollowsTheWorkflowAndTheDispensing(string stato, bool erogazione, string ricette, string erogati)
        {
            var answer = Answer("iti67-ricette.json", stato);
            // false removes the answer's last entry. The comment below and the EROGATA cases show
            // that entry is the dispensing document: without it, the dispensed drugs carry a fixed
            // date instead of the document's time.
            if (!erogazione) answer["entry"].Last.Remove();

            Assert.True(await BackendManager.UnpackRicette(answer, CF));

            // Each prescription is written as number, state and exemption, then AIC x quantity for
            // each drug. Only the DISPONIBILE case leaves a prescription; ANNULLATA and EROGATA
            // leave none.
            Assert.Equal(ricette, string.Join(", ", BackendManager.GetPrescrizioni(CF).Select(p =>
                $"{p.NumeroRicetta} {p.Stato} {p.CodiceEsenzione}: " + string.Join(" ", p.Farmaci.Select(f => f.AIC + "x" + f.Quantita)))));
            // A complete dispensing document dates the drugs by its own time (the stand-in's: 8 days ago).
            Assert.Equal(erogati.Replace("{erogata}", DateTime.Today.AddDays(-8).ToString("dd MM yyyy")),
                string.Join(", ", BackendManager.GetFarmaciErogati(CF).Select(f => f.AIC + " " + f.DataUltimoAcquisto)));
        }

        [Theory]
        [InlineData(30, "VECCHIA NUOVA")]
        [InlineData(32, "NUOVA")]
        public async Task UnpackRicetteKeepsPrescriptionsFor31Days(int giorni, string tenute)
        {
            // Of the two stored prescriptions, one dated 30 days back is kept and one dated 32
            // days back is dropped. So stored prescriptions expire after 31 days even when no new
            // data arrives.
            BackendManager.SetPrescrizioni(new List<Prescrizione>
            {
                new Prescrizione { NumeroRicetta = "VECCHIA", Stato = "DISPONIBILE", DataPrescrizione = DateTime.Now.AddDays(-giorni) },
                new Prescrizione { NumeroRicetta = "NUOVA", Stato = "DISPONIBILE", DataPrescrizione = DateTime.Now, Farmaci = { new Farmaco { AIC = "000000011" } } },
            }, CF);

            // The answer has no entries, so only the expiry rule changes the store.
            Assert.True(await BackendManager.UnpackRicette(new JObject { ["entry"] = new JArray() }, CF));

            Assert.Equal(tenute, string.Join(" ", BackendManager.GetPrescrizioni(CF).Select(p => p.NumeroRicetta)));
        }

        [Theory]
        [InlineData("050A00000000002", "ANNULLATA")]
        [InlineData("050A00000000001", null)]
        public void RecuperaStatoDaWorkflowReadsTheWorkflowOfThatPrescription(string nre, string stato)
        {
            // The answer's workflow marks prescription 002 as ANNULLATA. A number with no workflow
            // in the answer gives null.
            Assert.Equal(stato, BackendManager.RecuperaStatoDaWorkflow(nre, Answer("iti67-ricette.json", "ANNULLATA")));
        }

        [Theory]
        [InlineData("DISPONIBILE", "IN_CARICO", "IN_CARICO")]
        [InlineData("IN_CARICO", "EROGATA", "EROGATA")]
        [InlineData("EROGATA", null, "EROGATA")]
        [InlineData("DISPONIBILE", "ANNULLATA", null)]
        [InlineData("IN_CARICO", "ANNULLATA", null)]
        [InlineData("EROGATA", "ANNULLATA", null)]
        public async Task UnpackVisiteMovesAStoredPrescriptionAlongTheStateMatrix(string prima, string dopo, string stato)
        {
            // One stored visit prescription in state prima meets an answer whose workflow is dopo.
            // Forward moves are taken, a missing workflow leaves EROGATA as it was, and ANNULLATA
            // from any state removes the prescription from the store.
            BackendManager.SetPrescrizioniVisite(new List<PrescrizioneVisita>
            {
                new PrescrizioneVisita { NumeroRicetta = "050A00000000104", NRE = "050A00000000104", Stato = prima },
            }, CF);
            var answer = Answer("iti67-visite.json", dopo);
            // Removing the last entry leaves the answer with no workflow for this prescription.
            if (dopo == null) answer["entry"].Last.Remove();

            Assert.True(await BackendManager.UnpackVisite(answer, CF));

            Assert.Equal(stato, BackendManager.GetPrescrizioniVisite(CF).SingleOrDefault()?.Stato);
        }

        [Theory]
        [InlineData("DISPONIBILE", "DISPONIBILE B 89.13 Prima visita neurologica ")]
        [InlineData("IN_CARICO", "IN_CARICO B 89.13 Prima visita neurologica 050101")]
        [InlineData("ANNULLATA", null)]
        public async Task UnpackVisiteStoresANewPrescriptionUnlessCancelled(string stato, string attesa)
        {
            // The test's folder starts empty, so any stored item is the new prescription.
            // ANNULLATA stores nothing.
            Assert.True(await BackendManager.UnpackVisite(Answer("iti67-visite.json", stato), CF));

            var p = BackendManager.GetPrescrizioniVisite(CF).SingleOrDefault();
            // The last field, the AULSS of the booked service, is filled only in the IN_CARICO
            // case.
            Assert.Equal(attesa, p == null ? null : $"{p.Stato} {p.Priorita} {p.Visite[0].CodiceCVP} {p.Visite[0].Descrizione} {p.AULSSErogazionePrestazionePrenotata}");
        }
    }
}
