using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JalriZa.BusinessObjects;
using JalriZa.State;
using JalriZa.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalriZa.Tests
{
    /// <summary>The rules the visit and booking pages rest on.</summary>
    public class VisiteRuleTests
    {
        [Theory]
        // state, prenotabile, form, laboratorio, chiamata, priority, waiting for a call-back, booked
        [InlineData("DISPONIBILE", true, false, false, true, "P", false, false, "PrenotabileStandard", "Programmata", "ContattaCUP", "ChiamaCUP,EsportaRicetta,Archivia", true)]
        [InlineData("DISPONIBILE", true, true, false, true, "D", false, false, "PrenotabileForm", "Differita", "ContattaCUP", "ChiamaCUP,EsportaRicetta,Archivia", true)]
        [InlineData("DISPONIBILE", false, false, true, false, "P", false, false, "NonPrenotabileBrancaTre", "Programmata", "EsportaRicetta,Archivia", "", false)]
        [InlineData("DISPONIBILE", true, false, false, true, "U", false, false, "PrenotabileUrgente", "Urgente", "ChiamaCUP", "EsportaRicetta,Archivia", false)]
        [InlineData("DISPONIBILE", false, false, false, true, "B", false, false, "NonPrenotabile", "Breve", "ChiamaCUP", "EsportaRicetta,Archivia", false)]
        [InlineData("DISPONIBILE", true, false, false, true, "P", true, false, "InAttesaRicontatto", "Programmata", "ChiamaCUP", "RichiestaContatto,EsportaRicetta,Archivia", false)]
        [InlineData("IN_CARICO", true, false, false, true, "P", false, true, "PresaInCarico", "Programmata", "DettaglioPrenotazione", "ChiamaCUP,EsportaRicetta,Archivia", false)]
        [InlineData("IN_CARICO", true, false, false, true, "P", false, false, "PresaInCarico", "Programmata", "EsportaRicetta", "ChiamaCUP,Archivia", false)]
        [InlineData("IN_CARICO", false, false, false, false, "U", false, false, "PresaInCarico", "Urgente", "EsportaRicetta,Archivia", "", false)]
        public void VisitActionsFollowStateBookingFlagsAndPriority(string stato, bool prenotabile, bool form, bool laboratorio, bool chiamata, string priorita,
            bool attesaRicontatto, bool booked, string statoPrenotazione, string prioritaTitle, string buttons, string otherButtons, bool contattaInList)
        {
            // PrenotazioneBooked is set only for the booked cases, and one visit is enough for the
            // labels.
            var rx = new PrescrizioneVisita
            {
                NRE = "050A00000000999", Stato = stato, Prenotabile = prenotabile, Form = form, Laboratorio = laboratorio, Chiamata = chiamata,
                Priorita = priorita, AttesaRicontatto = attesaRicontatto, DataScadenzaContatto = DateTime.Now.AddDays(3),
                PrenotazioneBooked = booked ? new Prenotazione() : null,
                Visite = new List<Visita> { new Visita { Descrizione = "Prima visita" } },
            };
            var vm = new VisitaViewModel(rx);
            Assert.Equal(statoPrenotazione, vm.StatoPrenotazione);
            Assert.Equal(prioritaTitle, vm.PrioritaTitle);
            // In these cases ContattaCUP appears only for a bookable DISPONIBILE with priority P
            // or D that is not waiting for a call-back. The booked IN_CARICO case gets
            // DettaglioPrenotazione instead.
            Assert.Equal(buttons, string.Join(",", vm.BtnAbilitatiDettaglio));
            Assert.Equal(otherButtons, string.Join(",", vm.AltriBtnAbilitatiDettaglio));
            Assert.Equal(contattaInList, vm.ContattaCUPListVisibilita);
            Assert.Equal(attesaRicontatto, vm.RichiestaContattoCUPListVisibilita);
            // The list's booking link shows only for a booked IN_CARICO prescription.
            Assert.Equal(booked && stato == "IN_CARICO", vm.VediPrenotazioneListVisibilita);
        }

        /// <summary>
        /// Looked up by name in the assembly that holds StaticVariables. Inside this class the
        /// field hides the type of the same name, so calls go through Call.
        /// </summary>
        static readonly Type BackendManager = typeof(StaticVariables).Assembly.GetType("JalriZa.BackendManager");
        const string CF = "RSSMRA80A01H501U", NRE = "050A00000000101";

        /// <summary>
        /// Invokes a public static method by name, with a null target.
        /// </summary>
        static object Call(string method, params object[] args) => BackendManager.GetMethod(method).Invoke(null, args);

        /// <summary>
        /// Returns the stored visit prescription for NRE, or null once it has been dropped.
        /// </summary>
        static PrescrizioneVisita Stored() => ((List<PrescrizioneVisita>)Call("GetPrescrizioniVisite", CF)).FirstOrDefault(x => x.NRE == NRE);

        static JObject Post(HttpClient http, string path, JObject body) =>
            JObject.Parse(http.PostAsync(TestServer.Url + path, new StringContent(body.ToString(), System.Text.Encoding.UTF8, "application/fhir+json")).Result.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// A sync that finds the prescription taken in charge reads the booking with RVE137; one
        /// that finds it cancelled while booked cancels the booking with RVE29 and drops it.
        /// </summary>
        [Fact]
        public void UnpackVisiteReadsTheBookingWithRve137AndCancelsItWithRve29()
        {
            using (var session = VisiteTests.AtVisite())
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "IHE-SAML " + AppState.Token);
                try
                {
                    // The patient books at the CUP without the app: slot 1 of Belluno.
                    var header = new JObject { ["resourceType"] = "MessageHeader", ["destination"] = new JArray(new JObject { ["target"] = new JObject { ["identifier"] = new JObject { ["value"] = "050101" } } }) };
                    var request = new JObject { ["resourceType"] = "ServiceRequest", ["requisition"] = new JObject { ["value"] = NRE }, ["code"] = new JObject { ["coding"] = new JArray(new JObject { ["code"] = "95.02" }) } };
                    JObject Message(params JObject[] r) => new JObject { ["resourceType"] = "Bundle", ["entry"] = new JArray(r.Select(x => new JObject { ["resource"] = x })) };
                    // rve27 proposes appointments for the request at destination 050101. The first
                    // proposed Appointment is sent back to rve28, and the id of the Appointment in
                    // that answer is the booking code.
                    var proposed = (JObject)Post(http, "/rve27", Message(header, request))["entry"].First(e => (string)e["resource"]["resourceType"] == "Appointment")["resource"];
                    var booking = (string)Post(http, "/rve28", Message(header, request, proposed))["entry"].First(e => (string)e["resource"]["resourceType"] == "Appointment")["resource"]["id"];
                    // A booking made outside the app does not change the stored state until a sync
                    // runs.
                    Assert.Equal("DISPONIBILE", Stored().Stato);

                    string mpi = Store.GetEncrypted("patientMPI", CF);
                    var visite = JObject.Parse(http.GetStringAsync(TestServer.Url + "/iti67?patient.identifier=x|" + mpi
                        + "&type=x|57832-8,x|urn:oid:2.16.840.1.113883.2.9.2.50.11.1.1").Result);
                    // Task.Run runs UnpackVisite on the thread pool, away from any synchronization
                    // context of the test thread, before blocking on Result.
                    Assert.True(Task.Run(() => (Task<bool>)Call("UnpackVisite", visite, CF)).Result);
                    var rx = Stored();
                    Assert.Equal("IN_CARICO", rx.Stato);
                    // The sync found IN_CARICO, read the booking and stored its code.
                    Assert.Equal(booking, rx.PrenotazioneBooked.CodicePrenotazione);

                    // Every IN_CARICO code in the same answer is rewritten to ANNULLATA, so the
                    // second sync sees the prescription cancelled while booked.
                    foreach (var code in visite.SelectTokens("$..coding[?(@.code == 'IN_CARICO')]").ToList()) code["code"] = "ANNULLATA";
                    Assert.True(Task.Run(() => (Task<bool>)Call("UnpackVisite", visite, CF)).Result);
                    Assert.Null(Stored());
                    Assert.Empty(VisiteTests.Appointments(NRE));
                }
                finally
                {
                    // In finally, so a failure part-way through leaves no appointments for the
                    // next run.
                    VisiteTests.CancelAll(NRE);
                }
            }
        }
    }
}
