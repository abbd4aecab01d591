/*
 * Checks the requests the backend builds for booking a visit. A theory parses the body from
 * RVE_138_CreateRequestBody and compares its fields, found by JSON path, with the seeded patient
 * data and the prescription. A second test runs the RVE_27 search and the RVE_28 booking against
 * the test services with text holding quotes. The constructor puts the patient's data into the
 * store before each test runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalriZa.BusinessObjects;
using Newtonsoft.Json.Linq;
using Xunit;
using static JalriZa.StaticVariables;

namespace JalriZa.Tests
{
    public class BookingBodyTests : ServicesUser
    {
        /// <summary>
        /// Seeds encrypted values under CF that the assertions expect in the built body: the MPI as
        /// patient id, identifier and subject, then the mobile number and the e-mail as the first
        /// and second telecom entries.
        /// </summary>
        public BookingBodyTests()
        {
            Store.SetEncrypted("patientMPI", "MPI0000000001", CF);
            Store.SetEncrypted("mailuser", "mario.rossi@example.org", CF);
            Store.SetEncrypted("celuser", "3330000001", CF);
            Store.SetEncrypted("patientJSON", DataFile("patient.json"), CF);
        }

        /// <summary>
        /// Builds a prescription with one visit whose display, doctor's note and reason display all
        /// carry the given text. The prescription number and the NRE share one value, the exemption
        /// is NE, and the date is four days before today.
        /// </summary>
        static PrescrizioneVisita Ricetta(string nre, string cvp, string priorita, string testo) => new PrescrizioneVisita
        {
            NumeroRicetta = nre, NRE = nre, Priorita = priorita, Esenzione = "NE", AziendaULSSDelMedico = "050501",
            MedicoPrescrittoreCF = "VRDPLA60A01A757X", DataPrescrizione = DateTime.Today.AddDays(-4),
            Visite = { new Visita { CodiceCVP = cvp, Display = testo, Versione = "1", Descrizione = "Prima visita", NotaDelMedico = testo, ReasonCode = "SNOMEDCT_1", ReasonDisplay = testo } },
        };

        /// <summary>
        /// The rows show that priority letter P gives routine, D urgent, B asap and U stat, and an
        /// empty letter gives an empty priority. Contact names Telefono and Phone both give phone,
        /// while Email and email both give email.
        /// </summary>
        [Theory]
        [InlineData("P", "Telefono", "routine", "phone")]
        [InlineData("D", "Email", "urgent", "email")]
        [InlineData("B", "email", "asap", "email")]
        [InlineData("U", "Phone", "stat", "phone")]
        [InlineData("", "Telefono", "", "phone")]
        public void RVE138BodyCarriesThePrescriptionAndTheRequest(string priorita, string contatto, string priority, string preferenza)
        {
            // The body is parsed so that single fields can be read by path; the code 050101 and
            // the text "dopo le 17" passed here come back in the answer items.
            var body = JObject.Parse(BackendManager.RVE_138_CreateRequestBody(Ricetta("050A00000000101", "95.02", priorita, "calo del visus"), "050101", Enum.Parse<BackendManager.ContactType>(contatto), "dopo le 17", "REQ1"));

            // The first contained resource is read as the patient and the second as the request;
            // the body's basedOn and source point to them as #REQ1 and #MPI0000000001.
            JToken paziente = body["contained"][0], richiesta = body["contained"][1];
            Assert.Equal("MPI0000000001 MPI0000000001 3330000001 mario.rossi@example.org",
                string.Join(" ", paziente["id"], paziente["identifier"][0]["value"], paziente["telecom"][0]["value"], paziente["telecom"][1]["value"]));
            Assert.Equal($"REQ1 050A00000000101 {priority} 95.02 NE MPI0000000001 SNOMEDCT_1",
                string.Join(" ", richiesta["id"], richiesta["requisition"]["value"], richiesta["priority"], richiesta["code"]["coding"][0]["code"],
                    richiesta["orderDetail"][0]["coding"][0]["code"], richiesta["subject"]["identifier"]["value"], richiesta["reasonCode"][0]["coding"][0]["code"]));
            // The note joins the visit code, the visit description and a fixed label followed by
            // the doctor's note.
            Assert.Equal("95.02 Prima visita Nota del medico: calo del visus", (string)richiesta["note"][0]["text"]);
            Assert.Equal("in-progress #REQ1 #MPI0000000001", string.Join(" ", body["status"], body["basedOn"][0]["reference"], body["source"]["reference"]));
            // The three answer items hold, in order, the contact preference, the code given to the
            // builder and the free-text preference.
            Assert.Equal($"{preferenza} 050101 dopo le 17", string.Join(" ",
                body["item"][0]["answer"][0]["valueString"], body["item"][1]["answer"][0]["valueCoding"]["code"], body["item"][2]["answer"][0]["valueString"]));
        }

        [Theory]
        [InlineData("visus \"calato\" da 2 mesi")]
        public async Task RVE27And28MessagesCarryAnyTextOfThePrescription(string testo)
        {
            var ricetta = Ricetta("050A00000000101", "95.02", "P", testo);
            // The exemption field carries the quoted text too, so the message must hold it without
            // breaking, and the search must still answer with available slots.
            ricetta.Esenzione = testo;
            var (risposta, prenotazioni) = await BackendManager.RVE_27_AppointmentSearch(ricetta, "050101");
            Assert.Equal(RispostaPrenotazione.Disponibilita, risposta);
            Assert.NotEmpty(prenotazioni);

            // The service refuses a dispensed prescription only after reading the message, and books nothing.
            var erogata = Ricetta("050A00000000104", "89.13", "B", testo);
            // A second prescription, with its own number and visit code, gives the NonPiùDisp
            // answer when the first slot found is booked for it.
            erogata.Esenzione = testo;
            Assert.Equal("NonPiùDisp", await BackendManager.RVE_28_AppointmentBook(erogata, prenotazioni[0], "050101"));
        }
    }
}
